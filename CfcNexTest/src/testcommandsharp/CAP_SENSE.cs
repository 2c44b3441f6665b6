/*
 * Builds the request payload for the CAP_SENSE P2K command with opcode 009B. The constructor fixes
 * the opcode group and opcode, and the input properties pick the action and its parameter. Build
 * writes the chosen Action as two hex digits, adds a parameter that depends on that action, and
 * hands the hex text to the base Build(string).
 */
using System;


namespace testcommandsharp
{
    public class CAP_SENSE : testcommandclass
    {
        public CAP_SENSE()
            : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "009B";
        }


        #region 枚举

        /// <summary>
        /// Each value is sent as the first byte of the payload, so the numbers must match what the
        /// device expects; renumbering them changes the bytes on the wire.
        /// </summary>
        public enum Action : int
        {
            ForceCalibrate = 0,
            AutoCalibrate = 1,
            Query = 2,
            InterruptTest = 3,
            DetectSensor = 4,
            ReadSensorData = 5,
            EnableDisableSensor = 6,
            ReadCalibrationData = 7,
            StoreBaselineData = 8,
            CheckFirmwareDownloadStatus = 9
        }

        public enum CAP_SENSE_CalibrationStatus : int
        {
            UnCalibrated = 0,
            Calibrated = 1,
        }


        public enum CAP_SENSE_EnableDisableSensorState : int
        {
            Disable = 0,
            Enable = 1,
        }



        public enum CAP_SENSE_EnableDisableStatus : int
        {
            Disabled = 0,
            Enabled = 1,
        }

        public enum CAP_SENSE_DetectStatus : int
        {
            NotDetected = 0,
            Detected = 1,

        }

        public enum CAP_SENSE_QueryType : int
        {
            CalibrateStatus = 0,
            EnableDisableStatus = 1,
        }

        public enum CAP_SENSE_ReadInterruptStatus : int
        {
            InterruptTestPassed = 0,
            InterruptTestFailed = 1,
        }
        #endregion 枚举


        #region 输入属性

        [TestCommandInput]
        public Action CAP_SENSE_Action { get; set; }

        [TestCommandInput]
        public int NumberOfBytesToRead { get; set; }

        [TestCommandInput]
        public int NumberOfBytesToFollow { get; set; }

        [TestCommandInput]
        public string BaselineData { get; set; }

        [TestCommandInput]
        public CAP_SENSE_QueryType CAPSENSE_QueryType { get; set; }

        [TestCommandInput]
        public CAP_SENSE_EnableDisableStatus CAPSENSE_EnableDisableStatus { get; set; }

        [TestCommandInput]
        public CAP_SENSE_EnableDisableSensorState CAPSENSE_EnableDisableSensorState { get; set; }
        #endregion

        public override int Build()
        {
            switch (CAP_SENSE_Action)
            {
                // These six actions take no parameter; ForceCalibrate, for example, yields the
                // payload "00".
                case Action.ForceCalibrate:
                case Action.AutoCalibrate:
                case Action.InterruptTest:
                case Action.DetectSensor:
                case Action.ReadCalibrationData:
                case Action.CheckFirmwareDownloadStatus:
                    return Build(((int)CAP_SENSE_Action).ToString("X2"));
                // Query adds the query type, so CalibrateStatus gives "0200" and
                // EnableDisableStatus gives "0201".
                case Action.Query:
                    return Build(((int)CAP_SENSE_Action).ToString("X2") + ((int)CAPSENSE_QueryType).ToString("X2"));
                case Action.ReadSensorData:
                    return Build(((int)CAP_SENSE_Action).ToString("X2") + NumberOfBytesToRead.ToString("X2"));
                case Action.EnableDisableSensor:
                    return Build(((int)CAP_SENSE_Action).ToString("X2") + ((int)CAPSENSE_EnableDisableSensorState).ToString("X2"));
                // StoreBaselineData adds the byte count as two hex digits and then BaselineData
                // verbatim, so BaselineData must already be hex text; a count of 4 with "01020304"
                // gives "080401020304".
                case Action.StoreBaselineData:
                    return Build(((int)CAP_SENSE_Action).ToString("X2") + NumberOfBytesToFollow.ToString("X2") + BaselineData);
                // An Action value outside the enum falls through and returns 0 without building
                // any payload.
                default: break;
            }
            return 0;
        }
    }
}
