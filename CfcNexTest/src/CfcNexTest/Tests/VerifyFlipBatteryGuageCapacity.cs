/*
 * Reads the flip battery gauge with a single test command and checks it against a lower limit, and
 * against an upper limit when that check is turned on. The reading and the limits go into the
 * parametric data record. A failed command, a thrown exception or an out-of-range level each set
 * their own error code and message. Otherwise the method returns 0.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandclass = testcommandsharp.testcommandclass;
using TestCommandException = testcommandsharp.TestCommandException;
using CfcNexTest.Tests;

namespace CfcNexTest.Tests
{
    [Test(Code = "VFBGUA", Name = "VERIFY_FLIP_BATTERY_GUAGE", Group = "BATTERY", CqaGroup = "Battery/Charging", Description = "verifies the flip battery guage level in the device")]
    public class VerifyFlipBatteryGuageCapacity : BaseTest
    {
        /// <summary>
        /// An instance field, so reflection runs once per object. In an instance initializer,
        /// DeclaringType is this class, which gives the log group name.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        [TestParameter(DefaultValue = "65", Description = "minimum allowable battery guage level")]
        public Int32 MinimumBatteryGuageLevel { get; set; }
        [TestParameter(DefaultValue = "85", Description = "maximum allowable battery guage level")]
        public Int32 MaximumBatteryGuageLevel { get; set; }
        /// <summary>
        /// When false, the default, the maximum is not checked at all, and any level at or above
        /// the minimum passes.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "verifies maximum allowable battery guage level")]
        public Boolean VerifyMaximumBatteryGuageLevel { get; set; }

        public override int Execute(String testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int status = 0;

            testcommandclass testcommand = new testcommandclass();

            // The limits are set before the read, so they are recorded even when the command
            // fails. The high limit is fixed at 100 and does not follow MaximumBatteryGuageLevel.
            parametricdata.LowSpecification = MinimumBatteryGuageLevel;
            parametricdata.HighSpecification = 100;
            
            try
            {
                parametricdata.TestHasVariableResultReading = true;

                testcommand.Build("0085", "04000A");

                status = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("reading of Flip battery charge failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TEST_COMMAND_FAIL_TO_READ_FLIP_BATTERY_FROM_DEVICE;
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();
                    return status;
                }

                // The hex reply is parsed directly, so "41" becomes 65, which exactly meets the
                // default minimum and passes. Text that is not valid hex throws, and the general
                // catch turns that into TEST_EXCEPTION.
                int batterylevel = Int32.Parse(testcommand.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier,System.Globalization.CultureInfo.InvariantCulture);

                parametricdata.ResultReading = batterylevel;

                // Both comparisons are strict, so a level equal to either limit passes. The
                // maximum is only tested when the level has already passed the minimum.
                if (batterylevel < MinimumBatteryGuageLevel)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Flip Battery level of {0} is less than acceptable value of {1}", batterylevel, MinimumBatteryGuageLevel), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TEST_COMMAND_BATTERY_FLIP_CHARGE_PCT_TOO_LOW;
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();
                }
                else if (VerifyMaximumBatteryGuageLevel && batterylevel > MaximumBatteryGuageLevel)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Flip Battery level of {0} is greater than acceptable value of {1}", batterylevel, MaximumBatteryGuageLevel), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.TEST_COMMAND_BATTERY_FLIP_CHARGE_PCT_TOO_HIGH;
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)status).ToString();
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // In this test a command exception maps to the same read-failure code as a
                // non-zero command status, not to a generic exception code.
                status = (int)CfcNexTestErrorCodes.TEST_COMMAND_FAIL_TO_READ_FLIP_BATTERY_FROM_DEVICE;
                String logMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String logMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;

                status = (int)CfcNexTestErrorCodes.TEST_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // status is still 0 from the successful read when the level is within the limits that
            // were checked.
            return status;
        }
    }
}
