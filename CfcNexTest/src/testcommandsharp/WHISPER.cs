/*
 * Builds the payload for the operation-mode command from an action value and a mode value.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    #region NexTestInterfacing

    /// <summary>
    /// Command 008D. The payload is the action and the mode, each as 4 hex digits. For example,
    /// setting AudioMode gives "00030003".
    /// </summary>
    public class WHISPER : testcommandclass
    {
        #region Enum - Action

        public enum Action : int
        {
            SetWhisperOperationMode = 0x0003
        }

        #endregion

        #region Enum - Mode

        public enum Mode : int
        {
            NormalMode = 0x0000,
            UsbMode = 0x0001,
            UartMode = 0x0002,
            AudioMode = 0x0003
        }
        #endregion

        #region Properties 

        public WHISPER.Action WhisperAction { get; set; }
        public WHISPER.Mode WhisperMode { get; set; }

        #endregion

        public WHISPER()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "008D";
        }

        public override int Build()
        {
            // Unset properties give "00000000". Action has no zero member, but the cast still
            // formats 0, and any int cast to Mode is sent as it is.
            return Build(((int)WhisperAction).ToString("X4") + ((int)WhisperMode).ToString("X4"));
        }
    }
    #endregion
}
