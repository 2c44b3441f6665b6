/*
 * Checks that the scanned track ID matches the one stored on the phone. The phone is contacted
 * only when the scanned value is exactly 10 characters. Any other value returns TrackIDMissMatch
 * at once, with no ErrorMessage and no connection. Otherwise the stored value is read through
 * ReadTrackId, cut to 10 characters, and compared ignoring case. The finally block disconnects and
 * logs the exit.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;

    [Test(Code = "VRFTRKID", Name = "QMSL_VERIFY_TRACKID_MMI",
        Group = TestGroup.UnitIdentifiers,
        CqaGroup = CqaGroup.CfcVerification,
        Description = "verifies Scanned Trackid Math phone Trackid using QMSL")]
    public class QMSLVerifyScannedTrackid : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = 0;
            string phoneTrackID = string.Empty;
            uint diag_port = 0;

            // Null, empty, or any length other than 10 skips the phone entirely and goes to the
            // else branch.
            if (!string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId) && CurrentPhoneIdentifiers.ScannedTrackId.Length == 10)
            {
                try
                {
                    diag_port = ConnectDiagPort(portNumber);

                    if (diag_port == 0)
                    {
                        ret = (int)CfcNexTestErrorCodes.QCMESsdkManualTestFactToQuartetComPortInvalid;
                        string errMsg = string.Format("Fail to connect to diag comport");
                        Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = errMsg;
                        return ret;
                    }

                    //Read the Current STored TrackId
                    ReadTrackId(diag_port, out phoneTrackID);
                    //"trackid length is sometimes 11. remove trailing characters after 10
                    if (phoneTrackID.Length > 10)                        
                        phoneTrackID = phoneTrackID.Remove(10);

                    // Example: a phone value "ab12345678X" is cut to "ab12345678" and matches a
                    // scanned "AB12345678", because case is ignored. A phone value shorter than 10
                    // characters can never match.
                    if (!phoneTrackID.Equals(CurrentPhoneIdentifiers.ScannedTrackId, StringComparison.OrdinalIgnoreCase))
                    {
                        string logMessage = string.Format("Scanned Trackid <{0}> does not match phone value <{1}>", CurrentPhoneIdentifiers.ScannedTrackId, phoneTrackID);
                        Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                        // A mismatch leaves both values in ErrorMessage and returns
                        // TrackIDMissMatch.
                        ret = (int)CfcNexTestErrorCodes.TrackIDMissMatch;
                        parametricdata.ErrorMessage = logMessage;
                    }
                    else
                        ret = 0;
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                    string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                    Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = e.Message;
                    // A read or connection exception becomes SystemException rather than a
                    // mismatch.
                    ret = (int)CfcNexTestErrorCodes.SystemException;
                }
                finally
                {
                    // Disconnect and the exit log run only on paths that passed the length guard.
                    DisconnectDiagPort(diag_port);
                    Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            else
            {
                // Shares the mismatch code with a real mismatch but leaves ErrorMessage as it was.
                ret = (int)CfcNexTestErrorCodes.TrackIDMissMatch;
            }
            return ret;
        }
    }
}
