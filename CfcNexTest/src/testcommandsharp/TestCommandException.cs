/*
 * Defines the exception for failing test commands, which carries the command, its op code group
 * and op code, and either a response code or a command-specific error code. Constructors that take
 * a testcommandclass copy its identifying fields, derive a numeric ErrorCode, copy it into HResult
 * and build a multi-line message that the Message override returns instead of the base text. For
 * response-code failures, BuildErrorCode packs the group, op code and response code into one
 * integer; command-specific failures use the enum value directly. The shorter constructors chain
 * to the longer ones with an empty message and Error priority.
 */
namespace testcommandsharp {
	using System;

	public class TestCommandException: Exception {
		/// <summary>
		/// This stays null unless a testcommandclass constructor runs; while it is null, Message
		/// falls back to the base text, which the simpler constructors rely on.
		/// </summary>
		string exMessage;
		public override string Message {
			get { return exMessage ?? base.Message; }
		}
		public TestCommandResponseCode ResponseCode { get; set; }
		public TestCommandErrorCode CmdSpecificErrorCode { get; set; }
		public Int32 ErrorCode { get; set; }
		public System.Diagnostics.TraceEventType ExceptionPriorityLevel { get; set; }
		public String OpCode { get; set; }
		public OpCodeGroupType OpCodeGroup { get; set; }
		public String TestCommandName { get; set; }
		public testcommandclass TestCommand { get; set; }
		public string ResponseAsciiError { get; set; }
		public TestCommandException() : base() { }

		public TestCommandException(TestCommandErrorCode cmdSpecificErrorCode, String message) : base(message) {

		}

		/// <summary>
		/// Reads inner.Message before the base constructor runs, so inner must not be null; its
		/// message follows the caller's after a blank line.
		/// </summary>
		public TestCommandException(TestCommandErrorCode cmdSpecificErrorCode, String message, System.Exception inner) : base(message + "\r\n\r\n" + inner.Message, inner) {
			
		}

		public TestCommandException(TestCommandResponseCode responseCode, testcommandclass testCommand) : this(responseCode, testCommand, string.Empty) {
		}

		public TestCommandException(TestCommandResponseCode responseCode, testcommandclass testCommand, String message) : this(responseCode, testCommand, message, System.Diagnostics.TraceEventType.Error) {
		}

		public TestCommandException(TestCommandErrorCode cmdSpecificErrorCode, testcommandclass testCommand) : this(cmdSpecificErrorCode, testCommand, string.Empty, System.Diagnostics.TraceEventType.Error) {
		}

		/// <summary>
		/// The base gets an empty message because Message is served from exMessage. testCommand
		/// must not be null, because its fields are read at once.
		/// </summary>
		public TestCommandException(TestCommandResponseCode responseCode, testcommandclass testCommand, String message, System.Diagnostics.TraceEventType exceptionPriorityLevel) : base("") {
			this.TestCommand = testCommand;
			this.ResponseCode = responseCode;
			this.ResponseAsciiError = testCommand.ResponseAsciiError;
			this.OpCodeGroup = testCommand.OpCodeGroup;
			this.OpCode = testCommand.OpCode;
			this.TestCommandName = testCommand.GetType().Name;
			this.ExceptionPriorityLevel = exceptionPriorityLevel;
			// OpCode must be hex digits for this to parse: for example, group 1, op code "2A" and
			// response code 5 give 0x012A05, which is 76293.
			this.ErrorCode = BuildErrorCode(OpCodeGroup, OpCode, ResponseCode);
			this.exMessage = "Test command failure:\r\n\r\nDetails:\r\n"
			+ "Test command: " + this.TestCommandName + "\r\n"
			+ "Op code group: " + this.OpCodeGroup.ToString() + "\r\n"
			+ "Op code: 0x" + this.OpCode + "\r\n"
			+ "Error code: " + this.ErrorCode.ToString() + "\r\n"
			+ "Response code name: " + ResponseCode.ToString() + "\r\n"
			+ "Response code: " + ((byte)ResponseCode).ToString();
			// The ASCII error line is added only when the command supplied a non-empty one.
			if (!string.IsNullOrEmpty(this.ResponseAsciiError)) {
				this.exMessage += "\r\nResponse ASCII error: " + ResponseAsciiError;
			}
			this.exMessage += "\r\nMessage: " + message;
			// Copying the code into HResult lets callers that only see HResult still get the
			// packed code.
			this.HResult = this.ErrorCode;
		}

