/*
 * Checks whether a connected Android handset reports its SIM as ready, and whether that agrees
 * with the expected SIM card count in the unit's download set. Execute reads and parses the
 * expected count, then finds the handset's network interface to get its IP address. Holding the
 * shared APK lock, it connects, starts the SIM_Card activity and repeatedly sends a TELL query for
 * SIM_STATE. Each reply becomes a found count of 1, 0 or -1, which is compared with the expected
 * count. The outcome goes into the returned status and into parametricdata, and the lock is
 * released in finally.
 */
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// This Test class verifies if SIM card is ready
    /// </summary>
    [Test(
        Code = "APKSD",
        Name = "APK_USIM_Card_DETECT",
        Group = "MODEM",
        CqaGroup = "SIM Card",
        Description = "checks for sim card READY state"
    )]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class APKUSIMCardCheckStateReady : BaseTest
    {
        #region Test parameters

        /// <summary>
        /// On-device timeout for SIM status query in milliseconds
        /// </summary>
        [TestParameter(Description = "internal apk timeout in ms, leave as 0 to disable command", DefaultValue = "0")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Socket timeout to connect to device and send commands in milliseconds
        /// </summary>
        [TestParameter(Description = "apk socket connect timeout in ms", DefaultValue = "60000")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// whether to treat UNKNOWN SIM state as absent
        /// if Special Machine account has mismatched sim cards and devices, there's a chance UNKNOWN
        /// will be reported despite the fact that a sim card really exists
        /// </summary>
        [TestParameter(Description = "whether to treat UNKNOWN SIM state as ABSENT", DefaultValue = "false")]
        public bool TreatUnknownStateAsAbsent { get; set; }

        /// <summary>
        /// Log group for this test class
        /// </summary>
        private String LogGroup
        {
            // Returns the name stored by the loggroup field initializer. That initializer runs
            // inside the constructor, so DeclaringType resolves to this class and every log line
            // is grouped under the class name.
            get { return loggroup; }
        }

        #endregion

        #region Test bases method

        /// <summary>
        /// Test execution
        /// </summary>
        /// <param name="testname">Name of the test</param>
        /// <param name="portNumber">Port number of the attached handset</param>
        /// <param name="testcommandsharp">Test command sharp instance for communicating with test device</param>
        /// <param name="parametricdata">Parametric data returned by the test</param>
        /// <returns>zero if pass, non-zero error code if fail occurred</returns>
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Always "Execute" here; it tags every log line written below.
            String methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Each stage overwrites this value, and whatever it holds when control leaves the try
            // or a catch is the test's result: zero for pass, an error code otherwise.
            Int32 status = 0;

            String SimExpectedRaw = string.Empty;
            // The found count ends as 1 for READY, and as 0 for ABSENT (or UNKNOWN when
            // TreatUnknownStateAsAbsent is set). Any other state leaves it at -1. Comparing it
            // with the expected count decides pass or fail.
            int SimExpectedCardcount = 0;
            int SimActualCardcount = 0;

            // This is sent as the TELL payload rather than as a stop parameter. It holds the query
            // keyword and, optionally, the APK timeout option as a prefix.
            string STOP_ACTIVITY_PARAMETER = "GET_SIM_CARD_STATUS";

            //use Command line argument to apk to specify timeout of internal query, since command will succeed as long as socket doesn't time out
            string appendedTimeOut = String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

            // Example: Internal_TimeoutIn_ms = 3000 gives "TELL_PARAM_RX_TIMEOUT_MS=3000
            // GET_SIM_CARD_STATUS"; the trailing space in the format string separates option from
            // keyword. At the default 0 the bare keyword is sent.
            if (Internal_TimeoutIn_ms != 0)
            {
                //apk timeout greater than 0, override APK's default socket timeout of 5s
                STOP_ACTIVITY_PARAMETER = appendedTimeOut + STOP_ACTIVITY_PARAMETER;
            }

            const string APK_ACTIVITY = "SIM_Card";
            string simstate = null;
            string simid = null;

            // Monitor.Enter sets this to true only once the lock is actually held, so finally
            // releases exactly what was taken, even if an exception interrupts the acquire.
            bool apkLockTaken = false;
            try
            {
                //get sim cards present count from download set
                status = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                    "CATEGORY",
                    "NUMBER_OF_USIM_CARDS",
                    "VERSION",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD,
                    ref parametricdata,
                    out SimExpectedRaw);

                // The expected count is the value looked up for category NUMBER_OF_USIM_CARDS with
                // the "VERSION" column argument. A nonzero status from that lookup is returned
                // unchanged, before any device work or locking.
                if (status != 0)
                {
                    //download set missing column
                    Logger.LogMessage(LogGroup, methodname,
                        String.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", status),
                        TraceEventType.Error,
                        AddTimeToLogMessage);

                    return status;
                }

                // The value must parse as an integer: "1" gives an expected count of 1, while
                // "one" fails with the not-a-number code.
                if (!int.TryParse(SimExpectedRaw, out SimExpectedCardcount))
                {
                    //download set is not number
                    status = (int)CfcNexTestErrorCodes.DownloadsetParameter_NUMBER_OF_USIM_CARDS_isNotANumber;

                    Logger.LogMessage(LogGroup, methodname,
                        String.Format("Number of sim cards required is not a number  status= {0}", status),
                        TraceEventType.Error,
                        AddTimeToLogMessage);

                    return status;
                }

                // The handset is reached over the network, using the IP address from the port's
                // NETWORK interface. A missing interface and a missing configuration return the
                // same status code but leave different messages.
                PnPDeviceInterface d = testcommandclass.MyManager.FindInterfaceForDevice(portNumber,
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);

                if ((d == null) || (d.NetworkConfiguration == null))
                {
                    //failed to get network configuration
                    status = (int)CfcNexTestErrorCodes.NoNetworkInterfaceFound;

                    if (d == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    }

                    Logger.LogMessage(LogGroup, methodname,
                        parametricdata.ErrorMessage,
                        TraceEventType.Error,
                        AddTimeToLogMessage);

                    return status;
                }

                String address = d.NetworkConfiguration.IPAddress;

                if (UpdateTestProgress != null)
                {
                    // Reported before blocking on the lock, so the progress shown covers the wait.
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                Logger.LogMessage(LogGroup, methodname,
                    "waiting for APK execute lock...",
                    TraceEventType.Information,
                    AddTimeToLogMessage);
                // Serializes APK use with other tests sharing _apklock. Monitor.Enter blocks with
                // no timeout, and every exit from the try, including the early returns, passes
                // through finally, where the lock is released.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                Logger.LogMessage(LogGroup, methodname,
                    String.Format("using IP Address {0} to connect APK", address),
                    TraceEventType.Information,
                    AddTimeToLogMessage);

                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }

                // Send "start activity" command.  Use the IP address in the communication
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);

                // Connects the .Net interface with the device
                AndroidAPI.ConnectToDevice(address);

                // The connect timeout is applied and the connection to the handset's address is
                // made, then the SIM_Card activity is started once. The TELL command built next is
                // reused for every attempt.
                START cmd_start = new START(APK_ACTIVITY);
                cmd_start.Execute();

                TELL cmd = new TELL(APK_ACTIVITY, STOP_ACTIVITY_PARAMETER);

                int index = 0;

                // The body runs with index 0 through 5, six queries in all, sleeping 5 s before
                // each retry (up to 25 s of waiting). It breaks on the first attempt that yields
                // status 0. Every failure kind is retried, not only UNKNOWN.
                do
                {
                    if (index > 0)
                    {
                        //retry if reported UNKNOWN
                        Thread.Sleep(5 * 1000);
                    }

                    cmd.Execute();
                    simstate = cmd.GetResponseParameterValue("SIM_STATE");

                    // Any state other than READY, compared case-insensitively, lands here. ABSENT,
                    // and UNKNOWN when TreatUnknownStateAsAbsent is set, count as no card; any
                    // other state counts as not ready.
                    if (string.IsNullOrEmpty(simstate) || string.Compare(simstate.ToLower(), "ready") != 0)
                    {
                        //sim state is not ready

                        if ((string.Compare(simstate.ToLower(), "absent") == 0)
                            || (TreatUnknownStateAsAbsent && (string.Compare(simstate.ToLower(), "unknown") == 0)))
                        {
                            SimActualCardcount = 0;
                            Logger.LogMessage(LogGroup, methodname,
                                string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}, TreatUnknownStateAsAbsent = {4}",
                                simid,
                                simstate,
                                SimExpectedCardcount,
                                SimActualCardcount,
                                TreatUnknownStateAsAbsent),
                                TraceEventType.Information,
                                AddTimeToLogMessage);
                            // No card passes only when the download set expects zero: expected 0
                            // gives status 0 and reading SimCardAbsent. Expected 1 gives the
                            // count-mismatch code, and the loop retries.
                            if (SimActualCardcount == SimExpectedCardcount)
                            {
                                status = 0;
                                parametricdata.ResultReading = ((int)PreConditionEnum.SimCardAbsent);
                            }
                            else
                            {
                                status = (int)CfcNexTestErrorCodes.SIMcardNumberRequiredDoesNotMatchSimCardNumberinPhone;
                            }
                        }
                        else
                        {
                            status = (int)CfcNexTestErrorCodes.SimCardNotReady;
                            // -1 marks a state that is neither ready nor absent; it appears in the
                            // failure message after the loop.
                            SimActualCardcount = -1;
                        }
                    }
                    else
                    {
                        //Found at least one sim card
                        parametricdata.ResultReading = ((int)PreConditionEnum.SimCardReady);
                        // READY counts as exactly one card; the comparison with the expected count
                        // waits until after the loop.
                        status = 0;
                        SimActualCardcount = 1;
                    }

                    if (status == 0)
                    {
                        break;
                    }
                } while (index++ < 5);

                // A nonzero status here is the last attempt's outcome, because each pass
                // overwrites status and the found count.
                if (status != 0)
                {
                    //some validation done previously failed
                    Logger.LogMessage(LogGroup, methodname,
                        string.Format("Sim ready state is {0} and Number of cards expect is {1} Number if cards found is {2}",
                        simstate,
                        SimExpectedCardcount,
                        SimActualCardcount),
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("Sim Id ready state is {0} and Number of cards expect is {1} Number if cards found is {2}",
                        simstate,
                        SimExpectedCardcount,
                        SimActualCardcount);

                    return status;
                }

                //success
                if (SimActualCardcount == SimExpectedCardcount && status == 0)
                {
                    Logger.LogMessage(LogGroup, methodname,
                        string.Format("Sim ready state is {0} and Number of cards expect is {1} Number if cards found is {2}",
                        simstate,
                        SimExpectedCardcount,
                        SimActualCardcount),
                        TraceEventType.Information,
                        AddTimeToLogMessage);

                    status = 0;
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname,
                        string.Format("Sim ready state is {0} and Number of cards expect is {1} Number if cards found is {2}",
                        simstate,
                        SimExpectedCardcount,
                        SimActualCardcount),
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("Sim  ready state is {0} and Number of cards expect is {1} Number if cards found is {2}",
                        simstate,
                        SimExpectedCardcount,
                        SimActualCardcount);
                    // Reached when the state was READY but the expected count is not 1, e.g.
                    // expected 2 with found 1, or expected 0 with found 1.
                    status = (int)CfcNexTestErrorCodes.SIMcardNumberRequiredDoesNotMatchSimCardNumberinPhone;
                    return status;
                }

                return status;

            }
            catch (TestCommandException exception)
            {
                //bad command or command was aborted due to PO activity request
                parametricdata.ErrorMessage = exception.Message;
                status = (int)CfcNexTestErrorCodes.USIMCardDetectionFailed;

                // Any TestCommandException raised inside the try maps to the detection-failed
                // code. Its message goes to parametricdata, and the status is returned after
                // finally.
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    exception.ErrorCode, exception.Message, exception.StackTrace);

                Logger.LogMessage(LogGroup, methodname,
                    message,
                    TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                //likely to be apk timeout if reporting unknown
                Logger.LogMessage(LogGroup, methodname,
                    string.Format("Exception raised"),
                    TraceEventType.Error, AddTimeToLogMessage);

                // Any other exception maps to the generic unhandled-exception code, with its
                // message and stack trace logged.
                string message = string.Format("Exception Message {0}, Stack Trace {1}",
                    exception.Message, exception.StackTrace);

                Logger.LogMessage(LogGroup, methodname,
                    message,
                    TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exception.Message;

                //generic
                status = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Exit is called only when Enter acquired the lock, since Monitor.Exit without
                // ownership throws SynchronizationLockException.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after a catch; every path that completes the try returns earlier.
            return status;
        }

        #endregion

        #region Implementation Details

        /// <summary>
        /// Log group of this class
        /// </summary>
        private String loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Results this test can report to dependent tests
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            /// <summary>
            /// SimCardReady and SimCardAbsent are the values written to
            /// parametricdata.ResultReading for a passing READY outcome and a passing absent
            /// outcome. Changing the numbers changes the recorded reading.
            /// </summary>
            SimCardReady = 4,
            SimCardAbsent = 5,
        }

        #endregion
    }
}
