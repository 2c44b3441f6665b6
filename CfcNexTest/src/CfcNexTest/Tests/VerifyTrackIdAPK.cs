/*
 * Checks that the track id read from the phone equals the TRACK_ID value from the unit data set.
 * Execute fetches the expected value, then runs ReadTrackIdAPK's Execute to read and record the
 * phone value. It compares the two and returns Pass or TrackIdMismatch. Failures from the lookup
 * or the read are returned unchanged.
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
    /// Reads the track id through the base step and requires it to equal the unit data set's
    /// TRACK_ID.
    /// </summary>
    [Test(Code = "VTIDAP", Name = "VERIFY_TRACK_ID_APK",
        Group = "CQA", CqaGroup = "Cfc Verification",
        Description = "Verify TrackId using APK command")]
    [UnitDataSet(FieldName = "TRACK_ID")]
    public class VerifyTrackIdAPK : ReadTrackIdAPK
    {
        /// <summary>
        /// Holds "VerifyTrackIdAPK"; log lines written inside base.Execute use ReadTrackIdAPK's own
        /// group instead.
        /// </summary>
        private static readonly string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private static string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string currentmethod =
                System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, currentmethod,
                "enter...",
                TraceEventType.Information, AddTimeToLogMessage);

            // Initial code; each path below overwrites it before returning.
            int returncode = (int) CfcNexTestErrorCodes.ProgrammingError;

            const string BusinessSystemInputName = "TRACK_ID";

            string msg = string.Empty;

            string businessSystemValue = string.Empty;

            try
            {
                // The expected value is fetched first, so a missing field fails without connecting
                // to the phone.
                returncode = (int) CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    BusinessSystemInputName,
                    CfcNexTestErrorCodes.
                        UnitDataSetTrackIdFieldMissing, ref parametricdata,
                    out businessSystemValue);

                if (returncode != (int) CfcNexTestErrorCodes.Pass)
                {
                    return returncode;
                }

                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format(
                        "value from business system for {0} is {1}",
                        BusinessSystemInputName, businessSystemValue),
                    TraceEventType.Information, AddTimeToLogMessage);

                // Runs the full read, including its STOP handling and the update of the phone
                // identifiers.
                returncode = base.Execute(testname, portNumber,
                    testcommandsharp,
                    ref parametricdata);

                // Passes the base code on as is, e.g. AbortTestSequenceCannotExecuteTest when the
                // port has no network interface. On Pass, TrackId is not null, because the base
                // calls ToUpper on it before returning Pass; a null reply would have ended there
                // as ProgrammingError.
                if (returncode != (int) CfcNexTestErrorCodes.Pass)
                {
                    return returncode;
                }

                // Case-sensitive ordinal match against the raw phone value, not the upper-cased
                // report text.
                if (TrackId.Equals(businessSystemValue))
                {
                    returncode = (int) CfcNexTestErrorCodes.Pass;
                    // Replaces the upper-cased text the base put in the report with the raw
                    // matching value.
                    parametricdata.TestTextValue = TrackId;
                }
                else
                {
                    msg = String.Format(
                        "business system {0} value {1} does not match phone value {2}",
                        BusinessSystemInputName, businessSystemValue,
                        TrackId);
                    Logger.LogMessage(LogGroup, currentmethod,
                        msg,
                        TraceEventType.Error, AddTimeToLogMessage);
                    // The phone identifiers already hold the phone value at this point, written by
                    // the base's finally block.
                    returncode = (int) CfcNexTestErrorCodes.TrackIdMismatch;
                    parametricdata.ErrorMessage = msg;
                }
            }
            catch (Exception e)
            {
                // Reached by exceptions from the lookup, the logging or the comparison; the base
                // catches exceptions in its own try block and returns a code.
                msg = String.Format(
                    "Exception Message {0}, Stack Trace {1}", e.Message,
                    e.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int) CfcNexTestErrorCodes.ProgrammingError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethod,
                    "exit...",
                    TraceEventType.Information, AddTimeToLogMessage);
            }

            // Early returns skip this line but still pass through the finally block.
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
