/*
 * Checks a device's track ID against the value stored for the unit. Execute first fetches the
 * expected TRACK_ID from the unit data set. It then puts TrackIDAtCommandData into the inherited
 * AtCommand and runs the base AT command test, which requires "OK" in the reply unless
 * IgnoreResponse disables that check. Next it takes the ten characters after the first colon of
 * AtCommandResponse and compares them with the expected value, ignoring case. A non-zero code from
 * either step is returned as is.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "SRDTRID", Name = "SAM_READ_TRACKID_TCMD", Description = "read track id by AT command",
            Group = "AT", CqaGroup = "AT COMMAND")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing)]
    public class SamReadTrackIDTCMD : AtCommandTCMD
    {
        /// <summary>
        /// Pre-condition error codes.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PreConditionAction.Pass,
            TestSkipped = PreConditionAction.Skip
        }
        /// <summary>
        /// Because this is private to this class, log entries here carry the name
        /// SamReadTrackIDTCMD, while the base class logs under its own name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get {
                return loggroup;
            }
        }
        /// <summary>
        /// AT command data
        /// </summary>
        [TestParameter(DefaultValue = "SAT+READNV=0,21,10", Description = "string at command data")]
        public string TrackIDAtCommandData
        {
            get;
            set;
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nstatus = (int)CfcNexTestErrorCodes.NoError;

            try
            {
                string trackID = string.Empty;

                nstatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackID);
                if (nstatus != 0)
                {
                    return nstatus;
                }

                // Setting AtCommand makes the base Execute send this text instead of
                // AtCommandData.
                AtCommand = TrackIDAtCommandData;

                // The base method catches its own exceptions, so a failure there arrives here as a
                // status code.
                nstatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (nstatus != 0)
                {
                    return nstatus;
                }

                // With no colon, IndexOf gives -1 and reading starts at index 0. If fewer than ten
                // characters remain, Substring throws and the catch returns UnknownError. For
                // example, the reply "ID:AB12345678 OK" yields "AB12345678".
                string actualTrackID = AtCommandResponse.Substring(AtCommandResponse.IndexOf(":") + 1, 10);
                if (!actualTrackID.Equals(trackID, StringComparison.OrdinalIgnoreCase))
                {
                    string errorMessage = $"track id <{actualTrackID}> from phone does not match with business system value<{trackID}>";
                    Logger.LogMessage(LogGroup, methodname, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    // A mismatch returns TrackIdMismatch, and the message shows both values.
                    nstatus = (int)CfcNexTestErrorCodes.TrackIdMismatch;
                    return nstatus;
                }

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, "Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return nstatus;
        }
    }
}
