/*
 * Reads and writes DateTime for System.Text.Json as Unix milliseconds, written as a JSON string in
 * the same form as the Newtonsoft converter of the same name. Numbers and digit strings are read
 * as milliseconds and blank strings give SqlDateTime.MinValue. Other text is tried with
 * DateTime.TryParse, and whatever remains goes to GetDateTime.
 */
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace System.Text.Json.Serialization {
    internal class JsonDateTimeConverter : JsonConverter<DateTime> {
        private const string REGEX_NUMBERIC = "^[+-]?[0-9]+$";

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            if (reader.TokenType == JsonTokenType.Number) {
                long milliseconds = reader.GetInt64();
                // The result is local time, so 0 is 1970-01-01 UTC shown as local clock time.
                return ToDateTime(milliseconds);
            }

            if (reader.TokenType == JsonTokenType.String) {
                var tmpStr = reader.GetString();

                if (string.IsNullOrWhiteSpace(tmpStr)) {
                    return SqlDateTime.MinValue.Value;
                }

                if (IsNumeric(tmpStr)) {
                    long milliseconds = Convert.ToInt64(tmpStr, CultureInfo.InvariantCulture);
                    return ToDateTime(milliseconds);
                }

                // The parsed value is returned as is, without a shift to local time.
                if (DateTime.TryParse(reader.GetString(), out var date)) {
                    return date;
                }
            }

            // GetDateTime accepts only ISO 8601 strings and throws otherwise, so input that
            // reaches this line fails instead of defaulting.
            return reader.GetDateTime();
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) {
            // Earlier dates are written as the SqlDateTime minimum.
            if (value < SqlDateTime.MinValue.Value) value = SqlDateTime.MinValue.Value;

            var milliseconds = new DateTimeOffset(value).ToUnixTimeMilliseconds();
            writer.WriteStringValue(milliseconds.ToString(CultureInfo.InvariantCulture));
        }

        private bool IsNumeric(string value) {
            Regex regex = new Regex(REGEX_NUMBERIC);
            return regex.IsMatch(value);
        }

        private DateTime ToDateTime(long milliseconds) {
            var offset = DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);
            return offset.ToLocalTime().DateTime;
        }
    }
}
