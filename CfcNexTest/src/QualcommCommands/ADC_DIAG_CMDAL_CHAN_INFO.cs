using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
	/// <summary>
	/// Looks up a measurement channel by its ASCII name and returns its channel number.
	/// </summary>
	public class ADC_DIAG_CMDAL_CHAN_INFO : QualcommCommand
	{
        public string ChannelNameAscii { get; set; }

        public string ResponseData
        {
            get
            {
                return (ReceiveString);
            }
        }

		public ushort ErrorCode { get; private set; } // when the failure cause event is received, this gets one of the following
        /*
         * The failure cause is one of the following:
         * • 00 SUCCESS
         * • 01 FAIL__GENERAL
         * • 10 ARGUMENT_OR_MESSAGE_SIZE
         * • 11 COMMAND_NOT_SUPPORTED
         * */

        public ulong Channel { get; private set; }

        public ADC_DIAG_CMDAL_CHAN_INFO()
        {
            CommandCode = 75;
        }

        /// <summary>
        /// Replaces the default header with this fixed subsystem request header.
        /// </summary>
        protected override void AddHeader()
        {
            SendDataBytes.Add(0x4B);
            SendDataBytes.Add(0x4B);
            SendDataBytes.Add((ushort)0x1F);
        }

		public override int Build()
		{
            //  Need to convert ChannelNameAscii to ascii bytes and add an int16 of the total # of chars, then 1byte of padding, then the
            //  array of ascii bytes

            string channelNameHexString = ChannelNameAscii.AsciiStringToHexString() + "00";
            // The name is sent with a trailing zero byte, and the length counts it: "VBAT" gives
            // length 5.
            byte[] channelNameHexBytes = channelNameHexString.HexStringToByteArray();
            ushort channelNameHexBytesLength = (ushort)(channelNameHexString.Length / 2);

            SendDataBytes.Add(channelNameHexBytesLength);
            SendDataBytes.Add((byte)0x00);
            SendDataBytes.AddRange(channelNameHexBytes);

			return (0);
		}

        protected override void ParseResponseData()
        {
            // The first byte contains 1F EVENT_RFNV_ITEM_STATUS.  We can ignore this

            // The following 2 bytes contain the Failure Cause
            ErrorCode = ReceivedDataBytes.ToUInt16(4);
            // Channel is read before the error check, so it is set even when the call then throws.
            Channel = ReceivedDataBytes.ToUInt64(8);
            if ((int)ErrorCode != (int)0x00)
            {
                throw new TestCommandException(TestCommandErrorCode.RfNvWriteFailed, this, "Cannot Read NV because of an internal DMSS use error.  Error Code 0x01", TraceEventType.Error);
            }
        }
	}
}
