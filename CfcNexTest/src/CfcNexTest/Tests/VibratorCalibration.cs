/*
 * Stores the vibrator calibration on the device with a fixed store command, then reads it back
 * with a fixed read command. It checks that the two read-back bytes equal the configured
 * VibOtpCalibrationValue_0 and VibOtpCalibrationValue_1. The two expected values are also
 * published as the low and high specification in the parametric data, and the read-back hex data
 * is kept as its text value. Steps run strictly in order: a failing store skips the read, and a
 * failing read skips the comparison.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "CALVIB", Name = "CALIBRATE_VIBRATOR", Group = "VIBRATOR", Description = "calibrate vibrator")]
    public class VibratorCalibration : BaseTest
    {
        /// <summary>
        /// Taken from the declaring type, so log lines carry the class name.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        /// <summary>
        /// vibration threshold0
        /// </summary>
        [TestParameter(DefaultValue = "112", Description = "VIB_OTP_CALIBRATION_VALUE_0")]
        public Int32 VibOtpCalibrationValue_0 { get; set; }

        /// <summary>
        /// vibration threshold1
        /// </summary>
        [TestParameter(DefaultValue = "137", Description = "VIB_OTP_CALIBRATION_VALUE_1")]
        public Int32 VibOtpCalibrationValue_1 { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        /// <summary>
        /// Stores the vibrator calibration and verifies the values read back
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber">Communication port where the device is connected</param>
        /// <param name="testcommandsharp">instance of the testcommand sharp wrapper class which is inherited by
        /// all the Analog tests classes</param>
        /// <param name="parametricdata">Dataset which contains the Test Specific Parameters</param>
        /// <returns>
        /// returncode - the value zero indicates success in communication
        /// any non value indicates failure to do the communication
        /// </returns>	
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = 0;

            // Recorded before any command runs, so the specification appears in the results even
            // when a later step fails.
            parametricdata.LowSpecification = VibOtpCalibrationValue_0;
            parametricdata.HighSpecification = VibOtpCalibrationValue_1;

            try
            {
                // write calibration data
                testcommandclass storeValue = new testcommandclass();
                // Command code and payload are fixed; nothing from the test parameters is sent to
                // the device.
                storeValue.Build("0096",
                    "1100");
                returnCode = storeValue.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // On failure the test command's own code is returned and also stored as
                // ResultReading. This differs from the comparison failure below, which returns -1.
                if (returnCode != (int)CfcNexTestErrorCodes.ERR_NOT_ERROR)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Store vibrator calibation data failed with test command return code {0}", returnCode), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ResultReading = (double)returnCode;
                    parametricdata.ErrorMessage = "Store vibrator calibation data failed"; ;
                    return returnCode;
                }
                
                // read calibration data
                testcommandclass readValue = new testcommandclass();
                // Also fixed; its response carries the calibration bytes read below.
                readValue.Build("0063",
                    "0803005A0001160008");
                returnCode = readValue.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (returnCode != (int)CfcNexTestErrorCodes.ERR_NOT_ERROR)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Read vibrator calibation data failed with test command return code {0}", returnCode), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ResultReading = (double)returnCode;
                    parametricdata.ErrorMessage = "Read vibrator calibation data failed"; ;
                    return returnCode;
                }

                // get calibration data value
                string calibrationData = readValue.GetTestCommandDataStringHex(4);
                // Data items 2 and 3 are read as single bytes, so each value lies from 0 to 255;
                // the defaults 112 and 137 fall in that range.
                Int32 calibrationVal_0 = readValue.GetTestCommandDataByte(2, (Int32)CfcNexTestConstants.UI_1_BYTE);
                Int32 calibrationVal_1 = readValue.GetTestCommandDataByte(3, (Int32)CfcNexTestConstants.UI_1_BYTE);
                // The raw hex of data item 4 is stored even when the comparison below fails.
                parametricdata.TestTextValue = calibrationData;

                BaseTest.Logger.LogMessage(LogGroup, methodName,
                    String.Format("Vibrator calibation value_0={0} and value_1={1} calibrationData={2}",
                    calibrationVal_0, calibrationVal_1, calibrationData), TraceEventType.Information, AddTimeToLogMessage);

                // make sure that data is within specification
                if ((calibrationVal_0 != VibOtpCalibrationValue_0) ||
                    (calibrationVal_1 != VibOtpCalibrationValue_1))
                {
                    // The check is exact equality, not a range. With the defaults, reading 112 and
                    // 138 fails because the second byte differs by one.
                    Logger.LogMessage(LogGroup, methodName, String.Format("vibrator calibation data values are not in range of {0} and {1}", VibOtpCalibrationValue_0, VibOtpCalibrationValue_1), TraceEventType.Error, AddTimeToLogMessage);
                    // A mismatch returns -1 and leaves ResultReading unset here. On success this
                    // method writes neither ResultReading nor ErrorMessage.
                    returnCode = -1;
                    parametricdata.ErrorMessage = "Vibrator calibation data values out of range"; ;
                }

            }
            catch (TestCommandException prdex)
            {
                parametricdata.ErrorMessage = prdex.Message;
                // Both catch paths return ERR_EXECUTE_EXCEPTION and record it as ResultReading.
                returnCode = (int)CfcNexTestErrorCodes.ERR_EXECUTE_EXCEPTION;
                parametricdata.ResultReading = (double)returnCode;
                String msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    prdex.ErrorCode, prdex.Message, prdex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.ERR_EXECUTE_EXCEPTION;
                parametricdata.ResultReading = (double)returnCode;
            }
            finally
            {
                BaseTest.Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }


            return returnCode;
        }
    }
}
