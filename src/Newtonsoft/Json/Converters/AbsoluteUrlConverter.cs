/*
 * Translates URL strings between the relative form kept in .NET members and the absolute form
 * written to JSON, using a base URL fixed at construction. Writing passes each string, or each
 * item of a string collection, through AbsoluteUri. Reading passes them through RelativeUri and
 * then shapes the result to the member's type with CreateCollection. A string member may carry a
 * JSON array as text: it is written out as a real JSON array, and an incoming array read into a
 * string member is stored as array text again. With no usable base URL, both directions leave the
 * strings as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters {
    public class AbsoluteUrlConverter : JsonConverter {
        /// <summary>
        /// Null when the constructor argument is blank or not an absolute URL; AbsoluteUri and
        /// RelativeUri then return their input unchanged.
        /// </summary>
        private readonly Uri _baseUrl;

        public AbsoluteUrlConverter(string baseUrl) {
            if (!string.IsNullOrWhiteSpace(baseUrl) && Uri.TryCreate(baseUrl.TrimEnd('/') + "/", UriKind.Absolute, out var uri)) {
                _baseUrl = uri;
            }
        }

        public override bool CanConvert(Type objectType) {
            // string is not itself an IEnumerable<string>, so it needs its own test; string[],
            // List<string> and HashSet<string> pass the second test.
            return objectType == typeof(string) || typeof(IEnumerable<string>).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Any token other than a string, an array or null throws, so a number or an object in a
        /// URL member fails the read.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            switch (reader.TokenType) {
                case JsonToken.String:
                    return ProcessStringValue((string)reader.Value, objectType);

                case JsonToken.StartArray:
                    // The array is consumed up to its closing token here, leaving the reader where
                    // the serializer expects it after a value.
                    return ProcessStringArray(reader, objectType, serializer);

                case JsonToken.Null:
                    return null;

                default:
                    throw new JsonSerializationException(string.Format("Unexpected token type: {0}", reader.TokenType));
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            if (value == null) {
                writer.WriteNull();
                return;
            }

            switch (value) {
                case string strValue:
                    WriteStringValue(writer, strValue);
                    break;

                case IEnumerable<string> collection:
                    WriteCollection(writer, collection);
                    break;

                default:
                    throw new JsonSerializationException(string.Format("Unsupported type: {0}", value.GetType()));
            }
        }

        /// <summary>
        /// Whitespace input becomes an empty string, which CreateCollection drops, so a collection
        /// target then gets an empty collection.
        /// </summary>
        private object ProcessStringValue(string value, Type targetType) {
            var relUri = RelativeUri(value);

            // 仅 string 类型则返回原值
            if (targetType == typeof(string)) {
                return relUri;
            }
            // 如果是带 [] 字符的字符串，尝试反序列化后返回
            if (!string.IsNullOrWhiteSpace(relUri) && relUri.StartsWith("[") && relUri.EndsWith("]")) {
                // The nested call sees the text as an array token and comes back through
                // ProcessStringArray, so each item is made relative. If the text is not valid
                // JSON, the catch falls through and the whole text becomes a single item.
                try {
                    // Only reached for collection targets; a null base (invalid constructor
                    // argument) is handed on as null, so the links stay unchanged.
                    return JsonConvert.DeserializeObject(relUri, targetType, new AbsoluteUrlConverter(_baseUrl?.ToString()));
                } catch {
                    // ignored
                }
            }
            // Single 或 List 类型，需要创建集合
            return CreateCollection(new[] { relUri }, targetType);
        }

        private object ProcessStringArray(JsonReader reader, Type targetType, JsonSerializer serializer) {
            var list = new List<string>();

            while (reader.Read() && reader.TokenType != JsonToken.EndArray) {
                list.Add(reader.TokenType == JsonToken.String && !string.IsNullOrWhiteSpace((string)reader.Value) ? RelativeUri((string)reader.Value) : null);
            }

            return CreateCollection(list.Where(s => !string.IsNullOrEmpty(s)).ToList(), targetType);
        }

        private static object CreateCollection(IEnumerable<string> values, Type targetType) {
            var arr = values.Where(v => !string.IsNullOrEmpty(v)).ToArray();

            // Serialize for string
            if (targetType == typeof(string)) {
                // Empty strings are already gone, so a string target holding nothing gets null
                // rather than "[]"; the items "a" and "b" give the text ["a","b"].
                return arr.Length > 0 ? JsonConvert.SerializeObject(arr) : null;
            }
            // If string[]
            if (targetType.IsArray) {
                return arr.ToArray();
            }
            // If List<string>
            if (typeof(IList<string>).IsAssignableFrom(targetType)) {
                // An interface gets a List<string>; a list class needs a public parameterless
                // constructor.
                var list = targetType.IsInterface ? new List<string>() : (IList<string>)Activator.CreateInstance(targetType);

                foreach (var tmpValue in arr) {
                    list.Add(tmpValue);
                }

                return list;
            }

            // Any other collection type receives a plain string array when it can hold one, and
            // otherwise one built from the items, such as a HashSet<string>.
            return targetType.IsInstanceOfType(arr) ? arr : Activator.CreateInstance(targetType, new object[] { arr });
        }

        private void WriteStringValue(JsonWriter writer, string value) {
            // Bracketed text is read as a string array, so a value stored by CreateCollection goes
            // out as a JSON array again; text that fails to parse is written as one URL.
            if (value.StartsWith("[") && value.EndsWith("]")) {
                try {
                    var arrValues = JsonConvert.DeserializeObject<string[]>(value);
                    WriteCollection(writer, arrValues);
                    return;
                } catch {
                    // ignored
                }
            }

            writer.WriteValue(AbsoluteUri(value));
        }

        private void WriteCollection(JsonWriter writer, IEnumerable<string> collection) {
            writer.WriteStartArray();

            if (collection != null) {
                // Blank items are skipped, and a null collection still writes an empty array.
                foreach (var tmpValue in collection.Where(i => !string.IsNullOrWhiteSpace(i))) {
                    writer.WriteValue(AbsoluteUri(tmpValue));
                }
            }

            writer.WriteEndArray();
        }

        private string AbsoluteUri(string relativeUrl) {
            if (_baseUrl != null && !string.IsNullOrWhiteSpace(relativeUrl)) {
                // Trailing slashes, backslashes, spaces and ideographic spaces (U+3000) are cut
                // first. An already absolute URL comes back as itself, because combining with an
                // absolute URI ignores the base. A string that is not a valid URI throws here,
                // since nothing catches it.
                var relativeUri = new Uri(relativeUrl.Trim().TrimEnd('/', '\\', ' ', '　'), UriKind.RelativeOrAbsolute);
                return new Uri(_baseUrl, relativeUri).AbsoluteUri;
            }

            return relativeUrl;
        }

        private string RelativeUri(string absoluteUrl) {
            if (string.IsNullOrWhiteSpace(absoluteUrl)) {
                return string.Empty;
            }

            // new Uri(string) accepts only absolute URLs, so relative input throws
            // UriFormatException, is caught, and is returned unchanged, as is any URL outside the
            // base.
            if (_baseUrl != null && !string.IsNullOrWhiteSpace(absoluteUrl)) {
                try {
                    var uri = new Uri(absoluteUrl);

                    if (_baseUrl.IsBaseOf(uri)) {
                        var relUri = _baseUrl.MakeRelativeUri(uri).ToString();
                        var tmpUri = uri.AbsolutePath;

                        if (string.Equals(relUri.Trim('/'), tmpUri.Trim('/'), StringComparison.OrdinalIgnoreCase)) {
                            return tmpUri;
                        }

                        return relUri;
                    }
                } catch (UriFormatException) {
                    // ignored
                }
            }

            return absoluteUrl;
        }
    }
}
