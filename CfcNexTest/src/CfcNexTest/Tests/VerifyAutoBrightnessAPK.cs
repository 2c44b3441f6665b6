/*
 * Checks whether auto brightness is enabled on an Android device reached over the network for the
 * given port. Execute builds the GET_SETTINGS_INFO_AUTOBRIGHTNESS command, adding a
 * receive-timeout prefix when one is set. It then finds the port's network interface to get the IP
 * address and enters the _apklock monitor. While holding the lock it connects, starts the
 * GetSettingsInfo service and sends the command with TELL. The reply value becomes the status
 * code, exceptions are mapped to codes, and the finally block releases the monitor only if it was
 * entered.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The test passes only when the device reports exactly "ENABLED". Any other non-empty value
    /// fails with AutoBrightnessDisabled.
    /// </summary>
    [Test(Code = "AUBAPK", Name = "APK_AUTO_BRIGHTNESS", Group = "APK", CqaGroup = "Cfc Verification",
        Description = "Check for auto brightness")]
    public class VerifyAutoBrightnessAPK : BaseTest
    {
        /// <summary>
        /// Pre-condition error codes.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PreConditionAction.Pass,
            TestSkipped = PreConditionAction.Skip
        }

        /// <summary>
        /// Resolved once during type initialization, this gives "VerifyAutoBrightnessAPK" as the
        /// log group for every message from this test.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]

        public int Connect_TimeoutIn_ms { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            string apkCommand = null;
            // The trailing space separates the timeout parameter from the command that is appended
            // after it.
            string commandWithTimeOut = $"TELL_PARAM_RX_TIMEOUT_MS={Internal_TimeoutIn_ms} ";
            string serviceName = "GetSettingsInfo";
            string responseValue = null;
            bool lockTaken = false;

            try
            {

                // For example, with Internal_TimeoutIn_ms set to 5000 the command sent is
                // "TELL_PARAM_RX_TIMEOUT_MS=5000 GET_SETTINGS_INFO_AUTOBRIGHTNESS".
                apkCommand = "GET_SETTINGS_INFO_AUTOBRIGHTNESS";

                // When this is 0, no timeout prefix is sent and the device uses its own receive
                // timeout.
                if (Internal_TimeoutIn_ms != 0)
                {
                    apkCommand = commandWithTimeOut + apkCommand;
                }

                // The device is reached through the NETWORK interface registered for this port,
                // and its IPAddress becomes the connection target below.
                PnPDeviceInterface pnpnetworkinterface = testcommandclass.MyManager.FindInterfaceForDevice(
                   portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // A missing interface and a missing configuration both return AspenItemNotFound.
                // Only the error message tells the two cases apart.
                if (pnpnetworkinterface == null || pnpnetworkinterface.NetworkConfiguration == null)
                {
                    nstatus = (int)CfcNexTestErrorCodes.AspenItemNotFound;
                    if (pnpnetworkinterface == null)
                    {
                        parametricdata.ErrorMessage = $"Network Interface not found for port {portNumber}";
                    }
                    else
                    {
                        parametricdata.ErrorMessage = $"Network Configuration not found for port {portNumber}";
                    }
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // This return happens before the monitor is entered, so lockTaken is still
                    // false and the finally block leaves _apklock alone.
                    return nstatus;
                }
                string ipAddress = pnpnetworkinterface.NetworkConfiguration.IPAddress;
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }
                Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Enter sets lockTaken only once the monitor is held, so the finally block can
                // tell whether it must exit. The other tests in this document enter the same
                // _apklock, so their AndroidAPI connect, START and TELL sequences do not
                // interleave with this one.
                System.Threading.Monitor.Enter(_apklock, ref lockTaken);

                Logger.LogMessage(LogGroup, methodname, $"using IP Address {ipAddress} to connect APK", TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }
                // The connect timeout must be set before ConnectToDevice so that it applies to
                // this connection.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipAddress);

                // The GetSettingsInfo service is started first, because the TELL below sends the
                // command to that service by name.
                new START(serviceName).Execute();

                var service = new TELL(serviceName, apkCommand);
                service.Execute();
                // The state is read from the SETTINGS_AUTO_BRIGHTNESS key of the GetSettingsInfo
                // service response.
                responseValue = service.GetResponseParameterValue("SETTINGS_AUTO_BRIGHTNESS");

                if (!string.IsNullOrEmpty(responseValue))
                {
                    try
                    {
                        // This comparison is ordinal and case-sensitive, so "enabled" would count
                        // as disabled.
                        if (responseValue.Equals("ENABLED"))
                        {
                            nstatus = (int)CfcNexTestErrorCodes.NoError;
                        }
                        else
                        {
                            nstatus = (int)CfcNexTestErrorCodes.AutoBrightnessDisabled;

                        }

                    }
                    catch (Exception)
                    {
                        parametricdata.ErrorMessage = $"Auto Brightness  {responseValue} returned by APK is not valid ";
                        nstatus = (int)CfcNexTestErrorCodes.AutoBrigntnessStateNotpresent;
                        return nstatus;
                    }
                }
                else
                {
                    // A missing or empty state value is reported separately from a disabled one.
                    nstatus = (int)CfcNexTestErrorCodes.AutoBrigntnessStateNotpresent;
                }

            }
            catch (TestCommandException tce)
            {
                // This handler comes before the general one, so command failures raised as
                // TestCommandException get their own code instead of UnknownError.
                parametricdata.ErrorMessage = tce.Message;
                // Device command failures are reported under the PercentPassAPK code.
                nstatus = (int)CfcNexTestErrorCodes.PercentPassAPK;
                string message = $"TestCommandException ErrorCode {tce.ErrorCode}, Message {tce.Message}, Stack Trace {tce.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception ends as UnknownError. Its message goes into the parametric
                // data, while the stack trace appears only in the log.
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // Monitor.Exit on a monitor this thread does not hold throws
                // SynchronizationLockException. Checking the flag first keeps an early return or a
                // failure before Enter from raising a second exception here.
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // The result is NoError for "ENABLED", AutoBrightnessDisabled for any other value, and
            // AutoBrigntnessStateNotpresent for an empty reply. A command failure gives
            // PercentPassAPK and any other exception gives UnknownError.
            return nstatus;
        }
    }
}
