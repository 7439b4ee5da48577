/*
 * Marks a property whose URL strings WebApiContractResolver converts against its base URL.
 */
using System;

namespace System {
	[AttributeUsage(AttributeTargets.Property)]
	public class AbsoluteUrlAttribute : Attribute {
		public AbsoluteUrlAttribute() {
		}
	}
}
