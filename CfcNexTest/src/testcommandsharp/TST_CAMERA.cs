/*
 * Sends a camera action as one byte under P2K opcode 0061 and reads the reply back as a status
 * byte followed by an identifier. Build writes the action as two hex digits, so Camera_Detect
 * sends "33".
 */
using System;

namespace testcommandsharp
{
    public class TST_CAMERA : testcommandclass
    {
        public enum Action
        {
            Camera_Detect = 0x33
        }
        [TestCommandInput]
        public Action TstCameraAction
        {
            get;
            set;
        }
        public int Camera_Detect
       {
           get;
           set;
       }       
        
       [TestCommandOutput]
       public int CommandStatus
       {
           get; private set;
       }
       public string CameraID
       {
           get;
           private set;
       }

        public TST_CAMERA()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0061";
        }
        public override int Build()
        {
            return this.Build(((int)TstCameraAction).ToString("X2"));
        }

        protected override void ParseResponseData(string responseData)
        {
            CommandStatus = Convert.ToByte(this.GetTestCommandDataStringHex(0, 2), 16);
            // CameraID is the reply as hex text from the third character on, not decoded to
            // characters.
            CameraID = GetTestCommandDataStringHex(2, (responseData.Length-2));
        }

    }
}
