/*
 * Builds and checks the request and response headers shared by FTM sequencer commands that go
 * through the FTM diagnostic subsystem. The constructor fixes the subsystem and the sequencer mode
 * id, and AddHeader writes them with the sub-command and payload length that derived commands set.
 * On reply, header validation runs before data parsing. It first checks the length and the echoed
 * sub-command, then decodes the two-byte sequencer error code at offset 10. It throws on a failure
 * unless IgnoreResponseErrors is set.
 */
using System;
using System.Linq;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class FtmSequencer : SubsystemDispatchCommand
    {
        protected ushort RfSubCommand { get; set; }
        protected ushort PayloadDataLength { get; set; }
        /// <summary>
        /// When true, ParseResponseData still stores ResponseErrorCode but throws for neither an
        /// unrecognized nor a nonzero error code, so the caller must inspect ResponseErrorCode
        /// itself.
        /// </summary>
        protected bool IgnoreResponseErrors;
        protected FTM_Mode_Id_Enum RfModeId;

        /// <summary>
        /// Values the sequencer reports in the response error field; Unknown is not read from the
        /// device but assigned when the received value matches none of the others.
        /// </summary>
        public enum ErrorCode : ushort
        {
            NoError = 0x0000,
            GeneralError = 0x0001,
            InvalidState = 0x0002,
            InvalidCommandQueue = 0x0003,
            CommandQueueAlreadyInitialized = 0x0004,
            CommandQueueNotInitialized = 0x0005,
            CommandQueueMaxmimumSizeExceeded = 0x0006,  
            CommandQueueNoItems = 0x0007,  
            CommandQueueInvalidSize = 0x0008,  
            CommandItemInvalid = 0x0009,  
            DiagnosticResponsePacketSizeExceeded = 0x000A,  
            CommandItemMaxSizeExceeded = 0x000B,  
            MemoryAllocation = 0x000C,  
            MemoryCopy = 0x000D,
            BadSequencerCommand = 0x000E,
            BadSequencerCommandParameter = 0x000F,
            BadSequencerState = 0x0010,
            StartTimeNotSpecified = 0x0011,
            Unknown = 0xFFFF
        }

        public ErrorCode ResponseErrorCode { get; private set; }

        public FtmSequencer() 
        {
            OpCodeGroup = OpCodeGroupType.QualcommFtmSequencer;
            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;
            RfModeId = FTM_Mode_Id_Enum.FTM_MODE_SEQUENCER;
            // The sequencer mode id serves as the subsystem command code and is also written by
            // AddHeader as its own ushort field.
            SubsystemCommandCode = (ushort)RfModeId;
        }

        protected override void AddHeader()
        {
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            // Field order here must match the response layout that validation assumes, with the
            // sub-command read back at offset 4.
            SendDataBytes.Add((ushort)RfModeId);
            SendDataBytes.Add(RfSubCommand);
            SendDataBytes.Add(PayloadDataLength);
            // The last header field is always the fixed value 12, whatever the sub-command or
            // payload.
            SendDataBytes.Add((ushort)12);
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();
            // Twelve bytes are the minimum because the sub-command is read at offsets 4–5 and the
            // error code at offsets 10–11.
            if (ReceivedDataBytes.Count < 12)
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandResponseCode.FailureDueToFormattingOfResponseData, this, "", System.Diagnostics.TraceEventType.Error);
            }
            // A reply that echoes a different sub-command is rejected before any data parsing
            // runs.
            if (ReceivedDataBytes.ToUInt16(4) != RfSubCommand)
            {
                throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandResponseCode.FailureDueToWrongSubSystemCommandCode, this, "", System.Diagnostics.TraceEventType.Error);
            }
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();
            ushort errorCode = ReceivedDataBytes.ToUInt16(10);
            // The ushort value can be passed straight to Enum.IsDefined because ErrorCode's
            // underlying type is ushort.
            if (Enum.IsDefined(typeof(ErrorCode), errorCode))
            {
                ResponseErrorCode = (ErrorCode)errorCode;
            }
            else
            {
                ResponseErrorCode = ErrorCode.Unknown;
                if (!IgnoreResponseErrors)
                {
                    throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandResponseCode.FailureDueToFTMSequencerCommandFailure, this, string.Format("FTM sequencer command failed with unrecognized response error code value of '{0}'.", errorCode), System.Diagnostics.TraceEventType.Error);
                }
            }
            // Unknown is 0xFFFF and so nonzero; with errors ignored, an unrecognized code reaches
            // here, sets nothing more and does not throw.
            if ((ushort)ResponseErrorCode != 0)
            {
                if (!IgnoreResponseErrors)
                {
                    throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandResponseCode.FailureDueToFTMSequencerCommandFailure, this, string.Format("FTM sequencer command failed with response error code of '{0}'.", ResponseErrorCode), System.Diagnostics.TraceEventType.Error);
                }
            }
        }

        [TestCommandInput]
        public override string OpCode { get { return RfSubCommand.ToString("X4"); } protected set { } }
    }
}
