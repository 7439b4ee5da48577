/*
 * Reads long and ulong members from numbers or strings and writes them as JSON strings, so 42
 * becomes "42". Null or blank input reads as 0, decimal text is rounded, and any other text is
 * parsed as hexadecimal.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters {
    public class LongConverter : JsonConverter {
        /// <summary>
        /// Accepts decimals too, rounded half to even as Newtonsoft does; text matching neither this
        /// nor hex makes Convert throw.
        /// </summary>
        private const string REGEX_NUMBERIC = "^[+-]?[0-9]+(\\.[0-9]+)?$";

        /// <summary>
        /// Claims both long and ulong; reads return the member's own type.
        /// </summary>
        public override bool CanConvert(Type objectType) {
            // long? and ulong? have other full names, so they are not claimed.
            var typeName = objectType.FullName.ToUpper();

            switch (typeName) {
                case "SYSTEM.INT64":
                case "SYSTEM.UINT64":
                    return true;

                default:
                    return false;
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) return Convert.ChangeType(0, objectType);

            // Invariant culture keeps a float such as 12.5 as "12.5", which the pattern accepts.
            var tmpStr = Convert.ToString(reader.Value, CultureInfo.InvariantCulture);

            if (string.IsNullOrWhiteSpace(tmpStr)) return Convert.ChangeType(0, objectType);
            // "12.5" becomes 12 and "13.5" becomes 14; values outside the target range throw
            // OverflowException.
            if (IsNumeric(tmpStr)) return Convert.ChangeType(decimal.Parse(tmpStr, CultureInfo.InvariantCulture), objectType);
            // "ff" reads as 255, and "FFFFFFFFFFFFFFFF" reads as -1 for a long; text such as
            // "1E+20" is not hex and throws.
            return objectType == typeof(ulong) ? Convert.ToUInt64(tmpStr, 16) : Convert.ToInt64(tmpStr, 16);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private bool IsNumeric(string value) {
            Regex regex = new Regex(REGEX_NUMBERIC);
            return regex.IsMatch(value);
        }
    }
}
