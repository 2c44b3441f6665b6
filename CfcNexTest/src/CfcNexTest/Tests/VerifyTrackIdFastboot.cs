/*
 * Checks that the track ID read from the phone matches the TRACK_ID value held for the unit in the
 * business system. Execute fetches the expected value first, so a missing field fails before the
 * phone is queried. It then runs the inherited fastboot read, which also checks the length and
 * publishes the ID. Only then does it compare the two values exactly. On a match the ID is
 * recorded as the test's text value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using PnPDeviceManagement;

using CfcNexTest.DataAccess;
using testcommandsharp;


namespace CfcNexTest.Tests
{
    [Test(Code = "VTIDFB",
    Name = "VERIFY_TRACK_ID_FASTBOOT",
    Group = "FACTORYTRACKING",
    CqaGroup = "Cfc Verification",
    Description = "Verify TrackId using Fastboot command")]
    [UnitDataSet(FieldName = "TRACK_ID")]
    public class VerifyTrackIdFastboot : ReadTrackIdFromFastboot
    {
        #region Constants

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// This copy yields "VerifyTrackIdFastboot", while the inherited read still logs under the
        /// base class's own group, so the log shows which class produced each line.
        /// </summary>
        static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static string LogGroup // each class type will have its own LogGroup
        {
            get { return loggroup; }
        }

        #endregion

        #region Methods

        public override int Execute(string testname,
                                  int portNumber,
                                  testcommandclass testcommandsharp,
                                  ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = (int)CfcNexTestErrorCodes.UnknownError;
            string trackIdFieldName = "TRACK_ID";
            string message = String.Empty;
            string value = string.Empty;

            try
            {
                // A missing or empty TRACK_ID returns its lookup code before any fastboot traffic.
                returnCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, trackIdFieldName, CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out value);
                if (returnCode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return returnCode;
                }
                Logger.LogMessage(LogGroup, functionName, String.Format("value from business system for {0} is {1}", trackIdFieldName, value), TraceEventType.Information, AddTimeToLogMessage);

                // Fills TrackId and publishes it to CurrentPhoneIdentifiers; an empty response or
                // wrong-length failure comes back unchanged through the next check.
                returnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (returnCode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return returnCode;
                }

                // String.Equals is ordinal and case-sensitive, so "AB12" against "ab12" is
                // reported as TrackIdMismatch.
                if (TrackId.Equals(value))
                {
                    returnCode = (int)CfcNexTestErrorCodes.Pass;
                    parametricdata.TestTextValue = TrackId;
                }
                else
                {
                    message = String.Format("business system {0} value {1} does not match phone value {2}", trackIdFieldName, value, TrackId);
                    Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)CfcNexTestErrorCodes.TrackIdMismatch;
                    parametricdata.ErrorMessage = message;
                }
            }
            catch (Exception ex)
            {
                // All exceptions, including command exceptions the base class did not catch
                // itself, are reported as UnknownError.
                message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }

        #endregion
    }
}
