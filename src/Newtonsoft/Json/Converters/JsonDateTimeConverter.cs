/*
 * Exchanges DateTime and DateTimeOffset with JSON as Unix milliseconds, written as a JSON string.
 * Reading accepts null, date tokens, integers, numeric strings and date text in the current
 * culture, and returns local time. Blank or unreadable input yields SqlDateTime.MinValue instead
 * of an error. Writing raises earlier dates to that same minimum.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.RegularExpressions;

using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters {
    internal class JsonDateTimeConverter : DateTimeConverterBase {
        private const string REGEX_NUMBERIC = "^[+-]?[0-9]+$";

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            var value = ReadDateTime(reader);
            // DateTimeOffset members get the same instant back as a DateTimeOffset.
            if (value is DateTime date && (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(DateTimeOffset)) return new DateTimeOffset(date);

            return value;
        }

        private object ReadDateTime(JsonReader reader) {
            if (reader.TokenType == JsonToken.Null) return null;
            // The reader has already parsed this date; it is only shifted to local time.
            if (reader.TokenType == JsonToken.Date) return ((DateTime)reader.Value).ToLocalTime();

            try {
                if (reader.TokenType == JsonToken.Integer) {
                    var milliseconds = reader.Value == null ? 0L : (long)reader.Value;
                    // Milliseconds count from 1970-01-01 UTC, so 0 reads as that instant in local
                    // clock time.
                    return ToDateTime(milliseconds);
                }

                if (reader.TokenType == JsonToken.String) {
                    var str = reader.Value.ToString();

                    // A blank string yields SqlDateTime.MinValue, not null, even for nullable
                    // members.
                    if (string.IsNullOrWhiteSpace(str)) return SqlDateTime.MinValue.Value;

                    if (IsNumeric(str)) {
                        var milliseconds = Convert.ToInt64(str, CultureInfo.InvariantCulture);
                        return ToDateTime(milliseconds);
                    }

                    if (DateTime.TryParse(str, CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.AssumeLocal, out var date)) return date.ToLocalTime();

                    return SqlDateTime.MinValue.Value;
                }
            } catch (Exception) {
            }

            // Reached by other tokens such as floats and booleans, and by any exception above,
            // such as an integer too large for a long failing the cast.
            return SqlDateTime.MinValue.Value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            long milliseconds = 0L;

            if (value is DateTime) {
                var date = (DateTime)value;
                // new DateTimeOffset treats a value of Unspecified kind as local time when
                // counting the milliseconds.
                if (date < SqlDateTime.MinValue.Value) date = SqlDateTime.MinValue.Value;

                milliseconds = new DateTimeOffset(date).ToUnixTimeMilliseconds();
            } else if (value is DateTimeOffset) {
                var date = (DateTimeOffset)value;
                // The floor compares clock time and ignores the offset; the replacement value
                // takes the local offset.
                if (date.DateTime < SqlDateTime.MinValue.Value) date = SqlDateTime.MinValue.Value;

                milliseconds = date.ToUnixTimeMilliseconds();
            } else throw new Exception("时间格式错误.2");

            // For example, 1970-01-01 00:00:01 UTC is written as "1000".
            writer.WriteValue(milliseconds.ToString(CultureInfo.InvariantCulture));
        }

        private bool IsNumeric(string value) {
            // Only an optional sign followed by digits matches: "-86400000" does, "1.5" does not.
            Regex regex = new Regex(REGEX_NUMBERIC);
            return regex.IsMatch(value);
        }

        private DateTime ToDateTime(long milliseconds) {
            var offset = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);
            return offset.ToLocalTime().DateTime;
        }
    }
}
