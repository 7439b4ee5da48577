/*
 * Provides shared serializer configurations, each built on first access and kept in a static
 * field. There are System.Text.Json options for web API and cache use, and Newtonsoft settings for
 * web API, cache and ordered output. The web API configurations add lenient date, long and bool
 * converters. The cache and order settings drop nulls and default values, and the order settings
 * also sort properties and honor [OrderIgnore]. Each getter configures its instance fully before
 * storing it in the field.
 */
#region Imports

#pragma warning disable IDE1006

using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

#endregion

namespace VelraTro.Json {
    public static class Constant {
        /// <summary>
        /// Each field stays null until its matching getter first runs.
        /// </summary>
        private static JsonSerializerOptions _webApiSerializerOptions = null;
        private static JsonSerializerOptions _cacheSerializerOptions = null;

        private static JsonSerializerSettings _webApiSerializerSettings = null;
        private static JsonSerializerSettings _cacheSerializerSettings = null;
        private static JsonSerializerSettings _orderSerializerSettings = null;

        /// <summary>
        /// Shared by the web API and cache settings, so the two use one contract cache; the order
        /// settings use OrderContractResolver instead.
        /// </summary>
        private static readonly DefaultContractResolver SharedContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };

        public static JsonSerializerOptions WebApiSerializerOptions {
            get {
                if (_webApiSerializerOptions == null) {
                    // Names match case-insensitively on read and are written in camel case. The
                    // relaxed encoder leaves non-ASCII text and HTML characters such as <
                    // unescaped.
                    var options = new JsonSerializerOptions {
                        PropertyNameCaseInsensitive = true,
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    };

                    // Converters are added before the options are shared, so no other thread uses
                    // them half-built; adding after they have been used for serialization throws.
                    options.Converters.Add(new System.Text.Json.Serialization.JsonDateTimeConverter());
                    options.Converters.Add(new System.Text.Json.Serialization.LongConverter());
                    options.Converters.Add(new System.Text.Json.Serialization.BooleanConverter());
                    _webApiSerializerOptions = options;
                }

                return _webApiSerializerOptions;
            }
        }

        public static JsonSerializerOptions CacheSerializerOptions {
            get {
                if (_cacheSerializerOptions == null) {
                    // No custom converters are added, so dates use the default ISO 8601 text
                    // rather than milliseconds; null values and read-only properties are skipped.
                    _cacheSerializerOptions = new JsonSerializerOptions {
                        IgnoreNullValues = true,
                        IgnoreReadOnlyProperties = true,
                        PropertyNameCaseInsensitive = true,
                        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    };
                }

                return _cacheSerializerOptions;
            }
        }

        public static JsonSerializerSettings WebApiSerializerSettings {
            get {
                if (_webApiSerializerSettings == null) {
                    // TypeNameHandling.None writes no $type data, unknown JSON members are
                    // ignored, and dates are shifted to local time.
                    var settings = new JsonSerializerSettings {
                        ContractResolver = SharedContractResolver,
                        Formatting = Formatting.None,
                        TypeNameHandling = TypeNameHandling.None,
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local,
                    };

                    // Newtonsoft uses the first converter in this list whose CanConvert accepts a
                    // type; these three claim separate types.
                    settings.Converters.Add(new Newtonsoft.Json.Converters.JsonDateTimeConverter());
                    settings.Converters.Add(new Newtonsoft.Json.Converters.LongConverter());
                    settings.Converters.Add(new Newtonsoft.Json.Converters.BooleanConverter());
                    _webApiSerializerSettings = settings;
                }

                return _webApiSerializerSettings;
            }
        }

        public static JsonSerializerSettings OrderSerializerSettings {
            get {
                if (_orderSerializerSettings == null) {
                    // Uses the sorting resolver and leaves out nulls and default values such as 0
                    // and false.
                    var settings = new JsonSerializerSettings {
                        ContractResolver = OrderContractResolver.Instance,
                        Formatting = Formatting.None,
                        TypeNameHandling = TypeNameHandling.None,
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Ignore,
                        NullValueHandling = NullValueHandling.Ignore,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local,
                    };

                    // No LongConverter is added here, so long values are written as JSON numbers.
                    settings.Converters.Add(new Newtonsoft.Json.Converters.JsonDateTimeConverter());
                    settings.Converters.Add(new Newtonsoft.Json.Converters.BooleanConverter());
                    _orderSerializerSettings = settings;
                }

                return _orderSerializerSettings;
            }
        }

        public static JsonSerializerSettings CacheSerializerSettings {
            get {
                if (_cacheSerializerSettings == null) {
                    // Same as the order settings but with the shared unsorted resolver, so
                    // property order follows the base resolver and [OrderIgnore] has no effect.
                    var settings = new JsonSerializerSettings {
                        ContractResolver = SharedContractResolver,
                        Formatting = Formatting.None,
                        TypeNameHandling = TypeNameHandling.None,
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                        DefaultValueHandling = DefaultValueHandling.Ignore,
                        NullValueHandling = NullValueHandling.Ignore,
                        DateTimeZoneHandling = DateTimeZoneHandling.Local,
                    };

                    settings.Converters.Add(new Newtonsoft.Json.Converters.JsonDateTimeConverter());
                    settings.Converters.Add(new Newtonsoft.Json.Converters.BooleanConverter());
                    _cacheSerializerSettings = settings;
                }

                return _cacheSerializerSettings;
            }
        }
    }
}
