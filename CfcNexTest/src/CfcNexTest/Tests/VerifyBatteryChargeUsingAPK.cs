/*
 * Reads the battery charge level from the device through a network command session and checks it
 * against a configured range. It finds the port's network interface, takes the shared _apklock so
 * only one such session runs at a time, sets the connect timeout, connects, and runs START, TELL
 * and STOP for the BATTERYINFO command. The BATTERY_LEVEL value from the TELL response is parsed
 * and compared with the minimum and maximum. The finally block releases the lock on every path
 * that acquired it.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;
using Pritatro.AndroidInterface;

namespace CfcNexTest.Tests
{
    [Test(
        Code = "VBCAPK",
        Name = "VERIFY_BATTERY_CHARGE_USING_APK",
        Group = "BATTERY",
        CqaGroup = "Battery/Charging",
        Description = "verifies the battery charge in the device")]
    public class VerifyBatteryChargeUsingAPK : BaseTest
    {
        /// <summary>
        /// In an instance field initializer GetCurrentMethod is the instance constructor, whose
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
        /// Forms an inclusive range with MaximumBatteryChargeLevel: with defaults 40 and 100, a
        /// level of 35 fails low while 40 and 100 pass. Both are also recorded as the parametric
        /// spec limits.
        /// </summary>
        [TestParameter(DefaultValue = "40", Description = "minimum allowable battery charge level")]
        public int MinimumBatteryChargeLevel
        {
            set;
            get;
        }
        
        [TestParameter(DefaultValue = "100", Description = "maximum allowable battery charge level")]
        public int MaximumBatteryChargeLevel
        {
            set;
            get;
        }
        
        /// <summary>
        /// A nonzero value is sent as a prefix on the TELL data; zero sends the bare request.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms
        {
            set;
            get;
        }

        /// <summary>
        /// Applied through SetConnectTimeout before the connect call.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms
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

            parametricdata.LowSpecification = MinimumBatteryChargeLevel;
            parametricdata.HighSpecification = MaximumBatteryChargeLevel;

            string command = "BATTERYINFO";
            string data = "GET_BATTERY_LEVEL";
            // With 5000 the TELL data becomes "TELL_PARAM_RX_TIMEOUT_MS=5000 GET_BATTERY_LEVEL";
            // the trailing space in the format separates the two parts.
            string timeout_command = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                data = timeout_command + data;
            }
            bool startCommandCalled = false;
            bool apkLockTaken = false;
            try
            {
                // get connection
                var networkInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, 
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                
                // A missing interface and one without a configuration return the same status, and
                // only the message tells them apart; no lock is held yet, so finally has nothing
                // to release.
                if (networkInterface == null || networkInterface.NetworkConfiguration == null)
                {
                    status = (int)CfcNexTestErrorCodes.ERROR_NETWORK_INTERFACE_DOES_NOT_EXIST;
                    if (networkInterface == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    Logger.LogMessage(LogGroup, fnname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }
                
                string connectIPAddress = networkInterface.NetworkConfiguration.IPAddress;
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }
                Logger.LogMessage(LogGroup, fnname, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Blocks while another holder of _apklock runs its session. The lockTaken overload
                // sets apkLockTaken only once the lock is actually held, so finally releases it
                // exactly when it was acquired.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, fnname, string.Format("using IP Address {0} to connect APK", connectIPAddress), TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }

                // set socket connect timeout
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                // The timeout is set just before so that it covers this connect.
                AndroidAPI.ConnectToDevice(connectIPAddress);

                START startCommand = new START(command);
                startCommand.Execute();
                // Set only after START returns; if START or TELL throws, control goes to the catch
                // and no STOP is sent.
                startCommandCalled = true;
                TELL tellCommand = new TELL(command, data);
                tellCommand.Execute();

                // The value is read before STOP is sent and parsed afterwards, so the session is
                // closed before any grading.
                string responseBatteryLevel = tellCommand.GetResponseParameterValue("BATTERY_LEVEL");
                if (startCommandCalled)
                {
                    var stopCommand = new STOP(command);
                    stopCommand.Execute();
                }

                // Sets the passing status before grading; the range checks below replace it only
                // on a failure.
                status = (int)CfcNexTestErrorCodes.TEST_PASS;
                // A missing or non-numeric response throws here and ends as a general exception
                // failure; parsing uses the invariant culture, as the phone sends a dotted decimal.
                double batteryLevelValue = double.Parse(responseBatteryLevel, CultureInfo.InvariantCulture);
                parametricdata.ResultReading = batteryLevelValue;
                Logger.LogMessage(LogGroup, fnname, string.Format("battery charge read from device is {0}", batteryLevelValue), TraceEventType.Error, AddTimeToLogMessage);
                // Example: 35.0 is below the default 40 and fails low; 100.0 equals the maximum
                // and passes.
                if (batteryLevelValue < MinimumBatteryChargeLevel)
                {
                    status = (int)CfcNexTestErrorCodes.BATTERY_CHARGE_BELOW_NOMINAL_LIMIT_APK;
                }
                else if (batteryLevelValue > MaximumBatteryChargeLevel)
                {
                    status = (int)CfcNexTestErrorCodes.BATTERY_CHARGE_ABOVE_NOMINAL_LIMIT_APK;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, fnname, string.Format("Exception raised", Array.Empty<object>()), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionmsg = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, fnname, exceptionmsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any failure after the interface check, including connect errors, a failed
                // command or a parse error, ends here as a general exception with the exception
                // text as the message.
                status = (int)CfcNexTestErrorCodes.TEST_FAIL_GENERAL_EXCEPTION;
            }
            finally
            {
                // Releases only a lock this call acquired, so the early interface return and any
                // exception before Enter leave _apklock alone.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, fnname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
