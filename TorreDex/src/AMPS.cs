using testcommandsharp;

namespace TorreDex
{
    /// <summary>
    /// AMPS (analog mode) test command, sent by TestCommand.AmpsLoopBack: one parameter byte selects
    /// the AMPS test. No file here names its opcode; "0003" is this project's choice, free among the
    /// opcodes of testcommandsharp.
    /// </summary>
    public class AMPS : testcommandclass
    {
        public enum Parameter : int
        {
            LOOP_BACK = 0,
        }

        [TestCommandInput]
        public Parameter AMPS_Parameter { get; set; }

        public AMPS()
            : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0003";
        }

        public override int Build()
        {
            return Build(((int)AMPS_Parameter).ToString("X2"));
        }
    }

    /// <summary>
    /// Application parameters of the test commands: the WLAN channels a scan covers, by channel number.
    /// </summary>
    public static class AppParams
    {
        public enum ChannelFrequencyType : byte
        {
            WLAN_6 = 6,
        }
    }
}
