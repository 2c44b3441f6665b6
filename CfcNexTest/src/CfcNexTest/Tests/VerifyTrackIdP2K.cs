/*
 * Checks the track id read from the phone against the TRACK_ID value in the unit's business-system
 * data. It fetches TRACK_ID first, then runs ReadTrackIdP2K.Execute through base, which reads the
 * factory record and sets TrackId and the phone identifiers. It then compares TrackId with the
 * fetched value. ResultReading is 0 on a match and 1 on a read failure, a mismatch or an
 * exception; these numbers equal TestPassed and TestCanceled in its enum.
 */
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VTIDP2",
        Name = "VERIFY_TRACK_ID_P2K",
        Group = "FACTORYTRACKING",
        CqaGroup = "Cfc Verification",
        Description = "Verify TrackId using P2K command")]
    [UnitDataSet(FieldName = "TRACK_ID")]
    public class VerifyTrackIdP2K : ReadTrackIdP2K
    {
        /// <summary>
        /// Declared again so that this class's own messages log under its name, while messages from
        /// base.Execute keep the ReadTrackIdP2K group.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestCanceled = 1,
            TestSkipped = 3,
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.BaseErrorCode;
            string unitTrackField = "TRACK_ID";
            string errMsg = String.Empty;
            string unitTrackId = string.Empty;
            try
            {
                // Fetched before the phone is read, so a missing TRACK_ID returns the lookup's
                // code, with UnitDataSetTrackIdFieldMissing handed in, without any command being
                // sent.
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitTrackField, CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out unitTrackId);
                if (retcode != (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    return retcode;
                }
                Logger.LogMessage(LogGroup, methodName, string.Format("value from business system for {0} is {1}", unitTrackField, unitTrackId), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // A failure from the base read is returned with its own code after reading 1 is
                // recorded; by then the base's finally block has already set PhoneTrackId.
                retcode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retcode != (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    parametricdata.ResultReading = 1;
                    return retcode;
                }
                // An ordinal, case-sensitive comparison of the raw record value, so a track id
                // that differs only in case fails with TrackIdPhoneVerifyFailure.
                if (TrackId.Equals(unitTrackId))
                {
                    parametricdata.ResultReading = 0;
                    retcode = (int)CfcNexTestErrorCodes.CfcNexTestNoError;
                    // Replaces the uppercased text value stored by the base read with TrackId in
                    // its original case.
                    parametricdata.TestTextValue = TrackId ;
                }
                else
                {
                    parametricdata.ResultReading = 1;
                    errMsg = string.Format("business system {0} value {1} does not match phone value {2}", unitTrackField, unitTrackId, TrackId);
                    Logger.LogMessage(LogGroup, methodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retcode = (int)CfcNexTestErrorCodes.TrackIdPhoneVerifyFailure;
                    parametricdata.ErrorMessage = errMsg;
                }

            }
            catch (Exception ex)
            {
                // Only the general exception type is caught here; command exceptions inside the
                // base read are already turned into return codes there.
                parametricdata.ResultReading = 1;
                errMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.GenericErrorCode;

            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retcode;
        }
    }
}
