using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Selects the factory cable (accessory) as the phone's power source again (BATT, select power source).
    /// </summary>
    public class SwitchSourceToAccessory : TestCommandHelperStep
    {
        protected override testcommandclass NewCommand()
        {
            return new BATT { BattAction = BATT.Action.SelectPowerSource, BattPowerSource = BATT.PowerSource.FactoryCable };
        }

        protected override int FailureCode
        {
            get { return (int)CfcNexTestErrorCodes.TestCommnandException; }
        }

        protected override string Action
        {
            get { return "selecting the factory cable as power source"; }
        }
    }
}
