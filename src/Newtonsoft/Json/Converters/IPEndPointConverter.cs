/*
 * Stores an IPEndPoint as a JSON object with fixed "Address" and "Port" keys; because the object
 * is built by hand, no naming strategy changes them. The address goes through the serializer in
 * both directions, so whatever IPAddress converter the serializer holds decides its form.
 */
using System;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Converters {
    public class IPEndPointConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(IPEndPoint);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            var ipEndPoint = (IPEndPoint)value;

            if (ipEndPoint == null) {
                writer.WriteNull();
            } else {
                var obj = new JObject {
                                { "Address" ,JToken.FromObject(ipEndPoint.Address, serializer) },
                                { "Port" , ipEndPoint.Port }
                            };

                obj.WriteTo(writer);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // A null token reads as a null endpoint; JObject.Load throws on other non-object tokens.
            var obj = reader.TokenType == JsonToken.Null ? null : JObject.Load(reader);
            if (obj == null) return null;

            var address = obj["Address"]?.ToObject<IPAddress>(serializer);
            // A missing Port reads as 0.
            var port = obj["Port"] == null ? 0 : obj["Port"].Value<int>();

            // Without an address the result is null, even if a port was given.
            return address != null ? new IPEndPoint(address, port) : null;
        }
    }
}
