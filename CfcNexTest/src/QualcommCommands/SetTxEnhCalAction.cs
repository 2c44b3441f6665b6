/*
 * Sends a one-byte TX enhanced calibration action and checks the status word in the reply. The
 * constructor sets the action to 0xFF so that Build refuses to run until a caller sets 0 or 1.
 * ParseResponseData reads the status at offset 6, raises a dedicated error for value 1 and a
 * generic one for any other nonzero value.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class SetTxEnhCalAction : RfCommand
    {
        public byte CalibrationAction { get; set; }
        public ushort ResponseErrorCode { get; set; }

        public SetTxEnhCalAction()
        {
            // 0xFF means not set yet; Build rejects any value above 1.
            CalibrationAction = 0xFF;
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_ENH_CAL_ACTION;
        }

        public override int Build()
        {
            if (CalibrationAction > 1)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.UnrecognizedStatusErrorCode,
                    this,
                    "CalibrationAction must be set before calling FTM_SET_TX_ENH_CAL_ACTION", TraceEventType.Error);
            }
            // The payload is this single byte, with none of the leading zero words the other
            // commands send.
            SendDataBytes.Add(CalibrationAction);
            return 0;
        }

        protected override void ParseResponseData()
        {
            // The status sits at offset 6 here, not at offset 10 as in the calibration data loads.
            ResponseErrorCode = ReceivedDataBytes.ToUInt16(6);
            if (ResponseErrorCode == 1)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.FirstSweepDataIsMissingBeforeEnablingApt,
                    this,
                    "Preliminary sweep must be run first before enabling APT", TraceEventType.Error);
            }
            else if (ResponseErrorCode != 0x0000)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.UnrecognizedStatusErrorCode,
                    this,
                    "TxRxFreqCalSweepCal response failed with unrecognized error code of " + ResponseErrorCode.ToString(), TraceEventType.Error);
            }
        }
    }
}
