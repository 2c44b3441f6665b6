using System;
using System.Linq;

namespace testcommandsharp
{
    /// <summary>
    /// Command to Control the sensor OFF/ON and
    /// Obtains the value of X,Y and Z axis
    /// </summary>
    public class GYRO : testcommandclass
    {
        /// <summary>
        /// Types of actions used to control the state of the sensor
        /// </summary>
        public enum Action
        {
            /// <summary>
            /// Used to turn On or Off the sensor 
            /// </summary>
            SetGyroState = 0x00,
            /// <summary>
            /// To get the X,Y and Z axis 
            /// </summary>
            QueryAcceleration = 0x01,
            /// <summary>
            /// To check the status of the self test mode
            /// </summary>
            SelfTest = 0x02,
            /// <summary>
            /// Used to Read the trim data
            /// </summary>
            ReadTrimData = 0x03,
        }

        /// <summary>
        /// State of the sensor to be ON or OFF
        /// </summary>
        public enum SetGyroState
        {
            /// <summary>
            /// The enum values are sent as the second payload byte of a SetGyroState request.
            /// </summary>
            DisableGyroscopeSensor = 0x00,
            EnableGyroscopeSensor = 0x01
        }
        /// <summary>
        /// Controls the Self test mode
        /// </summary>
        public enum SelfTestAction
        {
            DisableSelfTestMode = 0x00,
            EnableSelfTestPositiveForce = 0x01,
            EnableSelfTestNegativeForce = 0x02
        }
        /// <summary>
        /// Controls the state that the sensor should be in
        /// </summary>
        [TestCommandInput]
        public Action GYROAction { get; set; }
        /// <summary>
        /// SetGyroState: In this case Sensor state should be set
        /// </summary>
        [TestCommandInput]
        public SetGyroState GyroSetGyroState { get; set; }
        /// <summary>
        /// Mode of State is selected(self-test mode)
        /// </summary>
        [TestCommandInput]
        public SelfTestAction GyroSelfTestAction { get; set; }
        /// <summary>
        /// Output of X axis
        /// </summary>
        [TestCommandOutput]
        public int X_Axis_In_dps { get; private set; }
        /// <summary>
        /// Output of Y axis
        /// </summary>
        [TestCommandOutput]
        public int Y_Axis_In_dps { get; private set; }
        /// <summary>
        /// Output of Z axis
        /// </summary>
        [TestCommandOutput]
        public int Z_Axis_In_dps { get; private set; }

        /// <summary>
        /// Set the Opcode on constructor to class
        /// </summary>
        public GYRO()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0099";
        }
        /// <summary>
        /// Build Function for the test command to set the parameters to specific value to drive sensor
        /// </summary>
        /// <returns></returns>
        public override int Build()
        {
            switch (GYROAction)
            {
                case Action.SetGyroState:
                    return Build(((int)GYROAction).ToString("X2") +
                                 ((int)GyroSetGyroState).ToString("X2"));
                case Action.QueryAcceleration:
                    return Build(((int)GYROAction).ToString("X2"));
                case Action.SelfTest:
                    return Build(((int)GYROAction).ToString("X2") +
                                 ((int)GyroSelfTestAction).ToString("X2"));
                case Action.ReadTrimData:
                    return Build(((int)GYROAction).ToString("X2"));
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Parsing the response from payload to get values
        /// </summary>
        /// <param name="responseData"></param>
        protected override void ParseResponseData(string responseData)
        {
            // Three 16-bit values are read from byte offsets 0, 2 and 4. Values above 32767 are
            // turned into negatives, so 65535 becomes -1. The same layout is used for both
            // actions.
            if (GYROAction == Action.QueryAcceleration || GYROAction == Action.ReadTrimData)
            {   //Value of X axis
                if (GetTestCommandDataByte(0, 2) <= 32767)
                    X_Axis_In_dps = GetTestCommandDataByte(0, 2);
                else
                    X_Axis_In_dps = GetTestCommandDataByte(0, 2) - 65536;
                //Value Of Y axis
                if (GetTestCommandDataByte(2, 2) <= 32767)
                    Y_Axis_In_dps = GetTestCommandDataByte(2, 2);
                else
                    Y_Axis_In_dps = GetTestCommandDataByte(2, 2) - 65536;
                //Value Of Z axis
                if (GetTestCommandDataByte(4, 2) <= 32767)
                    Z_Axis_In_dps = GetTestCommandDataByte(4, 2);
                else
                    Z_Axis_In_dps = GetTestCommandDataByte(4, 2) - 65536;
            }
        }
    }
}
