/*
 * Checks that the track ID read from the phone over ADB matches the scanned track ID held in
 * CurrentPhoneIdentifiers. The ADB command is not set here; base.Execute runs whatever Command the
 * recipe supplied. Execute runs it only when the scanned ID is non-empty and exactly TrackIDLength
 * long, cuts the phone reply to TrackIDLength characters and compares case-insensitively.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace CfcNexTest.Tests
{
    [Test(Code = "VSCNTKID", Name = "VERIFY_SCANNED_TRACKID_ADB", Group = "UNITIDENTIFIERS", CqaGroup = "Cfc Verification", Description = "Verify Scanned Trackid Math phone Trackid using ADB")]
    public class VerifyScannedTrackidADB : ADBSHELL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// TrackIDLength field is an integer to be verified
        /// </summary>
        [TestParameter(DefaultValue = "10", Description = "Trackid Length")]
        public int TrackIDLength { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int status = (int)CfcNexTestErrorCodes.NoError;
            string str_trackid = string.Empty;

            // A missing or wrong-length scanned ID skips the ADB call and falls through to the
            // final TrackIdMismatchError return. On that path no ErrorMessage is set and no exit
            // log is written.
            if (!string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId) && CurrentPhoneIdentifiers.ScannedTrackId.Length == TrackIDLength)
            {
                try
                {
                    //the command comes from the recipe
                    status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    Thread.Sleep(100);
                    // EmptyAdbshellCommand is logged and its enum name goes to ErrorMessage; any
                    // other failing status is returned without a message.
                    if (status == (int)CfcNexTestErrorCodes.EmptyAdbshellCommand)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("Empty ADB shell command, verify Recipe"), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                    else if (status != 0)
                    {
                        return status;
                    }

                    str_trackid = CommandResponse;
                    // Only a longer reply is trimmed: with TrackIDLength 10, a 12-character reply
                    // keeps its first 10. A shorter reply is compared as is and cannot equal the
                    // scanned ID, whose length is TrackIDLength.
                    if (TrackIDLength < str_trackid.Length)
                    {
                        str_trackid = str_trackid.Remove(TrackIDLength);
                    }

                    // OrdinalIgnoreCase, so IDs that differ only in letter case still match.
                    if (!str_trackid.Equals(CurrentPhoneIdentifiers.ScannedTrackId, StringComparison.OrdinalIgnoreCase))
                    {
                        string msg = string.Format("Scanned Trackid <{0}> does not match phone value <{1}>", CurrentPhoneIdentifiers.ScannedTrackId, str_trackid);
                        Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.TrackIdMismatchError;
                        parametricdata.ErrorMessage = msg;
                    }
                    else
                    {
                        status = (int)CfcNexTestErrorCodes.NoError;
                    }

                    return status;
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                    string msg_2 = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                    Logger.LogMessage(LogGroup, methodname, msg_2, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = e.Message;
                    status = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
                    return status;
                }
                finally
                {
                    Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
            }

            // Reached only when the scanned ID check above fails.
            return (int)CfcNexTestErrorCodes.TrackIdMismatchError;
        }
    }
}
