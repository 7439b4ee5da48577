/*
 * Camel-cases property names and gives each property marked [AbsoluteUrl] an AbsoluteUrlConverter
 * built from the resolver's base URL. A converter the property already has stays in front.
 * CombinedConverter asks that converter first and hands the value to the URL converter only when
 * the first one declines the type.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Newtonsoft.Json.Serialization {
    public class WebApiContractResolver : DefaultContractResolver {
        private readonly string _baseUrl;

        public WebApiContractResolver(string baseUrl) {
            NamingStrategy = new CamelCaseNamingStrategy();
            _baseUrl = baseUrl;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
            var property = base.CreateProperty(member, memberSerialization);

            // AttributeProvider may be null, and a null count compares as false, so such
            // properties are left alone.
            if (property.AttributeProvider?.GetAttributes(typeof(AbsoluteUrlAttribute), true).Count > 0) {
                var @base = property.Converter;

                property.Converter = @base == null ? new Converters.AbsoluteUrlConverter(_baseUrl) : new CombinedConverter(@base, new Converters.AbsoluteUrlConverter(_baseUrl));
            }

            return property;
        }

        public override JsonContract ResolveContract(Type type) {
            return base.ResolveContract(type);
        }

        private class CombinedConverter : JsonConverter {
            private readonly JsonConverter _primary;
            private readonly JsonConverter _secondary;

            public CombinedConverter(JsonConverter primary, JsonConverter secondary) {
                _primary = primary;
                _secondary = secondary;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                // Writing decides by the runtime type; a null value is offered as object.
                if (_primary.CanConvert(value?.GetType() ?? typeof(object)))
                    _primary.WriteJson(writer, value, serializer);
                else _secondary.WriteJson(writer, value, serializer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                // Reading decides by the member's declared type.
                if (_primary.CanConvert(objectType))
                    return _primary.ReadJson(reader, objectType, existingValue, serializer);

                return _secondary.ReadJson(reader, objectType, existingValue, serializer);
            }

            public override bool CanConvert(Type objectType) {
                // The type is claimed if either converter claims it.
                return _primary.CanConvert(objectType) || _secondary.CanConvert(objectType);
            }
        }
    }
}
