using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Turns the main display backlight on (LEDS), which draws current from the power source.
    /// </summary>
    public class TurnOnDisplayBacklight : TestCommandHelperStep
    {
        protected override testcommandclass NewCommand()
        {
            return new LEDS { LED_Type = LEDS.LED.Main_Display_Backlight, LEDSAction = LEDS.Action.Enable };
        }

        protected override int FailureCode
        {
            get { return (int)CfcNexTestErrorCodes.TurnOnDisplayBacklightFailed; }
        }

        protected override string Action
        {
            get { return "turning on the display backlight"; }
        }
    }
}
