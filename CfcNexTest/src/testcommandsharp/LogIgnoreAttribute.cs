/*
 * Declares a marker attribute with no data, allowed once per property and not inherited.
 */
namespace testcommandsharp {
	using System;

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public class LogIgnoreAttribute : Attribute {
		public LogIgnoreAttribute() { }
	}

}
