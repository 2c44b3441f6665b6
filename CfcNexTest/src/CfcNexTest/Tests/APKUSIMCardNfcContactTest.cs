/*
 * Runs a SIM-card NFC check on an Android unit by driving an NFC test activity in an APK over the
 * unit's network interface. It first reads the required USIM count from the download set and skips
 * the test when that count is zero. Otherwise it looks up the port's IP address, holds `_apklock`,
 * connects, starts the activity and sends `TELL` commands in a fixed order: disable NFC, enable
 * NFC, poll until the state is on, optionally set and enable the secure element, read back its ID
 * and compare it, then disable it and stop the activity. Each failing step writes its own error
 * code and message into `parametricdata`, and exceptions are mapped to codes before the lock is
 * released in `finally`.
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
    [Test(Code = "APKUSN", Name = "APK_USIM_Card_NFC", Group = "MODEM", CqaGroup = "SIM Card", Description = "verifies the NFC contact of SIM card")]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class APKUSIMCardNfcContactTest : BaseTest
    {
        /// <summary>
        /// Reflection on the current method's declaring type yields this class's name, which is
        /// used as the log group for every message this test writes.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        #region TestParameters

        /// <summary>
        /// When non-zero, every `TELL` command string built in `Execute` is prefixed with a
        /// receive-timeout parameter. For example, 3000 turns "ENABLE_NFC" into
        /// "TELL_PARAM_RX_TIMEOUT_MS=3000 ENABLE_NFC". A value of 0 sends the commands without the
        /// prefix.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Handed to `AndroidAPI.SetConnectTimeout` just before `ConnectToDevice`, so it bounds the
        /// socket connect to the unit's IP address.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Slept before every state poll, including the first. With the default 5000 ms and four
        /// polls, up to 20000 ms of sleeping can pass before the state check gives up.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "delay to wait for NFC to enable")]
        public int DelayPostEnableNfc { get; set; }

        /// <summary>
        /// Sent in the `SET_SECURE_ELEMENT_ID` command and compared, exactly and case-sensitively,
        /// with the ID read back from the unit.
        /// </summary>
        [TestParameter(DefaultValue = "com.mot.uicc.ID", Description = "nfc secure element id")]
        public string NfcSecureElementId { get; set; }

        /// <summary>
        /// Applies only to an exception from the final `STOP`. When true, that exception is
        /// swallowed and the status from the earlier steps stands; when false, the test returns
        /// `STOP_ACTIVITY_FAIL`.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// When true, the set and enable secure-element commands are skipped, so the test only
        /// reads the ID back, compares it and then disables the secure element.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "follows KitKat testing procedure")]
        public bool ExecutePostKitKatTestProcedure { get; set; }

        #endregion TestParameters

        #region PreConditions

        /// <summary>
        /// `TestSkipped` (3) is written to `ResultReading` when no SIM card is required;
        /// `TestPassed` has the same value as `ErrorCodes.TESTING_PASSED`.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = ErrorCodes.TESTING_PASSED,
            TestSkipped = 3
        }

        #endregion PreConditions

        /// <summary>
        /// Returns `ErrorCodes.TESTING_PASSED` both on success and on a skip. Any other value is
        /// the code of the first step that failed, and in most failure cases
        /// `parametricdata.ErrorMessage` holds the reason.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = 0;
            string sNumberSimCardsRequired = string.Empty;
            int nNumberSimCardsRequiredCount = 0;
            string strDisableNfc = "DISABLE_NFC";
            string strEnableNfc = "ENABLE_NFC";
            string strSetSecureElementIdNfc = "SET_SECURE_ELEMENT_ID SECURE_ELEMENT_ID=" + NfcSecureElementId;
            string strEnableSecureElementIdNfc = "ENABLE_SECURE_ELEMENT_ID";
            string strGetSecureElementIdNfc = "GET_SECURE_ELEMENT_ID";
            string strDisableSecureElementIdNfc = "DISABLE_SECURE_ELEMENT_ID";
            string strGetEnableStateNfc = "GET_NFC_STATE";
            string strTellTimeOut;
            // The prefix ends in a space so that the command name that follows stays a separate
            // token.
            strTellTimeOut =  String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                strDisableNfc = strTellTimeOut + strDisableNfc;
                strEnableNfc = strTellTimeOut + strEnableNfc;
                strSetSecureElementIdNfc = strTellTimeOut + strSetSecureElementIdNfc;
                strEnableSecureElementIdNfc = strTellTimeOut + strEnableSecureElementIdNfc;
                strGetSecureElementIdNfc = strTellTimeOut + strGetSecureElementIdNfc;
                strDisableSecureElementIdNfc = strTellTimeOut + strDisableSecureElementIdNfc;
                strGetEnableStateNfc = strTellTimeOut + strGetEnableStateNfc;
            }
            bool successfulStartApk = false;
            string NfcActivityName = "NFC_TEST";
            string strRetrievedNfcSecureId = string.Empty;

            // Set by the `ref` overload of `Monitor.Enter` only once the lock is actually held, so
            // `finally` exits the monitor only if it was entered.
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

                // A failed category lookup is returned unchanged, before any device interface
                // lookup or lock is attempted.
                if (status != (int)ErrorCodes.TESTING_PASSED)
                {
                    Logger.LogMessage(LogGroup, methodname, String.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", status) , TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // The category value must parse as an integer. "1" continues with a count of 1,
                // while an empty or non-numeric string returns `CATEGORY_SIM_CARD_NUMBER_FAILED`.
                if (!Int32.TryParse(sNumberSimCardsRequired, out nNumberSimCardsRequiredCount))
                {
                    status = ErrorCodes.CATEGORY_SIM_CARD_NUMBER_FAILED;
                    Logger.LogMessage(LogGroup, methodname, String.Format("Number of sim cards required is not a number  status= {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // Only an exact 0 skips the test. Any other parsed value, including a negative
                // one, runs the full NFC check.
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
                // A missing interface and a present interface without a network configuration both
                // return `NET_CONFIG_FAIL`, but each gets its own message.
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
                string strIpAddress = di.NetworkConfiguration.IPAddress;

                // -----------------------------------------------
                //Updating progress bar test progress
                // -----------------------------------------------
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // The lock is taken only after the preconditions and the interface lookup succeed,
                // so skipped or misconfigured units never wait on it. It is held through the
                // connect and every command, up to `finally`.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, methodname, String.Format("using IP Address {0} to connect APK", strIpAddress), TraceEventType.Information, AddTimeToLogMessage);

                // -----------------------------------------------
                // Preparing environment for APK testing
                // -----------------------------------------------
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }

                // The timeout must be set before `ConnectToDevice` so that it applies to this
                // connection.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(strIpAddress);

                // -----------------------------------------------
                // Starting NFC test activity
                // -----------------------------------------------
                new START(NfcActivityName).Execute();
                // Becomes true only if `START` returns without throwing, and it gates the `STOP`
                // call at the end of the success path.
                successfulStartApk = true;

                // -----------------------------------------------
                // Disabling NFC device
                // -----------------------------------------------
                TELL tDisableNfc = new TELL(NfcActivityName, strDisableNfc);
                status = tDisableNfc.Execute();
                tDisableNfc.GetLastRetiredCommandSession();
                string result = tDisableNfc.GetResponseParameterValue("RESULT");
                // A step passes only if the command status is `TESTING_PASSED` and `RESULT` is
                // exactly "PASS", compared case-sensitively. If the status passes but `RESULT`
                // comes back null, the `Equals` call throws and the generic catch returns
                // `GENERIC_CATCH_EXCEPTION`. The same check is used for every command step below.
                if (status != ErrorCodes.TESTING_PASSED || !result.Equals("PASS"))
                {
                    status = ErrorCodes.DISABLE_NFC_FAIL;
                    // The unit's `RESULT_DATA` becomes the error message. If it is empty, the name
                    // of the `CfcNexTestErrorCodes` member with the same numeric value is used
                    // instead, and `Enum.GetName` gives null when no member has that value.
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
                // Counts polls. The loop condition `++retryCount < MAX_STATE_RETRIES` allows
                // exactly four polls, each preceded by a `DelayPostEnableNfc` sleep.
                int retryCount = 0;
                string nfcDeviceState = string.Empty;
                TELL tGetState = new TELL(NfcActivityName, strGetEnableStateNfc);
                do
                {
                    Thread.Sleep(DelayPostEnableNfc);
                    // The return status of the state poll is not checked; only the `STATE`
                    // response value decides whether polling continues.
                    tGetState.Execute();
                    nfcDeviceState = tGetState.GetResponseParameterValue("STATE");
                    // The state is lowered before comparing, so "ON" or "On" also count. For
                    // example, "ON" on the third poll ends the loop after three sleeps.
                    if (!string.IsNullOrEmpty(nfcDeviceState) && nfcDeviceState.ToLower().Equals("on"))
                    {
                        break;
                    }
                } while (++retryCount < MAX_STATE_RETRIES);
                // Checked again after the loop because the loop also ends when the polls run out.
                // An empty or non-"on" final state returns `GET_STATE_NFC_FAIL`, with the last
                // state in the message.
                if (string.IsNullOrEmpty(nfcDeviceState) || !nfcDeviceState.ToLower().Equals("on"))
                {
                    parametricdata.ErrorMessage = string.Format("GetEnableStateNfc failed with status {0}", nfcDeviceState);
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    status = ErrorCodes.GET_STATE_NFC_FAIL;
                    return status;
                }

                // -----------------------------------------------
                // Setting and enabling Secure Element Id (SIM NFC) - nfc secure id
                // -----------------------------------------------
                if (!ExecutePostKitKatTestProcedure)
                {
                    TELL tSetSecureElement = new TELL(NfcActivityName, strSetSecureElementIdNfc);
                    status = tSetSecureElement.Execute();
                    tSetSecureElement.GetLastRetiredCommandSession();
                    result = tSetSecureElement.GetResponseParameterValue("RESULT");
                    if (status != ErrorCodes.TESTING_PASSED || !result.Equals("PASS"))
                    {
                        status = ErrorCodes.SET_SECURE_ELEMENT_ID_NFC_FAIL;
                        parametricdata.ErrorMessage = tSetSecureElement.GetResponseParameterValue("RESULT_DATA");
                        if (string.IsNullOrEmpty(parametricdata.ErrorMessage))
                        {
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        }
                        Logger.LogMessage(LogGroup, methodname, string.Format("setSecureElementNfcTell failed, status {0}, error {1}", status, parametricdata.ErrorMessage), TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }

                    TELL tEnableSecureElement = new TELL(NfcActivityName, strEnableSecureElementIdNfc);
                    status = tEnableSecureElement.Execute();
                    tEnableSecureElement.GetLastRetiredCommandSession();
                    result = tEnableSecureElement.GetResponseParameterValue("RESULT");
                    if (status != ErrorCodes.TESTING_PASSED || !result.Equals("PASS"))
                    {
                        status = ErrorCodes.ENABLE_SECURE_ELEMENT_ID_NFC_FAIL;
                        parametricdata.ErrorMessage = tEnableSecureElement.GetResponseParameterValue("RESULT_DATA");
                        if (string.IsNullOrEmpty(parametricdata.ErrorMessage))
                        {
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        }
                        Logger.LogMessage(LogGroup, methodname, string.Format("enableSecureElementNfcTell failed, status {0}, error {1}", status, parametricdata.ErrorMessage), TraceEventType.Error, AddTimeToLogMessage);
                        return status;
                    }
                }

                // -----------------------------------------------
                // Verify retrieved Secure Element Id (SIM NFC) - nfc secure id
                // -----------------------------------------------
                TELL tGetSecureElement = new TELL(NfcActivityName, strGetSecureElementIdNfc);
                // The command status of this readback is not checked. Only the returned
                // `SECURE_ELEMENT_ID` decides pass or fail.
                tGetSecureElement.Execute();
                tGetSecureElement.GetLastRetiredCommandSession();
                strRetrievedNfcSecureId = tGetSecureElement.GetResponseParameterValue("SECURE_ELEMENT_ID");
                // An empty ID or any difference from `NfcSecureElementId`, including in letter
                // case, fails the test with `GET_SECURE_ELEMENT_ID_NFC_FAIL`. The message shows
                // both the read and the expected values.
                if (string.IsNullOrEmpty(strRetrievedNfcSecureId) || !strRetrievedNfcSecureId.Equals(NfcSecureElementId))
                {
                    parametricdata.ErrorMessage = String.Format("SIM Secure Element Id {0} does not match expected value {1}", strRetrievedNfcSecureId, NfcSecureElementId);
                    status = ErrorCodes.GET_SECURE_ELEMENT_ID_NFC_FAIL;
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return status;

                }
                Logger.LogMessage(LogGroup, methodname, String.Format("SIM Secure Element Id {0} matches expected value {1}", strRetrievedNfcSecureId, NfcSecureElementId), TraceEventType.Information, AddTimeToLogMessage);
                status = ErrorCodes.TESTING_PASSED;

                // -----------------------------------------------
                // Disable Secure Element Id (SIM NFC) - nfc secure id
                // -----------------------------------------------
                TELL tDisableSecureElement = new TELL(NfcActivityName, strDisableSecureElementIdNfc);
                // The secure element is disabled after a successful match in both procedure modes.
                // A failure here still fails the test even though the ID matched.
                status = tDisableSecureElement.Execute();
                tDisableSecureElement.GetLastRetiredCommandSession();
                result = tDisableSecureElement.GetResponseParameterValue("RESULT");
                if (status != ErrorCodes.TESTING_PASSED || !result.Equals("PASS"))
                {
                    status = ErrorCodes.DISABLE_SECURE_ELEMENT_ID_NFC_FAIL;
                    parametricdata.ErrorMessage = tDisableSecureElement.GetResponseParameterValue("RESULT_DATA");
                    if (string.IsNullOrEmpty(parametricdata.ErrorMessage))
                    {
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    }
                    Logger.LogMessage(LogGroup, methodname, string.Format("disableSecureElementNfcTell failed, status {0}, error {1}", status, parametricdata.ErrorMessage), TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }
                //end of testing
                if (successfulStartApk)
                {
                    try
                    {
                        new STOP(NfcActivityName).Execute();
                    }
                    catch (Exception ex)
                    {
                        if (!IgnoreStopFailures)
                        {
                            string strErr = String.Format("StopActivity Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                            Logger.LogMessage(LogGroup, methodname, strErr, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = ex.Message;
                            status = ErrorCodes.STOP_ACTIVITY_FAIL;
                            return status;
                        }
                    }
                }
            }
            catch (TestCommandException tcExcep)
            {
                parametricdata.ErrorMessage = tcExcep.Message;
                status = ErrorCodes.CATEGORY_NFC_NETWORK;
                string errString = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcExcep.ErrorCode, tcExcep.Message, tcExcep.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                // Any other exception, including a null `RESULT` reaching `Equals` or a failing
                // connect, becomes `GENERIC_CATCH_EXCEPTION`, with the exception message copied
                // into the parametric data.
                Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errString = String.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                status = ErrorCodes.GENERIC_CATCH_EXCEPTION;
            }
            finally
            {
                // Runs on every exit, including the early returns and both catches, so the APK
                // lock is never left held by this test.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached after the success path or a caught exception. The status at this point is
            // either the value from the last secure-element step or the code set by a catch.
            return (status);
        }
    }
}
