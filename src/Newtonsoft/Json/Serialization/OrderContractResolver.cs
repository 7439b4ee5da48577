/*
 * Builds Newtonsoft contracts with camel-case names, sorted by name and then by any explicit
 * Order. Members marked [OrderIgnore] are left out. The names of marked members are worked out the
 * way the base resolver names properties, then matched against the generated list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Newtonsoft.Json.Serialization {
    public class OrderContractResolver : DefaultContractResolver {
        /// <summary>
        /// One shared instance; DefaultContractResolver caches contracts per instance, so every
        /// user of this instance shares that cache.
        /// </summary>
        internal static IContractResolver Instance { get; } = new OrderContractResolver();

        public OrderContractResolver() {
            NamingStrategy = new CamelCaseNamingStrategy();
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
            var OrderIgnorePropertyNames = GetOrderIgnorePropertyNames(type);

            // Sorting by name first gives properties without an Order a fixed alphabetical place.
            var properties = base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName).ToList();

            var count = properties.Count;
            // OrderBy is stable, and unordered properties rank as the property count: for a, b
            // (Order 0) and c the keys are 3, 0 and 3, giving b, a, c.
            properties = properties.OrderBy(p => p.Order ?? count).ToList();

            if (OrderIgnorePropertyNames != null && OrderIgnorePropertyNames.Count > 0) {
                properties.ForEach(p => {
                    // Properties that are already ignored stay ignored; names are compared as the
                    // base resolver gives them: given names as written, member names camel-cased.
                    if (!p.Ignored) p.Ignored = OrderIgnorePropertyNames.Contains(p.PropertyName);
                });
            }

            return properties;
        }

        private IList<string> GetOrderIgnorePropertyNames(Type type) {
            IList<string> orderIgnorePropertyNames = null;

            var members = GetSerializableMembers(type);
            if (members == null) throw new JsonSerializationException("返回的序列化成员的空集合。");

            // DataMember names count only when the type carries [DataContract], matching the base
            // resolver.
            var dataContractAttribute = type.GetCustomAttribute<DataContractAttribute>(true);

            foreach (MemberInfo member in members) {
                if (member != null && member.GetCustomAttribute<OrderIgnoreAttribute>(true) != null) {
                    if (orderIgnorePropertyNames == null) orderIgnorePropertyNames = new List<string>();

                    string name = GetDataMemberName(dataContractAttribute, member);

                    orderIgnorePropertyNames.Add(GetPropertyName(type, member, name));
                }
            }

            return orderIgnorePropertyNames;
        }

        private string GetPropertyName(Type type, MemberInfo member, string name) {
            var attribute = member.GetCustomAttribute<JsonPropertyAttribute>(true);

            string PropertyName;

            // A JsonProperty name wins, then a DataMember name, then the member name passed
            // through the camel-case strategy, so "UserName" becomes "userName".
            if (attribute != null && attribute.PropertyName != null) PropertyName = attribute.PropertyName;
            else if (!string.IsNullOrWhiteSpace(name)) PropertyName = name;
            else PropertyName = ResolvePropertyName(member.Name);

            return PropertyName;
        }

        private string GetDataMemberName(DataContractAttribute dataContractAttribute, MemberInfo member) {
            // Null when no name is given, so the member name is camel-cased like the base does.
            string name = null;

            DataMemberAttribute dataMemberAttribute;
            if (dataContractAttribute != null && member != null) dataMemberAttribute = member.GetCustomAttribute<DataMemberAttribute>(true);
            else dataMemberAttribute = null;

            if (dataMemberAttribute != null && dataMemberAttribute.Name != null) name = dataMemberAttribute.Name;

            return name;
        }
    }
}