		/// <summary>
		/// Works like the form without inner, and also appends inner.ToString(), which includes its
		/// stack trace; inner must not be null.
		/// </summary>
		public TestCommandException(TestCommandResponseCode responseCode, testcommandclass testCommand, String message, System.Diagnostics.TraceEventType exceptionPriorityLevel, System.Exception inner) : base("", inner) {
			this.TestCommand = testCommand;
			this.ResponseCode = responseCode;
			this.ResponseAsciiError = testCommand.ResponseAsciiError;
			this.OpCodeGroup = testCommand.OpCodeGroup;
			this.OpCode = testCommand.OpCode;
			this.TestCommandName = testCommand.GetType().Name;
			this.ExceptionPriorityLevel = exceptionPriorityLevel;
			this.ErrorCode = BuildErrorCode(OpCodeGroup, OpCode, ResponseCode);
			this.exMessage = "Test command failure:\r\n\r\nDetails:\r\n"
			+ "Test command: " + this.TestCommandName + "\r\n"
			+ "Op code group: " + this.OpCodeGroup.ToString() + "\r\n"
			+ "Op code: 0x" + this.OpCode + "\r\n"
			+ "Error code: " + this.ErrorCode.ToString() + "\r\n"
			+ "Response code name: " + ResponseCode.ToString() + "\r\n"
			+ "Response code: " + ((byte)ResponseCode).ToString();
			if (!string.IsNullOrEmpty(this.ResponseAsciiError)) {
				this.exMessage += "\r\nResponse ASCII error: " + ResponseAsciiError;
			}
			exMessage += "\r\nMessage: " + message
					   + "\r\n\r\nInner exception details:\r\n" + inner.ToString();
			this.HResult = this.ErrorCode;
		}

		/// <summary>
		/// On this path ResponseCode and ResponseAsciiError are left at their defaults, and
		/// ErrorCode is the integer value of the enum, not a packed code.
		/// </summary>
		public TestCommandException(TestCommandErrorCode cmdSpecificErrorCode, testcommandclass testCommand, String message, System.Diagnostics.TraceEventType exceptionPriorityLevel) : base("") {
			this.TestCommand = testCommand;
			this.CmdSpecificErrorCode = cmdSpecificErrorCode;
			this.OpCodeGroup = testCommand.OpCodeGroup;
			this.OpCode = testCommand.OpCode;
			this.TestCommandName = testCommand.GetType().Name;
			this.ExceptionPriorityLevel = exceptionPriorityLevel;
			this.ErrorCode = (Int32)this.CmdSpecificErrorCode;
			this.exMessage = "Test command failure:\r\n\r\nDetails:\r\n"
				+ "Test command: " + this.TestCommandName + "\r\n"
				+ "Op code group: " + this.OpCodeGroup.ToString() + "\r\n"
				+ "Op code: 0x" + this.OpCode + "\r\n"
				+ "Error code: " + this.ErrorCode.ToString() + "\r\n"
				+ "Command specific error code name: " + this.CmdSpecificErrorCode.ToString() + "\r\n"
				+ "Command specific error code: " + ((int)this.CmdSpecificErrorCode).ToString() + "\r\n"
				+ "Message: " + message;
			this.HResult = this.ErrorCode;
		}

		/// <summary>
		/// The base receives no inner exception here, so InnerException stays null and the inner
		/// details survive only in Message.
		/// </summary>
		public TestCommandException(TestCommandErrorCode cmdSpecificErrorCode, testcommandclass testCommand, String message, System.Diagnostics.TraceEventType exceptionPriorityLevel, System.Exception inner) : base("") {
			this.TestCommand = testCommand;
			this.CmdSpecificErrorCode = cmdSpecificErrorCode;
			this.OpCodeGroup = testCommand.OpCodeGroup;
			this.OpCode = testCommand.OpCode;
			this.TestCommandName = testCommand.GetType().Name;
			this.ExceptionPriorityLevel = exceptionPriorityLevel;
			this.ErrorCode = (Int32)this.CmdSpecificErrorCode;
			this.exMessage = "Test command failure:\r\n\r\nDetails:\r\n"
				+ "Test command: " + this.TestCommandName + "\r\n"
				+ "Op code group: " + this.OpCodeGroup.ToString() + "\r\n"
				+ "Op code: 0x" + this.OpCode + "\r\n"
				+ "Error code: " + this.ErrorCode.ToString() + "\r\n"
				+ "Command specific error code name: " + this.CmdSpecificErrorCode.ToString() + "\r\n"
				+ "Command specific error code: " + ((int)this.CmdSpecificErrorCode).ToString() + "\r\n"
				+ "Message: " + message
				+ "\r\n\r\nInner exception details:\r\n" + inner.ToString();
			this.HResult = this.ErrorCode;
		}

		/// <summary>
		/// Joins the group as two or more uppercase hex digits, the op code text, and the response
		/// code as two hex digits, then parses the whole string as hex. Int32.Parse throws if the
		/// op code holds non-hex characters or if the string is longer than eight digits, so with a
		/// two-digit group the op code can have at most four digits.
		/// </summary>
		public static Int32 BuildErrorCode(OpCodeGroupType opCodeGroup, String opCode, TestCommandResponseCode responseCode) {
			return Int32.Parse(((int)opCodeGroup).ToString("X2") + opCode + ((byte)responseCode).ToString("X2"), System.Globalization.NumberStyles.HexNumber);
		}
	}

}
