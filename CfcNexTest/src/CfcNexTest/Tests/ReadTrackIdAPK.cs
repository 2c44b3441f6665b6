/*
 * Reads the phone's ro.trackid value through the on-device app and records it for later steps.
 * Execute looks up the port's network interface and waits for the _apklock monitor. It then
 * connects by IP address and runs START, TELL and STOP for the VERSION category. On success the
 * value goes to TrackId and, upper-cased, to the report text. The finally block copies TrackId
 * into the phone identifiers whatever the outcome, and VerifyTrackIdAPK calls this Execute before
 * comparing TrackId with the business-system value.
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
    /// Reads ro.trackid from the phone through the on-device app over its network interface.
    /// </summary>
    [Test(Code = "RTIDAP", Name = "READ_TRACK_ID_APK",
        Group = "APK", CqaGroup = "CFC Verification",
        Description = "Read Track Id using APK command")]
    public class ReadTrackIdAPK : BaseTest
    {
        /// <summary>
        /// Set in the static initializer, so it holds "ReadTrackIdAPK". Being private static, it is
        /// also the group for this Execute's messages when a derived step calls it.
        /// </summary>
        private static readonly string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// A nonzero value is passed to the app as a TELL receive timeout prefix; zero omits the
        /// prefix.
        /// </summary>
        [TestParameter(DefaultValue = "0",
            Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public Int32 Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Applied once per run, before ConnectToDevice.
        /// </summary>
        [TestParameter(DefaultValue = "60000",
            Description = "apk socket connect timeout in ms")]
        public Int32 Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// When true, a STOP exception is dropped and the run goes on to Pass with the value
        /// already read.
        /// </summary>
        [TestParameter(DefaultValue = "false",
            Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// Public so the verify step can read the raw value after calling this Execute. It holds
        /// empty text unless the pass path assigns the response.
        /// </summary>
        public string TrackId { get; set; }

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
            const string CategoryName = "VERSION";
            // A local, so the timeout prefix is added afresh each run, e.g. 2000 ms gives
            // "TELL_PARAM_RX_TIMEOUT_MS=2000 GET_SYSTEM_PROPERTY ro.trackid".
            string tellCmd = "GET_SYSTEM_PROPERTY ro.trackid";
            string tellCmd_inner = "TELL_PARAM_RX_TIMEOUT_MS=" +
                                   Internal_TimeoutIn_ms + " ";

            if (Internal_TimeoutIn_ms != 0)
            {
                tellCmd = tellCmd_inner + tellCmd;
            }

            string response = string.Empty;

            string msg = string.Empty;

            // Cleared first because the finally block always copies TrackId into the phone
            // identifiers, even on failure.
            TrackId = string.Empty;

            // Monitor.Enter sets this true only once the lock is held; the finally block uses it
            // to decide whether to call Exit.
            bool apkLockTaken = false;
            try
            {
                const InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE networkInterfaceType =
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK;
                PnPDeviceInterface pnpdi =
                    testcommandclass.MyManager.FindInterfaceForDevice(
                        portNumber, networkInterfaceType);
                // The app is reached by IP address, so a port without a network interface or
                // configuration aborts the test sequence.
                if (pnpdi == null || pnpdi.NetworkConfiguration == null)
                {
                    returncode = (int) CfcNexTestErrorCodes.
                        AbortTestSequenceCannotExecuteTest;
                    if (pnpdi == null)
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
                    // Returned before the lock is requested, so the finally block skips
                    // Monitor.Exit but still writes the empty TrackId to the phone identifiers.
                    return returncode;
                }

                string ipAddress = pnpdi.NetworkConfiguration.IPAddress;

                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                Logger.LogMessage(LogGroup, currentmethod,
                    "waiting for APK execute lock...",
                    TraceEventType.Information, AddTimeToLogMessage);
                // Waits until no other step holds _apklock. BluetoothTestAPK takes the same lock,
                // so their app sessions never overlap.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, currentmethod,
                    string.Format("using IP Address {0} to connect APK",
                        ipAddress),
                    TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "executing APK test");


                // The connect timeout must be set before connecting, or the app's own value
                // applies.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipAddress);

                START start = new START(CategoryName);
                start.Execute();
                // Recorded after START succeeds, so STOP is only attempted for an activity that
                // was started.
                bStartActivity = true;

                // If TELL throws, the outer catches handle it directly and no STOP is sent, since
                // only the block below issues STOP.
                TELL tell = new TELL(CategoryName, tellCmd);
                tell.Execute();

                // Cleared again just before the read, so only this TELL's reply can reach TrackId.
                response = string.Empty;
                // The response parameter key is the property name in upper case.
                response = tell.GetResponseParameterValue("RO.TRACKID");

                if (bStartActivity)
                {
                    // A STOP failure fails the test unless IgnoreStopFailures is set, even when
                    // the track id was already read.
                    try
                    {
                        STOP stop = new STOP(CategoryName);
                        stop.Execute();
                    }
                    catch (Exception e)
                    {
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
                            // Only the message reaches the report; the stack trace goes to the
                            // log.
                            parametricdata.ErrorMessage = e.Message;
                            // Returned inside the try, so the lock is still released. TrackId is
                            // not yet assigned, so the phone identifiers get empty text even
                            // though a value was read.
                            returncode = (int) CfcNexTestErrorCodes.
                                ReadFactoryFailureStopAppl;
                            return returncode;
                        }
                    }
                }

                // Set unconditionally here, so the else branch below cannot be reached through
                // this path.
                returncode = (int) CfcNexTestErrorCodes.Pass;

                // Informational only; this value is not used in the result.
                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format(
                        "using factory seem location {0}",
                        SetProductAttributes.FactorySeemLocationInHex),
                    TraceEventType.Information, AddTimeToLogMessage);

                // Always true on this path, so TrackId is set from the reply whenever STOP
                // succeeds or its failure is ignored.
                if (returncode == (int) CfcNexTestErrorCodes.Pass)
                {
                    TrackId = response;
                    // The report gets the upper-case id, while TrackId keeps the raw text for the
                    // comparison in derived steps.
                    parametricdata.TestTextValue = TrackId.ToUpper();
                }
                else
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
                // Caught before the general handler, as C# requires; a TestCommandException from
                // START or TELL maps to ReadCountryFailure.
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
                msg = String.Format(
                    "Exception Message {0}, Stack Trace {1}", e.Message,
                    e.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, AddTimeToLogMessage);
                // Any other exception, including a null reply reaching ToUpper, maps to
                // ProgrammingError.
                parametricdata.ErrorMessage = e.Message;
                returncode = (int) CfcNexTestErrorCodes.ProgrammingError;
            }
            finally
            {
                // Exit is called only when Enter succeeded; calling it without owning the lock
                // would throw SynchronizationLockException.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                // Runs on every exit path. The scanned id is filled from the phone only when
                // nothing was scanned, and an existing scan is never overwritten.
                CurrentPhoneIdentifiers.PhoneTrackId = TrackId;
                if (string.IsNullOrEmpty(
                    CurrentPhoneIdentifiers.ScannedTrackId) == true)
                {
                    CurrentPhoneIdentifiers.ScannedTrackId = TrackId;
                }

                Logger.LogMessage(LogGroup, currentmethod,
                    "exit...",
                    TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached after a catch or after the pass path; early returns inside the try still run
            // the finally block first.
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
