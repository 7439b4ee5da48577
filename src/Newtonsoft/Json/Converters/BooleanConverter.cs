/*
 * Maps JSON values to bool leniently and writes every value as a JSON boolean. Null becomes false
 * and a real boolean passes through. Any other token is judged by its text: "1", "Y", "YES" or
 * "TRUE" in any case is true, and everything else is false.
 */
using System;

using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters {
    public class BooleanConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            // Matches on the full type name, so only bool is claimed; bool? has a different name
            // and keeps default handling.
            return string.Equals(objectType.FullName, "System.Boolean", StringComparison.OrdinalIgnoreCase);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                return false;
            }

            if (reader.TokenType == JsonToken.Boolean) {
                return (bool)reader.Value;
            }

            if (reader.TokenType != JsonToken.Boolean && reader.Value != null) {
                var tmpValue = reader.Value.ToString();
                // Numbers go through ToString too: integer 1 reads as true, while 0 or 2 reads as
                // false.
                return !string.IsNullOrWhiteSpace(tmpValue) && (string.Equals(tmpValue, "1", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "Y", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "YES", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "TRUE", StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            if (value == null) {
                writer.WriteValue(false);
            } else if (value is bool) {
                writer.WriteValue(value);
            } else {
                // A non-bool value such as the string "yes" is written as true, and "no" as false.
                var tmpValue = value.ToString();
                writer.WriteValue(!string.IsNullOrWhiteSpace(tmpValue) && (string.Equals(tmpValue, "1", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "Y", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "YES", StringComparison.OrdinalIgnoreCase) || string.Equals(tmpValue, "TRUE", StringComparison.OrdinalIgnoreCase)));
            }
        }
    }
}
