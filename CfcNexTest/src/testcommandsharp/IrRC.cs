/*
 * Passes caller-supplied hex data through a P2K command with opcode 0101 and fills ten outputs,
 * HPLED1 through AmbientLow, from the reply. Build and ParseResponseData both branch on
 * IrRC_Parameter, so the same value must stay set from building through parsing.
 */
namespace testcommandsharp
{
    public class IrRC : testcommandclass
    {
        #region 枚举
        public enum Parameter : int
        {
            RawCommandToIrRC = 0,
        }
        #endregion 枚举

        #region 输入属性
        [TestCommandInput]
        public Parameter IrRC_Parameter { get; set; }
        #endregion 输入属性

        #region 输入属性
        [TestCommandInput(DefaultValue = "")]
        public string Data { get; set; }
        #endregion 输入属性

        #region 输出属性
        [TestCommandOutput]
        public int HPLED1 { get; private set; }
        [TestCommandOutput]
        public int HPLED2 { get; private set; }
        [TestCommandOutput]
        public int HPLED3 { get; private set; }
        [TestCommandOutput]
        public int HPLED2and3 { get; private set; }
        [TestCommandOutput]
        public int LPLED1 { get; private set; }
        [TestCommandOutput]
        public int LPLED2 { get; private set; }
        [TestCommandOutput]
        public int LPLED3 { get; private set; }
        [TestCommandOutput]
        public int LPLED2and3 { get; private set; }
        [TestCommandOutput]
        public int AmbientHigh { get; private set; }
        [TestCommandOutput]
        public int AmbientLow { get; private set; }
        #endregion 输出属性
        #region 公共方法
        public IrRC()
            : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0101";
        }

        public override int Build()
        {
            switch (IrRC_Parameter)
            {
                case Parameter.RawCommandToIrRC:
                    // Data is added verbatim after the two-digit parameter, so it must already be
                    // hex text. Data "A1B2" gives "00A1B2", and the default empty string sends
                    // only "00".
                    return Build(((int)IrRC_Parameter).ToString("X2") + Data);
                default: break;
            }
            // A parameter outside the enum builds nothing and returns 0.
            return 0;
        }

        protected override void ParseResponseData(string responseData)
        {
            switch (IrRC_Parameter)
            {
                case Parameter.RawCommandToIrRC:
                    // The ten outputs are adjacent fields of width 2 at offsets 0, 2, … 18, read
                    // in order: the HP values, the LP values, then the two ambient values.
                    HPLED1 = GetTestCommandDataByte(0,2);
                    HPLED2 = GetTestCommandDataByte(2,2);
                    HPLED3 = GetTestCommandDataByte(4,2);
                    HPLED2and3 = GetTestCommandDataByte(6,2);
                    LPLED1 = GetTestCommandDataByte(8,2);
                    LPLED2 = GetTestCommandDataByte(10,2);
                    LPLED3 = GetTestCommandDataByte(12,2);
                    LPLED2and3 = GetTestCommandDataByte(14,2);
                    AmbientHigh = GetTestCommandDataByte(16,2);
                    AmbientLow = GetTestCommandDataByte(18,2);
                    break;
                default:
                    break;
            }
        }
        #endregion 公共方法
    }
}
