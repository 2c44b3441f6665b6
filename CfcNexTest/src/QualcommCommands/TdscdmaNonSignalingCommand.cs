/*
 * TDSCDMA BER non-signaling commands sent through the FTM subsystem. The base class writes its own
 * header, made of command code, subsystem id, the TDSCDMA BER mode id, a per-command sub-command
 * id and a zero 32-bit field. Replies are checked in two stages. Header validation requires 12
 * bytes, a response id of 4098 and an echoed sub-command id. Data parsing then requires a zero
 * status at offset 10. The subclasses differ only in the CommandId their constructor picks, plus a
 * channel payload for cell acquisition.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
    public class TdscdmaNonSignalingCommand : SubsystemDispatchCommand
    {
        /// <summary>
        /// Set by each subclass constructor. It is written into the header, compared against the
        /// reply, and used to form OpCode.
        /// </summary>
        protected FTM_TDSCDMA_BER__SubCmd_Id_Enum CommandId { get; set; }
        protected FTM_Mode_Id_Enum RfModeId { get; set; }
        public UInt16 ResponseId { get; private set; }
        public FTM_TDSCDMA_BER__SubCmd_Id_Enum ResponseCommandId { get; private set; }
        public UInt16 ResponseSubCommandId { get; private set; }
        public UInt16 Status { get; protected set; }

        public TdscdmaNonSignalingCommand()
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmTdscdmaNonSig;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_ID_TDSCDMA_BER;
            // The mode id is stored here as well, but the AddHeader override below writes RfModeId
            // directly instead of SubsystemCommandCode.
            SubsystemCommandCode = (UInt16)RfModeId;
        }

        /// <summary>
        /// Replaces the base header entirely: command code, subsystem id, mode id, sub-command id,
        /// then a UInt32 zero.
        /// </summary>
        protected override void AddHeader()
        {
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            
            SendDataBytes.Add((UInt16)RfModeId);
            SendDataBytes.Add((UInt16)CommandId);
            SendDataBytes.Add((UInt32)0);
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            // Twelve bytes cover every fixed read made here and in ParseResponseData, the last
            // being the UInt16 status at offset 10.
            if (ReceivedDataBytes.Count < 12)
            {
                throw new TestCommandException(TestCommandResponseCode.DataSizeMismatch, this);
            }                

            ResponseId = ReceivedDataBytes.ToUInt16(4);
            UInt16 responseCommandId = ReceivedDataBytes.ToUInt16(6);
            // A value outside the enum is not assigned, so ResponseCommandId keeps its previous
            // value (the default on first use). The mismatch check below then compares against
            // that value.
            if (Enum.IsDefined(typeof(FTM_TDSCDMA_BER__SubCmd_Id_Enum), responseCommandId))
            {
                ResponseCommandId = (FTM_TDSCDMA_BER__SubCmd_Id_Enum)responseCommandId;
            }
            ResponseSubCommandId = ReceivedDataBytes.ToUInt16(8);

            // The response id read at offset 4 must be exactly 4098, or the reply is rejected as
            // an RF mode mismatch.
            if (ResponseId != 4098)
            {
                throw new TestCommandException(TestCommandResponseCode.ReceivedResponseRfModeIdMismatch, this);
            }

            if (ResponseCommandId != CommandId)
            {
                throw new TestCommandException(TestCommandResponseCode.ReceivedResponseAndSendCmdIdMismatch, this);
            }
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Status is stored before the check, so after a failure it still holds the non-zero
            // value that was returned.
            Status = ReceivedDataBytes.ToUInt16(10);
            if (Status != 0)
            {
                throw new TestCommandException(TestCommandResponseCode.ReceivedResponseReturnStatusIsNotZero, this);
            }
        }

        /// <summary>
        /// OpCode string property is required for Uhs, but it doesn't have to
        /// be one specified by host's command, therefore this property
        /// can be chosen to return the sequence id string.
        /// </summary>
        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // Formats the sub-command id as four hex digits. The setter ignores any value.
                return ((UInt16)CommandId).ToString("X4");
            }
            protected set
            {
            }
        }
    }

    /// <summary>
    /// FTM TDSCDMA BER start mode.
    /// </summary>
    public class TdscdmaNonSignalingStart : TdscdmaNonSignalingCommand
    {
        public TdscdmaNonSignalingStart()
        {
            // Each subclass only selects the sub-command and uses the shared header and
            // validation.
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_START_MODE_REQ;
        }
    }


    /// <summary>
    /// FTM TDSCDMA BER stop mode.
    /// </summary>
    public class TdscdmaNonSignalingStop : TdscdmaNonSignalingCommand
    {
        public TdscdmaNonSignalingStop()
        {
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_STOP_MODE_REQ;
        }
    }

    public class TdscdmaNonSignalingDropAllRequests : TdscdmaNonSignalingCommand
    {
        public TdscdmaNonSignalingDropAllRequests()
        {
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_DROP_ALL_REQ;
        }
    }

    public class TdscdmaNonSignalingAcquireCell : TdscdmaNonSignalingCommand
    {
        /// <summary>
        /// Actual type is FTM_TDSCDMA_ChanType, and uint16_T is the underlying type
        /// </summary>
        public UInt16 DownlinkChannel { get; set; }

        public TdscdmaNonSignalingAcquireCell()
        {
            CommandId = FTM_TDSCDMA_BER__SubCmd_Id_Enum._FTM_TDSCDMA_ACQUIRE_REQ;
        }

        /// <summary>
        /// Appends the downlink channel as a UInt16 after the header. This is the only subclass
        /// here that adds a payload.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add(DownlinkChannel);
            return 0;
        }
    }
}
