using System;
using testcommandsharp; // Test Command Library namespace.
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    // FTM_WCDMA_BER subsystem-dispatched command packet with 4 additional bytes in payload (8 bytes overhead).
    /// <summary>
    /// A command base class that defines the minimum required command header and validation for the FTM_WCDMA mode and FTM_WCDMA_BER subsystem.
    /// </summary>
    public class WcdmaNonSignalingCommand : SubsystemDispatchCommand
    {
        /// <summary>
        /// Gets or sets the command ID.
        /// </summary>
        protected FTM_WCDMA_BER__SubCmd_Id_Enum CommandId { get; set; }
        /// <summary>
        /// Gets or sets the command type (FTM, Cal, GSM, WCDMA, etc).
        /// </summary>
        protected FTM_Mode_Id_Enum RfModeId { get; set; }
        /// <summary>
        /// Gets the response command ID.
        /// </summary>
        public ushort ResponseId { get; private set; }
        /// <summary>
        /// Gets the response command ID.
        /// </summary>
        public FTM_WCDMA_BER__SubCmd_Id_Enum ResponseCommandId { get; private set; }
        /// <summary>
        /// Gets the response subcommand ID.
        /// </summary>
        public ushort ResponseSubCommandId { get; private set; }
        /// <summary>
        /// Gets the request status.
        /// </summary>
        public ushort Status { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the WcdmaNonSignalingCommand class.
        /// </summary>
        public WcdmaNonSignalingCommand()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmWcdmaNonSig;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_WCDMA_BER;
            // The subsystem command code is taken from the RF mode ID, so both header fields carry
            // the same value.
            SubsystemCommandCode = (ushort)RfModeId;
        }

        /// <summary>
        /// Adds the WcdmaNonSignaling specific packet header after the subsystem header.
        /// </summary>
        protected override void AddHeader()
        {
            // Header layout: command code, subsystem ID, RF mode, sub-command ID, then four zero
            // bytes; every subclass payload starts after these.
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            SendDataBytes.Add((ushort)RfModeId);
            SendDataBytes.Add((ushort)CommandId);
            // The 0U literal is a uint, so this adds four zero bytes.
            SendDataBytes.Add(0U); // last 4 bytes (0-3)
        }

        /// <summary>
        /// Validates the subsystem-dispatched portion of the response packet.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate(); // will parse ResponseCode and ResponseStatusOrDelayTime as well as validate minimum length of 12 and valid response code

            // Bytes 4 to 11 are read below, so anything shorter than 12 bytes cannot be parsed.
            if (ReceivedDataBytes.Count < 12)
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseMalformed, this, "", System.Diagnostics.TraceEventType.Error);
            }

            ResponseId = ReceivedDataBytes.ToUInt16(4);
            ushort rawResponseCommandId = ReceivedDataBytes.ToUInt16(6);
            // Unknown command IDs leave ResponseCommandId at its previous value, which then fails
            // the match with CommandId below.
            if (Enum.IsDefined(typeof(FTM_WCDMA_BER__SubCmd_Id_Enum), rawResponseCommandId))
            {
                ResponseCommandId = (FTM_WCDMA_BER__SubCmd_Id_Enum)rawResponseCommandId;
            }
            ResponseSubCommandId = ReceivedDataBytes.ToUInt16(8);

            // The response mode word must equal 4098, otherwise the response is rejected before
            // its command ID is compared.
            if (ResponseId != 4098)
            {
                throw new TestCommandException(TestCommandResponseCode.WcdmaNonsignalingResponseIdMismatch, this, "", System.Diagnostics.TraceEventType.Error);
            }

            if (ResponseCommandId != CommandId)
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseWrongCommand, this, "", System.Diagnostics.TraceEventType.Error);
            }
        }

        /// <summary>
        /// Validates the WcdmaNonSignalingCommand specific payload portion of the response packet.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();
            // Status is at bytes 10-11; any nonzero value is reported as a rejected parameter.
            Status = ReceivedDataBytes.ToUInt16(10);
            if (Status != 0)
            {
                throw new TestCommandException(TestCommandResponseCode.CommandRejectedInvalidParameter, this, "", System.Diagnostics.TraceEventType.Error);
            }
        }

        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // The op code is the sub-command ID as four hex digits, so 7 becomes "0007".
                return ((ushort)CommandId).ToString("X4");
            }
            protected set { }
        }
    }
}
