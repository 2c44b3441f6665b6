/*
 * Checks the SIM card identifier stored in the unit data set against the number of SIM cards the
 * download set expects. Execute reads NUMBER_OF_USIM_CARDS from the VERSION column, parses it, and
 * then takes one of two paths set by VerifyWithDeviceICCID. With it, zero cards means the stored
 * SIM must be empty; otherwise the device ICCID is read with a retried test command and must equal
 * the stored value exactly. Without it, the stored SIM must have ExpectedSimLength characters
 * whenever at least one card is expected, and zero or fewer cards pass with no check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VSIMUD", Name = "VERIFY_SIM_IN_UNIT_DATA_SET", Group = "MODEM", CqaGroup = "SIM Card",
        Description = "checks SIM information is populated in unit data set")]
    [DownloadSet(CategoryName = "NUMBER_OF_USIM_CARDS",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnNUMBER_OF_USIM_CARDS)]
    public class VerifySIMPopulatedInUnitDataSet : BaseTest
    {
        /// <summary>
        /// This runs in the field initializer, so DeclaringType.Name gives the class name used as
        /// the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Used only when VerifyWithDeviceICCID is false and at least one card is expected; the
        /// default of 20 rejects, say, a 19-character value.
        /// </summary>
        [TestParameter(DefaultValue = "20", Description = "Expected Length in characters of Sim card ID")]
        public int ExpectedSimLength { get; set; }

        [TestParameter(DefaultValue = "false",
            Description = "Check to verify ICCID in device matches Unit Data Set value")]
        public bool VerifyWithDeviceICCID { get; set; }

        /// <summary>
        /// Upper bound on how long the device read keeps retrying. It is measured from the first
        /// attempt and checked after each wait.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "time to test before failing")]
        public int TimeToWaitInMilliSecondsForPropertyToBePopulated { get; set; }

        /// <summary>
        /// Pause between device read attempts; the pause is skipped when this value or the overall
        /// time is zero or less, so retries then run back to back.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "time to wait between retries")]
        public int TimeToWaitInMilliSecondsBetweenRetries { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = TestPassed + 3
        }

        /// <summary>
        /// Returns SUCCESS or an error code. A TestCommandException outside the retry loop maps to
        /// EXCEPTION_RAISED, and any other exception maps to UNKNOWN_EXCEPTION.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = SUCCESS;
            string numberOfSimCards = string.Empty;
            int requiredNumberOfSimCards = 0;
            // A separate command object that carries the ICCID read request built below.
            testcommandclass testcommand = new testcommandclass();
            string returndatastr = string.Empty;
            try
            {
                status = (int) CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                    "CATEGORY", "NUMBER_OF_USIM_CARDS", "VERSION",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSIM_CARD, ref parametricdata, out numberOfSimCards);
                // A missing category or column returns the lookup's status unchanged.
                if (status != SUCCESS)
                {
                    Logger.LogMessage(LogGroup, methodName,
                        string.Format("Looking for Category NUMBER_OF_USIM_CARDS failed, status = {0}", status),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                // The value must parse as a whole number, e.g. "1" passes, while an empty value or
                // "1x" fails with NOT_A_NUMBER.
                if (!int.TryParse(numberOfSimCards, out requiredNumberOfSimCards))
                {
                    status = (int) CfcNexTestErrorCodes.NOT_A_NUMBER;
                    Logger.LogMessage(LogGroup, methodName,
                        string.Format("Number of sim cards required is not a number  status= {0}", status),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return status;
                }

                if (VerifyWithDeviceICCID)
                {
                    // When no card is expected, any non-empty stored SIM fails. If the SIM lookup
                    // itself fails, its status is not SUCCESS, so this check is skipped and that
                    // status is what the method returns.
                    if (requiredNumberOfSimCards == 0)
                    {
                        string simIDFromUnitData = string.Empty;
                        status = (int) CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "SIM",
                            CfcNexTestErrorCodes.UnitDataSetSIMFieldMissing, ref parametricdata, out simIDFromUnitData);
                        if (status == SUCCESS && !string.IsNullOrEmpty(simIDFromUnitData))
                        {
                            Logger.LogMessage(LogGroup, methodName,
                                string.Format("SIM value {0} is not empty, no sim card expected", simIDFromUnitData),
                                TraceEventType.Error, AddTimeToLogMessage);
                            status = (int) CfcNexTestErrorCodes.UNIT_DATA_SET_HAS_SIM_NO_SIM_CARD;
                            return status;
                        }
                    }
                    else
                    {
                        //check if value in unit data set matches that in device else fail
                        parametricdata.ErrorMessage = string.Empty;
                        //get the ICCID from dut
                        testcommand.Build("0025", "0006");
                        // Retries until the read succeeds or the time limit passes. With the
                        // defaults of 60000 and 5000 ms that is about a dozen attempts five
                        // seconds apart.
                        var stopWatch = Stopwatch.StartNew();
                        do
                        {
                            try
                            {
                                status = testcommand.Execute(portNumber,
                                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                            }
                            catch (TestCommandException terminal_ex)
                            {
                                // A command exception inside the loop is recorded and counted as
                                // one failed attempt, so the loop keeps retrying instead of
                                // leaving through the outer handler.
                                parametricdata.ErrorMessage = terminal_ex.Message;
                                status = (int) CfcNexTestErrorCodes.EXCEPTION_RAISED;
                                var message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                    terminal_ex.ErrorCode, terminal_ex.Message,
                                    terminal_ex.StackTrace);
                                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                            }

                            if (status != SUCCESS &&
                                TimeToWaitInMilliSecondsForPropertyToBePopulated > 0 &&
                                TimeToWaitInMilliSecondsBetweenRetries > 0)
                            {
                                Thread.Sleep(TimeToWaitInMilliSecondsBetweenRetries);
                            }
                        } while (status != SUCCESS &&
                                 stopWatch.ElapsedMilliseconds <= TimeToWaitInMilliSecondsForPropertyToBePopulated);

                        // After the time limit the last attempt's status is returned; it is
                        // EXCEPTION_RAISED when that attempt threw.
                        if (status != SUCCESS)
                        {
                            Logger.LogMessage(LogGroup, methodName,
                                string.Format("unable to read SIM ICCID from device"),
                                TraceEventType.Error, AddTimeToLogMessage);
                            return status;
                        }

                        //get the returned data
                        returndatastr = testcommand.GetTestCommandDataStringAscii(1);

                        // Strips NUL characters from the returned text so it can be compared
                        // exactly, e.g. ABC followed by two NULs becomes ABC.
                        returndatastr = returndatastr.Replace("\0", "");
                        Logger.LogMessage(LogGroup, methodName, string.Format("Device ICCID is {0}", returndatastr),
                            TraceEventType.Information, AddTimeToLogMessage);

                        //get sim from unit data set
                        string simIDFromUnitData = string.Empty;
                        status = (int) CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "SIM",
                            CfcNexTestErrorCodes.UnitDataSetSIMFieldMissing, ref parametricdata, out simIDFromUnitData);
                        // The comparison is exact and case-sensitive. If the stored SIM cannot be
                        // read, the lookup's status skips this check and becomes the return value.
                        if (status == SUCCESS &&
                            !returndatastr.Equals(simIDFromUnitData))
                        {
                            Logger.LogMessage(LogGroup, methodName,
                                string.Format("SIM value {0} does not match unit data set value {1}",
                                    returndatastr, simIDFromUnitData),
                                TraceEventType.Error, AddTimeToLogMessage);
                            status = (int) CfcNexTestErrorCodes
                                .UNIT_DATA_SET_SIM_IS_DIFFERENT_TO_DEVICE_SIM_ICCID;
                            return status;
                        }
                    }
                }
                else
                {
                    //verify that ICCID in unit data set is the correct length else fail
                    if (requiredNumberOfSimCards > 0)
                    {
                        string simIDFromUnitData = string.Empty;
                        status = (int) CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "SIM",
                            CfcNexTestErrorCodes.UnitDataSetSIMFieldMissing, ref parametricdata, out simIDFromUnitData);
                        if (status == SUCCESS)
                        {
                            // Null, empty and wrong-length values all fail with the same code;
                            // with the default of 20, an empty value and a 21-character value both
                            // fail.
                            if (string.IsNullOrEmpty(simIDFromUnitData) || simIDFromUnitData.Length != ExpectedSimLength)
                            {
                                Logger.LogMessage(LogGroup, methodName,
                                    string.Format("SIM value {0} is empty of length not of expected {1}",
                                        simIDFromUnitData, ExpectedSimLength),
                                    TraceEventType.Error, AddTimeToLogMessage);
                                status = (int) CfcNexTestErrorCodes.UNIT_DATA_SET_HAS_SIM_NO_SIM_CARD;
                                return status;
                            }
                        }
                    }
                }

                // Reached with SUCCESS, or with the non-success status of a SIM lookup that
                // skipped its check.
                return status;
            }
            catch (TestCommandException terminal_ex)
            {
                parametricdata.ErrorMessage = terminal_ex.Message;
                status = (int) CfcNexTestErrorCodes.EXCEPTION_RAISED;
                var message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    terminal_ex.ErrorCode, terminal_ex.Message,
                    terminal_ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack trace and reported as
                // UNKNOWN_EXCEPTION.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error,
                    AddTimeToLogMessage);
                var message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = (int) CfcNexTestErrorCodes.UNKNOWN_EXCEPTION;
            }
            finally
            {
                // Logs the exit on every path, early returns included.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
