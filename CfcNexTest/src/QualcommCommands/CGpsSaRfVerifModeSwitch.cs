/*
 * Switches the GPS subsystem into or out of a verify mode, chosen by a one-byte flag, and throws
 * when the device reports failure.
 */
using Pritatro.DraleBex.Conversions;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    public class CGpsSaRfVerifModeSwitch : GpsCommand
    {
        [TestCommandInput]
        public flags flag
        { get; set; }
        public enum flags : byte
        {
            Enter_SA_RF_Verify_Mode = 0,
            Exit_SA_RF_Verify_Mode = 1,
        }

        [TestCommandOutput]
        public SuccessFail successFail { get; set; }

        public CGpsSaRfVerifModeSwitch()
        {
            SubsystemCommandCode = 101;
            GpsCmdCode = gps_cmd_code_enum_type._GPS_CMD_CODE_GPS_SA_RF_VERIF_MODE_SWITCH;
        }

        public override int Build()
        {
            // The flag goes out as one byte: 0 to enter, 1 to exit.
            SendDataBytes.Add((byte)(flag));
            return (int)TestCommandErrorCode.NoError;
        }

        protected override void ParseResponseData()
        {
            successFail = (SuccessFail)ReceivedDataBytes.ToUInt16(5);
            // Only 1 throws. Any other value read at offset 5 is accepted, even one the enum does
            // not name.
            if (successFail == SuccessFail.fail)
            {
                throw new TestCommandException(TestCommandErrorCode.GPSCommandReturnedFailure, this, "GPS_CMD_CODE_GPS_SA_RF_VERIF_MODE_SWITCH command returned failure", TraceEventType.Error);
            }
        }


    }
}
