/*
 * Sends a list of keycodes in one request and reports whether the device accepted it. Each byte in
 * Keycodes becomes two hex digits of the payload. The reply's first byte is read as a KeyStatus,
 * and a second byte is read only on rejection.
 */
using System.Collections.Generic;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class KEYS : testcommandclass
    {
        #region Constructor

        public KEYS()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0013";
        }
        #endregion

        #region Inputs
        [TestCommandInput]
        public List<byte> Keycodes { get; set; } = new List<byte>();
        #endregion

        #region Outputs
        [TestCommandOutput]
        public KeyStatus Status { get; private set; }
        /// <summary>
        /// Only meaningful if key pressing request was rejected.
        /// </summary>
        [TestCommandOutput]
        public byte InvalidKeycode { get; private set; }

        public enum KeyStatus : byte
        {
            Success = 0x00,
            InvalidKeycode,
            EmptyKeycodeList,
            TooManyKeycodes
        }
        #endregion

        public override int Build()
        {
            // For example, [0x05, 0x1A] gives "051A", and an empty list gives an empty payload.
            return Build(string.Concat(Keycodes.ConvertAll(x => x.ToString("X2"))));
        }

        protected override void ParseResponseData(string responseData)
        {
            Status = (KeyStatus)GetTestCommandDataByte(0, 1);
            if (Status != KeyStatus.Success)
            {
                // On success InvalidKeycode is not written, so it keeps any value from an earlier
                // parse.
                InvalidKeycode = (byte)GetTestCommandDataByte(1, 1);
            }
        }
    }
}
