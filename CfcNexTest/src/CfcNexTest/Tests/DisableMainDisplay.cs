using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Turns the main display (its backlight) off again (LEDS).
    /// </summary>
    public class DisableMainDisplay : TestCommandHelperStep
    {
        protected override testcommandclass NewCommand()
        {
            return new LEDS { LED_Type = LEDS.LED.Main_Display_Backlight, LEDSAction = LEDS.Action.Disable };
        }

        protected override int FailureCode
        {
            get { return (int)CfcNexTestErrorCodes.DisableMainDisplayFailed; }
        }

        protected override string Action
        {
            get { return "disabling the main display"; }
        }
    }
}
