/*
 * Reads or writes a 32-bit register on the charge IC or the wireless charge IC through a P2K
 * command with opcode 010F. The request is encoded as hex text, and the register value is decoded
 * from the reply on reads.
 */
using System;

namespace testcommandsharp
{
    public class RDWR_REG : testcommandclass
    {
        #region 枚举

        public enum Action : int
        {
            ReadAccess = 0,
            WriteAccess = 1,
        }

        public enum IC_Type : int
        {
            ChargeIC = 0,
            WirelessChargeIC = 1,
        }
        #endregion 枚举

        #region 输入属性

        [TestCommandInput]
        public Action RdwrRegAction { get; set; }

        [TestCommandInput]
        public IC_Type RdwrRegType { get; set; }

        [TestCommandInput]
        public uint RegisterAddress { get; set; }

        [TestCommandInput]
        public uint RegisterData { get; set; }
        #endregion 输入属性

        #region 输出属性
        [TestCommandOutput]
        public uint ResponseOfCommand { get; private set; }
        #endregion 输出属性

        #region 公共方法
        public RDWR_REG()
            : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "010F";
        }

        public override int Build()
        {
            switch (RdwrRegAction)
            {
                case Action.ReadAccess:
                    // The action and the IC type take two hex digits each and the address takes
                    // eight, so reading register 0x1A of the wireless charge IC builds
                    // "00010000001A".
                    return Build(((int)RdwrRegAction).ToString("X2") + ((int)RdwrRegType).ToString("X2") + RegisterAddress.ToString("X8"));
                case Action.WriteAccess:
                    // A write adds RegisterData as eight more hex digits after the address.
                    return Build(((int)RdwrRegAction).ToString("X2") + ((int)RdwrRegType).ToString("X2") + RegisterAddress.ToString("X8") + RegisterData.ToString("X8"));
                default: break;
            }

            return 0;
        }

        #endregion 公共方法

        protected override void ParseResponseData(string responseData)
        {
            switch (RdwrRegAction)
            {
                case Action.ReadAccess:
                    // The first eight hex characters of the reply are parsed as a base-16 unsigned
                    // value; any other action reports 0.
                    ResponseOfCommand = Convert.ToUInt32(GetTestCommandDataStringHex(0, 8),16);
                    break;
                default:
                    ResponseOfCommand = 0;
                    break;
            }
        }
    }
}
