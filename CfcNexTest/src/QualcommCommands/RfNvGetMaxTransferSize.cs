/*
 * Asks the device, in RF NV mode, for the largest transfer size it accepts. Build sends only two
 * zero words. ParseResponseData reads a size field at offset 8 and the status at offset 10, and
 * stores the maximum transfer size from offset 12 only when the status is zero.
 */
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    public class RfNvGetMaxTransferSize : RfCommand
    {
        public ushort ErrorCode { get; set; }
        public ushort RspPktNvSize { get; set; }
        public ushort MaxTransferSize { get; set; }

        /// <summary>
        /// Sends this command under the RF NV mode instead of the base class's mode.
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId { get { return FTM_Mode_Id_Enum.FTM_MODE_RFNV; } }

        public RfNvGetMaxTransferSize()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_RFNV_GET_MAX_TRANSFER_SIZE;
        }

        public override int Build()
        {
            SendDataBytes.Add((ushort)0);  //not used by AMSS
            SendDataBytes.Add((ushort)0);  //not used by AMSS
            return 0;
        }

        protected override void ParseResponseData()
        {
            RspPktNvSize = ReceivedDataBytes.ToUInt16(8);
            ErrorCode = ReceivedDataBytes.ToUInt16(10);
            if (ErrorCode != 0)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.RfNvWriteFailed,
                    this,
                    "RF NV write command failed due to response error code of " + ErrorCode, TraceEventType.Error);
            }
            // Reached only when the status is zero, so MaxTransferSize keeps its old value after a
            // failure.
            MaxTransferSize = ReceivedDataBytes.ToUInt16(12);
        }
    }
}
