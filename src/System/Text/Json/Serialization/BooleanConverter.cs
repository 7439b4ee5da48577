/*
 * Reads a bool leniently for System.Text.Json and writes it as a plain JSON boolean. Null is false
 * and numbers above zero are true. Strings "1", "Y", "YES" or "TRUE" in any case are true.
 */
using System;
using System.Data.SqlTypes;
using System.Text.Json;

namespace System.Text.Json.Serialization {
    public class BooleanConverter : JsonConverter<bool> {
        public override bool Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) {
            if (reader.TokenType == JsonTokenType.Null) {
                return false;
            }

            if (reader.TokenType == JsonTokenType.True) {
                return true;
            }

            if (reader.TokenType == JsonTokenType.False) {
                return false;
            }

            if (reader.TokenType == JsonTokenType.Number) {
                // GetInt32 throws on fractions or values outside the int range, such as 1.5; 0 and
                // negatives read as false.
                return reader.GetInt32() > 0;
            }

            // Other tokens, such as objects, make GetString throw.
            var tmpValue = reader.GetString();
            return !string.IsNullOrWhiteSpace(tmpValue) && (string.Equals(tmpValue, "1", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "Y", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "YES", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "TRUE", StringComparison.OrdinalIgnoreCase));
        }

        public override void Write(Utf8JsonWriter writer, bool value, JsonSerializerOptions options) {
            writer.WriteBooleanValue(value);
        }
    }
}
