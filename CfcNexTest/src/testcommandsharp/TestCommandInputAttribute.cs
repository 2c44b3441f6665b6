namespace testcommandsharp {
	using System;

	/// <summary>
	/// Marks a command property as an input; both defaults start as empty strings.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public class TestCommandInputAttribute : Attribute {
		public object DefaultValue { get; set; }
		public object ValueType { get; set; }
		/// <summary>
		/// Order of the input among the command's inputs.
		/// </summary>
		public int Position { get; set; }
		public TestCommandInputAttribute() {
			DefaultValue = string.Empty;
			ValueType = string.Empty;
		}
	}

}
