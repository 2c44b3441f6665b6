/*
 * Checks through an Android helper app on the phone that the SIM reports a ready state and a
 * serial number of the expected length, then stores that number in the unit data. Execute reads
 * the expected card count from the download set, finds the phone's network IP address and takes
 * the shared APK lock. It then connects, starts a client tagged "SIM_Card" and polls
 * GET_SIM_CARD_STATUS up to eleven times. A SIM absent state counts as zero cards, and the final
 * card count must equal the download set value. The finally block stops a started client and
 * releases the lock only when it was taken.
 */
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The DownloadSet attribute ties this test to the NUMBER_OF_USIM_CARDS category that Execute
    /// reads at run time.
    /// </summary>
    [Test(Code = "APKSR", Name = "APK_USIM_Card_Ready",
        Group = "MODEM", CqaGroup = "SIM Card",
        Description = "")]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class APKUSIMCardCheckStateReadyAndReadId : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,

            TestSkipped = 3
        }

        /// <summary>
        /// Returns the class name held in loggroup, which is used as the group for every log line
        /// written by Execute.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Compared with the length of SIM_SERIAL_NUMBER only when the state is ready and
        /// IgnoreSimLength is false, so with the default of 20 a 19-character id fails with
        /// Sim_Length_wrong.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength { get; set; }

        /// <summary>
        /// When true, the length comparison is skipped, so any ready SIM with a non-empty id that
        /// is not all zeros passes the id checks.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to treat UNKNOWN SIM state as ABSENT")]
        public bool IgnoreSimLength { get; set; }

        /// <summary>
        /// A non-zero value is prefixed to the status command as a TELL_PARAM_RX_TIMEOUT_MS
        /// setting, while 0 sends the bare command.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        //60000 = 1 min
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// When true, a SIM_STATE of "unknown" in any letter case takes the same path as "absent",
        /// which counts zero attached cards.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to treat UNKNOWN SIM state as ABSENT")]
        public bool TreatUnknownStateAsAbsent { get; set; }

        /// <summary>
        /// In a field initializer the current method is the constructor, so DeclaringType.Name
        /// gives this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            // Holds the name of the running method, which is "Execute", for the log entries.
            string LogMethod = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, LogMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnValue = 0;

            string value = string.Empty;

            // Set to 1 for a ready SIM with a valid id, 0 for absent (or unknown when so
            // configured) and -1 for any other state, then compared with the expected count.
            int simCardAttached = 0;
            int numberOfCardsExpected = 0;

            string TELL_PARAM_RX_TIMEOUT_MS = "TELL_PARAM_RX_TIMEOUT_MS";
            string getSimCardCommand = "GET_SIM_CARD_STATUS";
            // For example, with Internal_TimeoutIn_ms = 3000 the command becomes
            // "TELL_PARAM_RX_TIMEOUT_MS=3000 GET_SIM_CARD_STATUS".
            if (Internal_TimeoutIn_ms != 0)
            {
                getSimCardCommand = string.Format("{0}={1} {2}", TELL_PARAM_RX_TIMEOUT_MS, Internal_TimeoutIn_ms, getSimCardCommand);
            }   

            bool startApk = false;
            string apkClientTag = "SIM_Card";

            string simState = null;
            string simId = null;

            // Monitor.Enter sets this to true only once the lock is held, so the finally block
            // releases only a lock that this call really acquired.
            bool apkLockTaken = false;
            try
            {
                // Reads the NUMBER_OF_USIM_CARDS value for the current unit as text into value.
                // Any status other than Passed is returned unchanged before the device is touched.
                returnValue = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "NUMBER_OF_USIM_CARDS", "VERSION",
                         CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                         CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD,
                         ref parametricdata, out value);

                if (returnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", returnValue),
                        TraceEventType.Error, AddTimeToLogMessage);

                    return returnValue;
                }


                // A value that is not an integer, such as an empty one, stops the test before any
                // APK work starts.
                if (!int.TryParse(value, out numberOfCardsExpected))
                {
                    returnValue = (int)CfcNexTestErrorCodes.NumberofSimCardssIsNotANumber;
                    Logger.LogMessage(LogGroup, LogMethod,
                        string.Format("Number of sim cards required is not a number  status= {0}", returnValue),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return returnValue;
                }

                // The APK is reached over the network interface of this port, so both the
                // interface and its network configuration must be present to obtain an IP address.
                PnPDeviceInterface pnpDeviceInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);

                if (pnpDeviceInterface == null || pnpDeviceInterface.NetworkConfiguration == null)
                {
                    returnValue = (int)CfcNexTestErrorCodes.APK_NetworkConfiguration_NotFound;

                    if (pnpDeviceInterface == null)
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    else
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);

                    Logger.LogMessage(LogGroup, LogMethod, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return returnValue;
                }

                string ipAddress = pnpDeviceInterface.NetworkConfiguration.IPAddress;

                // Display that we're waiting for the APK lock to clearify the wait from winEDLOADER
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, @"waiting for APK lock");

                Logger.LogMessage(LogGroup, LogMethod, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Blocks until no other holder of the shared _apklock monitor is running, so APK
                // sessions that take this lock never overlap.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, LogMethod, string.Format("using IP Address {0} to connect APK", ipAddress), TraceEventType.Information, AddTimeToLogMessage);
                // Change the display to notify that we're actively doing something !!

                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, @"executing APK test");

                // The connect timeout is set before ConnectToDevice, so the connection attempt
                // uses the configured limit.
                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipAddress);

                Pritatro.AndroidInterface.START start = new Pritatro.AndroidInterface.START(apkClientTag);
                start.Execute();
                // The flag is set only after START has succeeded, so the finally block never sends
                // STOP for a client that was not started.
                startApk = true;

                // A single TELL object is built once and executed again on each pass, and its
                // response parameters are read after every Execute.
                Pritatro.AndroidInterface.TELL tell = new Pritatro.AndroidInterface.TELL(apkClientTag, getSimCardCommand);

                // repeatedly query sim state until ready is received
                for (int loopCount = 0; loopCount <= 10; loopCount = loopCount + 1)
                {
                    // loopCount runs from 0 to 10, which gives up to 11 queries with a 5-second
                    // pause before each query after the first, about 50 seconds of waiting at
                    // most.
                    if (loopCount > 0)
                    {
                        System.Threading.Thread.Sleep(5000);
                    }

                    tell.Execute();
                    simState = tell.GetResponseParameterValue(@"SIM_STATE");
                    simId = tell.GetResponseParameterValue(@"SIM_SERIAL_NUMBER");

                    // A null, empty or non-"ready" state comes here. Only "absent", or "unknown"
                    // with TreatUnknownStateAsAbsent, can pass, and it passes only if zero cards
                    // are expected. Any other state sets the command-failed code and keeps
                    // polling.
                    if (string.IsNullOrEmpty(simState) || string.Compare(simState.ToLower(), "ready") != 0)
                    {
                        // absent state is allowed to pass
                        if (simState != null && (string.Compare(simState.ToLower(), "absent") == 0 ||
                            (TreatUnknownStateAsAbsent && string.Compare(simState.ToLower(), "unknown") == 0)))
                        {
                            simCardAttached = 0;
                            Logger.LogMessage(LogGroup, LogMethod, string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}, TreatUnknownStateAsAbsent = {4}", simId, simState,
                                numberOfCardsExpected, simCardAttached, TreatUnknownStateAsAbsent), TraceEventType.Information, AddTimeToLogMessage);

                            // With an expected count of 0, an absent SIM passes and ends the loop.
                            // With an expected count of 1, it sets the card-count code and the
                            // next query is tried.
                            if (simCardAttached == numberOfCardsExpected)
                            {
                                returnValue = (int)CfcNexTestErrorCodes.Passed;
                            }
                            else
                            {
                                returnValue = (int)CfcNexTestErrorCodes.DialognNetWorkCheckCardCount;
                            }
                        }
                        else
                        {
                            returnValue = (int)CfcNexTestErrorCodes.APKSimCardCheckTestCommandFailed;
                            simCardAttached = -1;
                        }
                    }
                    else if (string.IsNullOrEmpty(simId) || string.Compare(simId, "00000000000000000000") == 0)
                    {
                        // A ready SIM whose serial number is empty or made of twenty zeros is
                        // treated as not giving a usable id, and polling continues.
                        Logger.LogMessage(LogGroup, LogMethod, string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}", simId, simState,
                            numberOfCardsExpected, simCardAttached), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}", simId, simState,
                            numberOfCardsExpected, simCardAttached);

                        returnValue = (int)CfcNexTestErrorCodes.VerifyNoSimSlotsForUSimCheckTestCommandFailed;
                    }
                    else if (ExpectedSimLength != simId.Length && !IgnoreSimLength)
                    {
                        // For example, with ExpectedSimLength 20 a ready SIM reporting an
                        // 18-character id records Sim_Length_wrong for this attempt.
                        Logger.LogMessage(LogGroup, LogMethod, string.Format("Sim length is {0} and expected to be {1}", simId.Length, ExpectedSimLength),
                            TraceEventType.Error, AddTimeToLogMessage);
                        returnValue = (int)CfcNexTestErrorCodes.Sim_Length_wrong;
                        parametricdata.ErrorMessage = string.Format("Sim length is {0} and expected to be {1}", simId.Length, ExpectedSimLength);
                    }
                    else
                    {
                        // Only this branch counts a card as attached, and it is the only branch
                        // that leads to storing the SIM id.
                        returnValue = (int)CfcNexTestErrorCodes.Passed;
                        simCardAttached = 1;
                    }

                    //break out of loop if success
                    if (returnValue == (int)CfcNexTestErrorCodes.Passed)
                    {
                        break;
                    }
                }

                // After the last attempt, the failure code from that attempt is returned together
                // with the last state and id. The finally block still stops the client and
                // releases the lock.
                if (returnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}", simId, simState,
                    numberOfCardsExpected, simCardAttached), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}", simId, simState,
                        numberOfCardsExpected, simCardAttached);
                    return returnValue;
                }

                // Writes the read id into the unit data's SIM field. The status of that write
                // replaces returnValue, so a missing field turns a pass into a failure in the
                // check below.
                if (returnValue == (int)CfcNexTestErrorCodes.Passed && simCardAttached > 0)
                {
                    returnValue = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "SIM", simId, CfcNexTestErrorCodes.UnitDataSIMFieldMissing, ref parametricdata);
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("Sim read from phone is {0}", simId), TraceEventType.Information, AddTimeToLogMessage);
                }

                // STOP is sent here on the normal path and the flag is cleared, so the finally
                // block does not send it a second time.
                if (startApk == true)
                {
                    Pritatro.AndroidInterface.STOP stop = new Pritatro.AndroidInterface.STOP(apkClientTag);
                    stop.Execute();
                    startApk = false;
                }

                // Both the status and the card count must agree. For example, a ready SIM with 1
                // card expected passes, but a ready SIM with 0 or 2 expected ends with
                // DialognNetWorkCheckCardCount.
                if (simCardAttached == numberOfCardsExpected && returnValue == (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}", simId, simState,
                        numberOfCardsExpected, simCardAttached), TraceEventType.Error, AddTimeToLogMessage);
                    returnValue = (int)CfcNexTestErrorCodes.Passed;
                    return returnValue;
                }
                else
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}", simId, simState,
                     numberOfCardsExpected, simCardAttached), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1} and Number of cards expect is {2} Number if cards found is {3}", simId, simState,
                     numberOfCardsExpected, simCardAttached);
                    returnValue = (int)CfcNexTestErrorCodes.DialognNetWorkCheckCardCount;
                }

                return returnValue;
            }
            catch (TestCommandException tcex)
            {
                // Failures reported by test commands are mapped to FTMUSimDetectTestCommandFailed,
                // and the exception message becomes the error message.
                parametricdata.ErrorMessage = tcex.Message;

                returnValue = (int)CfcNexTestErrorCodes.FTMUSimDetectTestCommandFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, LogMethod, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);

                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                returnValue = (int)CfcNexTestErrorCodes.GenericCfcNexTestExceptionRaised;
            }
            finally
            {
                // Reached after an exception or an early return once START has run. A failing STOP
                // is only logged, so it cannot replace the result or skip the lock release below.
                if (startApk == true)
                {
                    try
                    {
                        Pritatro.AndroidInterface.STOP stop = new Pritatro.AndroidInterface.STOP(apkClientTag);
                        stop.Execute();
                    }
                    catch (Exception stopEx)
                    {
                        Logger.LogMessage(LogGroup, LogMethod, string.Format("STOP of APK client failed, Message {0}", stopEx.Message), TraceEventType.Error, AddTimeToLogMessage);
                    }
                }
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }

                Logger.LogMessage(LogGroup, LogMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnValue;
        }
    }
}
