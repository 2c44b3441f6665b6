/*
 * Holds the fields of a test command response as public mutable fields and formats most of them
 * into one pipe-separated summary line.
 */
namespace testcommandsharp
{
	using System;

	public class ResponseP2K
	{
		public TestCommandRequestResponseIndicator CommandRequestResponseIndicator;
		/// <summary>
		/// The pass/fail bit defaults to Fail and the response code to GenericFailure, so an
		/// instance left unpopulated reads as a failure.
		/// </summary>
		public TestCommandResponseFailBit TestCommandFailureBit = TestCommandResponseFailBit.Fail;
		public byte FormatVersion;
		public TestCommandResponseDataIndicator DataIndicator;
		public TestCommandResponseType Type;
		public byte SequenceTag;
		/// <summary>
		/// ToString prepends 0x to this text verbatim, so a value that already carries a prefix
		/// would print it twice.
		/// </summary>
		public String OpCode = String.Empty;
		public TestCommandResponseCode ResponseCode = TestCommandResponseCode.GenericFailure;
		public UInt32 DataLength;
		public String Header = String.Empty;
		public String Data = String.Empty;

		public override string ToString()
		{
			// Header and Data are not in the summary; SequenceTag prints as two uppercase hex
			// digits, so 10 becomes 0x0A.
			return string.Format("Req/Rsp={0} | FormatVersion={1} | PassFailBit={2} | DataIndicator={3} | RespType={4} | SeqTag=0x{5} | OpCode=0x{6} | RespCode={7} | DataLength={8}"
				,this.CommandRequestResponseIndicator.ToString()
				,this.FormatVersion.ToString()
				,this.TestCommandFailureBit.ToString()
				,this.DataIndicator.ToString()
				,this.Type.ToString()
				,this.SequenceTag.ToString("X2")
				,this.OpCode
				,this.ResponseCode.ToString()
				,this.DataLength.ToString()
				);
        }
	}
}
