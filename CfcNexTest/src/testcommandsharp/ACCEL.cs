using System;
using System.Collections.Generic;
using System.Linq;

namespace testcommandsharp
{
    /// <summary>
    /// Command to obtain the sensor values of X, Y and Z axis.
    /// Allows user to enable or disable the accelerometer sensor
    /// </summary>
    public class ACCEL : testcommandclass
    {
        /// <summary>
        /// Action input types 
        /// </summary>
        public enum Action
        {
            /// <summary>
            /// It gets the acceleration respond along X, Y and Z axis
            /// </summary>
            QueryAcceleration = 0x00,
            /// <summary>
            /// Places the sensor in test mode, enables attaching a DC source to verify I2C communication
            /// </summary>
            EnterTestMode = 0x01,
            /// <summary>
            /// Resumes normal device operation after test mode
            /// </summary>
            ExitTestMode = 0x02,
            /// <summary>
            /// Executes Interrupt service routine
            /// </summary>
            TestInterruptLine = 0x03,
            /// <summary>
            /// Action to sample the output respond
            /// </summary>
            SampleAcceleration = 0x04,
            /// <summary>
            /// Gets the factory trim value and places the sensor into normal mode
            /// </summary>
            GetFactoryTrim = 0x05,
            /// <summary>
            /// Places the device into self-test mode
            /// </summary>
            ExecuteSelfTest = 0x06,
            /// <summary>
            /// Acquires offset values 
            /// </summary>
            OffsetCalibration = 0x07,
            /// <summary>
            /// It gets the acceleration respond along X, Y and Z axis in secondary accelerometer sensor
            /// </summary>
            QueryAccelerationSecondary = 0x10,
            /// <summary>
            /// Places the secondary sensor in test mode
            /// </summary>
            EnterTestModeSecondary = 0x11,
            /// <summary>
            /// Exits the Secondary sensor from test mode
            /// </summary>
            ExitTestModeSecondary = 0x12,
        }

        /// <summary>
        /// Gets the offset from the user and sets it in primary accelerometer.
        /// </summary>
        public enum OffsetCalibrationAction
        {
            /// <summary>
            /// Start the offset calibration sequence 
            /// </summary>
            Calibrate = 0x00,
            /// <summary>
            /// Gets the calibration data
            /// </summary>
            ReadCalData = 0x01,
            /// <summary>
            /// Store the data acquired from the previous subcommand
            /// </summary>
            StoreDataFromAction0x00 = 0x02,
            /// <summary>
            /// Exits from offset calibration
            /// </summary>
            ExitOffsetCal = 0x03,

        }

        public enum ScaleSelectionIndex
        {
            Index_0 = 0x00,
            Index_1 = 0x01,
            Index_2 = 0x02,
            Index_3 = 0x03,

        }

        public enum SampleRateIndex
        {
            Index_0 = 0x00,
            Index_1 = 0x01,
            Index_2 = 0x02,

        }

        // Accelerometer action to control through test command
        [TestCommandInput]
        public Action AccelAction { get; set; }

        // Scale selection index for sampling data
        [TestCommandInput]
        public ScaleSelectionIndex AccelScaleSelectionIndex { get; set; }

        // Sample rate index for sampling data
        [TestCommandInput]
        public SampleRateIndex AccelSampleRateIndex { get; set; }

        // vibration data sampling
        [TestCommandInput]
        public int VibReadingExponent { get; set; }

        // Accerlerometer offset calibration  action
        [TestCommandInput]
        public OffsetCalibrationAction OffsetCalibrationActionAction { get; set; }

        /// <summary>
        /// ACCEL Command constructor
        /// </summary>
        public ACCEL()
        {
            this.OpCodeGroup = OpCodeGroupType.P2K;
            this.OpCode = "0E03";
        }

        /// <summary>
        /// Packing the payload data with test command parameters 
        /// </summary>
        /// <returns>The result of the build: 0 if successful. Non-zero if not.</returns>
        public override int Build()
        {
            // The payload always starts with the action byte. Only SampleAcceleration and
            // OffsetCalibration add more fields.
            string strBuild = ((int)AccelAction).ToString("X2");

            if (AccelAction == Action.SampleAcceleration)
            {
                // The sampling arguments are each 4 hex characters (16 bits). The offset
                // calibration sub-action is 2 hex characters.
                strBuild += ((int)AccelScaleSelectionIndex).ToString("X4");
                strBuild += ((int)AccelSampleRateIndex).ToString("X4");
                strBuild += VibReadingExponent.ToString("X4");
            }
            else if (AccelAction == ACCEL.Action.OffsetCalibration)
            {
                strBuild += ((int)OffsetCalibrationActionAction).ToString("X2");
            }
            return Build(strBuild);
        }

