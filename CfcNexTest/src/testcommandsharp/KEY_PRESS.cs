/*
 * Presses or releases one key. The payload is the action byte followed by the keycode, and no
 * reply data is parsed.
 */
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class KEY_PRESS : testcommandclass
    {
        public KEY_PRESS()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0045";

            Keycode = 0xFF;
        }

        #region Inputs
        public Action KeyPressAction { get; set; }
        public enum Action : byte
        {
            Release = 0x00,
            Press = 0x80
        }

        public byte Keycode { get; set; }

        #endregion

        public override int Build()
        {
            // Both actions build the same shape, so Press with keycode 0x12 gives "8012". Any
            // other byte value falls through to return 0 without building.
            switch (KeyPressAction)
            {
                case Action.Release:
                    return Build(((byte)KeyPressAction).ToString("X2") + Keycode.ToString("X2"));
                case Action.Press:
                    return Build(((byte)KeyPressAction).ToString("X2") + Keycode.ToString("X2"));
            }
            return 0;
        }
    }
}
