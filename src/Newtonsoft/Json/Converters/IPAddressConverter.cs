using System;
using System.Net;

using Newtonsoft.Json;

namespace Newtonsoft.Json.Converters {
    public class IPAddressConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            // Subclasses count too: IPAddress.Any, Loopback and the like are of a private one.
            return typeof(IPAddress).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            if (value == null) {
                writer.WriteNull();
            } else {
                writer.WriteValue(value.ToString());
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.Value == null) {
                return null;
            }

            // Text that is not an address makes Parse throw, and a non-string token fails the
            // cast.
            return IPAddress.Parse((string)reader.Value);
        }
    }
}
