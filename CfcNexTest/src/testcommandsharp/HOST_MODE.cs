/*
 * Sends a P2K host-mode command with opcode 0018 whose payload is the single action byte, and
 * reads back an orientation byte when GetUSBCOrientation is requested.
 */
using System;

namespace testcommandsharp
{
    public class HOST_MODE : testcommandclass
    {
        #region 枚举
        public enum ActionType : byte
        {
            EnableHostMode = 0x00,
            DisableHostMode = 0x01,
            EnableVCONN = 0x02,
            DisableVCONN = 0x03,
            EnableAudioMode = 0x04,
            DisableAudioMode = 0x05,
            GetUSBCOrientation = 0x06
        };

        #endregion 枚举

        #region 输入属性
        [TestCommandInput]
        public ActionType HostModeAction { get; set; }

        #endregion 输入属性

        #region 输出属性

        [TestCommandOutput]
        public byte Orientation { get; private set; }

        #endregion 输出属性

        #region 公共方法
        public HOST_MODE() : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0018";
            Orientation = 0;
        }
        /// <summary>
        /// 编译
        /// </summary>
        /// <returns>返回错误码</returns>
        public override int Build()
        {
            // The action becomes two hex digits, so GetUSBCOrientation sends "06".
            return Build(((byte)HostModeAction).ToString("X2"));
        }

        /// <summary>
        ///回复解析
        /// </summary>
        /// <param name="responseData">回复的数据体</param>
        protected override void ParseResponseData(string responseData)
        {
            // Other actions leave Orientation unchanged, so it keeps the value from an earlier
            // orientation query or the constructor's 0.
            if (HostModeAction == ActionType.GetUSBCOrientation)
            {
                Orientation = (byte)GetTestCommandDataByte(0,1);
            }
        }
        #endregion 公共方法

        #region 第三方方法
        public int Execute(ActionType Action)
        {
            // Build must run before Execute so that the payload carries the action just assigned.
            HostModeAction = Action;
            Build();
            return Execute();
        }
        #endregion 第三方方法
    }
}
