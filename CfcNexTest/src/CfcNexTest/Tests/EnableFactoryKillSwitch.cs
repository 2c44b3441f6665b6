using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Enables the factory kill switch: the battery FET is opened, so that on the factory cable the battery is cut off again (BATT, BATT FET).
    /// </summary>
    public class EnableFactoryKillSwitch : TestCommandHelperStep
    {
        protected override testcommandclass NewCommand()
        {
            return new BATT { BattAction = BATT.Action.EnableDisable_BATT_FET, BattFETAction = BATT.BATT_FET_ACTION.Disable };
        }

        protected override int FailureCode
        {
            get { return (int)CfcNexTestErrorCodes.EnableFactoryKillSwitchFailed; }
        }

        protected override string Action
        {
            get { return "enabling the factory kill switch"; }
        }
    }
}
