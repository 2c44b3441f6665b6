/*
 * Writes a fixed nine-byte capacitive sensor calibration block to the unit through the 20CD test
 * command, then maps the outcome to a test error code and parametric data. Execute builds one
 * command from a header string plus the payload and runs it over the network interface. It returns
 * NoError, a write-failure code, or GeneralTestFailure if anything throws. VerifyCalibrationData
 * separately range-checks the fields of a BatchCalibrateRfSensor response in a fixed order and
 * reports only the first field that fails.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "ANCASR", Name = "ANTENNA_CAPACITIVE_SENSOR", Group = "ANTENNA", CqaGroup = "Capacitive Sensor", Description = "Calibrate and write antenna capacitive sensor data")]
    /////////////////////////////////////////
    /// To do test write, use the following:
    /// - Command Family 20h, Command 20CDh - "Cap Sensor"
    /// - Get and Set Data Length = 09h
    /// - Read  Data Length = N/A
    /////////////////////////////////////////
    public class AntennaCapSensor : BaseTest
    {
        #region Attributes and Properties

        /// <summary>
        /// A field initializer runs inside the instance constructor, so GetCurrentMethod returns
        /// that constructor and DeclaringType resolves to AntennaCapSensor; the log group is the
        /// class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        #endregion Attributes and Properties

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", logLevel);

            // Starts at NoError, so a successful write reaches the final return unchanged.
            int retVal = (int)CfcNexTestErrorCodes.NoError;
            string errorMessage;
            // Written as-is; its 18 hex characters are nine bytes, matching the 09h data length
            // above and the trailing 0009 of the header string.
            string capSensorCalibrationDataStr = "1C1C14D71A1A148140";

            try
            {
                Logger.LogMessage(LogGroup, methodName, 
                    "Writing RF sensor calibration data to device...", logLevel);
                testcommandsharp.STELEM batchWriteRfCalibData = new testcommandsharp.STELEM();
                // Header and payload form one hex string, so a payload of a different length needs
                // the header's length digits changed with it.
                batchWriteRfCalibData.Build("20CD000100000009" + capSensorCalibrationDataStr );
                // Returns the raw test-command status; anything other than NoError is treated as a
                // failed write.
                retVal = batchWriteRfCalibData.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retVal != (int)CfcNexTestErrorCodes.NoError)
                {
                    // The raw code is logged here because retVal is then replaced by the test's
                    // own error code, and only that mapped code reaches the caller.
                    Logger.LogMessage(LogGroup, methodName, string.Format("Write RF calibration data test command returns fail code {0}", retVal), logErrorLevel);
                    Logger.LogMessage(LogGroup, methodName, "exit...", logLevel);
                    retVal = (int)CfcNexTestErrorCodes.CapacitiveSensor_WriteUnitCommandFailed;
                    parametricdata.ErrorMessage = "Write RF calibration data test command failed";
                    return retVal;
                }
                // On success retVal stays NoError and parametricdata is left as it was.
                Logger.LogMessage(LogGroup, methodName, string.Format("Successfully write RF calibration data {0} to 0x20CD", capSensorCalibrationDataStr), logLevel);
                // No need to read data back - assuming this will be done in WC test flow
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), logErrorLevel);
                // The full message and stack trace go only to the log; parametricdata gets just
                // ex.Message.
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, logErrorLevel);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception in the try, including one from Build, becomes GeneralTestFailure
                // rather than a capacitive-sensor code.
                retVal = (int)CfcNexTestErrorCodes.GeneralTestFailure;
            }
            return retVal;
        }

        /// <summary>
        /// Returns NoError or the code of the first failing check; errorMessage carries the
        /// detailed text, while parametricdata gets a short message and, for range checks, the low
        /// and high limits and the reading. The checks form an else-if chain, so once one fails the
        /// later fields are not examined.
        /// </summary>
        private int VerifyCalibrationData(testcommandsharp.BatchCalibrateRfSensor batchCalibCmd, ref ParametricDataStruct parametricdata, out string errorMessage)
        {
            // Stays NoError when every check passes, leaving errorMessage empty and parametricdata
            // unchanged.
            int result = (int)CfcNexTestErrorCodes.NoError;
            errorMessage = string.Empty;
            string methodName = MethodBase.GetCurrentMethod().Name; 

            /*
            IDAC Value       : 20  LOWSPEC=32  HiGHSPEC=53
            Ref Offset Value : 15  LOWSPEC=21  HiGHSPEC=53
            Baseline Result  : 2500   LOWSPEC=9472   HiGHSPEC=32768
            Temp Sensor IDAC : 20  LOWSPEC=32  HiGHSPEC=53
            Temp Offset Value : 15 LOWSPEC=21  HiGHSPEC=53
                
            Offset Correction :2500    LOWSPEC=9472  HIGHSPEC=32768
            Slope Correction : 64      LOWSPEC=100   HIGHSPEC=100
            */
                      
            if (batchCalibCmd.LengthOfResponse < 10) // Response: 01 00 Res1[2] Res2[2] Res3[2] Res4[2] 
            {
                // The length test comes first, so no field is judged from a response shorter than
                // ten bytes; no spec limits are set because there is no reading to compare.
                errorMessage = string.Format("Calibrate RF Sensor response with invalid (too short) length of {0}", batchCalibCmd.LengthOfResponse);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_InvalidResponseLength;
                parametricdata.ErrorMessage = "Calibrate RF Sensor invalid (too short) response length";
            }
            else if (batchCalibCmd.CalibrationComplete != 0)
            {
                // Any nonzero CalibrationComplete is reported with its value; for example, 2 gives
                // "incomplete with error 2".
                errorMessage = string.Format("Calibrate RF Sensor response incomplete with error {0}", batchCalibCmd.CalibrationComplete);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_Incomplete;
                parametricdata.ErrorMessage = "Calibrate RF Sensor incomplete";
            }
            else if (batchCalibCmd.IDACValue < 0x20 || batchCalibCmd.IDACValue > 0x35)
            {
                // Hex limits 0x20..0x35 are 32..53 decimal, the LOWSPEC and HIGHSPEC figures in
                // the block comment; both ends are inclusive, so 0x35 passes and 0x36 fails.
                errorMessage = string.Format("Calibrate RF Sensor response with off-range IDACValue=0x{0:X2} (min=0x20, max=0x35)", batchCalibCmd.IDACValue);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_OffRangeIDACValue;
                parametricdata.ErrorMessage = "Calibrate RF Sensor off-range IDACValue";
                parametricdata.LowSpecification = 0x20;
                parametricdata.HighSpecification = 0x35;
                parametricdata.ResultReading = batchCalibCmd.IDACValue;
            }
            else if (batchCalibCmd.CompensationIDACValue < 0x15 || batchCalibCmd.CompensationIDACValue > 0x35)
            {
                // The floor is lower here: 0x15..0x35 is 21..53 inclusive, so 0x18 passes this
                // check though it would fail the IDACValue check.
                errorMessage = string.Format("Calibrate RF Sensor response with off-range CompensationIDACValue=0x{0:X2} (min=0x15 max=0x35)", batchCalibCmd.CompensationIDACValue);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_OffRangeCompensationIDACValue;
                parametricdata.ErrorMessage = "Calibrate RF Sensor off-range CompensationIDACValue";
                parametricdata.LowSpecification = 0x15;
                parametricdata.HighSpecification = 0x35;
                parametricdata.ResultReading = batchCalibCmd.CompensationIDACValue;
            }
            else if (batchCalibCmd.BaseLineResultAfterCalibration < 0x2500 || batchCalibCmd.BaseLineResultAfterCalibration > 0x8000)
            {
                // 0x2500..0x8000 is 9472..32768; X4 pads the reading to four hex digits, so 0x1F00
                // prints as 1F00.
                errorMessage  = string.Format("Calibrate RF Sensor response with off-range BaseLineResultAfterCalibration=0x{0:X4} (min=0x2500 max=0x8000)", batchCalibCmd.BaseLineResultAfterCalibration);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_OffRangeBaseLineResultAfterCalibration;
                parametricdata.ErrorMessage = "Calibrate RF Sensor off-range BaseLineResultAfterCalibration";
                parametricdata.LowSpecification = 0x2500;
                parametricdata.HighSpecification = 0x8000;
                parametricdata.ResultReading = batchCalibCmd.BaseLineResultAfterCalibration;
            }
            else if (batchCalibCmd.TempSensorIDAC < 0x20 || batchCalibCmd.TempSensorIDAC > 0x35)
            {
                // Same 0x20..0x35 window as IDACValue, applied to the temperature sensor IDAC.
                errorMessage = string.Format("Calibrate RF Sensor response with off-range TempSensorIDAC=0x{0:X2} (min=0x20 max=0x35)", batchCalibCmd.TempSensorIDAC);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_OffRangeTempSensorIDAC;
                parametricdata.ErrorMessage = "Calibrate RF Sensor off-range TempSensorIDAC";
                parametricdata.LowSpecification = 0x20;
                parametricdata.HighSpecification = 0x35;
                parametricdata.ResultReading = batchCalibCmd.TempSensorIDAC;
            }
            else if (batchCalibCmd.TempSensorCompensationIDAC < 0x15 || batchCalibCmd.TempSensorCompensationIDAC > 0x35)
            {
                // Same 0x15..0x35 window as CompensationIDACValue.
                errorMessage = string.Format("Calibrate RF Sensor response with off-range TempSensorCompensationIDAC=0x{0:X2} (min=0x15 max=0x35)", batchCalibCmd.TempSensorCompensationIDAC);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_OffRangeTempSensorCompensationIDAC;
                parametricdata.ErrorMessage = "Calibrate RF Sensor off-range TempSensorCompensationIDAC";
                parametricdata.LowSpecification = 0x15;
                parametricdata.HighSpecification = 0x35;
                parametricdata.ResultReading = batchCalibCmd.TempSensorCompensationIDAC;
            }
            else if (batchCalibCmd.OffsetCorrection < 0x2500 || batchCalibCmd.OffsetCorrection > 0x8000)
            {
                // Same 0x2500..0x8000 window as the baseline result.
                errorMessage = string.Format("Calibrate RF Sensor response with off-range OffsetCorrection=0x{0:X4} (min=0x2500 max=0x8000)", batchCalibCmd.OffsetCorrection);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_OffRangeOffsetCorrection;
                parametricdata.ErrorMessage = "Calibrate RF Sensor off-range OffsetCorrection";
                parametricdata.LowSpecification = 0x2500;
                parametricdata.HighSpecification = 0x8000;
                parametricdata.ResultReading = batchCalibCmd.OffsetCorrection;
            }
            else if (batchCalibCmd.SlopeCorrection != 100)
            {
                // The value must be exactly 100 (0x64), so both spec limits are 0x64 and any other
                // reading, such as 64 decimal, fails.
                errorMessage = string.Format("Calibrate RF Sensor response with off-range SlopeCorrection=0x{0:X2} (min=0x64 max=0x64)", batchCalibCmd.SlopeCorrection);
                result = (int)CfcNexTestErrorCodes.CapacitiveSensor_OffRangeSlopeCorrection;
                parametricdata.ErrorMessage = "Calibrate RF Sensor off-range SlopeCorrection";
                parametricdata.LowSpecification = 0x64;
                parametricdata.HighSpecification = 0x64;
                parametricdata.ResultReading = batchCalibCmd.SlopeCorrection;
            }

            return result;
        }

        /// <summary>
        /// TestPassed is 0 and TestFailed is 1 by position, while TestSkipped is pinned to 3,
        /// leaving 2 unassigned; the explicit value keeps TestSkipped at 3 even if members above it
        /// change.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestFailed,
            TestSkipped = 3,
        }
    }
}
