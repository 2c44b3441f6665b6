/*
 * Three device tests read a MAC address from an Android device through an on-device app and
 * compare it, ignoring case, with the value stored in the phone's unit data set. Each test finds
 * the network interface for the test port and takes its IP address. Then, while holding the shared
 * _apklock, it sets the connect timeout, connects, fetches the expected value and starts an
 * activity. It re-sends TELL commands until a response passes or the properties timeout runs out,
 * and ends with STOP. The single-command Bluetooth test falls back to the base class's enable,
 * read and disable sequence when the device reports no MAC.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// This test is to verify the bluetooth mac address reported by device is correct
    /// verify MAC address from phone is equal to MAC Addres passed from the web service
    /// </summary>
    [Test(Code = "VBTMACEN", Name = "CQA_VERIFY_BLUETOOTH_MAC_ADDRESS", Group = "APK", CqaGroup = "BLUETOOTH",
        Description = "Verify bluetooth mac address using APK command and enable bt,disable bt in end")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class VerifyBTMac : BaseTest
    {
        /// <summary>
        /// Conditions for test excution status
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Test Passed or Not Executed
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// Test skipped
            /// </summary>
            TestSkipped = 3,
        }

        /// <summary>
        /// Determine whether to include the colon at mac address utags
        /// </summary>
        [TestParameter(DefaultValue = @"true", Description ="include : for mac address utags")]
        public Boolean IncludeMacAddressColon
        {
            // When true, every colon is removed from the device's Bluetooth response before the
            // comparison. A reply of 00:11:22:33:44:55 is then compared as 001122334455 against
            // the ULMA1 value. When false, the reply is compared exactly as received.
            get;
            set;
        }

        /// <summary>
        /// internal apk command time out value in milliseconds
        /// </summary>
        [TestParameter(DefaultValue = @"0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// apk connect time out value in milliseconds
        /// </summary>
        [TestParameter(DefaultValue = @"60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Determine whether to ignore failures from android service STOP activity component
        /// </summary>
        [TestParameter(DefaultValue = @"true", Description = "whether to ignore stop activity failuers")]
        public Boolean IgnoreStopFailures
        {
            // When true, an exception from the closing STOP command is dropped and the test keeps
            // its result. When false, that exception turns the run into
            // ApkStopActvityCommandException, carrying the exception message.
            get;
            set;
        }

        /// <summary>
        /// time to wait for mac address properties to become available
        /// </summary>
        [TestParameter(DefaultValue = @"60000", Description = "time to wait for device to perform system properties query in milliseconds")]
        public long PropertiesTimeoutInMilliSeconds { get; set; }

        /// <summary>
        ///  wait time when the tell cmd execute
        /// </summary>
        [TestParameter(DefaultValue = @"100", Description = "The APK needs time to switch over and start running")]
        public int WaitForTellCmdExecute_ms { get; set; }

        /// <summary>
        /// logging name
        /// </summary>
        private static readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Gets LogGroup
        /// </summary>
        private static string LogGroup
        {
            // The backing field is set in a static initializer, whose declaring type is this
            // class, so log entries are grouped under the name VerifyBTMac.
            get { return loggroup; }
        }

        /// <summary>
        /// Executes the test
        /// </summary>
        /// <param name="testname">testname</param>
        /// <param name="portNumber">portnumber</param>
        /// <param name="testcommandsharp">testcommandsharp</param>
        /// <param name="parametricdata">parametricdata</param>
        /// <returns>return code 0 for pass</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // The method name is read at run time and passed to every log call, so the entry,
            // error and exit messages are all tagged with Execute.
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The result is an error code cast to int, with NoError (0) meaning pass. Each later
            // step overwrites it, and the value left after the catch blocks is what the caller
            // receives.
            int nRet = (int)CfcNexTestErrorCodes.NoError;   // 0 indicates pass

            // Set once START has run, and it gates the STOP step below, so STOP is sent only when
            // an activity was started.
            Boolean startActivity = false;

            // Every START, TELL and STOP in this method targets this one activity on the device.
            const string activityName = "Bluetooth_Utility_NexTest";

            // The commands run in this order, and each must reach NoError before the next one
            // starts: enable Bluetooth, read and compare the MAC, then disable Bluetooth.
            string[] apkCommands = { "ENABLE_BLUETOOTH", "GET_BLUETOOTH_MAC", "DISABLE_BLUETOOTH" };

            // Field name of the expected MAC in the unit data set; it matches the UnitDataSet
            // attribute on the class, which marks the value as required.
            string unitDataSetIndex = "ULMA1";

            string strResponse = string.Empty;

            string unitMAC_Address = string.Empty;

            try
            {
                // Looks up the network interface belonging to the device on this port; its
                // configured IP address is where the APK connection is made.
                var networkInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber,
                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // A missing interface and an interface without configuration both give
                // NetworkAdaptorMissing, but they get different messages so the log shows which
                // lookup failed.
                if (networkInterface == null || networkInterface.NetworkConfiguration == null)
                {
                    nRet = (int)CfcNexTestErrorCodes.NetworkAdaptorMissing;
                    if (networkInterface == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}",
                            portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}",
                            portNumber);
                    }

                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                    // no point in continuing...
                    return nRet;
                }

                string ipAddress = networkInterface.NetworkConfiguration.IPAddress;
                // The progress callback is optional, so each report is guarded against a null
                // delegate.
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                // Only one thread at a time may talk to the APK. The lock is held across the
                // connect, every command and STOP, so a second port waits here after reporting
                // that it is waiting.
                lock (_apklock)
                  {
                    Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information,
                        AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, methodname, string.Format("using IP Address {0} to connect APK", ipAddress),
                        TraceEventType.Information, AddTimeToLogMessage);
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, "executing APK test");
                    }

                    // AndroidAPI is used through its type rather than an instance. Setting the
                    // timeout and connecting inside the lock, just before the commands, keeps
                    // another test from retargeting the connection between the connect and the
                    // commands.
                    AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);

                    AndroidAPI.ConnectToDevice(ipAddress);
                    // Reads the expected MAC for ULMA1 into unitMAC_Address. Any non-zero code,
                    // such as a missing field, ends the test before an activity is started.
                    nRet = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetIndex, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out unitMAC_Address);
                    if (nRet != (int)CfcNexTestErrorCodes.NoError)
                    {
                        return nRet;
                    }
                    // Each command gets its own START, TELL object and stopwatch, so the
                    // properties timeout applies to each command separately. With the default
                    // 60000 ms, the three commands together may take up to about three minutes.
                    foreach (string theCommand in apkCommands)
                    {
                        string fullApkCommand = theCommand;
                        // add internal time out, if needed for the device itself
                        string internalTimeout = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
                        // A zero internal timeout leaves the command bare. Otherwise the prefix is
                        // prepended: 5000 gives TELL_PARAM_RX_TIMEOUT_MS=5000 GET_BLUETOOTH_MAC,
                        // with the trailing space in the format separating the two parts.
                        if (Internal_TimeoutIn_ms != 0)
                        {
                            fullApkCommand = internalTimeout + theCommand;
                        }

                        // The stopwatch starts before START, so the time taken to launch the
                        // activity counts against the properties timeout.
                        Stopwatch sw = Stopwatch.StartNew();
                        // start the activity
                        START apkSTART = new START(activityName);
                        apkSTART.Execute();
                        startActivity = true;

                        TELL apkTELL = new TELL(activityName, fullApkCommand);
                        int loopCount = 0;
                        // Any code other than NoError works as the not-yet-done marker that keeps
                        // the loop below running. Each branch sets NoError once its command
                        // succeeds; if time runs out first, this value is what gets returned.
                        nRet = (int)CfcNexTestErrorCodes.UnitDataSetPCBMissingField;
                        do
                        {
                            // The TELL is sent again on every pass, and the response parameters
                            // are read from the latest execution.
                            apkTELL.Execute();
                            strResponse = string.Empty;
                            // On the second and later passes the thread waits
                            // WaitForTellCmdExecute_ms after sending the TELL and before reading
                            // its response; the first pass reads at once.
                            if (loopCount > 0)
                            {
                                Thread.Sleep(WaitForTellCmdExecute_ms);    //  The APK needs time to switch over and start running
                            }
                            // Commands are matched against the apkCommands names ignoring case, so
                            // each pass reads only the response parameter its own command
                            // produces.
                            if (theCommand.Equals("GET_BLUETOOTH_MAC", StringComparison.InvariantCultureIgnoreCase))
                            {
                                strResponse = apkTELL.GetResponseParameterValue("MAC_ADDRESS");
                                Logger.LogMessage(LogGroup, methodname, string.Format("System property parameter is bt MAC_ADDRESS with Tell CMD {0} and response is {1}", fullApkCommand, strResponse), 
                                    TraceEventType.Information, AddTimeToLogMessage);
                                // An empty answer means the MAC is not available yet. The continue
                                // jumps straight to the while condition, so the TELL is re-sent
                                // without advancing loopCount until a value arrives or the timeout
                                // ends.
                                if (string.IsNullOrEmpty(strResponse))
                                {
                                    continue;
                                }

                                // Colons are stripped only when the flag is set and the response
                                // contains one; a response already without colons is compared as
                                // it is.
                                if (strResponse.IndexOf(":") >= 0 && IncludeMacAddressColon)
                                    strResponse = Regex.Replace(strResponse, "[:]", "");
                                // A non-empty answer that differs is final and returns at once
                                // without retrying, leaving the method before the STOP step. For
                                // example, device 00:11:22:33:44:aa stripped to 0011223344aa
                                // matches an expected 0011223344AA under OrdinalIgnoreCase.
                                if (!strResponse.Equals(unitMAC_Address, StringComparison.OrdinalIgnoreCase))
                                {
                                    nRet = (int)CfcNexTestErrorCodes.BluetoothMacDoesNotMatchBusinessSystemMac;
                                    parametricdata.ErrorMessage = string.Format("business system bt MAC_ADDRESS <{0}> does not match phone value <{1}>", unitMAC_Address,
                                        strResponse);
                                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error,
                                        AddTimeToLogMessage);
                                    return nRet;
                                }
                                // Marks the read as done, which ends the loop and lets the disable
                                // command run next.
                                nRet = (int)CfcNexTestErrorCodes.NoError;
                            }
                            else if (theCommand.Equals("ENABLE_BLUETOOTH", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // RESULT is compared with PASS ignoring case. Any other answer
                                // leaves nRet at the marker value, so the enable TELL is sent
                                // again until the timeout.
                                string result = apkTELL.GetResponseParameterValue("RESULT");
                                Logger.LogMessage(LogGroup, methodname, string.Format("enable bluetooth,result is {0}", result), TraceEventType.Information, AddTimeToLogMessage);
                                if (result.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    nRet = (int)CfcNexTestErrorCodes.NoError;
                                    // After a passing enable, the thread sleeps a fixed 2000 ms
                                    // before the MAC read command starts.
                                    System.Threading.Thread.Sleep(2000);
                                }
                            }
                            else if (theCommand.Equals("DISABLE_BLUETOOTH", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Disable is checked the same way and must pass within its own
                                // timeout; otherwise the test fails even though the MAC already
                                // matched.
                                string result = apkTELL.GetResponseParameterValue("RESULT"); ;
                                Logger.LogMessage(LogGroup, methodname, string.Format("disable bluetooth,result is {0}", result), TraceEventType.Information, AddTimeToLogMessage);
                                if (result.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    nRet = (int)CfcNexTestErrorCodes.NoError;
                                }
                            }
                            // loopCount only decides whether the next pass pauses before reading
                            // its response.
                            loopCount++;
                        } while (sw.ElapsedMilliseconds < PropertiesTimeoutInMilliSeconds && nRet != (int)CfcNexTestErrorCodes.NoError);

                        // A non-zero code here means the stopwatch passed
                        // PropertiesTimeoutInMilliSeconds without a passing answer. The same
                        // message text is used for all three commands, with the full command,
                        // including any prefix, inserted.
                        if (nRet != (int)CfcNexTestErrorCodes.NoError)
                        {
                            string strTimeout = string.Format("System property parameter is MAC_ADDRESS with Tell CMD {0} is timeout", fullApkCommand);
                            Logger.LogMessage(LogGroup, methodname, strTimeout, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = strTimeout;
                            return nRet;
                        }
                    }
                    // STOP is sent once, after all three commands have passed, and only if START
                    // ran.
                    if (startActivity)
                    {
                        try
                        {
                            // stop the activity
                            STOP apkSTOP = new STOP(activityName);
                            apkSTOP.Execute();
                        }
                        catch (Exception exc)
                        {
                            // With IgnoreStopFailures false, a STOP exception replaces the passing
                            // result and returns. With it true, the exception is dropped without
                            // being logged.
                            if (!IgnoreStopFailures)
                            {
                                string msg = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", exc.Message,
                                    exc.StackTrace);
                                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                                parametricdata.ErrorMessage = exc.Message;
                                nRet = (int)CfcNexTestErrorCodes.ApkStopActvityCommandException;
                                return nRet;
                            }
                        }
                    }
                }
                // Reached only after every command passed and STOP either succeeded or its failure
                // was ignored, so the pass code is set explicitly.
                nRet = (int)CfcNexTestErrorCodes.NoError;
            }
            catch (TestCommandException exc)
            {
                // Failures raised by the command layer are reported as
                // ApkUnspecficCommandException; the library's own ErrorCode appears only in the
                // log. This catch must come before the general one, since C# rejects a specific
                // catch placed after a catch of its base type.
                parametricdata.ErrorMessage = exc.Message;
                nRet = (int)CfcNexTestErrorCodes.ApkUnspecficCommandException;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exc.ErrorCode, exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception exc)
            {
                // Any other exception, such as one from the interface lookup or the connect call,
                // becomes UnknownException, with its message copied into the parametric data.
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                nRet = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // The finally block runs on every exit, including the early returns inside the try
                // and the lock, so each entry message has a matching exit message.
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return nRet;
        }
    }


    /// <summary>
    /// This test is to verify the bluetooth mac address reported by device is correct
    /// verify MAC address from phone is equal to MAC Addres passed from the web service
    /// </summary>
    [Test(Code = "VBTMACAPKT", Name = "CQA_VERIFY_BLUETOOTH_MAC_ADDRESS_APK_TEMP", Group = "APK", CqaGroup = "BLUETOOTH", Description = "Verify bluetooth mac address using APK command")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class VerifyBlueToothMacAPKTemp : VerifyBTMac
    {
        /// <summary>
        /// Conditions for test excution status
        /// </summary>
        [PreCondition()]
        public new enum PreConditionEnum
        {
            /// <summary>
            /// Test Passed or Not Executed
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// Test skipped
            /// </summary>
            TestSkipped = 3,
        }

        /// <summary>
        /// logging name
        /// </summary>
        private static readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Gets LogGroup
        /// </summary>
        private static string LogGroup
        {
            // Hides the base logger name with its own static field. Messages from this method are
            // grouped under VerifyBlueToothMacAPKTemp, while the base sequence it may call still
            // logs under VerifyBTMac.
            get { return loggroup; }
        }

        /// <summary>
        /// function to verify the bt mac address
        /// </summary>
        /// <param name="testname">testname</param>
        /// <param name="portNumber">portnumber</param>
        /// <param name="testcommandsharp">testcommandsharp</param>
        /// <param name="parametricdata">parametricdata</param>
        /// <returns>return code 0 for pass</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nRet = (int)CfcNexTestErrorCodes.NoError; // 0 indicates pass

            Boolean startActivity = false;

            // This test uses a different activity and a single command; the base class activity is
            // used only if the fallback runs.
            const string activityName = "Bluetooth_MacAddress";

            string apkCommand = "GET_MAC_ADDRESS";

            // The prefix is built once, since there is only one command. With a value of 5000, the
            // command sent is TELL_PARAM_RX_TIMEOUT_MS=5000 GET_MAC_ADDRESS.
            string internalTimeout = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                apkCommand = internalTimeout + apkCommand;
            }

            // Set when the device reports an empty or literal null MAC. It suppresses the timeout
            // error below and triggers the base class enable, read and disable sequence.
            Boolean isNeed_ExecuteEnableBTMacAddress = false;

            string unitDataSetIndex = "ULMA1";

            string strResponse = string.Empty;

            string unitDataSetValue = string.Empty;

            try
            {
                var networkInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber,
                   PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // The same two-way interface check as the base test, reporting
                // NetworkAdaptorMissing with a message naming the failed lookup.
                if (networkInterface == null || networkInterface.NetworkConfiguration == null)
                {
                    nRet = (int)CfcNexTestErrorCodes.NetworkAdaptorMissing;
                    if (networkInterface == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}",
                            portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}",
                            portNumber);
                    }

                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                    return nRet;
                }

                string ipAddress = networkInterface.NetworkConfiguration.IPAddress;
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                // The base Execute called at the end takes this same lock again. A C# lock can be
                // re-entered by the thread that already holds it, so that nested acquisition does
                // not block.
                lock (_apklock)
                  {
                    Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information,
                        AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, methodname, string.Format("using IP Address {0} to connect APK", ipAddress),
                        TraceEventType.Information, AddTimeToLogMessage);
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, "executing APK test");
                    }

                    // The connect timeout and target device are set inside the lock for the same
                    // reason as in the base test.
                    AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);

                    AndroidAPI.ConnectToDevice(ipAddress);
                    // One stopwatch covers the whole read loop. It starts before START, so the
                    // launch time counts toward the properties timeout.
                    Stopwatch sw = Stopwatch.StartNew();
                    // start the activity
                    START apkSTART = new START(activityName);
                    apkSTART.Execute();
                    startActivity = true;

                    TELL apkTELL = new TELL(activityName, apkCommand);
                    int loopCount = 0;
                    // Unlike the base test, the expected value is fetched after the activity has
                    // started, so a failure here returns without sending STOP.
                    nRet = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetIndex, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out unitDataSetValue);
                    if (nRet != (int)CfcNexTestErrorCodes.NoError)
                    {
                        return nRet;
                    }
                    // Non-zero marker that keeps the loop running until a matching response sets
                    // NoError.
                    nRet = (int)CfcNexTestErrorCodes.UnitDataSetPCBMissingField;
                    do
                    {
                        apkTELL.Execute();
                        strResponse = string.Empty;
                        // Later passes wait WaitForTellCmdExecute_ms after re-sending the TELL and
                        // before reading its response.
                        if (loopCount > 0)
                        {
                            Thread.Sleep(WaitForTellCmdExecute_ms);    //  The APK needs time to switch over and start running
                        }
                        // The answer comes from the BLUETOOTH_MAC_ADDRESS parameter, not the
                        // MAC_ADDRESS parameter that the base sequence reads.
                        strResponse = apkTELL.GetResponseParameterValue("BLUETOOTH_MAC_ADDRESS");
                        Logger.LogMessage(LogGroup, methodname, string.Format("System property parameter is BT MAC_ADDRESS with Tell CMD {0} and response is {1}", apkCommand, strResponse),
                            TraceEventType.Information, AddTimeToLogMessage);
                        // An empty response skips the whole block, so loopCount stays unchanged
                        // and the next pass re-sends without pausing until the timeout ends.
                        if (!string.IsNullOrEmpty(strResponse))
                        {
                            // Colons are removed whenever the flag is set. For example,
                            // 00:11:22:33:44:aa becomes 0011223344aa, which equals an expected
                            // 0011223344AA under the ignore-case comparison.
                            if (IncludeMacAddressColon)
                                strResponse = Regex.Replace(strResponse, "[:]", "");
                            if (!strResponse.Equals(unitDataSetValue, StringComparison.OrdinalIgnoreCase))
                            {
                                // execute another activity when bluetooth adress is null or null
                                if (string.IsNullOrEmpty(strResponse) || strResponse.Equals("null", StringComparison.OrdinalIgnoreCase))
                                {
                                    // A literal null answer, or one made only of colons that is
                                    // empty once stripped, is treated as no MAC rather than as a
                                    // mismatch.
                                    Logger.LogMessage(LogGroup, methodname, "break to execute another activity to verify bluetooth",
                                    TraceEventType.Information, AddTimeToLogMessage);
                                    isNeed_ExecuteEnableBTMacAddress = true;
                                    // break leaves the loop at once with nRet still holding the
                                    // marker value, which is why the timeout check below also
                                    // tests the flag.
                                    break;
                                }
                                // Any other mismatch is final and returns at once, leaving the
                                // lock without sending STOP.
                                nRet = (int)CfcNexTestErrorCodes.BluetoothMacDoesNotMatchBusinessSystemMac;
                                parametricdata.ErrorMessage = string.Format("business system BT MAC_ADDRESS <{0}> does not match phone value <{1}>", unitDataSetValue,
                                    strResponse);
                                Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error,
                                    AddTimeToLogMessage);
                                return nRet;
                            }
                            // A match ends the loop; loopCount is advanced only for non-empty
                            // answers.
                            nRet = (int)CfcNexTestErrorCodes.NoError;
                            loopCount++;
                        }
                    } while (sw.ElapsedMilliseconds < PropertiesTimeoutInMilliSeconds && nRet != (int)CfcNexTestErrorCodes.NoError);
                    // A timeout is reported after STOP has been sent.
                    if (startActivity)
                    {
                        try
                        {
                            // stop the activity
                            STOP apkSTOP = new STOP(activityName);
                            apkSTOP.Execute();
                        }
                        catch (Exception exc)
                        {
                            // Same handling as the base test. A STOP failure that is not ignored
                            // also returns before the fallback can run.
                            if (!IgnoreStopFailures)
                            {
                                string msg = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", exc.Message,
                                    exc.StackTrace);
                                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                                parametricdata.ErrorMessage = exc.Message;
                                nRet = (int)CfcNexTestErrorCodes.ApkStopActvityCommandException;
                                return nRet;
                            }
                        }
                    }
                    // The flag keeps the fallback case, whose nRet still holds the marker value,
                    // from being reported as a timeout.
                    if (nRet != (int)CfcNexTestErrorCodes.NoError && !isNeed_ExecuteEnableBTMacAddress)
                    {
                        string strTimeout = string.Format("System property parameter is BT MAC_ADDRESS with Tell CMD {0} is timeout", apkCommand);
                        Logger.LogMessage(LogGroup, methodname, strTimeout, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = strTimeout;
                        return nRet;
                    }
                    // Without the fallback, reaching this point means the answer matched, so the
                    // result is NoError.
                    nRet = (int)CfcNexTestErrorCodes.NoError;

                    if (isNeed_ExecuteEnableBTMacAddress)
                    {
                        // Runs the base class's enable, read and disable sequence with the same
                        // port and parametric data, and its return code becomes this test's
                        // result. The base method catches its own exceptions, so its failures come
                        // back as codes.
                        nRet = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    }
                }
            }
            catch (TestCommandException exc)
            {
                // Exceptions here map to the same codes as in the base test: command-layer
                // failures first, then everything else.
                parametricdata.ErrorMessage = exc.Message;
                nRet = (int)CfcNexTestErrorCodes.ApkUnspecficCommandException;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exc.ErrorCode, exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception exc)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                nRet = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // Logs the exit on every path, including the early returns and the fallback.
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return nRet;
        }
    }

    /// <summary>
    /// This test is to verify the wlan mac address reported by device is correct
    /// verify MAC address from phone is equal to MAC Addres passed from the web service
    /// </summary>
    [Test(Code = "VWMACAPKT", Name = "CQA_VERIFY_WLAN_MAC_APK_TEMP", Group = "APK", CqaGroup = "WLAN", Description = "Verify wlan mac using APK command")]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    public class VerifyWlanMacAPKTemp : BaseTest
    {
        /// <summary>
        /// logging name
        /// </summary>
        private static readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Conditions for test excution status
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Test Passed or Not Executed
            /// </summary>
            TestPassed = 0,
            /// <summary>
            /// Test skipped
            /// </summary>
            TestSkipped = 3,
        }

        /// <summary>
        /// Determine whether to include the colon at mac address utags
        /// </summary>
        [TestParameter(DefaultValue = @"true", Description = "include : for mac address utags")]
        public Boolean IncludeMacAddressColon
        {
            // When true, every colon is removed from the WLAN MAC the device returns before it is
            // compared with the WLAN unit data value.
            get;
            set;
        }

        /// <summary>
        /// internal apk command time out value in milliseconds
        /// </summary>
        [TestParameter(DefaultValue = @"0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// apk connect time out value in milliseconds
        /// </summary>
        [TestParameter(DefaultValue = @"60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Determine whether to ignore failures from android service STOP activity component
        /// </summary>
        [TestParameter(DefaultValue = @"true", Description = "whether to ignore stop activity failuers")]
        public Boolean IgnoreStopFailures
        {
            // When true, an exception from the closing STOP is dropped without being logged, and
            // the test keeps its result.
            get;
            set;
        }

        /// <summary>
        /// time to wait for mac address properties to become available
        /// </summary>
        [TestParameter(DefaultValue = @"60000", Description = "time to wait for device to perform system properties query in milliseconds")]
        public static long PropertiesTimeoutInMilliSeconds { get; set; }

        /// <summary>
        ///  wait time when the tell cmd execute
        /// </summary>
        [TestParameter(DefaultValue = @"100", Description = "The APK needs time to switch over and start running")]
        public int WaitForTellCmdExecute_ms { get; set; }

        /// <summary>
        /// Gets LogGroup
        /// </summary>
        private static string LogGroup
        {
            // Log entries from this class are grouped under VerifyWlanMacAPKTemp, the name read in
            // the static initializer.
            get { return loggroup; }
        }

        /// <summary>
        /// Test entry point
        /// </summary>
        /// <param name="testname">testname</param>
        /// <param name="portNumber">portnumber</param>
        /// <param name="testcommandsharp">testcommandsharp</param>
        /// <param name="parametricdata">parametricdata</param>
        /// <returns>return code 0 for pass</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nRet = (int)CfcNexTestErrorCodes.NoError;   // 0 indicates pass

            Boolean startActivity = false;

            // This activity is separate from the Bluetooth ones. The enable and disable command
            // names are lowercase but are matched ignoring case below.
            const string activityName = "WLAN_Utility_NexTest";

            // The commands run in order and each must pass before the next starts: enable WLAN,
            // read and compare the MAC, then disable WLAN.
            string[] apkCommands = { "enable_wlan", "GET_WLAN_MAC", "disable_wlan" };

            // The expected value comes from the WLAN field; a missing field reports
            // UnitDataSetWLANFieldMissing.
            string unitDataSetIndex = "WLAN";

            string strResponse = string.Empty;

            string theErrorMessage = string.Empty;

            string unitMAC_Address = string.Empty;

            try
            {
                var networkInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber,
                    PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // A missing interface and a missing configuration share NetworkAdaptorMissing but
                // get different messages.
                if (networkInterface == null || networkInterface.NetworkConfiguration == null)
                {
                    nRet = (int)CfcNexTestErrorCodes.NetworkAdaptorMissing;
                    if (networkInterface == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}",
                            portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}",
                            portNumber);
                    }

                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                    // no point in continuing...
                    return nRet;
                }

                string ipAddress = networkInterface.NetworkConfiguration.IPAddress;
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                // Holding the shared lock from the connect until STOP keeps this test's APK
                // traffic from interleaving with another port's.
                lock (_apklock)
                  {
                    Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information,
                        AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, methodname, string.Format("using IP Address {0} to connect APK", ipAddress),
                        TraceEventType.Information, AddTimeToLogMessage);
                    if (UpdateTestProgress != null)
                    {
                        UpdateTestProgress(portNumber, "executing APK test");
                    }

                    AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);

                    AndroidAPI.ConnectToDevice(ipAddress);
                    // Reads the expected WLAN MAC; a non-zero code ends the test before any
                    // activity is started.
                    nRet = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetIndex, CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out unitMAC_Address);
                    if (nRet != (int)CfcNexTestErrorCodes.NoError)
                    {
                        return nRet;
                    }
                    // Each command gets its own START, TELL object and stopwatch, so the timeout
                    // applies to each command separately.
                    foreach (string theCommand in apkCommands)
                    {
                        string fullApkCommand = theCommand;
                        // add internal time out, if needed for the device itself
                        string internalTimeout = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
                        // A zero internal timeout leaves the command bare; 5000 would give
                        // TELL_PARAM_RX_TIMEOUT_MS=5000 GET_WLAN_MAC.
                        if (Internal_TimeoutIn_ms != 0)
                        {
                            fullApkCommand = internalTimeout + theCommand;
                        }

                        // PropertiesTimeoutInMilliSeconds is static in this class, so a value set
                        // for one instance is shared by every instance of this test.
                        Stopwatch sw = Stopwatch.StartNew();
                        // start the activity
                        START apkSTART = new START(activityName);
                        apkSTART.Execute();
                        startActivity = true;

                        TELL apkTELL = new TELL(activityName, fullApkCommand);
                        int loopCount = 0;
                        // Non-zero marker that keeps the retry loop running until the current
                        // command's branch sets NoError.
                        nRet = (int)CfcNexTestErrorCodes.UnitDataSetPCBMissingField;
                        do
                        {
                            apkTELL.Execute();
                            strResponse = string.Empty;
                            // On the second and later passes, the thread waits after re-sending
                            // the TELL and before reading the response.
                            if (loopCount > 0)
                            {
                                Thread.Sleep(WaitForTellCmdExecute_ms);    //  The APK needs time to switch over and start running
                            }
                            if (theCommand.Equals("GET_WLAN_MAC", StringComparison.InvariantCultureIgnoreCase))
                            {
                                strResponse = apkTELL.GetResponseParameterValue("MAC_ADDRESS");
                                Logger.LogMessage(LogGroup, methodname, string.Format("System property parameter is MAC_ADDRESS with Tell CMD {0} and response is {1}", fullApkCommand, strResponse),
                                    TraceEventType.Information, AddTimeToLogMessage);
                                // An empty answer jumps to the while condition without advancing
                                // loopCount, so the TELL is re-sent until a value arrives or time
                                // runs out.
                                if (string.IsNullOrEmpty(strResponse))
                                {
                                    continue;
                                }
                                // There is no check for a colon first. Replacing in a string
                                // without colons leaves it unchanged, so the result matches the
                                // Bluetooth test's.
                                if (IncludeMacAddressColon)
                                    strResponse = Regex.Replace(strResponse, "[:]", "");
                                // A different non-empty MAC fails at once with
                                // WlanMacDoesNotMatchBusinessSystemMac and returns before STOP is
                                // sent.
                                if (!strResponse.Equals(unitMAC_Address, StringComparison.OrdinalIgnoreCase))
                                {
                                    nRet = (int)CfcNexTestErrorCodes.WlanMacDoesNotMatchBusinessSystemMac;
                                    parametricdata.ErrorMessage = string.Format("business system WLAN MAC_ADDRESS <{0}> does not match phone value <{1}>", unitMAC_Address,
                                        strResponse);
                                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error,
                                        AddTimeToLogMessage);
                                    return nRet;
                                }
                                nRet = (int)CfcNexTestErrorCodes.NoError;
                            }
                            else if (theCommand.Equals("enable_wlan", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Unlike the Bluetooth enable, no fixed pause follows a passing
                                // enable here; the MAC read relies on its own retries until a
                                // value appears.
                                string result = apkTELL.GetResponseParameterValue("RESULT");
                                Logger.LogMessage(LogGroup, methodname, string.Format("enable wlan,result is {0}", result), TraceEventType.Information, AddTimeToLogMessage);
                                if (result.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    nRet = (int)CfcNexTestErrorCodes.NoError;
                                }
                            }
                            else if (theCommand.Equals("disable_wlan", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Disable must return PASS within its own timeout; otherwise the
                                // test fails even though the MAC matched.
                                string result = apkTELL.GetResponseParameterValue("RESULT"); ;
                                Logger.LogMessage(LogGroup, methodname, string.Format("disable wlan,result is {0}", result), TraceEventType.Information, AddTimeToLogMessage);
                                if (result.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    nRet = (int)CfcNexTestErrorCodes.NoError;
                                }
                            }
                            loopCount++;
                        } while (sw.ElapsedMilliseconds < PropertiesTimeoutInMilliSeconds && nRet != (int)CfcNexTestErrorCodes.NoError);

                        // A non-zero code here means the command ran out of time; the message
                        // names the full command that timed out.
                        if (nRet != (int)CfcNexTestErrorCodes.NoError)
                        {
                            string strTimeout = string.Format("System property parameter is MAC_ADDRESS with Tell CMD {0} is timeout", fullApkCommand);
                            Logger.LogMessage(LogGroup, methodname, strTimeout, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = strTimeout;
                            return nRet;
                        }
                    }
                    // STOP is sent once, after all three commands have passed, and only if START
                    // ran.
                    if (startActivity)
                    {
                        try
                        {
                            // stop the activity
                            STOP apkSTOP = new STOP(activityName);
                            apkSTOP.Execute();
                        }
                        catch (Exception exc)
                        {
                            if (!IgnoreStopFailures)
                            {
                                string msg = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", exc.Message,
                                    exc.StackTrace);
                                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                                parametricdata.ErrorMessage = exc.Message;
                                nRet = (int)CfcNexTestErrorCodes.ApkStopActvityCommandException;
                                return nRet;
                            }
                        }
                    }
                }
               // Reached only after every command passed and STOP either succeeded or its failure
               // was ignored.
               nRet = (int)CfcNexTestErrorCodes.NoError;
            }
            catch (TestCommandException exc)
            {
                // Command-layer failures become ApkUnspecficCommandException, with the library's
                // ErrorCode written only to the log.
                parametricdata.ErrorMessage = exc.Message;
                nRet = (int)CfcNexTestErrorCodes.ApkUnspecficCommandException;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exc.ErrorCode, exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception exc)
            {
                // Any other exception becomes UnknownException, with its message copied into the
                // parametric data.
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                nRet = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // Logs the exit on every path, including the early returns inside the try and the
                // lock.
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return nRet;
        }
    }
}
