/*
 * Drives a P2K test command with opcode 0083 that either reads three-axis data or switches a self
 * test on or off, chosen by MAGAction. Build encodes the request, and ParseResponseData splits the
 * reply into xAxis, yAxis and zAxis.
 */
using System;

namespace testcommandsharp
{
    #region NexTestInterfacing

    public class MAG : testcommandclass
    {
        #region Enum

        public enum Action : int
        {
            ReadData                    = 0,
            EnableDisableSelfTest       = 1,
        }

        public enum EnableDisable : int
        {
            DisableSelfTest             = 0,   
            EnableSelfTest              = 1,
        }
        #endregion

        #region TestComandInput

        [TestCommandInput]
        public MAG.Action MAGAction { get; set; }

        [TestCommandInput]
        public MAG.EnableDisable MAGEnableDisableSelfTest { get; set; }

        #endregion

        #region TestCommandOutput

        public int xAxis { get; private set; }

        public int yAxis { get; private set; }

        public int zAxis { get; private set; }

        #endregion

        public MAG()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0083";
        }

        public override int Build()
        {
            switch (MAGAction)
            {
                case Action.ReadData:
                    // ReadData sends just the action as four hex digits, "0000".
                    return Build(((int)MAGAction).ToString("X4"));
                case Action.EnableDisableSelfTest:
                    // Enabling the self test gives "0001" followed by "01"; disabling gives "0001"
                    // then "00".
                    return Build(((int)MAGAction).ToString("X4") + ((int)MAGEnableDisableSelfTest).ToString("X2"));
                default:
                    return 0;
            }
        }

        protected override void ParseResponseData(string responseData)
        {
            // The reply is read as three eight-digit hex fields at 2, 10 and 18, each passed to
            // convertSignMagintudeHexToDecimal; this runs whatever MAGAction was.
            string xaxis = GetTestCommandDataStringHex(2, 8);
            xAxis = this.convertSignMagintudeHexToDecimal(xaxis);
            string yaxis = GetTestCommandDataStringHex(10, 8);
            yAxis = this.convertSignMagintudeHexToDecimal(yaxis);
            string zaxis = GetTestCommandDataStringHex(18, 8);
            zAxis = this.convertSignMagintudeHexToDecimal(zaxis);
        }
    }

    #endregion
}
