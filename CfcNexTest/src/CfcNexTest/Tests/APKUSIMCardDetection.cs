/*
 * Verifies that a connected Android handset reports a usable SIM, and that the number of SIMs
 * found matches the download set. Execute reads the expected count and merges an operator name
 * from the download set's comment into the expected names, then finds the handset's IP address.
 * Holding the shared APK lock, it starts the SIM_Card activity and repeatedly queries state,
 * operator number and name, country and card ID. The first attempt that passes every check, in a
 * fixed order, ends the retries. A found card's ID is written to the unit data and the activity is
 * stopped before the expected count is compared.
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
    /// This Test class verifies if SIM card is present
    /// </summary>
    [Test(
        Code = "APKUSD",
        Name = "APK_USIM_Card_Detection",
        Group = "MODEM",
        CqaGroup = "SIM Card",
        Description = ""
    )]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class APKUSIMCardDetection : BaseTest
    {
        #region Test parameters

        /// <summary>
        /// ExpectedSimLength
        /// </summary>
        [TestParameter(Description = "Expected Length in characters of Sim card ID", DefaultValue = "20")]
        public int ExpectedSimLength { get; set; }

        /// <summary>
        /// On-device timeout for sim info query retrieval in ms
        /// </summary>
        [TestParameter(Description = "internal apk timeout in ms, leave as 0 to disable command", DefaultValue = "0")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Socket connect timeout for sending command and retrieving results in ms
        /// </summary>
        [TestParameter(Description = "apk socket connect timeout in ms", DefaultValue = "60000")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// ExpectedSimOperators
        /// </summary>
        [TestParameter(Description = "operator numbers whose sim card is expected, if no validation needed keep default value", DefaultValue = "")]
        public string ExpectedSimOperators { get; set; }

        /// <summary>
        /// ExpectedSimOperatorName
        /// </summary>
        [TestParameter(Description = "operator names whose sim card is expected, if no validation needed keep default value", DefaultValue = "")]
        public string ExpectedSimOperatorName { get; set; }

        /// <summary>
        /// IgnoreExpectedSimOperatorNameBeingEmpty
        /// </summary>
        [TestParameter(Description = "does not error out if sim operator name read is empty", DefaultValue = "false")]
        public bool IgnoreExpectedSimOperatorNameBeingEmpty { get; set; }

        /// <summary>
        /// IgnoreStopFailures
        /// </summary>
        [TestParameter(Description = "whether to ignore stop activity failuers", DefaultValue = "false")]
        public bool IgnoreStopFailures { get; set; }

        /// <summary>
        /// TreatUnknownStateAsAbsent
        /// </summary>
        [TestParameter(Description = "whether to treat UNKNOWN SIM state as ABSENT", DefaultValue = "false")]
        public bool TreatUnknownStateAsAbsent { get; set; }

        /// <summary>
        /// UseSIMEID
        /// </summary>
        [TestParameter(Description = "whether to use SIM EID instead of UICCID", DefaultValue = "false")]
        public bool UseSIMEID { get; set; }

        /// <summary>
        /// LogGroup
        /// </summary>
        private String LogGroup
        {
            // Returns loggroup, which the field initializer sets to this class's name because it
            // runs inside the constructor. It groups all of this test's log lines.
            get { return loggroup; }
        }

        #endregion

        #region Test bases method

        /// <summary>
        /// Execute method of the test class, to perform test operations
        /// </summary>
        /// <param name="testname">The name of the test</param>
        /// <param name="portNumber">The port number should be used to get Windows COM port</param>
        /// <param name="testcommandsharp">The test command instance should be used to send any op codes the test class needs to use</param>
        /// <param name="parametricdata">The output data structure which contains the test’s result</param>
        /// <returns>This function returns a test status code of type int</returns>
        public override Int32 Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Always "Execute" here; it tags every log line below.
            String methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Overwritten by each stage; its value when control leaves the try or a catch is the
            // result, with zero meaning pass.
            Int32 status = 0;

            String SimExpectedRaw = string.Empty;
            int SimExpectedCardcount = 0;
            // The found count ends as 1 for a READY SIM passing all checks, and as 0 for ABSENT
            // (or UNKNOWN when treated as absent). It is -1 for any other state, and it is
            // compared with the expected count at the end.
            int SimActualCardcount = 0;

            string STOP_ACTIVITY_PARAMETER = "GET_SIM_CARD_STATUS";

            //use Command line argument to apk to specify timeout of internal query, since command will succeed as long as socket doesn't time out
            string appendedTimeOut = String.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

            // Example: Internal_TimeoutIn_ms = 3000 sends "TELL_PARAM_RX_TIMEOUT_MS=3000
            // GET_SIM_CARD_STATUS"; the trailing space in the format separates option from
            // keyword. At 0 only the keyword is sent.
            if (Internal_TimeoutIn_ms != 0)
            {
                //apk timeout greater than 0, override APK's default socket timeout of 5s
                STOP_ACTIVITY_PARAMETER = appendedTimeOut + STOP_ACTIVITY_PARAMETER;
            }

            // Set to true only after START succeeds, so STOP is attempted only for an activity
            // that was actually started.
            bool stopNeeded = false;

            const string APK_ACTIVITY = "SIM_Card";
            string simstate = null;
            string simoperator = null;
            string simoperatorname = null;
            string simcountry = null;
            string simid = null;
            string[] ExpectName = null;
            // These lowercased, comma-split lists stay null when the matching parameter is empty,
            // and a null list skips its membership check in the loop.
            string[] ExpectOperator = null;
            // Receives the download set's comment value, which is used as one more expected
            // operator name.
            string Exppponentid = string.Empty;

            // Set to true by Monitor.Enter only once the lock is held, so finally releases only a
            // lock this call owns.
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

                // A failed expected-count lookup returns its status before any device work or
                // locking.
                if (status != 0)
                {
                    //download set missing column
                    Logger.LogMessage(LogGroup, methodname,
                        String.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", status),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // The value must parse as an integer: "1" gives 1, while "one" fails with the
                // not-a-number code.
                if (!int.TryParse(SimExpectedRaw, out SimExpectedCardcount))
                {
                    //download set is not number
                    status = (int)CfcNexTestErrorCodes.DownloadsetParameter_NUMBER_OF_USIM_CARDS_isNotANumber;

                    Logger.LogMessage(LogGroup, methodname,
                        String.Format("Number of sim cards required is not a number  status= {0}", status),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                //get expected operator name from the download set comment
                CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                    "CATEGORY",
                    "NUMBER_OF_USIM_CARDS",
                    "COMMENT",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD,
                    ref parametricdata,
                    out Exppponentid);

                // The return of this second lookup is not used, so only a non-empty comment
                // changes anything. Example: recipe "abc" with comment "xyz" becomes "abc,xyz",
                // and recipe "abc," becomes "abc,xyz" with no doubled comma. An empty recipe value
                // takes "xyz" alone.
                if (!string.IsNullOrEmpty(Exppponentid))
                {
                    if (string.IsNullOrEmpty(ExpectedSimOperatorName))
                    {
                        // This writes the property itself, so the list split below, and the
                        // mismatch messages, use the merged names.
                        this.ExpectedSimOperatorName = Exppponentid;
                        Logger.LogMessage(LogGroup, methodname,
                            String.Format("set ExpectedSimOperatorName from download set {0} ", this.ExpectedSimOperatorName),
                           TraceEventType.Information, AddTimeToLogMessage);
                    }
                    else
                    {
                        if (!this.ExpectedSimOperatorName.EndsWith(",")) { this.ExpectedSimOperatorName = this.ExpectedSimOperatorName + "," + Exppponentid; }

                        else { this.ExpectedSimOperatorName = this.ExpectedSimOperatorName + Exppponentid; }
                        Logger.LogMessage(LogGroup, methodname,
                            String.Format("updating ExpectedSimOperatorName from recipe & download set {0} ", this.ExpectedSimOperatorName),
                           TraceEventType.Information, AddTimeToLogMessage);
                    }
                }

                // The handset is reached by IP through the port's NETWORK interface. A missing
                // interface and a missing configuration share one status code but leave different
                // messages.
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
                        TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                String address = d.NetworkConfiguration.IPAddress;

                if (UpdateTestProgress != null)
                {
                    // Reported before blocking, so the progress shown covers the wait for the
                    // lock.
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                Logger.LogMessage(LogGroup, methodname,
                    "waiting for APK execute lock...",
                    TraceEventType.Information, AddTimeToLogMessage);
                // Serializes APK use with other tests sharing _apklock. Enter blocks with no
                // timeout, and every later return, plus both catches, passes through finally,
                // which releases it.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                //perpae the variables for operator checks
                if (!string.IsNullOrEmpty(ExpectedSimOperatorName))
                {
                    // Entries are lowercased but not trimmed: "abc, xyz" yields " xyz" with a
                    // leading space, which must then match exactly. A trailing comma, as in
                    // "abc,", adds an empty entry.
                    ExpectName = ExpectedSimOperatorName.ToLower().Split(',');
                }

                if (!string.IsNullOrEmpty(ExpectedSimOperators))
                {
                    // Operator entries are lowercased here. The reported operator number is later
                    // compared exactly as it comes back, without lowercasing.
                    ExpectOperator = ExpectedSimOperators.ToLower().Split(',');
                }

                Logger.LogMessage(LogGroup, methodname,
                       String.Format("using IP Address {0} to connect APK", address),
                       TraceEventType.Information, AddTimeToLogMessage);

                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }


                // Send "start activity" command.  Use the IP address in the communication
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);

                // Connects the .Net interface with the device
                AndroidAPI.ConnectToDevice(address);

                // The connect timeout is applied and the connection to the handset's address is
                // made, then the activity is started once. The TELL command built next is reused
                // for every attempt.
                START cmd_start = new START(APK_ACTIVITY);
                cmd_start.Execute();

                stopNeeded = true;

                TELL cmd = new TELL(APK_ACTIVITY, STOP_ACTIVITY_PARAMETER);

                int index = 0;

                // The body runs with index 0 through 10, eleven queries in all, sleeping 5 s
                // before each retry (up to 50 s of waiting). Every kind of check failure is
                // retried, and the first fully passing attempt breaks out.
                do
                {
                    if (index > 0)
                    {
                        //retry if reported UNKNOWN
                        Thread.Sleep(5 * 1000);
                    }

                    // Every field is re-read on each attempt, so the messages after the loop show
                    // the last reply only.
                    cmd.Execute();
                    simstate = cmd.GetResponseParameterValue("SIM_STATE");
                    simoperator = cmd.GetResponseParameterValue("SIM_OPERATOR");
                    simoperatorname = cmd.GetResponseParameterValue("SIM_OPERATOR_NAME");
                    simcountry = cmd.GetResponseParameterValue("SIM_COUNTRY");
                    simid = cmd.GetResponseParameterValue("SIM_SERIAL_NUMBER");

                    // With UseSIMEID, the SIM_EID value replaces the serial number as simid. It
                    // then goes through the same zero, length and unit-data steps, and
                    // ExpectedSimLength applies to it too.
                    if(UseSIMEID)
                    {
                        simid = cmd.GetResponseParameterValue("SIM_EID");
                    }

                    // Checks run in a fixed order and the first failure sets status. The order is:
                    // state ready, operator present, operator listed, name present, name listed,
                    // country present, ID present and not all zeros, then ID length. Each later
                    // branch relies on the earlier ones having passed.
                    if (string.IsNullOrEmpty(simstate) || string.Compare(simstate.ToLower() , "ready") != 0)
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
                                TraceEventType.Information, AddTimeToLogMessage);
                            // An absent card passes only when zero cards are expected. The loop
                            // then breaks with found 0, which skips the unit-data write and still
                            // passes the final count check.
                            if (SimActualCardcount == SimExpectedCardcount)
                            {
                                status = 0;
                            }
                            else
                            {
                                status = (int)CfcNexTestErrorCodes.SIMcardNumberRequiredDoesNotMatchSimCardNumberinPhone;
                            }
                        }
                        else
                        {
                            status = (int)CfcNexTestErrorCodes.SimCardNotReady;
                            // -1 marks a state that is neither ready nor absent; it is shown in
                            // the failure message.
                            SimActualCardcount = -1;
                        }
                    }
                    else if (string.IsNullOrEmpty(simoperator))
                    {
                        //operator number is missing

                        Logger.LogMessage(LogGroup, methodname,
                            string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2}",
                            simid,
                            simstate,
                            simoperator),
                            TraceEventType.Error, AddTimeToLogMessage);
                        // A READY SIM without an operator number fails here and is retried like
                        // every other failure.
                        parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1}  and sim operator is {2}",
                            simid,
                            simstate,
                            simoperator);
                        status = (int)CfcNexTestErrorCodes.SimOperatorIsNull;
                    }
                    else if ((ExpectOperator != null) && !ExpectOperator.Contains(simoperator))
                    {
                        //operator number doesn't match expected
                        string message = string.Format("Sim Card operator is {0} does not match Expected Sim Operator(s) {1}", simoperator, ExpectedSimOperators);
                        // Contains is an exact string match against the lowercased list: with
                        // ExpectedSimOperators "111,222", a reported "222" passes, but "222 " or
                        // "333" fails.
                        Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        status = (int)CfcNexTestErrorCodes.SimOperatorMisMatch;
                    }
                    else if (string.IsNullOrEmpty(simoperatorname) && !IgnoreExpectedSimOperatorNameBeingEmpty)
                    {
                        //operator name is missing and is not explicitly excepted

                        Logger.LogMessage(LogGroup, methodname,
                            string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2} and operator name is {3}",
                            simid,
                            simstate,
                            simoperator,
                            simoperatorname),
                            TraceEventType.Error, AddTimeToLogMessage);
                        // IgnoreExpectedSimOperatorNameBeingEmpty only skips this check. An empty
                        // name then still faces the name-list check below, which passes only if
                        // the list holds an empty entry, e.g. from a recipe value ending in a
                        // comma.
                        parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1}  and sim operator is {2} and operator name is {3}",
                            simid,
                            simstate,
                            simoperator,
                            simoperatorname);
                        status = (int)CfcNexTestErrorCodes.SimOperatorNameIsNull;
                    }
                    else if ((ExpectName != null) && !ExpectName.Contains(simoperatorname.ToLower()))
                    {
                        //operator name doesn't match expected

                        string message = string.Format("Sim Card operator name is {0} does not match Expected Sim Operator Name(s) {1}", simoperatorname, ExpectedSimOperatorName);
                        // Names match case-insensitively, because both the list and the reported
                        // name are lowercased before Contains.
                        Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        status = (int)CfcNexTestErrorCodes.SimOperatorNameMisMatch;
                    }
                    else if (string.IsNullOrEmpty(simcountry))
                    {
                        //country code is missing

                        Logger.LogMessage(LogGroup, methodname,
                            string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2} and operator name is {3} and sim country is {4}",
                            simid,
                            simstate,
                            simoperator,
                            simoperatorname,
                            simcountry),
                            TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1}  and sim operator is {2} and operator name is {3} and sim country is {4}",
                            simid,
                            simstate,
                            simoperator,
                            simoperatorname,
                            simcountry);
                        // This failure sets a literal status value instead of a named error code.
                        status = -7739622;
                    }
                    else if (string.IsNullOrEmpty(simid) || (string.Compare(simid,"00000000000000000000")==0))
                    {
                        //SIM ICCID is missing
                        Logger.LogMessage(LogGroup, methodname,
                            string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2} and operator name is {3} and sim country is {4}",
                            simid,
                            simstate,
                            simoperator,
                            simoperatorname,
                            simcountry),
                            TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1}  and sim operator is {2} and operator name is {3} and sim country is {4}",
                            simid,
                            simstate,
                            simoperator,
                            simoperatorname,
                            simcountry);
                        // An ID of twenty zeros is rejected the same way as a missing ID.
                        status = (int)CfcNexTestErrorCodes.SimSerialNumberIsNullorZero;
                    }
                    else if (ExpectedSimLength != simid.Length)
                    {
                        //sim ICCID length invalud

                        Logger.LogMessage(LogGroup, methodname,
                            string.Format("Sim length is {0} and expected to be {1}", simid.Length, ExpectedSimLength),
                            TraceEventType.Error, AddTimeToLogMessage);

                        // With the default ExpectedSimLength of 20, a 19-character ID fails here
                        // and the loop retries.
                        status = (int)CfcNexTestErrorCodes.InvalidSimLength;
                        parametricdata.ErrorMessage = string.Format("Sim length is {0} and expected to be {1}", simid.Length, ExpectedSimLength);
                    }
                    else
                    {
                        //Found at least one sim card
                        status = 0;
                        // A READY SIM passing every check counts as exactly one card. The expected
                        // count is compared only after the unit-data write and the STOP step.
                        SimActualCardcount = 1;
                    }

                    if (status == 0)
                    {
                        break;
                    }
                } while (index++ < 10);

                // A nonzero status here means all eleven attempts failed and holds the last one's
                // outcome. This return skips STOP, while finally still releases the lock.
                if (status != 0)
                {
                    //some validation done previously failed
                    Logger.LogMessage(LogGroup, methodname,
                        string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2} and sim operator name is {3} and sim country is {4} Number of cards expect is {5} Number if cards found is {6}",
                        simid,
                        simstate,
                        simoperator,
                        simoperatorname,
                        simcountry,
                        SimExpectedCardcount,
                        SimActualCardcount),
                        TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1}  and sim operator is {2} and sim operator name is {3} and sim country is {4} Number of cards expect is {5} Number if cards found is {6}",
                        simid,
                        simstate,
                        simoperator,
                        simoperatorname,
                        simcountry,
                        SimExpectedCardcount,
                        SimActualCardcount);

                    return status;
                }

                //success
                if ((status == 0) && (SimActualCardcount > 0))
                {
                    //set sim id on summary
                    Logger.LogMessage(LogGroup, methodname,
                        string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2} and sim operator name is {3} and sim country is {4} Number of cards expect is {5} Number if cards found is {6}",
                        simid,
                        simstate,
                        simoperator,
                        simoperatorname,
                        simcountry,
                        SimExpectedCardcount,
                        SimActualCardcount),
                        TraceEventType.Information, AddTimeToLogMessage);

                    // Runs only for a found card: the ID is stored in the unit data's SIM field
                    // and reported as the test's text value. The write's status replaces status,
                    // so a nonzero write status sends the final check below into its failure
                    // branch.
                    status = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData,
                        "SIM",
                        simid, CfcNexTestErrorCodes.UnitDataSIMFieldMissing, ref parametricdata);
                    parametricdata.TestTextValue = simid;
                }

                // Stop failures of any exception type return ApkStopActivityTimeout unless
                // IgnoreStopFailures is set. When they are ignored, the test continues to the
                // count comparison.
                if (stopNeeded)
                {
                    try
                    {
                        STOP cmd_stop = new STOP(APK_ACTIVITY);
                        cmd_stop.Execute();
                    }
                    catch (Exception exception)
                    {
                        if (!IgnoreStopFailures)
                        {
                            //sometimes stop failse but is fine
                            string message = string.Format("StopActivity Exception Message {0}, Stack Trace {1}",
                            exception.Message, exception.StackTrace);

                            Logger.LogMessage(LogGroup, methodname,
                                message,
                                TraceEventType.Error, AddTimeToLogMessage);

                            parametricdata.ErrorMessage = exception.Message;

                            status = (int)CfcNexTestErrorCodes.ApkStopActivityTimeout;
                            return status;
                        }
                    }
                }

                // Example: expected 1 with a passing READY SIM gives found 1 and passes, while
                // expected 2 gives found 1 and fails with the mismatch code. Expected 0 with
                // ABSENT passes with found 0.
                if ((SimActualCardcount == SimExpectedCardcount) && (status == 0))
                {

                    Logger.LogMessage(LogGroup, methodname,
                        string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2} and sim operator name is {3} and sim country is {4} Number of cards expect is {5} Number if cards found is {6}",
                        simid,
                        simstate,
                        simoperator,
                        simoperatorname,
                        simcountry,
                        SimExpectedCardcount,
                        SimActualCardcount),
                        TraceEventType.Information, AddTimeToLogMessage);

                    status = 0;
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname,
                        string.Format("Sim Id is {0} and the ready state is {1} and sim operator is {2} and sim operator name is {3} and sim country is {4} Number of cards expect is {5} Number if cards found is {6}",
                        simid,
                        simstate,
                        simoperator,
                        simoperatorname,
                        simcountry,
                        SimExpectedCardcount,
                        SimActualCardcount),
                        TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = string.Format("Sim Id is {0} and the ready state is {1}  and sim operator is {2} and sim operator name is {3} and sim country is {4} Number of cards expect is {5} Number if cards found is {6}",
                        simid,
                        simstate,
                        simoperator,
                        simoperatorname,
                        simcountry,
                        SimExpectedCardcount,
                        SimActualCardcount);
                    // This branch also returns the count-mismatch code when the counts matched but
                    // the unit-data write left status nonzero.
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
                // code. It skips STOP, and its status is returned after finally.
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

                string message = string.Format("Exception Message {0}, Stack Trace {1}",
                    exception.Message, exception.StackTrace);

                Logger.LogMessage(LogGroup, methodname,
                    message,
                    TraceEventType.Error, AddTimeToLogMessage);

                // Any other exception maps to the generic unhandled-exception code, and its
                // message is copied to parametricdata.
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
            /// <summary>
            /// Only TestPassed and TestSkipped are declared here, and this Execute writes no
            /// ResultReading.
            /// </summary>
            TestPassed = 0,
            TestSkipped = 3,
        }

        #endregion
    }
}
