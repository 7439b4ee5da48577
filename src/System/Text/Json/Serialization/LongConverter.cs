/*
 * Converts long values for System.Text.Json. Every long is written as a JSON string of
 * invariant-culture digits. Read chooses its path by token type and then by a signed-digit
 * pattern: null, blank text and numbers are handled directly, decimal text is parsed as base 10,
 * and anything else is parsed as hexadecimal.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace System.Text.Json.Serialization {
    /// <summary>
    /// System.Text.Json counterpart of the Newtonsoft long converter; writes longs as text.
    /// </summary>
    public class LongConverter : JsonConverter<long> {
        /// <summary>
        /// Matches an optional sign followed by one or more ASCII digits, anchored at both ends;
        /// text that fails it goes to the base-16 parse.
        /// </summary>
        private const string REGEX_NUMBERIC = "^[+-]?[0-9]+$";

        public override long Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            if (reader.TokenType == JsonTokenType.Null) return 0L;
            // GetInt64 throws FormatException for a fraction or an out-of-range number, so 12.5 is
            // not truncated on this path.
            if (reader.TokenType == JsonTokenType.Number) return reader.GetInt64();

            // Any other token, such as true or an object start, makes GetString throw
            // InvalidOperationException.
            var tmpStr = reader.GetString();

            if (string.IsNullOrWhiteSpace(tmpStr)) return 0L;
            if (IsNumeric(tmpStr)) return Convert.ToInt64(tmpStr, CultureInfo.InvariantCulture);
            // Base-16 fallback: "ff" gives 255, and text with non-hex characters, such as "xyz",
            // throws FormatException.
            return Convert.ToInt64(tmpStr, 16);
        }

        public override void Write(Utf8JsonWriter writer, long value, JsonSerializerOptions options) {
            // The invariant culture keeps an ASCII '-' whatever the current culture is, and a
            // string token keeps every digit of values past 2^53.
            writer.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
        }

        private bool IsNumeric(string value) {
            Regex regex = new Regex(REGEX_NUMBERIC);
            return regex.IsMatch(value);
        }
    }
}