        // X axis acceleration output 
        [TestCommandOutput]
        public Int16 X_Acceleration { get; private set; }

        // Y axis acceleration output 
        [TestCommandOutput]
        public Int16 Y_Acceleration { get; private set; }

        // Z axis acceleration ouput 
        [TestCommandOutput]
        public Int16 Z_Acceleration { get; private set; }

        // Number of byte sampled from the device
        [TestCommandOutput]
        public UInt16 NumberOfSampledBytes { get; private set; }

        // List of X axis values
        [TestCommandOutput]
        public List<Int16> X_AxisSamples { get; private set; }

        // List of Y axis values
        [TestCommandOutput]
        public List<Int16> Y_AxisSamples { get; private set; }

        // List of Z axis values
        [TestCommandOutput]
        public List<Int16> Z_AxisSamples { get; private set; }

        // X axis offset value
        [TestCommandOutput]
        public Int16 X_Offset { get; private set; }

        // Y axis offset value
        [TestCommandOutput]
        public Int16 Y_Offset { get; private set; }

        // Z axis offset value
        [TestCommandOutput]
        public Int16 Z_Offset { get; private set; }

        // Returns the count of writes done to the device
        [TestCommandOutput]
        public int NumberOfPreviousWritesToPersistantStorage { get; private set; }

        /// <summary>
        /// Parsing the response data in the test command
        /// </summary>
        /// <param name="responseData"></param>
        protected override void ParseResponseData(string responseData)
        {

            // The sample lists are only replaced for SampleAcceleration, so after other actions
            // they keep the results of earlier runs.
            if (AccelAction == Action.SampleAcceleration)
            {
                X_AxisSamples = new List<short>();
                Y_AxisSamples = new List<short>();
                Z_AxisSamples = new List<short>();
                // The count is a 16-bit value in the first 4 hex characters, so the samples start
                // at character offset 4.
                NumberOfSampledBytes = Convert.ToUInt16(GetTestCommandDataStringHex(0, 4), 16);

                // Populating List with X, Y and Z axis value
                // Each sample holds 6 bytes: X, Y and Z as 16-bit values
                for (int i = 1; i < NumberOfSampledBytes; i += 6)
                {
                    // When i is 1, the X, Y and Z reads start at character offsets 4, 8 and 12,
                    // and each step of 6 moves forward one 6-byte sample. For a count of 12, i is
                    // 1 and 7, which gives 2 samples.
                    X_AxisSamples.Add(Convert.ToInt16(GetTestCommandDataStringHex(2 * (i + 1), 4), 16));
                    Y_AxisSamples.Add(Convert.ToInt16(GetTestCommandDataStringHex(2 * (i + 3), 4), 16));
                    Z_AxisSamples.Add(Convert.ToInt16(GetTestCommandDataStringHex(2 * (i + 5), 4), 16));
                }

            }
            else if (AccelAction == Action.QueryAcceleration)
            {
                // Each axis is a 16-bit two's complement value, and Convert.ToInt16 with base 16
                // keeps its sign.
                X_Acceleration = Convert.ToInt16(GetTestCommandDataStringHex(0, 4), 16);
                Y_Acceleration = Convert.ToInt16(GetTestCommandDataStringHex(4, 4), 16);
                Z_Acceleration = Convert.ToInt16(GetTestCommandDataStringHex(8, 4), 16);
            }
            else if (AccelAction == Action.OffsetCalibration)
            {
                X_Offset = Convert.ToInt16(GetTestCommandDataStringHex(0, 4), 16);
                Y_Offset = Convert.ToInt16(GetTestCommandDataStringHex(4, 4), 16);
                Z_Offset = Convert.ToInt16(GetTestCommandDataStringHex(8, 4), 16);
                // This 1-byte field comes right after the three 16-bit offsets.
                NumberOfPreviousWritesToPersistantStorage = Convert.ToInt16(GetTestCommandDataStringHex(12, 2), 16);
            }

        }
    }
}
