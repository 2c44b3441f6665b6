/*
 * Reads a battery value from the device by sending three fixed test commands in turn over the
 * network interface, then parses the last response's data as hexadecimal and checks it against a
 * configured range. Each command runs only if the previous one returned TEST_PASS, and all three
 * reuse one testcommandclass instance, so the data parsed is the third command's response. Any
 * command failure maps to one companion read-fail code, while out-of-range values get separate
 * below and above codes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(
        Code = "VBSCMP",
        Name = "VERIFY_BATTERY_SERIAL_COMPANION",
        Group = "BATTERY",
        CqaGroup = "Battery/Charging",
        Description = "verifies the battery charge in the device")]
    public class VerifyBatterySerialCompanion : BaseTest
    {
        /// <summary>
        /// In an instance field initializer GetCurrentMethod is the instance constructor, so
        /// DeclaringType.Name is this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #region TestParameterProperties
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = TestOutcome.TEST_PASSED,
            TestSkipped = TestOutcome.TEST_SKIPPED,
        }

        /// <summary>
        /// Inclusive lower bound, also recorded as the parametric low spec; with defaults 540 and
        /// 580, 539 fails low and 540 passes.
        /// </summary>
        [TestParameter(DefaultValue = "540", Description = "minimum allowable battery serial value")]
        public int MinimumBatterySerialLevel
        {
            set;
            get;
        }
        
        [TestParameter(DefaultValue = "580", Description = "maximum allowable battery serial value")]
        public int MaximumBatterySerialLevel
        {
            set;
            get;
        }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string fnname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, fnname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)CfcNexTestErrorCodes.TEST_PASS;
            testcommandclass testcommand = new testcommandclass();

            parametricdata.LowSpecification = MinimumBatterySerialLevel;
            parametricdata.HighSpecification = MaximumBatterySerialLevel;

            try
            {
                // Set before any command runs, so it stays set even when the test fails.
                parametricdata.TestHasVariableResultReading = true;
                testcommand.Build("0021", "0000010300FFFF1043");
                // Uses the test's configured write and read timeouts; a non-pass return skips the
                // remaining commands.
                status = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status == (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    testcommand.Build("0021", "000001030151235043");
                    status = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                }
                if (status == (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    testcommand.Build("0021", "0000000306FFFF");
                    status = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                }
                // Whichever command failed, its return code is logged and then replaced by the
                // companion read-fail code.
                if (status != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, fnname, string.Format("reading of battery charge failed with test command return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.ERROR_BATTERY_CHARGE_READ_FAIL_COMPANION;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                // AllowHexSpecifier takes bare hex digits without a 0x prefix, so "0230" becomes
                // 560 and passes the default range. Eight digits with the top bit set parse as a
                // negative int, and non-hex text or more than eight digits throws and ends as a
                // general exception.
                int batterySerialValue = int.Parse(testcommand.GetTestCommandDataStringHex(), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                parametricdata.ResultReading = batterySerialValue;
                if (batterySerialValue < MinimumBatterySerialLevel)
                {
                    status = (int)CfcNexTestErrorCodes.BATTERY_CHARGE_BELOW_NOMINAL_LIMIT_COMPANION;
                }
                else if (batterySerialValue > MaximumBatterySerialLevel)
                {
                    status = (int)CfcNexTestErrorCodes.BATTERY_CHARGE_ABOVE_NOMINAL_LIMIT_COMPANION;
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // A TestCommandException gets the non-companion read-fail code; its ErrorCode
                // appears only in the log.
                status = (int)CfcNexTestErrorCodes.ERROR_BATTERY_CHARGE_READ_FAIL;
                string exceptionmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, fnname, exceptionmsg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, fnname, string.Format("Exception raised", Array.Empty<object>()), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionmsg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, fnname, exceptionmsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                status = (int)CfcNexTestErrorCodes.TEST_FAIL_GENERAL_EXCEPTION;
            }
            finally
            {
                Logger.LogMessage(LogGroup, fnname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
