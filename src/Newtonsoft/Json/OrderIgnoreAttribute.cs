/*
 * Marks a property or field that OrderContractResolver sets as ignored.
 */
using System;

namespace Newtonsoft.Json {
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class OrderIgnoreAttribute : Attribute {
        public OrderIgnoreAttribute() {
        }
    }
}
