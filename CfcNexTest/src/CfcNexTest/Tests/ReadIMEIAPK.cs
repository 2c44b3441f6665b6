/*
 * Reads the phone's IMEI over the network from an on-device APK and publishes it to the
 * current-phone identifiers. Execute first looks up the port's network interface to get an IP
 * address. It then takes the _apklock monitor, so callers sharing that lock object run the
 * connect, START, TELL and STOP sequence one at a time. The IMEI is taken from the DEVICE_ID
 * parameter of the TELL response. Whatever the outcome, the finally block releases the lock if it
 * was taken and copies IMEI into CurrentPhoneIdentifiers.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using global::CfcNexTest.DataAccess;
    using global::testcommandsharp;
    using Pritatro.AndroidInterface;
    using PnPDeviceManagement;

    [Test(Code = "RIIDAPK",
        Name = "READ_IMEI_APK",
        Group = "APK",
        CqaGroup = "MEID/IMEI",
        Description = "Read IMEI using APK command")]
    public class ReadIMEIAPK : ReadIMEIP2KBase
    {
        //**************************************************************************/
        //***********************  ENUM DEFINITIONS  *******************************/
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private static string LogGroup
        {
            get { return loggroup; }
        }
        /// <summary>
        /// Inside a static field initializer GetCurrentMethod is the type initializer, so
        /// DeclaringType.Name yields "ReadIMEIAPK", which tags every log line from this class.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        //*****************All Templates Test Parameters*****************
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Applied through AndroidAPI.SetConnectTimeout immediately before ConnectToDevice on every
        /// run.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retValue = (int)CfcNexTestErrorCodes.GenericError;

            string command = "GET_VERSION ALL";
            // With Internal_TimeoutIn_ms = 5000 the sent command becomes
            // "TELL_PARAM_RX_TIMEOUT_MS=5000 GET_VERSION ALL", where the trailing space in the
            // format separates the two parts; at 0 the prefix is left off.
            string telltime = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                command = telltime + command;
            }
            bool apkReceived = false;
            string apk = "VERSION";
            string imei = null;
            IMEI = null;
            // Monitor.Enter sets this flag, and the finally block calls Monitor.Exit only when it
            // is true, so a failure before or during Enter never releases a lock this call does
            // not hold.
            bool apkLockTaken = false;
            try
            {
                PnPDeviceManagement.PnPDeviceInterface pdi = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // A missing interface and an interface without network configuration both return
                // NetworkInterfaceNotFoundError, and only the message tells them apart; the return
                // still runs the finally block, which publishes a null IMEI.
                if (pdi == null || pdi.NetworkConfiguration == null)
                {
                    retValue = (int)CfcNexTestErrorCodes.NetworkInterfaceNotFoundError;
                    if (pdi == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    }

                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return retValue;
                }

                string ipAddress = pdi.NetworkConfiguration.IPAddress;

                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }
                Logger.LogMessage(LogGroup, MethodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Blocks until the current holder releases _apklock; progress reads "waiting for
                // APK lock" meanwhile and changes to "executing APK test" once the lock is held.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, MethodName, string.Format("using IP Address {0} to connect APK", ipAddress), TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipAddress);
                new START(apk).Execute();
                apkReceived = true;
                TELL tell = new TELL(apk, command);
                tell.Execute();
                // IMEI is stored before STOP runs, so it is still published if STOP then throws.
                imei = tell.GetResponseParameterValue("DEVICE_ID");
                IMEI = imei;
                if (apkReceived == true)
                {
                    new STOP(apk).Execute();
                }
                retValue = 0;
            }

            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Any TestCommandException from connect through STOP is reported as ImeiNotFound,
                // with the exception text as the message.
                retValue = (int)CfcNexTestErrorCodes.ImeiNotFound;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                // IMEI is inherited state and is cleared at the start of this Execute, so
                // after an early failure no value is published from a previous run.
                CurrentPhoneIdentifiers.PhoneImei = IMEI;
                // PhoneImei is always overwritten, even with null, while an already scanned IMEI
                // is kept.
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedImei))
                {
                    CurrentPhoneIdentifiers.ScannedImei = IMEI;
                }
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }


    }

}
