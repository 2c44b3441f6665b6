/*
 * Checks selected Android system properties on the phone against expected values from the unit's
 * download set, over the APK connection. Execute takes the shared APK lock and connects. For each
 * comma-separated entry of ValuestoValidate it starts the VERSION feature, sends a
 * GET_SYSTEM_PROPERTY TELL and compares the reply with the download set value for that property. A
 * failed lookup or a mismatch returns at once, and an unrecognised name retries until
 * PropertiesTimeoutInMilliSeconds and then fails. The feature is stopped once after the property
 * loop, and finally releases the lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using testcommandsharp;
using System.Diagnostics.Contracts;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Each DownloadSet attribute names a category this test reads, with the error code used when
    /// that category column is missing.
    /// </summary>
    [Test(Code = "VRSPRAPK",
        Name = "VERIFY_SYSTEM_PROPERTIES_THROUGH_APK",
        Group = "APK",
        CqaGroup = "MEID/IMEI",
        Description = "Verify various sysetm properties using APK command")]
    [DownloadSet(CategoryName = "FSG_CARRIER_ID_DS", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnFSG_CARRIER_ID_DS)]
    [DownloadSet(CategoryName = "CHANNEL_ID_DS", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCHANNEL_ID_DS)]
    public class VerifySystemPropertiesAPK : BaseTest
    {
        // Local Static Variables
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Returns "VerifySystemPropertiesAPK", which the static initializer above sets through the
        /// type initializer's DeclaringType.
        /// </summary>
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// The list is split on commas without trimming, and names are matched ignoring case. For
        /// example, "ril.baseband.config.version, ro.carrier" yields " ro.carrier", which matches
        /// neither branch and fails after the timeout.
        /// </summary>
        [TestParameter(DefaultValue = "ril.baseband.config.version,ro.carrier", Description = "Phone level system properties to validate")]
        public string ValuestoValidate { get; set; }

        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// When true, an exception from the final STOP is swallowed and the property result stands.
        /// When false, it replaces the result with VerifySystemProp_StopCommandExcept.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// Static, so shared by all instances. Each pass sleeps 3500 ms, so at the default 60000 ms
        /// an unrecognised property is queried at most 18 times: after 18 passes at least 3500 × 18
        /// = 63000 ms have elapsed.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "time to wait for device to perform system properties query in milliseconds")]
        public static long PropertiesTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Preconditions for this test
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
        }

        /// <summary>
        /// Main point of execution for individual test.  Called from main execution thread.
        /// </summary>
        /// <param name="testname">Test Name</param>
        /// <param name="portNumber">Port Number currently being executed on</param>
        /// <returns>Result of the test case (pass \ fail), and the current test step</returns>
        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandsharp.testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnCode = (int)CfcNexTestErrorCodes.TestNotRun;
            // Set once any START has run. The single STOP after the loop is attempted only if it
            // is true.
            bool startStopAPK = false;
            String myFunctionname = "VERSION";
            string testapkcommands = "GET_SYSTEM_PROPERTY";
            // With a non-zero timeout, for example 500, the command starts as
            // "TELL_PARAM_RX_TIMEOUT_MS=500 GET_SYSTEM_PROPERTY". Zero leaves the bare command.
            string apkTimeout = String.Format("{0}{1}", "TELL_PARAM_RX_TIMEOUT_MS=" + Internal_TimeoutIn_ms, " ");
            if (Internal_TimeoutIn_ms != 0)
            {
                testapkcommands = apkTimeout + testapkcommands;
            }

            string tempDataResult = String.Empty;
            string expectedResult = String.Empty;


            bool apkLockTaken = false;
            try
            {
                // get ip address only for connection to APK
                PnPDeviceInterface apkNetworkIf;
                // A missing interface or configuration returns DeviceIsOff before the lock is
                // taken.
                apkNetworkIf = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if ((apkNetworkIf == null) || (apkNetworkIf.NetworkConfiguration == null))
                {
                    returnCode = (int)CfcNexTestErrorCodes.ADBCommandWithResponse_DeviceIsOff;
                    if (apkNetworkIf == null)
                    {
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return returnCode;
                }

                // connect to APK
                string ipAddress = apkNetworkIf.NetworkConfiguration.IPAddress;

                // update status
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...",
                                      TraceEventType.Information, AddTimeToLogMessage);
                // Held across every property check until finally.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, methodName, "using IP Address " + ipAddress + " to connect APK",
                                      TraceEventType.Information, AddTimeToLogMessage);

                // update status
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }


                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipAddress);

                // tokenize ValuesToValdate
                string[] valuesToValidateArray = ValuestoValidate.Split(',');
                // Each property gets its own stopwatch, START and TELL. An empty ValuestoValidate
                // still yields one empty entry, which fails as unrecognised after the timeout. A
                // null value throws and becomes GeneralException.
                foreach (string val in valuesToValidateArray)
                {
                    Stopwatch myStopwatch = Stopwatch.StartNew();

                    START myStart = new START(myFunctionname);
                    myStart.Execute();
                    startStopAPK = true;


                    // Appends to the text used for the previous property, so names accumulate.
                    // With the default list the first TELL is "GET_SYSTEM_PROPERTY
                    // ril.baseband.config.version" and the second is "GET_SYSTEM_PROPERTY
                    // ril.baseband.config.version ro.carrier". Each reply is then read by its own
                    // property name.
                    testapkcommands = testapkcommands + " " + val;
                    TELL myTell = new TELL(myFunctionname, testapkcommands);
                    int counter = 0;

                    do
                    {
                        myTell.Execute();
                        // Cleared on every pass so that values from an earlier pass are never
                        // compared.
                        tempDataResult = String.Empty;
                        expectedResult = String.Empty;
                        Thread.Sleep(3500);  // 6/13/2017 increase in delay for running hw_major_minor on 2ghz, a little slow
                        //check expected FSG value from Downloadset mapping of SW version
                        if (val.Equals("ril.baseband.config.version", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // The expected value is the COMMENT field fetched for the
                            // FSG_CARRIER_ID_DS category of the current unit. A non-success lookup
                            // code is returned directly as the test result.
                            returnCode = (int)CfcTestUtilities.GetDownloadSetData(
                                   this.CurrentPhoneUnitData,
                                   "CATEGORY",
                                   "FSG_CARRIER_ID_DS",
                                   "COMMENT",
                                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnFSG_CARRIER_ID_DS,
                                   ref parametricdata,
                                   out expectedResult
                                   );
                            if (returnCode != (int)CfcNexTestErrorCodes.Success)
                            {
                                return returnCode;
                            }
                            //compare return result with downloadset expected result, if not pass+status else error+status
                            tempDataResult = myTell.GetResponseParameterValue("ril.baseband.config.version");
                            Logger.LogMessage(LogGroup, methodName,
                                                            String.Format("System property parameter is {0} with Tell CMD {1} and response is {2}", val, testapkcommands, tempDataResult),
                                                            TraceEventType.Information, AddTimeToLogMessage);
                            // The comparison is ordinal and ignores case. A mismatch returns its
                            // own code at once, and a match leaves Success, which ends the
                            // do-while, so a known property takes one pass.
                            if (!tempDataResult.Equals(expectedResult, StringComparison.OrdinalIgnoreCase))
                            {
                                returnCode = (int)CfcNexTestErrorCodes.VerifySystemProp_FSG_Mismatch;
                                parametricdata.ErrorMessage = String.Format("business system FSG version <{0}> does not match phone value <{1}>", expectedResult, tempDataResult);
                                Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                                return returnCode;
                            }
                        }
                        else if (val.Equals("ro.carrier", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Same lookup as above, but for the CHANNEL_ID_DS category, compared
                            // against the ro.carrier reply.
                            returnCode = (int)CfcTestUtilities.GetDownloadSetData(
                                   this.CurrentPhoneUnitData,
                                   "CATEGORY",
                                   "CHANNEL_ID_DS",
                                   "COMMENT",
                                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCHANNEL_ID_DS,
                                   ref parametricdata,
                                   out expectedResult
                                   );
                            if (returnCode != (int)CfcNexTestErrorCodes.Success)
                            {
                                return returnCode;
                            }
                            //compare return result with downloadset expected result, if not pass+status else error+status
                            tempDataResult = myTell.GetResponseParameterValue("ro.carrier");
                            Logger.LogMessage(LogGroup, methodName,
                                                            String.Format("System property parameter is {0} with Tell CMD {1} and response is {2}", val, testapkcommands, tempDataResult),
                                                            TraceEventType.Information, AddTimeToLogMessage);
                            if (!tempDataResult.Equals(expectedResult, StringComparison.OrdinalIgnoreCase))
                            {
                                returnCode = (int)CfcNexTestErrorCodes.VerifySystemProp_ROCarrier_Mismatch;
                                parametricdata.ErrorMessage = String.Format("business system channel version <{0}> does not match phone value <{1}>", expectedResult, tempDataResult);
                                Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                                return returnCode;
                            }
                        }
                        else
                        {
                            // Any other name sets VerifySystemProp_Exception, which keeps the
                            // do-while retrying until the property timeout expires.
                            returnCode = (int)CfcNexTestErrorCodes.VerifySystemProp_Exception;
                        }
                        counter++;
                    } while ((myStopwatch.ElapsedMilliseconds < PropertiesTimeoutInMilliSeconds) && returnCode != (int)CfcNexTestErrorCodes.Success);
                    // One failed property skips the remaining ones.
                    if (returnCode != (int)CfcNexTestErrorCodes.Success)
                    {
                        break;
                    }
                } //foreach
                // Runs once, after the foreach either finishes or breaks. Returns from inside the
                // loop bypass it, and only finally runs after them.
                if (startStopAPK == true)
                {
                    try
                    {
                        STOP myStop = new STOP(myFunctionname);
                        myStop.Execute();
                    }
                    catch (Exception stopE)
                    {
                        if (!IgnoreStopFailures)
                        {
                            String stopResult = String.Format("StopActivity Exception Message {0}, Stack Trace {1}", stopE.Message, stopE.StackTrace);
                            Logger.LogMessage(LogGroup, methodName, stopResult, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = stopE.Message;
                            returnCode = (int)CfcNexTestErrorCodes.VerifySystemProp_StopCommandExcept;
                            return returnCode;
                        }
                    }
                }
                // returnCode keeps the outcome of the property checks, so an unrecognised property
                // that timed out ends in a failure.
            }
            catch (TestCommandException testcommandExcept)
            {
                // A TestCommandException reports ADBCommandWithResponse_Exception with its
                // message; other exceptions become GeneralException.
                parametricdata.ErrorMessage = testcommandExcept.Message;
                returnCode = (int)CfcNexTestErrorCodes.ADBCommandWithResponse_Exception;
                string result = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandExcept.ErrorCode, testcommandExcept.Message, testcommandExcept.StackTrace);
                Logger.LogMessage(LogGroup, methodName, result, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                String result = String.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, result, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returnCode = (int)CfcNexTestErrorCodes.GeneralException;
            }
            finally
            {
                // Exit runs only when Enter succeeded; the early missing-interface return never
                // took the lock.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }   // end Execute
    }   // end class VerifySystemPropertiesAPK
}   // end namespace CfcNexTest.Tests
