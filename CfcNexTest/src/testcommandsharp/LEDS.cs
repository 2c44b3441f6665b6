/*
 * Drives one LED. The payload is the LED selector byte and the action byte, with a colour byte
 * added only when a colour combination is requested. The attributes default the inputs to
 * Camera_flash, Enable and Blue, and there is no response parsing.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class LEDS : testcommandclass
    {
        #region Inputs

        [TestCommandInput(DefaultValue = LED.Camera_flash)]
        public LED LED_Type { get; set; }

        /// <summary>
        /// Selector values are sent as they stand and have gaps, so each entry keeps its explicit
        /// number.
        /// </summary>
        public enum LED
        {
            Keypad_Backlight = 0x00,
            Main_Display_Backlight = 0x01,
            CLI_Display_Backlight = 0x02,
            Camera_flash = 0x07,
            Privacy = 0x08,
            Sign_of_Life = 0x09,
            Keypad_Region_I = 0x0A,
            Keypad_Region_II = 0x0B,
            Keypad_Region_III = 0x0C,
            Camera_Secondary_LED = 0x17,
            General_Purpose_Single_Color_LED_1 = 0x20,
            General_Purpose_Single_Color_LED_2 = 0x21,
            General_Purpose_Single_Color_LED_3 = 0x22,
            General_Purpose_Single_Color_LED_4 = 0x23,
            General_Purpose_Single_Color_LED_5 = 0x24,
            General_Purpose_Single_Color_LED_6 = 0x25,
            General_Purpose_Single_Color_LED_7 = 0x26,
            General_Purpose_Tricolor_LED_1 = 0x27,
            General_Purpose_Tricolor_LED_2 = 0x28,
            General_Purpose_Tricolor_LED_3 = 0x29
        }

        [TestCommandInput(DefaultValue = Action.Enable)]
        public Action LEDSAction { get; set; }

        public enum Action
        {
            Disable = 0x00,
            Enable = 0x01,
            Enable_Color_Combination = 0x07,
            Enable_Camera_Torch_mode = 0x08
        }

        [TestCommandInput(DefaultValue = Color_Combination.Blue)]
        public Color_Combination LEDSColor_Combination { get; set; }

        /// <summary>
        /// The values work as bit flags: Red is 1, Green is 2 and Blue is 4, and each mixed entry
        /// is their sum, so Red_And_Blue is 1 + 4 = 5.
        /// </summary>
        public enum Color_Combination
        {
            Red = 0x01,
            Green = 0x02,
            Red_And_Green = 0x03,
            Blue = 0x04,
            Red_And_Blue = 0x05,
            Green_And_Blue = 0x06,
            Red_And_Green_And_Blue = 0x07
        }

        #endregion

        public LEDS()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "003E";
        }

        public override int Build()
        {
            switch (LEDSAction)
            {
                case Action.Enable_Color_Combination:
                    // For example, General_Purpose_Tricolor_LED_1 with Red_And_Green gives "27" +
                    // "07" + "03" = "270703".
                    return Build(((int)LED_Type).ToString("X2") + ((int)LEDSAction).ToString("X2") + ((int)LEDSColor_Combination).ToString("X2"));
                default:
                    // Every other action ignores LEDSColor_Combination, so Main_Display_Backlight
                    // with Disable gives "0100".
                    return Build(((int)LED_Type).ToString("X2") + ((int)LEDSAction).ToString("X2"));
            }
        }
    }
}
