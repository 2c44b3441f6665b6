/*
 * Base for GSM non-signaling FTM commands. It picks the RF mode from the shared receive path and
 * writes a header of command code, subsystem, RF mode, command ID and a zero 32-bit field. Each
 * reply has its response ID, command ID, sub-command ID and status read at offsets 4, 6, 8 and 10.
 * A short reply, an unexpected response ID, a command ID mismatch or a nonzero status throws. A
 * stop-GSM-mode request whose response ID equals its command ID skips the ID and status checks.
 * Derived commands set CommandId and append any payload in Build.
 */
using Pritatro.NexTestEquipment.TestSet;
using PnPDeviceManagement;
using System;
using System.Diagnostics;
using System.Linq;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public class GsmNonSignalingCommand : SubsystemDispatchCommand
    {

        // Inputs...
        protected FTM_GSM_BER_SubCmd_Id_Enum CommandId { get; set; }               // For column header, ControlCodeHi & ControlCodeLo.
        protected FTM_Mode_Id_Enum RfModeId { get; set; }
        /// <summary>
        /// Static, so all instances share it, and each constructor resets it to Main.
        /// </summary>
        protected static RxPath CurrentRxPath { get; set; }

        // Outputs...
        public ushort ResponseId { get; private set; }               // Response ID is different per sub-command, but for most of the commands the response ID is 4096 + x of command request.
        public FTM_GSM_BER_SubCmd_Id_Enum ResponseCommandId { get; private set; }
        public ushort ResponseSubCommandId { get; private set; }
        public ushort Status { get; private set; }              // Some commands may not have a status field depends on the command response.


        public GsmNonSignalingCommand()
        {
            // This param list supports FTM_MODE_GSM_BER (Primary receive)
            CurrentRxPath = RxPath.Main;

            OpCodeGroup = OpCodeGroupType.QualcommFtmGsmNonSig;

            SubsystemId = DiagPkt_Subsys_cmd_enum_type._DIAG_SUBSYS_FTM;

            // The path was just set to Main, so a new instance gets FTM_MODE_GSM_BER.
            // SimultaneousVoice would select the BER C2 mode.
            if (CurrentRxPath == RxPath.Main)
            {
                RfModeId = FTM_Mode_Id_Enum.FTM_MODE_GSM_BER;
            }
            else if (CurrentRxPath == RxPath.SimultaneousVoice)
            {
                RfModeId = FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_BER_C2;
            }

            // The RF mode ID doubles as the subsystem command code.
            SubsystemCommandCode = (ushort)RfModeId;
        }


        // Overloded version because GsmNonSignalingCommands need to have the controlCodeHi, ControlCodeLo and Reserved3 fields added.
        protected override void AddHeader()
        {
            SendDataBytes.Add(CommandCode);
            SendDataBytes.Add((byte)SubsystemId);
            // The RF mode and command ID are two-byte fields, followed by a four-byte zero.
            SendDataBytes.Add((ushort)RfModeId);
            SendDataBytes.Add((ushort)CommandId);
            SendDataBytes.Add((uint)0);
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            // Offsets 4 to 11 hold four 16-bit fields, so fewer than 12 bytes throws before any of
            // them is read.
            if (ReceivedDataBytes.Count < 12)
            {
                TestCommandException testCommandException = new TestCommandException(
                    TestCommandResponseCode.SubsystemResponseFieldTooShort, this, "", TraceEventType.Error);
                throw testCommandException;
            }

            ResponseId = ReceivedDataBytes.ToUInt16(4);

            // If the expected CommandId is defined in the FTM_GSM_BER_SubCmd_Id_Enum enumerated list, then assign this
            // the command sub-command ID enumerated command.
            var tempCommandId = ReceivedDataBytes.ToUInt16(6);
            // An undefined value leaves ResponseCommandId at its earlier value (the enum's zero on
            // a new instance). The mismatch check below then compares against that value.
            if (Enum.IsDefined(typeof(FTM_GSM_BER_SubCmd_Id_Enum), tempCommandId))
            {
                ResponseCommandId = (FTM_GSM_BER_SubCmd_Id_Enum)tempCommandId;
            }

            ResponseSubCommandId = ReceivedDataBytes.ToUInt16(8);

            // Stop GSM mode command doesn't follow the below rule since it doesn't return response.
            // So it's specially excluded from this rule.
            if (CommandId == FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_STOP_GSM_MODE_REQ && (uint)CommandId == ResponseId)
            {
                // Do nothing.
            }
            else
            {
                // A reply command ID below 0x0100 must come with response ID 0x1001, and a higher
                // one with 0x1004. For example, ID 0x0005 with 0x1004 throws
                // SubsystemResponseIdMismatch.
                if ((uint)ResponseCommandId < 0x0100)
                {
                    if (ResponseId != 0x1001)
                    {
                        TestCommandException testCommandException = new TestCommandException(
                            TestCommandResponseCode.SubsystemResponseIdMismatch, this, "", TraceEventType.Error);
                        throw testCommandException;
                    }
                }
                else
                {
                    // This branch reports SubsystemResponseIdInvalid rather than a mismatch.
                    if (ResponseId != 0x1004)
                    {
                        TestCommandException testCommandException = new TestCommandException(
                            TestCommandResponseCode.SubsystemResponseIdInvalid, this, "", TraceEventType.Error);
                        throw testCommandException;
                    }
                }

                // Even with a valid response ID, the reply must echo the command ID that was sent.
                if (ResponseCommandId != CommandId)
                {
                    TestCommandException testCommandException = new TestCommandException(
                        TestCommandResponseCode.SubsystemResponseCommandIdMismatch, this, "", TraceEventType.Error);
                    throw testCommandException;
                }
            }
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // Same exemption as in header validation: a stop request answered with its own ID as
            // the response ID gets no status check.
            if (CommandId == FTM_GSM_BER_SubCmd_Id_Enum._FTM_GSM_STOP_GSM_MODE_REQ && (uint)CommandId == ResponseId)
            {
                // Do nothing.
            }
            else
            {
                // Status sits at offset 10. Any nonzero value throws
                // SubsystemResponseStatusInvalid, so parsing completes only on zero.
                Status = ReceivedDataBytes.ToUInt16(10);
                if (Status != 0)
                {
                    TestCommandException testCommandException = new TestCommandException(
                        TestCommandResponseCode.SubsystemResponseStatusInvalid, this, "", TraceEventType.Error);
                    throw testCommandException;
                }
            }
        }


        /// <summary>
        /// Maps the four supported GSM bands to their BER band class. Any other band throws
        /// InvalidRfBandClassEnum at Critical level, naming the band and the command type.
        /// </summary>
        protected FTM_GSM_BER_Band_Enum ConvertRfBandToRfBandClass(RfBand band)
        {
            FTM_GSM_BER_Band_Enum rfBandClass;
            if (band == RfBand.GSM_850)
            {
                rfBandClass = FTM_GSM_BER_Band_Enum.FTM_GSM_BER_CELL_850;
            }
            else if (band == RfBand.GSM_900)
            {
                rfBandClass = FTM_GSM_BER_Band_Enum.FTM_GSM_BER_EGSM_900;
            }
            else if (band == RfBand.GSM_1800)
            {
                rfBandClass = FTM_GSM_BER_Band_Enum.FTM_GSM_BER_DCS_1800;
            }
            else if (band == RfBand.GSM_1900)
            {
                rfBandClass = FTM_GSM_BER_Band_Enum.FTM_GSM_BER_PCS_1900;
            }
            else
            {
                TestCommandException testCommandException = new TestCommandException(
                    TestCommandResponseCode.InvalidRfBandClassEnum, this, "RF band '" + band + "' does not have an associated RF band class enum value in order to perform " + this.GetType().Name, TraceEventType.Critical);
                throw testCommandException;
            }

            return rfBandClass;
        }


        [TestCommandInput]
        public override string OpCode
        {
            get
            {
                // The full 16-bit command ID is shown, unlike the byte-wide opcodes of the GPS and
                // event log bases.
                return ((ushort)CommandId).ToString("X4");
            }
            protected set
            {
            }
        }
    }
}
