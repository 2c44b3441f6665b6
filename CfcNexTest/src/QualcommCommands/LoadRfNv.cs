using System;
using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;
	/// <summary>
	/// A test command class.
	/// </summary>
	public class LoadRfNv : RfCommand
	{
		#region Constructors

		public LoadRfNv()
		{
			RfSubCommand = FTM_Command_ID_Type._FTM_LOAD_RF_NV;
		}

		#endregion

		#region Properties
		public ErrorCodeEnum ErrorCode { get; set; }

		/// <summary>
		/// The RF mode (0...n)
		/// </summary>
		protected override FTM_Mode_Id_Enum RfModeId
		{
			get
			{
				// This command always uses the RF common mode, whatever the current path.
				return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Build the data bytes to add to the SendData.
		/// </summary>
		public override int Build()
		{
			SendDataBytes.Add(((UInt16)0));
			// Sends a zero word followed by the constant 12.
			SendDataBytes.Add(((UInt16)12));

			return 0;
		}

		/// <summary>
		/// Invoke the command through the receive data that was passed in.
		/// </summary>
		protected override void ParseResponseData()
		{
			// The status is the single byte at offset 6.
			ErrorCode = (ErrorCodeEnum)ReceivedDataBytes[6];
		}

		#endregion Methods

		public enum ErrorCodeEnum : byte
		{
			RFNV_READ_SUCCESS = 0x00,
			RFNV_READ_FAILED = 0x01,
			RFNV_INACTIVE_ITEM = 0x04
		}
	}
}
