/*
 * Compares the number of installed applications reported by a device's Android helper with an
 * expected count from the download set. Execute reads the VERSION column of the APK_APP_COUNT
 * category as the expected value and finds the port's network interface and IP address. Then,
 * under _apklock, it connects, starts the "Installed_apps" service, sends GET_NUMBER_OF_APPS,
 * reads NUMBER_OF_APPLICATIONS into DeviceAppCount and stops the service. The two values are
 * compared as exact strings, and the result is NoError, a mismatch code, or an error code from
 * setup or an exception.
 */
using System;
using System.Reflection;
using PnPDeviceManagement;
using testcommandsharp;
using Pritatro.AndroidInterface;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "CHAAPK", Name = "APP_COUNT_APK", Description = "Check number of applications using APK command",
        Group = "APK", CqaGroup = "Cfc Verification")]
    [DownloadSet(CategoryName = "APK_APP_COUNT", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnAPK_APP_COUNT)]

    public class VerifyAppCountAPK : BaseTest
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
        /// Static and set in this class's type initializer, so it holds this class's own name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// When non-zero, "TELL_PARAM_RX_TIMEOUT_MS=&lt;value&gt; " is put in front of the command;
        /// 0 sends GET_NUMBER_OF_APPS alone.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]

        public int Connect_TimeoutIn_ms { get; set; }
        public string ExpectedAppCount { get; set; }
        /// <summary>
        /// Set to "0" at the start of each Execute, so it stays "0" when a run fails before the
        /// device is queried.
        /// </summary>
        public string DeviceAppCount { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            string apkCommand = "GET_NUMBER_OF_APPS";
            string commandWithTimeOut = $"TELL_PARAM_RX_TIMEOUT_MS={Internal_TimeoutIn_ms} ";
            // With 2000, for example, the sent text becomes "TELL_PARAM_RX_TIMEOUT_MS=2000
            // GET_NUMBER_OF_APPS".
            if (Internal_TimeoutIn_ms != 0)
            {
                apkCommand = commandWithTimeOut + apkCommand;
            }

            bool started = false;
            string serviceName = "Installed_apps";

            DeviceAppCount = "0";

            // These give the download set column that holds category names, the category to find,
            // and the column whose value is taken as the expected count.
            string downloadSetCategory = "CATEGORY";
            string downloadSetCategoryName = "APK_APP_COUNT";
            string downloadSetCategoryVersion = "VERSION";
            string downloadSetVersion = string.Empty;

            try
            {
                // Read business system APK Count data from downloadset
                nstatus = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, downloadSetCategory, downloadSetCategoryName,
                    downloadSetCategoryVersion, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnAPK_APP_COUNT, ref parametricdata, out downloadSetVersion);

                // An empty value overrides even a successful lookup, so a category row with a
                // blank VERSION fails with DownloadSetIsMissingCategoryColumnApkDIPS.
                if (string.IsNullOrEmpty(downloadSetVersion))
                {
                    nstatus = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnApkDIPS;
                }

                if (nstatus != (int)CfcNexTestErrorCodes.NoError)
                {
                    // For any failure code, the enum member name becomes the error message.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nstatus);
                    Logger.LogMessage(LogGroup, methodname, $"nstatus={parametricdata.ErrorMessage}", TraceEventType.Information, AddTimeToLogMessage);
                    return nstatus;
                }

                PnPDeviceInterface pnpnetworkinterface = testcommandclass.MyManager.FindInterfaceForDevice(
                    portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // The IP address comes from the configuration, so both the interface and its
                // configuration must exist; either one missing returns AspenItemNotFound with a
                // message naming which one.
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
                    return nstatus;

                }
                string ipAddress = pnpnetworkinterface.NetworkConfiguration.IPAddress;
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }
                Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // The lock covers connect, START, TELL and STOP, so callers that lock _apklock
                // talk to a device helper one at a time. The comparison afterwards runs outside
                // the lock.
                lock (_apklock)
                {

                Logger.LogMessage(LogGroup, methodname, $"using IP Address {ipAddress} to connect APK", TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipAddress);

                new START(serviceName).Execute();
                started = true;
                var service = new TELL(serviceName, apkCommand);

                service.Execute();
                DeviceAppCount = service.GetResponseParameterValue("NUMBER_OF_APPLICATIONS");
                if (started)
                {
                    new STOP(serviceName).Execute();
                }
                }

                // String.Equals is ordinal and exact, so "12" against "012", or text with extra
                // spaces, counts as a mismatch. A mismatch returns
                // DownloadSetIsMissingCategoryColumnApkDIPSVersion with both values in the
                // message.
                if (downloadSetVersion.Equals(DeviceAppCount))
                {
                    nstatus = (int)CfcNexTestErrorCodes.NoError;
                    string message = $"CorrectNum: {downloadSetVersion}, ActualNum: {DeviceAppCount}";
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                {
                    nstatus = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnApkDIPSVersion;
                    parametricdata.ErrorMessage = $"Invalid Apk Count, ExpectedApkCount: {downloadSetVersion}, DeviceApkCount: {DeviceAppCount}";
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // A TestCommandException from the APK calls maps to AppCountApkCommandError; any
                // other exception maps to UnknownError.
                nstatus = (int)CfcNexTestErrorCodes.AppCountApkCommandError;
                string message = $"TestCommandException ErrorCode {tce.ErrorCode}, Message {tce.Message}, Stack Trace {tce.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return nstatus;
        }
    }
}
