using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Selects the battery as the phone's power source (BATT, select power source).
    /// </summary>
    public class SwitchSourceToBattery : TestCommandHelperStep
    {
        protected override testcommandclass NewCommand()
        {
            return new BATT { BattAction = BATT.Action.SelectPowerSource, BattPowerSource = BATT.PowerSource.Battery };
        }

        protected override int FailureCode
        {
            get { return (int)CfcNexTestErrorCodes.TestCommnandException; }
        }

        protected override string Action
        {
            get { return "selecting the battery as power source"; }
        }
    }
}
