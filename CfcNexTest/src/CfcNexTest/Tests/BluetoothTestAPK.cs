/*
 * Runs one command against the on-device app over the phone's network link and keeps one named
 * value from its reply. Execute finds the port's network interface and waits for the _apklock
 * monitor. It then sets the connect timeout, connects by IP address and sends START, TELL and STOP
 * for one activity category. Derived steps set tellCmd and BTTestResultKey before calling Execute
 * and read BTTestResultValue afterwards. Failures become error codes, with the message copied into
 * parametricdata, and the finally block releases the lock whenever it was taken.
 */
using System;
using System.Diagnostics;
using System.Management;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// General app step: sends tellCmd to the Bluetooth utility activity and stores the response
    /// value under BTTestResultKey. It shares the test code RTIDAP with ReadTrackIdAPK.
    /// </summary>
    [Test(Code = "RTIDAP", Name = "BLUETOOTH_TEST_APK", Group = "CQA",
    CqaGroup = "Bluetooth",
    Description = "General Bluetooth Test using APK command")]
    public class BluetoothTestAPK : BaseTest
    {
        /// <summary>
        /// Evaluated in the static initializer, where DeclaringType is this class. Because LogGroup
        /// is private, messages from this Execute are logged under "BluetoothTestAPK" even when a
        /// derived step calls it.
        /// </summary>
        private static readonly string loggroup =
          System.Reflection.MethodBase.
              GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Zero sends tellCmd unchanged. Any other value is put in front as a receive timeout, e.g.
        /// 5000 gives "TELL_PARAM_RX_TIMEOUT_MS=5000 GET_BLUETOOTH_MAC".
        /// </summary>
        [TestParameter(DefaultValue = "0",
    Description =
        "internal apk timeout in ms, leave as 0 to disable command")]
        public Int32 Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Applied once per run, before ConnectToDevice.
        /// </summary>
        [TestParameter(DefaultValue = "60000",
    Description = "apk socket connect timeout in ms")]
        public Int32 Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Only affects the STOP after a successful TELL; the STOP sent after a TELL failure has
        /// its exception swallowed either way.
        /// </summary>
        [TestParameter(DefaultValue = "false",
    Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// Set by derived steps before Execute. The timeout prefix is added to this property
        /// itself, so reusing one instance adds the prefix again on each run.
        /// </summary>
        public string tellCmd { get; set; }
        /// <summary>
        /// Name of the response parameter read after TELL, such as "MAC_ADDRESS" set by the
        /// Bluetooth address step.
        /// </summary>
        public string BTTestResultKey { get; set; }

        /// <summary>
        /// Assigned only when TELL succeeds; otherwise it keeps whatever it held before the call.
        /// </summary>
        public string BTTestResultValue { get; set; }

        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string currentmethod =
                System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, currentmethod,
                "enter...",
                TraceEventType.Information, AddTimeToLogMessage);

            // Initial code; each exit path below assigns its own code before returning.
            int returncode = (int) CfcNexTestErrorCodes.ProgrammingError;

            bool bStartActivity = false;
            // The activity category name must match the on-device app's name for the Bluetooth
            // utility.
            const string CategoryName = "Bluetooth_Utility_NexTest";
            string tellCmd_inner = "TELL_PARAM_RX_TIMEOUT_MS=" +
                                   Internal_TimeoutIn_ms + " ";

            if (Internal_TimeoutIn_ms != 0)
            {
                tellCmd = tellCmd_inner + tellCmd;
            }

            string msg = string.Empty;

            // Passed by ref to Monitor.Enter, which sets it true only once the lock is held, so
            // the finally block never calls Exit for a lock it does not own.
            bool apkLockTaken = false;
            try
            {
                PnPDeviceInterface networkInterface =
                    testcommandclass.MyManager.FindInterfaceForDevice(
                        portNumber,
                        InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.
                            NETWORK);
                // Returns before the lock is requested, so the finally block sees apkLockTaken
                // false and skips Monitor.Exit.
                if (networkInterface == null ||
                    networkInterface.NetworkConfiguration == null)
                {
                    returncode = (int) CfcNexTestErrorCodes.
                        AbortTestSequenceCannotExecuteTest;
                    if (networkInterface == null)
                    {
                        parametricdata.ErrorMessage =
                            string.Format(
                                "Network Interface not found for port {0}",
                                portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage =
                            string.Format(
                                "Network Configuration not found for port {0}",
                                portNumber);
                    }

                    Logger.LogMessage(LogGroup, currentmethod,
                        parametricdata.ErrorMessage,
                        TraceEventType.Error, AddTimeToLogMessage);
                    return returncode;
                }

                string ipAddress =
                    networkInterface.NetworkConfiguration.IPAddress;

                // Progress text is sent only when a handler is attached.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                Logger.LogMessage(LogGroup, currentmethod,
                    "waiting for APK execute lock...",
                    TraceEventType.Information, AddTimeToLogMessage);
                // Blocks until no other thread holds _apklock, so steps that take it, such as
                // ReadTrackIdAPK, never interleave their app sessions.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format("using IP Address {0} to connect APK",
                        ipAddress),
                    TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "executing APK test");


                // Set before ConnectToDevice so the configured wait applies to this connection.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipAddress);

                START start = new START(CategoryName);
                start.Execute();
                // Set only after START succeeds, so STOP runs only for an activity that was
                // actually started.
                bStartActivity = true;

                // Wraps only TELL, so a failure there can still close the started activity before
                // the error leaves.
                try
                {
                    TELL tell = new TELL(CategoryName, tellCmd);
                    tell.Execute();

                    // Stays as returned by the app, which may be empty when the key is absent; no
                    // check is made here.
                    BTTestResultValue =
                        tell.GetResponseParameterValue(BTTestResultKey);
                }
                catch
                {
                    // STOP errors here are discarded so that the TELL exception, not a STOP one,
                    // is what propagates.
                    try
                    {
                        STOP failStop = new STOP(CategoryName);
                        failStop.Execute();
                    }
                    catch (Exception)
                    {
                    }
                    // A bare throw keeps the original exception and stack trace. The outer catches
                    // map a TestCommandException to ReadCountryFailure and anything else to
                    // ProgrammingError.
                    throw;
                }

                // Always true here, since reaching this point means START ran and TELL did not
                // throw.
                if (bStartActivity)
                {
                    try
                    {
                        STOP stop = new STOP(CategoryName);
                        stop.Execute();

                    }
                    catch (Exception e)
                    {
                        // Unless IgnoreStopFailures is set, a STOP failure fails the step even
                        // when a result was already read.
                        if (IgnoreStopFailures == false)
                        {
                            string strMessage =
                         String.Format(
                             "StopActivity Exception Message {0}, Stack Trace {1}",
                             e.Message,
                             e.StackTrace);
                            Logger.LogMessage(LogGroup, currentmethod,
                                strMessage,
                                TraceEventType.Error, AddTimeToLogMessage);
                            // Only the message goes to the report; the stack trace stays in the
                            // log.
                            parametricdata.ErrorMessage = e.Message;
                            // Returned from inside the try, so the finally block still releases
                            // the lock and logs the exit.
                            returncode = (int)
                                CfcNexTestErrorCodes.ReadFactoryFailureStopAppl;
                            return returncode;
                        }

                    }
                }

                // Set unconditionally here, so the failure branch below is never taken.
                returncode = (int) CfcNexTestErrorCodes.Pass;

                // Informational only; this value plays no part in the result.
                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format(
                        "using factory seem location {0}",
                        SetProductAttributes.FactorySeemLocationInHex),
                    TraceEventType.Information, AddTimeToLogMessage);


                if (returncode != (int) CfcNexTestErrorCodes.Pass)
                {
                    Logger.LogMessage(LogGroup, currentmethod,
                        String.Format(
                            "Reading of factory info failed with return code {0}",
                            returncode), TraceEventType.Error,
                        AddTimeToLogMessage);
                    returncode =
                        (int) CfcNexTestErrorCodes.ReadCountryFailure;
                    parametricdata.ErrorMessage =
                        ((CfcNexTestErrorCodes) returncode).ToString();
                }
            }
            catch (TestCommandException tce)
            {
                // This handler must come before the general Exception handler, because C# rejects
                // a more specific catch placed after a general one.
                returncode = (int) CfcNexTestErrorCodes.ReadCountryFailure;
                parametricdata.ErrorMessage = tce.Message;
                msg = String.Format(
                    "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    tce.ErrorCode, tce.Message,
                    tce.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                // Exceptions that are not TestCommandException end here and become
                // ProgrammingError.
                msg = String.Format(
                    "Exception Message {0}, Stack Trace {1}", e.Message,
                    e.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int) CfcNexTestErrorCodes.ProgrammingError;
            }
            finally
            {
                // The flag check matters: an early return before Enter would otherwise make Exit
                // throw SynchronizationLockException.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, currentmethod,
                    "exit...",
                    TraceEventType.Information, AddTimeToLogMessage);
            }

            return returncode;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = (int) CfcNexTestErrorCodes.TestSkipped
        }
    }
}
