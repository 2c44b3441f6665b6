/*
 * Runs a SIM NFC contact check against an on-device test activity reached over the network. It
 * reads the required SIM count from the download set and skips on zero. Otherwise it resolves the
 * port's IP address, takes the shared APK lock and connects. It then starts the activity and sends
 * TELL commands in a fixed order: disable NFC, enable NFC, poll the state until it reads on, then
 * read the secure element identifier and compare it with the parameter. The first failing step
 * returns its own error code. Exceptions map to one of two codes, and the finally block releases
 * the lock whichever path ends the run.
 */
using CfcNexTest;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;

using Pritatro.AndroidInterface;
using PnPDeviceManagement;

using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using testcommandsharp;

using TraceEventType = System.Diagnostics.TraceEventType;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Same test code and name as the classic variant, so the two must not both be active for one
    /// station; this one never sets or enables the secure element and only reads its identifier.
    /// </summary>
    [Test(Code = "APKUSN", Name = "APK_USIM_Card_NFC", Group = "MODEM", CqaGroup = "SIM Card", Description = "verifies the NFC contact of SIM card")]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class APKUSIMCardNfcContactPostKitKatTest : BaseTest
    {
        /// <summary>
        /// The log group comes from the declaring type by reflection, so log lines follow the class
        /// name if the class is renamed.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        #region TestParameters

        /// <summary>
        /// A nonzero value is sent to the activity as a receive timeout prefixed to every command;
        /// zero sends no prefix.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Handed to AndroidAPI.SetConnectTimeout just before ConnectToDevice, once per run.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Applied before every state poll, so the total wait runs from one to four times this
        /// value.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "delay to wait for NFC to enable")]
        public int DelayPostEnableNfc { get; set; }

        /// <summary>
        /// Only compared against, never written to the phone, so the phone must already report
        /// exactly this identifier, case-sensitive.
        /// </summary>
        [TestParameter(DefaultValue = "com.mot.uicc.ID", Description = "nfc secure element id")]
        public string NfcSecureElementId { get; set; }

        /// <summary>
        /// Affects only exceptions thrown by the final STOP; failures of every earlier step still
        /// return their own codes.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        #endregion TestParameters

        #region PreConditions

        /// <summary>
        /// The skipped value is cast to float and stored in the result reading, so a skipped unit
        /// can be told apart while the returned status is still a pass.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Mirrors the framework's pass code, so a passing run and this member share one value.
            /// </summary>
            TestPassed = ErrorCodes.TESTING_PASSED,
            TestSkipped = 3
        }

        #endregion PreConditions

        /// <summary>
        /// Same order as the classic variant, without the secure element set, enable and disable
        /// steps; the identifier read follows directly after NFC reports on.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // The method name is read by reflection and tags every log line written by this run.
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = 0;
            string sNumberSimCardsRequired = string.Empty;
            int nNumberSimCardsRequiredCount = 0;
            string strDisableNfc = "DISABLE_NFC";
            string strEnableNfc = "ENABLE_NFC";
            string strGetSecureElementIdNfc = "GET_SECURE_ELEMENT_ID";
            string strGetEnableStateNfc = "GET_NFC_STATE";
            string strTellTimeOut;
            // Example: a timeout of 2000 gives "TELL_PARAM_RX_TIMEOUT_MS=2000 GET_NFC_STATE".
            strTellTimeOut = String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            // Any nonzero value adds the prefix, including a negative one; for example, -1 gives
            // "TELL_PARAM_RX_TIMEOUT_MS=-1 DISABLE_NFC".
            if (Internal_TimeoutIn_ms != 0)
            {
                strDisableNfc = strTellTimeOut + strDisableNfc;
                strEnableNfc = strTellTimeOut + strEnableNfc;
                strGetSecureElementIdNfc = strTellTimeOut + strGetSecureElementIdNfc;
                strGetEnableStateNfc = strTellTimeOut + strGetEnableStateNfc;
            }
            // Set only after START returns, so STOP is attempted only for an activity that was
            // actually started.
            bool successfulStartApk = false;
            // START, every TELL and STOP address the activity by this one name.
            string NfcActivityName = "NFC_TEST";

            string strRetrievedNfcSecureId = string.Empty;

            // Passed by ref to Monitor.Enter, so the finally block releases the lock only if this
            // run acquired it; returns before the lock step leave it untouched.
            bool apkLockTaken = false;
            try
            {
                // -----------------------------------------------
                // Evaluating preconditions - USIM Card Category
                // -----------------------------------------------
                status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData , "CATEGORY",
                                                             "NUMBER_OF_USIM_CARDS", "VERSION",
                                                             CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                             CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD,
                                                             ref parametricdata, out sNumberSimCardsRequired);

                // A missing or unreadable category ends the test with the lookup's own status
                // before any device is contacted.
                if (status != (int)ErrorCodes.TESTING_PASSED)
                {
                    Logger.LogMessage(LogGroup, methodname, String.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", status) , TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // Non-numeric counts fail instead of skipping, so a bad download set cannot hide
                // the test.
                if (!Int32.TryParse(sNumberSimCardsRequired, out nNumberSimCardsRequiredCount))
                {
                    status = ErrorCodes.CATEGORY_SIM_CARD_NUMBER_FAILED;
                    Logger.LogMessage(LogGroup, methodname, String.Format("Number of sim cards required is not a number  status= {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // Only zero skips the test; the result reading carries the skipped value while the
                // returned status is a pass.
                if (nNumberSimCardsRequiredCount == 0)
                {
                    Logger.LogMessage(LogGroup, methodname, String.Format("No SIM card required, skipping test"), TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = (float)PreConditionEnum.TestSkipped;
                    status = ErrorCodes.TESTING_PASSED;
                    return status;
                }

                // -----------------------------------------------
                // Get interface of device port number
                // -----------------------------------------------
                PnPDeviceInterface di = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // Both objects are needed, because the activity is reached through the IP address
                // held in the network configuration.
                if (di == null || di.NetworkConfiguration == null)
                {
                    status = ErrorCodes.NET_CONFIG_FAIL;
                    if (di == null)
                    {
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }
                // This address is used only for the connection below, which happens after the lock
                // is held.
                string strIpAddress = di.NetworkConfiguration.IPAddress;

                // -----------------------------------------------
                //Updating progress bar test progress
                // -----------------------------------------------
                if (UpdateTestProgress != null)
                {
                    // The progress callback is optional, and each report is guarded by a null
                    // check.
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Blocks until no other run holding _apklock is inside its APK session; the
                // connect, every command and STOP all run while the lock is held.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, methodname, String.Format("using IP Address {0} to connect APK", strIpAddress), TraceEventType.Information, AddTimeToLogMessage);

                // -----------------------------------------------
                // Preparing environment for APK testing
                // -----------------------------------------------
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }

                // The timeout is set before the connect call, so the value configured for this run
                // is in place when ConnectToDevice starts.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                // From here on, any exception is caught below and turned into a status, and the
                // finally block still releases the lock.
                AndroidAPI.ConnectToDevice(strIpAddress);

                // -----------------------------------------------
                // Starting NFC test activity
                // -----------------------------------------------
                new START(NfcActivityName).Execute();
                successfulStartApk = true;

                // -----------------------------------------------
                // Disabling NFC device
                // -----------------------------------------------
                TELL tDisableNfc = new TELL(NfcActivityName, strDisableNfc);
                // The step passes only when the command status is a pass and RESULT equals "PASS";
                // on failure the activity's RESULT_DATA becomes the error message.
                status = tDisableNfc.Execute();
                tDisableNfc.GetLastRetiredCommandSession();
                string result = tDisableNfc.GetResponseParameterValue("RESULT");
                // A missing RESULT makes Equals throw, and the generic catch then reports it.
                if (status != ErrorCodes.TESTING_PASSED || !result.Equals("PASS"))
                {
                    status = ErrorCodes.DISABLE_NFC_FAIL;
                    // The activity's own failure text is preferred; the enum name below is used
                    // only when RESULT_DATA is empty or missing.
                    parametricdata.ErrorMessage = tDisableNfc.GetResponseParameterValue("RESULT_DATA");
                    if (string.IsNullOrEmpty(parametricdata.ErrorMessage))
                    {
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    }
                    Logger.LogMessage(LogGroup, methodname, string.Format("DisableNfc failed, status {0}, error {1}", status, parametricdata.ErrorMessage), TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // -----------------------------------------------
                // Enabling NFC device
                // -----------------------------------------------
                TELL tEnableNfc = new TELL(NfcActivityName, strEnableNfc);
                status = tEnableNfc.Execute();
                tEnableNfc.GetLastRetiredCommandSession();
                result = tEnableNfc.GetResponseParameterValue("RESULT");
                // Follows the same rule as the disable step but fails with ENABLE_NFC_FAIL, so the
                // code shows which of the two radio steps broke.
                if (status != ErrorCodes.TESTING_PASSED || !result.Equals("PASS"))
                {
                    status = ErrorCodes.ENABLE_NFC_FAIL;
                    parametricdata.ErrorMessage = tEnableNfc.GetResponseParameterValue("RESULT_DATA");
                    if (string.IsNullOrEmpty(parametricdata.ErrorMessage))
                    {
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    }
                    Logger.LogMessage(LogGroup, methodname, string.Format("EnableNfc failed, status {0}, error {1}", status, parametricdata.ErrorMessage), TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // -----------------------------------------------
                // Get NFC device state
                // -----------------------------------------------
                const int MAX_STATE_RETRIES = 4;
                // The counter is compared after being pre-incremented, so the values 1, 2 and 3
                // continue and 4 stops. At the default 5000 ms, a device that first reports on at
                // the second poll has waited 10000 ms.
                int retryCount = 0;
                string nfcDeviceState = string.Empty;
                // One command object is reused for every poll, and each poll re-reads STATE from
                // the latest response.
                TELL tGetState = new TELL(NfcActivityName, strGetEnableStateNfc);
                do
                {
                    // The delay comes before each poll; four polls at most, since the counter is
                    // pre-incremented.
                    Thread.Sleep(DelayPostEnableNfc);
                    tGetState.Execute();
                    nfcDeviceState = tGetState.GetResponseParameterValue("STATE");
                    // ToLower makes the match ignore case, so "ON" and "On" also end the loop.
                    if (!string.IsNullOrEmpty(nfcDeviceState) && nfcDeviceState.ToLower().Equals("on"))
                    {
                        break;
                    }
                } while (++retryCount < MAX_STATE_RETRIES);
                // Also reached when the retries run out, so this check decides the state failure.
                if (string.IsNullOrEmpty(nfcDeviceState) || !nfcDeviceState.ToLower().Equals("on"))
                {
                    // The message carries the last STATE read, which is empty if the activity
                    // never returned one.
                    parametricdata.ErrorMessage = string.Format("GetEnableStateNfc failed with status {0}", nfcDeviceState);
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    status = ErrorCodes.GET_STATE_NFC_FAIL;
                    return status;
                }

                // -----------------------------------------------
                // Verify retrieved Secure Element Id (SIM NFC) - nfc secure id
                // -----------------------------------------------
                TELL tGetSecureElement = new TELL(NfcActivityName, strGetSecureElementIdNfc);
                // The command status is ignored; only an exact identifier match passes this step.
                tGetSecureElement.Execute();
                tGetSecureElement.GetLastRetiredCommandSession();
                strRetrievedNfcSecureId = tGetSecureElement.GetResponseParameterValue("SECURE_ELEMENT_ID");
                // Equals is ordinal and case-sensitive. For example, with the default parameter a
                // reported "com.mot.uicc.id" fails, and an empty value fails as well.
                if (string.IsNullOrEmpty(strRetrievedNfcSecureId) || !strRetrievedNfcSecureId.Equals(NfcSecureElementId))
                {
                    parametricdata.ErrorMessage = String.Format("SIM Secure Element Id {0} does not match expected value {1}", strRetrievedNfcSecureId, NfcSecureElementId);
                    status = ErrorCodes.GET_SECURE_ELEMENT_ID_NFC_FAIL;
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return status;

                }
                // Logged only on a match, with both the retrieved and the expected identifier.
                Logger.LogMessage(LogGroup, methodname, String.Format("SIM Secure Element Id {0} matches expected value {1}", strRetrievedNfcSecureId, NfcSecureElementId), TraceEventType.Information, AddTimeToLogMessage);
                // This is the final status unless stopping the activity fails and failures are not
                // ignored.
                status = ErrorCodes.TESTING_PASSED;

                //end of testing
                if (successfulStartApk)
                {
                    // STOP runs in its own try block, so its exception goes to the inner catch
                    // instead of the outer ones. This point is reached only when every earlier
                    // step passed, because each earlier failure returns before it.
                    try
                    {
                        new STOP(NfcActivityName).Execute();
                    }
                    catch (Exception ex)
                    {
                        // When failures are ignored, the pass status above is kept and the
                        // exception is not logged.
                        if (!IgnoreStopFailures)
                        {
                            string strErr = String.Format("StopActivity Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                            Logger.LogMessage(LogGroup, methodname, strErr, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = ex.Message;
                            // Replaces the pass status only when stop failures are not ignored;
                            // the exception message becomes the error text.
                            status = ErrorCodes.STOP_ACTIVITY_FAIL;
                            return status;
                        }
                    }
                }
            }
            catch (TestCommandException tcExcep)
            {
                // The command exception's message becomes the error text reported for the unit.
                parametricdata.ErrorMessage = tcExcep.Message;
                // All test command exceptions map to one network category code, whatever step
                // threw them.
                status = ErrorCodes.CATEGORY_NFC_NETWORK;
                // The exception's own error code appears only in this log line and not in the
                // returned status.
                string errString = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcExcep.ErrorCode, tcExcep.Message, tcExcep.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                // Catches everything else, including the exception Equals raises when a step
                // returns no RESULT.
                Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errString = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                // Every exception other than a test command exception ends with this one code; the
                // message and stack trace go only to the log.
                status = ErrorCodes.GENERIC_CATCH_EXCEPTION;
            }
            finally
            {
                // Monitor.Exit throws when the calling thread does not own the lock, so the flag
                // keeps runs that returned before the lock step from calling it.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached after a full pass, a tolerated stop failure or either catch block, and
            // returns whatever status that path left.
            return (status);
        }
    }
}
