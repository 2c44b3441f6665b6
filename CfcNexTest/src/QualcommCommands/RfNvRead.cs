/*
 * Reads one RF NV item. Build sends a zero word, the response size wanted and the item ID.
 * ParseResponseData takes the returned size, status, item ID and data bytes from fixed offsets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;

	/// <summary>
	/// A test command class.
	/// </summary>
	public class RfNvRead : RfCommand
	{
		#region Constructors

		public RfNvRead()
		{
			ItemData = new List<byte>();
			RfSubCommand = FTM_Command_ID_Type._FTM_RFNV_READ;
			// This is only the requested default; ParseResponseData overwrites it with the size
			// reported at offset 8.
			RspPktNvSize = 144;
		}

		#endregion

		#region Properties

		public ErrorCodeEnum ErrorCode { get; set; }
		public UInt16 DataSize { get; set; }
		public List<byte> ItemData { get; internal set; }
		public UInt16 RspPktNvSize { get; set; }
		public UInt16 NvItem { get; set; }
		/// <summary>
		/// The RF mode (0...n)
		/// </summary>
		protected override FTM_Mode_Id_Enum RfModeId
		{
			get
			{
				return FTM_Mode_Id_Enum.FTM_MODE_RFNV;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Build the data bytes to add to the SendData.
		/// </summary>
		public override int Build()
		{
			SendDataBytes.Add(((UInt16)0)); //Data Byte 0
			SendDataBytes.Add(this.RspPktNvSize);
			SendDataBytes.Add(this.NvItem);
			return 0;
		}

		/// <summary>
		/// Invoke the command through the receive data that was passed in.
		/// </summary>
		protected override void ParseResponseData()
		{
			this.RspPktNvSize = this.ReceivedDataBytes.ToUInt16(8);
			this.ErrorCode = (ErrorCodeEnum)this.ReceivedDataBytes.ToUInt16(10);
			// Only RFNV_READ_FAILED throws, and that exception is raised at Information level.
			if (this.ErrorCode == ErrorCodeEnum.RFNV_READ_FAILED)
			{
				throw new TestCommandException(TestCommandErrorCode.RfNvReadFailedDueToResponseErrorCodeOfReadFailed, this, "RF NV read command failed with response error code RFNV_READ_FAILED.", TraceEventType.Information); ;
			}
			else if (this.ErrorCode == ErrorCodeEnum.RFNV_INACTIVE_ITEM)
			{
				this.NvItem = this.ReceivedDataBytes.ToUInt16(12);
				this.ItemData.Clear();
				this.DataSize = 0;
			}
			else
			{
				this.NvItem = this.ReceivedDataBytes.ToUInt16(12);
				this.DataSize = this.ReceivedDataBytes.ToUInt16(14);
				this.ItemData = this.ReceivedDataBytes.GetRange(16, this.DataSize);
			}
		}

		#endregion Methods
		public enum ErrorCodeEnum : byte
		{
			RFNV_READ_SUCCESS = 0x00,
			RFNV_READ_FAILED = 0x01,
			RFNV_INACTIVE_ITEM = 0x04,
		}
	}
}
