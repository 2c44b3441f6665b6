/*
 * Writes one RF NV item. Build sends a zero word, the response size, the item ID, a 16-bit byte
 * count and then the ItemData bytes. ParseResponseData checks the returned status and that the
 * echoed item ID matches the one sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
	using Pritatro.DraleBex.Conversions;

	/// <summary>
	/// A test command class.
	/// </summary>
	public class RfNvWrite : RfCommand
	{
		#region Constructors

		public RfNvWrite()
		{
			ItemData = new List<byte>();
			RfSubCommand = FTM_Command_ID_Type._FTM_RFNV_WRITE;
			// This default is sent in the request and is overwritten by the value read back at
			// offset 8.
			RspPktNvSize = 14;
		}

		#endregion

		#region Properties

		public List<byte> ItemData { get; internal set; }
		public ErrorCodeEnum ErrorCode { get; set; }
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
			SendDataBytes.Add(((UInt16)0));
			SendDataBytes.Add(this.RspPktNvSize);
			SendDataBytes.Add(this.NvItem);
			// The count is added before the empty check below, so an empty ItemData throws after
			// the header words are already in SendDataBytes.
			SendDataBytes.Add((UInt16)this.ItemData.Count());
			if (this.ItemData.Count > 0)
			{
				SendDataBytes.AddRange(this.ItemData);
			}
			else
			{
				throw new TestCommandException(TestCommandErrorCode.WriteNVHasNoDataToWrite, this, "The .ItemData parameter did not have any data to write, and will therefore error out.", TraceEventType.Error);
			}
			return 0;
		}

		/// <summary>
		/// Invoke the command through the receive data that was passed in.
		/// </summary>
		protected override void ParseResponseData()
		{
			this.RspPktNvSize = this.ReceivedDataBytes.ToUInt16(8);
			this.ErrorCode = (ErrorCodeEnum)this.ReceivedDataBytes.ToUInt16(10);
			// Only RFNV_WRITE_FAILED throws here; any other status value goes on to the item ID
			// check.
			if (this.ErrorCode == ErrorCodeEnum.RFNV_WRITE_FAILED)
			{
				throw new TestCommandException(TestCommandErrorCode.RfNvWriteFailed, this, "RF NV write command failed due to response error code of RFNV_WRITE_FAILED.", TraceEventType.Error);
			}
			// The item ID at offset 12 must equal the NvItem that was sent, or the response is
			// rejected. On a match, the assignment leaves NvItem unchanged.
			if (this.ReceivedDataBytes.ToUInt16(12) != this.NvItem)
			{
				throw new TestCommandException(TestCommandErrorCode.NVItemMismatchOnResponse, this, "NV Item in response does not match NV Item sent to phone", TraceEventType.Error);
			}
			else
			{
				this.NvItem = this.ReceivedDataBytes.ToUInt16(12);
			}

		}

		#endregion Methods
		public enum ErrorCodeEnum : byte
		{
			RFNV_WRITE_SUCCESS = 0x02,
			RFNV_WRITE_FAILED = 0x03,
		}
	}
}
