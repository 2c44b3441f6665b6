/*
 * Sends one FTM control action as a single byte, so EnableFtmDaemon becomes "01"; no reply is
 * parsed.
 */
using System;
using Pritatro.DraleBex.Conversions;

namespace testcommandsharp
{
    public class TCMD_FTM : testcommandclass
    {
        [TestCommandInput]
        public ActionType Action { get; set; }

        /// <summary>
        /// Implicit values 0 to 2, stored as a byte.
        /// </summary>
        public enum ActionType : byte
        {
            EnableFtmPort,
            EnableFtmDaemon,
            DisableFtmDaemon
        }

        public TCMD_FTM()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0019";
        }

        public override int Build()
        {
            return Build(((byte)Action).ToString("X2"));
        }
    }
}
