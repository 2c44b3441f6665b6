/*
 * Five device tests drive an Android app on the unit over its network interface, and each follows
 * the same path. It finds the network interface for the port and takes its IP address, waits on
 * the _apklock monitor, sets the connect timeout and connects through AndroidAPI, then sends START
 * followed by one TELL command. VerifyValuesAPK reads named parameters from the TELL response and
 * compares each requested identifier with the value held in the unit, order or download data,
 * stopping at the first mismatch. VerifySwVersionAPK forces that comparison down to its DISPLAY
 * check. The three airplane-mode tests send enable, disable or query commands, and the query maps
 * the reported state into ResultReading.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using CfcNexTest.Tests;
using CfcNexTest;
using CfcNexTest.DataAccess;
using System.Xml.XPath;
using System.Diagnostics;
using System.Configuration;
using System.Windows.Forms;
using System.IO.Ports;
using Pritatro.AndroidInterface;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <appinfo>
    /// <uniquename>VERIFY_VALUES_THROUGH_APK</uniquename>
    /// </appinfo>
    /// </summary>
    /// 
    [Test(Code = "VRVAPK", Name = "VERIFY_VALUES_THROUGH_APK", Group = "APK", CqaGroup = "MEID/IMEI", Description = "Verify various identifiers using APK command")]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = false)]
    [UnitDataSet(FieldName = "MEID", IsValueRequired = false)]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
    [OrderInfo(TagName = "FLEXFILE_VERSION", IsValueRequired = false, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlexFileVersionFieldMissing)]
    [DownloadSet(CategoryName = "BOOT_FLASH_FILE", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE)]
    public class VerifyValuesAPK : BaseTest
    {
        #region Private Members

        /// <summary>
        /// Computed once per type through reflection, so it holds "VerifyValuesAPK". Because the
        /// LogGroup property below is private and static, log lines written by this Execute carry
        /// that name even when a subclass such as VerifySwVersionAPK runs it through base.Execute.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// result code used before any identifier was verified
        /// </summary>
        private const Int32 NotVerifiedErrorCode = -7739998;

        #endregion Private Members

        #region Enumerations

        /// <summary>
        /// test pre conditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// test passed
            /// </summary>
            TestPassed = 0,
            
            /// <summary>
            /// test skipped
            /// </summary>
            TestSkipped = 3
        }

        #endregion

        #region Properties

        /// <summary>
        /// Private, so subclasses cannot see it and declare their own; each class's Execute logs
        /// under the group of the class that declares that Execute.
        /// </summary>
        private static string LogGroup
        {
            // Read-only accessor; there is no setter, so the group is fixed for the life of the
            // type.
            get
            {
                // Returns the reflection-derived type name cached in the static field.
                return loggroup;
            }
        }

        /// <summary>
        /// identifiers to validate
        /// </summary>
        [TestParameter(DefaultValue = "BP_VERSION_NOT_UNKNOWN", Description = "identifiers to validate")]
        public string ValuestoValidate { get; set; }

        /// <summary>
        /// internal apk timeout in ms, leave as 0 to disable command
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public Int32 Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// apk socket connect timeout in ms
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public Int32 Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// whether to ignore stop activity failuers
        /// </summary>
        [TestParameter(DefaultValue="false", Description="whether to ignore stop activity failuers")]
        public Boolean IgnoreStopFailures { get; set; }

        #endregion Properties

        /// <summary>
        /// verifies the imei(s) to see if they match what we expect
        /// use the apk command
        /// </summary>
        /// <param name="testname">name of test to invoke</param>
        /// <param name="portNumber">port number dut is using</param>
        /// <param name="parametricdata">test results to be returned back to XML file</param>
        /// <returns>return 0 if passed, otherwise return <0 and write error message to parametricdata.ErrorMessage</returns>
        public override int Execute(String testname,
                         int portNumber,
                         testcommandsharp.testcommandclass testcommandsharp,
                         ref ParametricDataStruct parametricdata)
        {
            // Reflection gives "Execute", which is used as the method label on every log line in
            // this call.
            string methodName = MethodBase.GetCurrentMethod().Name;
            // Logged before any work so the matching "exit..." in the finally block brackets the
            // whole call, including early returns.
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The initial value is replaced by each branch that runs. Split always yields at least
            // one element, so the loop runs at least once and retVal is set there; an empty
            // ValuestoValidate gives a single "" item, which falls to the unsupported branch.
            Int32 retVal = NotVerifiedErrorCode;
            // Records that START succeeded, so STOP is sent only for an activity that was actually
            // started; it stays false if an exception is thrown before or during START.
            Boolean bStartCalled = false;
            // Activity name passed to START, TELL and STOP, so all three address the same app
            // activity.
            String apkCommand = "VERSION";
            // Default request sent through TELL; every branch below reads its value from the
            // response to this one request.
            String apkCommands = "GET_VERSION ALL";
            // The trailing space in the format separates the prefix from the command. With
            // Internal_TimeoutIn_ms = 5000 the final text is "TELL_PARAM_RX_TIMEOUT_MS=5000
            // GET_VERSION ALL".
            String timeoutApkCommand = String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            // Zero, the default, leaves the request as plain "GET_VERSION ALL" with no timeout
            // prefix.
            if(Internal_TimeoutIn_ms != 0)
            {
                apkCommands = timeoutApkCommand + apkCommands;
            }

            // Holds the value read from the device response for the identifier being checked; it
            // is reset on each pass of the loop.
            String strPhoneReadValue = String.Empty;
            // Holds the expected value fetched from unit, order or download data; it is reset on
            // each pass so a branch never compares against a stale value.
            String strBizSystemData = String.Empty;

            // Declared outside the try so the finally block can see whether Monitor.Enter actually
            // acquired the lock before deciding to release it.
            bool apkLockTaken = false;
            try
            {
                // Looks up the network-type interface bound to this port; the IP address needed to
                // reach the app comes from its configuration.
                PnPDeviceManagement.PnPDeviceInterface netInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // Both a missing interface and an interface without configuration return the same
                // code, so the message is the only way to tell the two cases apart.
                if(netInterface==null || netInterface.NetworkConfiguration == null)
                {
                    // Set first so the early return below reports a failure code whichever null
                    // case was hit.
                    retVal = (Int32)TestErrorCodes.APKReturnedFailure;
                    if (netInterface == null)
                    {
                        // The interface itself is absent for this port.
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        // The interface exists but has no network configuration, so there is no IP
                        // address to read.
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    // Logged as an error before leaving; the lock has not been taken yet, so the
                    // finally block skips the release.
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // Returns before any device contact, leaving parametricdata.ErrorMessage set
                    // for the caller.
                    return retVal;
                }

                // Used by ConnectToDevice below and echoed in the log.
                String IPAddress = netInterface.NetworkConfiguration.IPAddress;
                // The progress callback is optional; it is checked for null before each use.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "waiting for APK lock");

                // Logged before blocking so a long wait on the lock shows up in the log.
                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Blocks until no other caller holds _apklock, which serializes the
                // connect/START/TELL/STOP sequence among all callers locking the same object. The
                // ref flag becomes true only once the lock is held, which is what the finally
                // block relies on.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                // Written after the lock is acquired, so it marks the point where this port's
                // device work starts.
                Logger.LogMessage(LogGroup, methodName, String.Format("using IP Address {0} to connect APK", IPAddress), TraceEventType.Information, AddTimeToLogMessage);

                // Second progress update, sent after the lock wait has ended.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "executing APK test");

                // Must come before ConnectToDevice so the connection attempt uses this test's
                // timeout, which defaults to 60000 ms.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                // Opens the connection that the START, TELL and STOP commands below use.
                AndroidAPI.ConnectToDevice(IPAddress);
  
                // START opens the activity named by apkCommand; an exception here leaves
                // bStartCalled false.
                START start = new START(apkCommand);
                start.Execute();
                // Set only after Execute returns normally, so STOP later targets a started
                // activity.
                bStartCalled = true;

                // One TELL carries the whole request, so the device is queried once no matter how
                // many identifiers are listed.
                TELL tell = new TELL(apkCommand, apkCommands);
                // After Execute, the response parameters are read by name with
                // GetResponseParameterValue in the branches below.
                tell.Execute();
                // Items are split on commas and not trimmed, and matching is case-insensitive.
                // "IMEI,meid" checks both, but "IMEI, MEID" yields " MEID" with a leading space,
                // which matches no branch and returns TestIdentifierNotSupported.
                foreach (String strApkToValidate in ValuestoValidate.Split(','))
                {
                    // Cleared so a branch that fails before reading the device does not report the
                    // previous item's phone value.
                    strPhoneReadValue = String.Empty;
                    // Cleared for the same reason on the expected-value side.
                    strBizSystemData = String.Empty;
                    // IMEI check: the expected value comes from unit data, is validated for length
                    // and digits, and is then compared with DEVICE_ID.
                    if (strApkToValidate.Equals("IMEI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Fetches the unit's IMEI field into strBizSystemData; any code other than
                        // Success is returned as-is.
                        retVal = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                                                                      "IMEI",
                                                                      CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                                                                      ref parametricdata,
                                                                      out strBizSystemData);
                        // Leaves the loop and the method at the first failure, so later
                        // identifiers in the list are not checked.
                        if (retVal != (Int32)TestErrorCodes.Success) { return retVal; }

                        //grab from API also
                        if (!CfcTestUtilities.ValidateLength(strBizSystemData, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                            !CfcTestUtilities.IsDecimal(strBizSystemData))
                        {
                            // Rejects an expected IMEI that fails the length check or contains
                            // non-decimal characters, before it is compared with the phone.
                            return (Int32)TestErrorCodes.TestIMEIIsInvalid;
                        }

                        // The phone reports its identifier under the DEVICE_ID response parameter.
                        strPhoneReadValue = tell.GetResponseParameterValue("DEVICE_ID");
                        // Only the first IMEI_CHECK_LENGTH characters of each side are compared,
                        // ignoring case. An empty phone value, or one shorter than that length,
                        // fails before Substring is reached.
                        if (string.IsNullOrEmpty(strPhoneReadValue) ||
                            (strPhoneReadValue.Length < CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                            !strPhoneReadValue.Substring(0, CfcNexTestConstants.IMEI_CHECK_LENGTH).Equals(strBizSystemData.Substring(0, CfcNexTestConstants.IMEI_CHECK_LENGTH), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Mismatch code; the message below shows both values so the log shows
                            // which side differs.
                            retVal = (Int32)TestErrorCodes.BizSystemIMEIDoesNotMatchPhoneValue;
                            // Written into parametricdata so the caller can report the mismatch.
                            parametricdata.ErrorMessage = String.Format("business system IMEI value {0} does not match phone value {1}", strBizSystemData, strPhoneReadValue);
                            Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            // Returns immediately; any identifiers after IMEI in the list are not
                            // checked.
                            return retVal;
                        }
                    }
                    else if (strApkToValidate.Equals("MEID", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // MEID check, same flow as IMEI: the unit data field is fetched into
                        // strBizSystemData and any non-Success code is returned.
                        retVal = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                                                                      "MEID",
                                                                      CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                                                                      ref parametricdata,
                                                                      out strBizSystemData);
                        // Stops at the first lookup failure.
                        if (retVal != (Int32)TestErrorCodes.Success) { return retVal; }
                        //grab from API also
                        if (!CfcTestUtilities.ValidateLength(strBizSystemData, CfcNexTestConstants.MEID_LENGTH, CfcNexTestConstants.MEID_CHECK_LENGTH) ||
                            !CfcTestUtilities.IsHex(strBizSystemData))
                        {
                            // The expected MEID must pass the length check and be hexadecimal,
                            // whereas IMEI must be decimal.
                            return (Int32)TestErrorCodes.TestMEIDIsInvalid;
                        }
                        // MEID is also read from the DEVICE_ID response parameter.
                        strPhoneReadValue = tell.GetResponseParameterValue("DEVICE_ID");
                        // Compares the first MEID_CHECK_LENGTH characters, ignoring case, so hex
                        // letters match in either case.
                        if (string.IsNullOrEmpty(strPhoneReadValue) ||
                            (strPhoneReadValue.Length < CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                            !strPhoneReadValue.Substring(0, CfcNexTestConstants.MEID_CHECK_LENGTH).Equals(strBizSystemData.Substring(0, CfcNexTestConstants.MEID_CHECK_LENGTH), StringComparison.InvariantCultureIgnoreCase))
                        {
                            // MEID-specific mismatch code.
                            retVal = (Int32)TestErrorCodes.BizSystemMEIDDoesNotMatchPhoneValue;
                            // Message names both values for the log and for the caller.
                            parametricdata.ErrorMessage = String.Format("business system MEID value {0} does not match phone value {1}", strBizSystemData, strPhoneReadValue);
                            Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            // Ends the test at the first mismatch.
                            return retVal;
                        }
                    }
                    else if (strApkToValidate.Equals("AP_VERSION", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strPhoneReadValue = tell.GetResponseParameterValue("AP_VERSION");
                        return NotVerifiedErrorCode;
                    }
                    else if (strApkToValidate.Equals("BP_VERSION_NOT_UNKNOWN", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // BP_VERSION must be present and must not contain "unknown" once
                        // lowercased. For example "BP_UNKNOWN" and "ver-Unknown" both fail, while
                        // an empty value fails on the first test.
                        strPhoneReadValue = tell.GetResponseParameterValue("BP_VERSION");
                        if (string.IsNullOrEmpty(strPhoneReadValue) ||
                            strPhoneReadValue.ToLower().Equals("bp_unknown") ||
                            strPhoneReadValue.ToLower().Contains("unknown"))
                        {
                            // Failure code for an invalid baseband version; there is no expected
                            // value to compare, so only the phone value is checked.
                            retVal = (Int32)TestErrorCodes.PhoneBPAPKVersionIsInvalid;
                            // Names the rejected phone value.
                            parametricdata.ErrorMessage = String.Format("BP APK Version {0} is invalid", strPhoneReadValue);
                            Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            // Returns at once, so later identifiers in the list are not checked.
                            return retVal;
                        }
                    }
                    else if (strApkToValidate.Equals("FLEX_VERSION", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The expected flex version comes from the FLEXFILE_VERSION order-info tag
                        // rather than from unit data.
                        retVal = (Int32)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData,
                                                                    "FLEXFILE_VERSION",
                                                                    false,
                                                                    CfcNexTestErrorCodes.OrderInfoFlexFileVersionFieldMissing,
                                                                    ref parametricdata,
                                                                    out strBizSystemData);
                        // A missing tag or value returns the helper's code.
                        if (retVal != (Int32)TestErrorCodes.Success) { return retVal; }
                      
                        // Read from the FLEX_VERSION response parameter.
                        strPhoneReadValue = tell.GetResponseParameterValue("FLEX_VERSION");
                        // Whole-string comparison ignoring case, unlike the IMEI and MEID checks,
                        // which compare only a prefix.
                        if (!strPhoneReadValue.Equals(strBizSystemData, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Mismatch code for the flex version.
                            retVal = (Int32)TestErrorCodes.BizSysytemFlexVersionDoesNotMatchPhoneValue;
                            // Angle brackets in the message make leading or trailing whitespace
                            // visible in the log.
                            parametricdata.ErrorMessage = String.Format("business system flex version value <{0}> does not match phone value <{1}>", strBizSystemData, strPhoneReadValue);
                            Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            // First mismatch ends the test.
                            return retVal;
                        }
                    }
                    else if (strApkToValidate.Equals("BOOTLOADER", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The expected bootloader version comes from download data; the call
                        // passes CATEGORY, BOOT_FLASH_FILE and VERSION together with two separate
                        // error codes for the missing-data cases.
                        retVal = (Int32)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                                                                        "CATEGORY", "BOOT_FLASH_FILE", "VERSION",
                                                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                                                                        ref parametricdata,
                                                                        out strBizSystemData);
                        // Lookup failures are returned as the helper reports them.
                        if (retVal != (Int32)TestErrorCodes.Success) { return retVal; }
                      
                        // Compared against the BOOTLOADER response parameter.
                        strPhoneReadValue = tell.GetResponseParameterValue("BOOTLOADER");
                        // Ordinal ignore-case comparison, so characters are matched by code point
                        // without culture rules.
                        if (!strPhoneReadValue.Equals(strBizSystemData, StringComparison.OrdinalIgnoreCase))
                        {
                            // Mismatch code for the bootloader version.
                            retVal = (Int32)TestErrorCodes.BizSystemBLVersionDoesNotMatchPhoneValue;
                            // Angle brackets make surrounding whitespace visible in the logged
                            // values.
                            parametricdata.ErrorMessage = String.Format("business system BL version <{0}> does not match phone value <{1}>", strBizSystemData, strPhoneReadValue);
                            Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            // First mismatch ends the test.
                            return retVal;
                        }
                    }
                    else if (strApkToValidate.Equals("TRACK_ID", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The expected track ID comes from the TRACK_ID unit data field.
                        retVal = (Int32)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                                                              "TRACK_ID",
                                                              CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                                                              ref parametricdata,
                                                              out strBizSystemData);
                         // Lookup failures are returned directly.
                         if (retVal != (Int32)TestErrorCodes.Success) { return retVal; }

                         // The phone's value is read from the SERIAL response parameter.
                         strPhoneReadValue = tell.GetResponseParameterValue("SERIAL");
                        // Whole-string comparison, ignoring case.
                        if (!strPhoneReadValue.Equals(strBizSystemData, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The code set here is the one reported for a track ID mismatch.
                            retVal = (Int32)TestErrorCodes.BizSysytemFlexVersionDoesNotMatchPhoneValue;
                            // The message names both values.
                            parametricdata.ErrorMessage = String.Format("business system Track ID value {0} does not match phone value {1}", strBizSystemData, strPhoneReadValue);
                            Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            // First mismatch ends the test.
                            return retVal;
                        }
                    }
                    else if (strApkToValidate.Equals("CQA_VERSION", StringComparison.InvariantCultureIgnoreCase))
                    {
                        strPhoneReadValue = tell.GetResponseParameterValue("CQATEST_VERSION");
                        return NotVerifiedErrorCode;
                    }
                    else if (strApkToValidate.Equals("DISPLAY", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // DISPLAY is checked against the SWVERSION order-info tag, and
                        // VerifySwVersionAPK relies on exactly this branch.
                        retVal = (Int32)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData,
                                                                   "SWVERSION",
                                                                   false,
                                                                    CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing,
                                                                    ref parametricdata,
                                                                    out strBizSystemData);
                        // Lookup failures are returned directly.
                        if (retVal != (Int32)TestErrorCodes.Success) { return retVal; }
                        // The phone's software version is taken from the DISPLAY response
                        // parameter.
                        strPhoneReadValue = tell.GetResponseParameterValue("DISPLAY");
                        // Logged before comparing so the phone value is in the log even when the
                        // check passes.
                        Logger.LogMessage(LogGroup, methodName, string.Format("sw version from phone is {0}", strPhoneReadValue), TraceEventType.Information, AddTimeToLogMessage);
                        // Whole-string comparison, ignoring case.
                        if (!strPhoneReadValue.Equals(strBizSystemData, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The message is built once and used for both the log and
                            // parametricdata.
                            string ErrorMessageStr = String.Format("business system firmware value {0} does not match phone value {1}", strBizSystemData, strPhoneReadValue);
                            // Logged as an error before returning.
                            Logger.LogMessage(LogGroup, methodName, ErrorMessageStr, TraceEventType.Error, AddTimeToLogMessage);
                            // Software-version mismatch code.
                            retVal = (Int32)TestErrorCodes.TestSwVersionDoesNotMatchBizSystem;
                            // Copied into parametricdata for the caller.
                            parametricdata.ErrorMessage = ErrorMessageStr;
                            // First mismatch ends the test.
                            return retVal;
                        }
                        else
                        {
                            // Records the pass for this item; the final Success after the loop is
                            // set separately.
                            retVal = (int)TestErrorCodes.Success;
                        }
                       
                    }
                    else
                    {
                        // Any name not matched above, including items with stray spaces, ends the
                        // test with this code.
                        retVal = (int)TestErrorCodes.TestIdentifierNotSupported;
                        // Returns without checking the rest of the list.
                        return retVal;
                    }
                }

                // Reached only after every listed identifier has passed.
                if (bStartCalled)
                {
                    // Wrapped separately so a STOP failure can be ignored without going through
                    // the outer catch blocks.
                    try
                    {
                        // STOP targets the same activity name that START opened.
                        STOP stop = new STOP(apkCommand);
                        stop.Execute();
                    }
                    catch (Exception ex5)
                    {
                        // When IgnoreStopFailures is true the exception is swallowed and control
                        // falls through to Success, so a test whose checks all passed still
                        // passes.
                        if (!IgnoreStopFailures)
                        {
                            // The message includes the stack trace for diagnosis.
                            var message = String.Format("StopActivity Exception Message {0}, Stack Trace {1}", ex5.Message, ex5.StackTrace);
                            Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);

                            // Only the exception message goes to the caller.
                            parametricdata.ErrorMessage = ex5.Message;
                            // Stop failures get their own code, distinct from a check mismatch.
                            retVal = (int)TestErrorCodes.TestDLoadStopActivityFailure;
                            // Returns from inside the try, so the finally block still releases the
                            // lock.
                            return retVal;
                        }
                    }
                }
                // Success requires every identifier to pass and STOP either to succeed or to be
                // ignored.
                retVal = (int)TestErrorCodes.Success;
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                // Exceptions from the testcommandsharp layer are caught first. This more specific
                // catch must stay ahead of the general one, because a catch for Exception placed
                // before it would not compile.
                parametricdata.ErrorMessage = tEx.Message;
                // The result code comes from Helper.DataLoggingErrorCodes rather than
                // TestErrorCodes, which is different from the network-lookup failure above.
                retVal = (Int32)Helper.DataLoggingErrorCodes.APKReturnedFailure;
                // The log line includes the exception's ErrorCode together with its message and
                // stack trace.
                var message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tEx.ErrorCode, tEx.Message, tEx.StackTrace);
                // Logged as an error; retVal is returned after the finally block runs.
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including one from connect, START or TELL, is logged with
                // its stack trace.
                var message = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);

                // The caller sees the exception message.
                parametricdata.ErrorMessage = ex.Message;
                // All non-command exceptions map to Generic.
                retVal = (int)TestErrorCodes.Generic;
                
            }
            finally
            {
                // Releases the monitor only if Enter acquired it, so early returns before the lock
                // and failures during Enter do not call Exit on an unheld lock.
                if (apkLockTaken)
                {
                    // Releasing here means every return inside the try frees the lock for the next
                    // waiting caller.
                    System.Threading.Monitor.Exit(_apklock);
                }
                // Runs on every path, pairing with the "enter..." line.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached after the catch blocks or after a normal finish of the try.
            return retVal;
        }
    }

    /// <summary>
    /// <appinfo>
    /// <uniquename>VERIFY_SW_VERSION_APK</uniquename>
    /// </appinfo>
    /// </summary>
    /// 
    [Test(Code = "VSWVER", Name = "VERIFY_SW_VERSION_APK", Group = "VERSION", CqaGroup = "Cfc Verification", Description = "verifies the sw version")]
    [OrderInfo(TagName = "SWVERSION", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing)]
    public class VerifySwVersionAPK : VerifyValuesAPK
    {
         #region Private Members

        /// <summary>
        /// An instance field, unlike the static one in the base class, holding
        /// "VerifySwVersionAPK"; it labels only this class's own log lines.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion Private Members

        #region Enumerations

        /// <summary>
        /// test pre conditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// test passed
            /// </summary>
            TestPassed = 0,
            
            /// <summary>
            /// test skipped
            /// </summary>
            TestSkipped = 3
        }

        #endregion


        #region Properties

        /// <summary>
        /// A separate private member from the base's LogGroup, so the entry and exit lines logged
        /// here carry this class's name while base.Execute logs under the base's group.
        /// </summary>
        private string LogGroup
        {
            // Read-only accessor for the instance field.
            get
            {
                // Returns the type name cached when the instance was created.
                return loggroup;
            }
        }

        #endregion Properties

        /// <summary>
        /// verifies the sw version with the phone
        /// this test is based off verifyvalues apk line provided that VERIFY_VALUES should be a valid <it is easier if it is> test to call, and that it allows you to call it!
        /// </summary>
        /// <param name="testname">name of test to invoke</param>
        /// <param name="portNumber">port number dut is using</param>
        /// <param name="parametricdata">test results to be returned back to XML file</param>
        /// <returns>return 0 if passed, otherwise return <0 and write error message to parametricdata.ErrorMessage</returns>
        public override int Execute(String testname, 
                                    int portNumber,
                                    testcommandsharp.testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            // Reflection gives "Execute" as the method label for the logs.
            string methodName = MethodBase.GetCurrentMethod().Name;
            // Pairs with the "exit..." written in the finally block.
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts at Success and is replaced by the base result.
            Int32 retVal = (int)TestErrorCodes.Success;
            // The order-info tag name, the same tag that the base DISPLAY branch reads.
            string OrderInfoTagName = "SWVERSION";
            String outputdata = string.Empty;
            try
            {
                // Overwrites the configured property on this instance, so the base loop runs only
                // the DISPLAY branch whatever value was supplied; the new value stays on the
                // instance after the call.
                ValuestoValidate = "DISPLAY";   //matching base test to run
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, OrderInfoTagName, outputdata);

                //execute and return base test result
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // A failing base result is returned unchanged, along with the ErrorMessage the
                // base wrote. On success, retVal already holds Success and falls through to the
                // final return.
                if (retVal != (int)TestErrorCodes.Success)
                    return retVal;
            }
            catch (Exception ex)
            {
                // base.Execute catches its own exceptions, so this handler mainly covers the
                // property assignment and AddComponentVersion.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                // Full message and stack trace go to the log.
                var message = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                // The exception message is passed back to the caller.
                parametricdata.ErrorMessage = ex.Message;
                // Unexpected exceptions map to Generic.
                retVal = (int)TestErrorCodes.Generic;
            }
            finally
            {
                // Runs on every path, including the early return of a failing base result.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Either the base result or Generic from the catch.
            return retVal;

        }//end execute
    }

    /// <summary>
    /// <appinfo>
    /// <uniquename>ENABLE_AIRPLANE_MODE_APK</uniquename>
    /// </appinfo>
    /// </summary>
    /// 
    [Test(Code = "EAPAPK", Name = "ENABLE_AIRPLANE_MODE_APK", Group = "modem", CqaGroup = "modem", Description = "enables airplane mode on the phone")]
    public class EnableAirplaneModeAPK : BaseTest
    {
        #region Private Members

        /// <summary>
        /// An instance field caching the declaring type's name, "EnableAirplaneModeAPK", for log
        /// lines.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion Private Members

        #region Enumerations

        /// <summary>
        /// test pre conditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// test passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// test skipped
            /// </summary>
            TestSkipped = 3
        }

        #endregion

        #region Properties

        /// <summary>
        /// Private accessor used only by this class's Execute.
        /// </summary>
        private string LogGroup
        {
            // Read-only accessor.
            get
            {
                // Returns the cached type name.
                return loggroup;
            }
        }

        /// <summary>
        /// internal apk timeout in ms, leave as 0 to disable command
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public Int32 Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// apk socket connect timeout in ms
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public Int32 Connect_TimeoutIn_ms { get; set; }

        #endregion Properties

        /// <summary>
        /// enables airplane mode on the phone
        /// </summary>
        /// <param name="testname">name of test to invoke</param>
        /// <param name="portNumber">port number dut is using</param>
        /// <param name="parametricdata">test results to be returned back to XML file</param>
        /// <returns>return 0 if passed, otherwise return <0 and write error message to parametricdata.ErrorMessage</returns>
        public override int Execute(String testname,
                                    int portNumber,
                                    testcommandsharp.testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            // Method label for the log lines.
            String methodName = MethodBase.GetCurrentMethod().Name;
            // Pairs with the "exit..." written in the finally block.
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Replaced by an error code on any failure path.
            Int32 retVal = (Int32)TestErrorCodes.Success;
            // Activity name used for both START and TELL; no STOP is sent afterwards.
            String apkAppName = "Airplane_Mode";  //This is the command prefix in the training files of the different app.
            // Command text that asks the app to turn airplane mode on.
            String commandToSend = "ENABLE_AIRPLANE_MODE";
            // With Internal_TimeoutIn_ms = 3000 the command becomes "TELL_PARAM_RX_TIMEOUT_MS=3000
            // ENABLE_AIRPLANE_MODE"; the trailing space separates the two parts.
            String timeoutApkCommand = String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            // The default of zero sends the bare command.
            if (Internal_TimeoutIn_ms != 0)
            {
                // The prefix goes in front of the command inside a single TELL payload.
                commandToSend = timeoutApkCommand + commandToSend;
            }
         
            // Declared outside the try so the finally block knows whether to release the monitor.
            bool apkLockTaken = false;
            try
            {
                // Same network lookup as the other tests; the IP address is needed to reach the
                // app.
                PnPDeviceManagement.PnPDeviceInterface netInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // A null interface and a null configuration give the same code with different
                // messages.
                if (netInterface == null || netInterface.NetworkConfiguration == null)
                {
                    // Set before returning so either null case reports a failure.
                    retVal = (Int32)TestErrorCodes.APKReturnedFailure;
                    if (netInterface == null)
                    {
                        // No network interface is bound to this port.
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        // An interface exists but has no configuration to read an IP address from.
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    // Logged before the early return, which happens before the lock is taken.
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // Returns with the lock not held, so the finally block skips the release.
                    return retVal;
                }

                // Used for ConnectToDevice and the log.
                String IPAddress = netInterface.NetworkConfiguration.IPAddress;
                // The optional progress callback reports the lock wait.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "waiting for APK lock");

                // Logged before blocking so time spent waiting is visible.
                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Serializes device access with the other tests that lock _apklock; the ref flag
                // is set only once the lock is held.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                // Marks the start of device work in the log.
                Logger.LogMessage(LogGroup, methodName, String.Format("using IP Address {0} to connect APK", IPAddress), TraceEventType.Information, AddTimeToLogMessage);

                // Progress update after the lock is acquired.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "executing APK test");

                // Must precede the connect so this test's timeout applies.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                // Opens the connection that START and TELL use.
                AndroidAPI.ConnectToDevice(IPAddress);


                // Opens the Airplane_Mode activity.
                START start = new START(apkAppName);
                // An exception here skips TELL and is reported as Generic.
                start.Execute();

                // The command, with its optional timeout prefix, goes in one TELL.
                TELL tell = new TELL(apkAppName, commandToSend);
                // The response is not examined; success means only that START and TELL returned
                // without throwing.
                tell.Execute();

                // Reached only if both commands completed.
                retVal = (Int32)TestErrorCodes.Success;
            }

            catch (Exception ex)
            {
                // Every exception, including command-layer ones, lands here; unlike
                // VerifyValuesAPK there is no separate TestCommandException handler.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                // Message and stack trace for the log.
                var message = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                // The exception message is returned to the caller.
                parametricdata.ErrorMessage = ex.Message;
                // All exceptions map to Generic.
                retVal = (int)TestErrorCodes.Generic;
            }
            finally
            {
                // Releases only a lock that was actually acquired.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                // Runs on every path, pairing with the entry log.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Success, APKReturnedFailure from the lookup or Generic from the catch.
            return retVal;

        }//end execute
    }

    /// <summary>
    /// <appinfo>
    /// <uniquename>DISABLE_AIRPLANE_MODE_APK</uniquename>
    /// </appinfo>
    /// </summary>
    /// 
    [Test(Code = "DAPAPK", Name = "DISABLE_AIRPLANE_MODE_APK", Group = "modem", CqaGroup = "modem", Description = "disables airplane mode on the phone")]
    public class DisableAirplaneModeAPK : BaseTest
    {
        #region Private Members

        /// <summary>
        /// Instance field caching "DisableAirplaneModeAPK" for log lines.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion Private Members

        #region Enumerations

        /// <summary>
        /// test pre conditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// test passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// test skipped
            /// </summary>
            TestSkipped = 3
        }

        #endregion

        #region Properties

        /// <summary>
        /// Private accessor for this class's log group.
        /// </summary>
        private string LogGroup
        {
            // Read-only accessor.
            get
            {
                // Returns the cached type name.
                return loggroup;
            }
        }

        /// <summary>
        /// internal apk timeout in ms, leave as 0 to disable command
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public Int32 Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// apk socket connect timeout in ms
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public Int32 Connect_TimeoutIn_ms { get; set; }

        #endregion Properties

        /// <summary>
        /// Disable AirplaneMode on the phone
        /// </summary>
        /// <param name="testname">name of test to invoke</param>
        /// <param name="portNumber">port number dut is using</param>
        /// <param name="parametricdata">test results to be returned back to XML file</param>
        /// <returns>return 0 if passed, otherwise return <0 and write error message to parametricdata.ErrorMessage</returns>
        public override int Execute(String testname,
                                     int portNumber,
                                     testcommandsharp.testcommandclass testcommandsharp,
                                     ref ParametricDataStruct parametricdata)
        {
            // Method label for the log lines.
            String methodName = MethodBase.GetCurrentMethod().Name;
            // Pairs with the exit log in the finally block.
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Replaced by an error code on failure paths.
            Int32 retVal = (Int32)TestErrorCodes.Success;
            // Same activity name as the enable and query tests, so all three talk to one app
            // activity.
            String apkAppName = "Airplane_Mode";//This is the command prefix in the training files of the different app.
            // The only difference from EnableAirplaneModeAPK is this command text.
            String commandToSend = "DISABLE_AIRPLANE_MODE";
            // Same prefix format, for example "TELL_PARAM_RX_TIMEOUT_MS=3000
            // DISABLE_AIRPLANE_MODE" when the timeout is 3000.
            String timeoutApkCommand = String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            // Zero leaves the command unprefixed.
            if (Internal_TimeoutIn_ms != 0)
            {
                // The prefix precedes the command in the TELL payload.
                commandToSend = timeoutApkCommand + commandToSend;
            }

            // Visible to the finally block so release happens only after a real acquire.
            bool apkLockTaken = false;
            try
            {
                // Finds the network interface bound to the port.
                PnPDeviceManagement.PnPDeviceInterface netInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // Either null case ends the test before the lock or any device contact.
                if (netInterface == null || netInterface.NetworkConfiguration == null)
                {
                    // Failure code shared by both null cases.
                    retVal = (Int32)TestErrorCodes.APKReturnedFailure;
                    if (netInterface == null)
                    {
                        // Message for a missing interface.
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        // Message for a missing configuration.
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    // Logged before the early return.
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // Lock not taken, so the finally block does nothing beyond logging.
                    return retVal;
                }

                // The app's address for ConnectToDevice.
                String IPAddress = netInterface.NetworkConfiguration.IPAddress;
                // Optional progress report for the lock wait.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "waiting for APK lock");

                // Logged before a possibly long block.
                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Serializes with other users of _apklock; the flag becomes true only once the
                // lock is held.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                // Marks the start of device work.
                Logger.LogMessage(LogGroup, methodName, String.Format("using IP Address {0} to connect APK", IPAddress), TraceEventType.Information, AddTimeToLogMessage);

                // Progress update after the lock is acquired.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "executing APK test");

                // Set before connecting so the connect uses this value.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                // Opens the connection for START and TELL.
                AndroidAPI.ConnectToDevice(IPAddress);


                // Opens the Airplane_Mode activity.
                START start = new START(apkAppName);
                // A throw here skips TELL and goes to the catch.
                start.Execute();

                // Sends the disable command, with its optional timeout prefix.
                TELL tell = new TELL(apkAppName, commandToSend);
                // No response parameter is read; completing without an exception counts as
                // success.
                tell.Execute();

                // Reached only when both commands return normally.
                retVal = (Int32)TestErrorCodes.Success;
            }

            catch (Exception ex)
            {
                // All exceptions are handled by this single catch.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                // Message and stack trace for diagnosis.
                var message = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                // The caller receives the exception message.
                parametricdata.ErrorMessage = ex.Message;
                // Maps every exception to Generic.
                retVal = (int)TestErrorCodes.Generic;
            }
            finally
            {
                // Release guarded by the acquire flag.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                // Runs on every path.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Success, the lookup failure code or Generic.
            return retVal;

        }//end execute
    }

    /// <summary>
    /// <appinfo>
    /// <uniquename>GET_AIRPLANE_MODE_STATE_APK</uniquename>
    /// </appinfo>
    /// </summary>
    /// 
    [Test(Code = "GAPAPK", Name = "GET_AIRPLANE_MODE_STATE_APK", Group = "modem", CqaGroup = "modem", Description = "gets the airplane mode state on the phone")]
    public class GetAirplaneModeStateAPK : BaseTest
    {
        #region Enumerations

        /// <summary>
        /// test pre conditions
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// test passed
            /// </summary>
            TestPassed = 0,

            /// <summary>
            /// test skipped
            /// </summary>
            TestSkipped = 3,

            /// <summary>
            /// airplane mode is ON
            /// </summary>
            AirplaneModeOn = 1,

            /// <summary>
            /// airplane is OFF
            /// </summary>
            AirplaneModeOff = 2
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Instance field caching "GetAirplaneModeStateAPK" for log lines.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        
        #endregion Private Members

        #region Properties

        /// <summary>
        /// Private accessor used by this class's Execute.
        /// </summary>
        private string LogGroup
        {
            // Read-only accessor.
            get
            {
                // Returns the cached type name.
                return loggroup;
            }
        }

        /// <summary>
        /// internal apk timeout in ms, leave as 0 to disable command
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public Int32 Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// apk socket connect timeout in ms
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public Int32 Connect_TimeoutIn_ms { get; set; }

        #endregion Properties

        /// <summary>
        /// Gets current airplane mode state
        /// </summary>
        /// <param name="testname">name of test to invoke</param>
        /// <param name="portNumber">port number dut is using</param>
        /// <param name="parametricdata">test results to be returned back to XML file</param>
        /// <returns>return 0 if passed, otherwise return <0 and write error message to parametricdata.ErrorMessage</returns>
        public override int Execute(String testname,
                                    int portNumber,
                                    testcommandsharp.testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            // Method label for the logs.
            string methodName = MethodBase.GetCurrentMethod().Name;
            // Pairs with the exit log.
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Overwritten after the response is read.
            Int32 retVal = (Int32)TestErrorCodes.Success;
            // Same activity as the enable and disable tests.
            String apkAppName = "Airplane_Mode";  //This is the command prefix in the training files of the different app.
            // Query command; the answer comes back in the STATE response parameter.
            String commandToSend = "GET_AIRPLANE_MODE_STATE";
            // With a 3000 ms timeout the payload is "TELL_PARAM_RX_TIMEOUT_MS=3000
            // GET_AIRPLANE_MODE_STATE".
            String timeoutApkCommand = String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            // Zero sends the bare query.
            if (Internal_TimeoutIn_ms != 0)
            {
                // The prefix goes in front of the query in the single TELL.
                commandToSend = timeoutApkCommand + commandToSend;
            }
            // Declared before the try; it is filled only after TELL succeeds.
            String returnValue = null;
            // Read by the finally block to decide whether to release the monitor.
            bool apkLockTaken = false;
            try
            {
                // Finds the network interface bound to this port.
                PnPDeviceManagement.PnPDeviceInterface netInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // Either null case ends the test before the lock or any device contact.
                if (netInterface == null || netInterface.NetworkConfiguration == null)
                {
                    // Shared failure code for both null cases.
                    retVal = (Int32)TestErrorCodes.APKReturnedFailure;
                    if (netInterface == null)
                    {
                        // No interface is bound to the port.
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        // The interface has no network configuration.
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    // Logged before returning.
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // Returns with the lock not held.
                    return retVal;
                }

                // The app's address for the connect call.
                String IPAddress = netInterface.NetworkConfiguration.IPAddress;
                // Optional progress report for the lock wait.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "waiting for APK lock");

                // Logged before blocking on the lock.
                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Serializes with other users of _apklock; the flag is set only once the lock is
                // held.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                // Marks the start of device work, with the IP address in use.
                Logger.LogMessage(LogGroup, methodName,
                            String.Format("using IP Address {0} to connect APK", IPAddress),
                            TraceEventType.Information, AddTimeToLogMessage);

                // Progress update after the lock is acquired.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "executing APK test");

                // Set before connecting.
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                // Opens the connection for START and TELL.
                AndroidAPI.ConnectToDevice(IPAddress);

                // Opens the Airplane_Mode activity.
                START start = new START(apkAppName);
                // A throw here skips the query and is reported as Generic.
                start.Execute();

                // Sends the query with its optional timeout prefix.
                TELL tell = new TELL(apkAppName, commandToSend);
                // The response parameters can be read once this returns.
                tell.Execute();

                // STATE carries the mode reported by the phone.
                returnValue = tell.GetResponseParameterValue("STATE");
                // The raw reply is logged before it is interpreted.
                Logger.LogMessage(LogGroup, methodName, string.Format("Phone response: {0}", returnValue), TraceEventType.Information, AddTimeToLogMessage);
                // Set before the mapping; only an unrecognised reply overrides it.
                retVal = (Int32)TestErrorCodes.Success;
                // "ON" in any case maps ResultReading to AirplaneModeOn (1). If returnValue is
                // null, this Equals call throws and the catch reports Generic.
                if (returnValue.Equals("ON", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Stores the enum value as the test's numeric reading.
                    parametricdata.ResultReading = (Int32)PreConditionEnum.AirplaneModeOn;
                }
                else if (returnValue.Equals("OFF", StringComparison.InvariantCultureIgnoreCase))
                {
                    // "OFF" in any case gives a ResultReading of AirplaneModeOff (2).
                    parametricdata.ResultReading = (Int32)PreConditionEnum.AirplaneModeOff;
                }
                else
                {
                    // Any other reply sets this failure code; ResultReading and ErrorMessage are
                    // left unchanged on this path.
                    retVal = (int)TestErrorCodes.TestGetAirModeIsFailure;
                }
            }

            catch (Exception ex)
            {
                // Generic error line first, followed by the details.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                // Message and stack trace for the log.
                var message = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);

                // The exception message is returned to the caller.
                parametricdata.ErrorMessage = ex.Message;
                // All exceptions map to Generic.
                retVal = (int)TestErrorCodes.Generic;
            }
            finally
            {
                // Release guarded by the acquire flag.
                if (apkLockTaken)
                {
                    // Frees the lock on every path where it was taken.
                    System.Threading.Monitor.Exit(_apklock);
                }
                // Runs on every path.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Success with a reading of 1 or 2, TestGetAirModeIsFailure, the lookup failure code
            // or Generic.
            return retVal;
        }
    }
}
