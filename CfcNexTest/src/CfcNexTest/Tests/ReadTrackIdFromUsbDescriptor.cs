/*
 * Reads the device serial number for the given port through the shared MyManager, keeps it in
 * TrackId and publishes it to CurrentPhoneIdentifiers. The publishing happens in the finally
 * block, so PhoneTrackId is updated whether the read succeeded, came back empty or threw.
 * ScannedTrackId is filled from the same value only while it is still empty. Success requires a
 * non-empty serial number.
 */
using PnPDeviceManagement;
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "RTIDUD", Name = "READ_TRACK_ID_USB", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "Read Track Id from usb descriptor")]
    public class ReadTrackIdFromUsbDescriptor : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Holds the value from the most recent Execute, which resets it to empty first.
        /// </summary>
        public string TrackId
        {
            get;
            set;
        }

        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Remains UnknownError when GetSerialNumber returns null or empty without throwing, so
            // an empty serial number fails the test.
            int resultCode = (int)CfcNexTestErrorCodes.UnknownError;

            // Cleared first so that a failed read does not copy a previous run's value into
            // CurrentPhoneIdentifiers.
            TrackId = String.Empty;

            try
            {
                TrackId = global::testcommandsharp.testcommandclass.MyManager.GetSerialNumber(portNumber);
                if (!String.IsNullOrEmpty(TrackId))
                {
                    resultCode = (int)CfcNexTestErrorCodes.NoErrorValue;
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                // Command exceptions get the dedicated track-id failure code, and every other
                // exception gets UnknownErrorCode.
                resultCode = (int)CfcNexTestErrorCodes.ReadTrackIdFailed;
                parametricdata.ErrorMessage = ex.Message;

                string exceptionMessage = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                resultCode = (int)CfcNexTestErrorCodes.UnknownErrorCode;
            }
            finally
            {
                // Runs on every path. After an exception the published value is empty, and after a
                // null return it is null.
                CurrentPhoneIdentifiers.PhoneTrackId = TrackId;

                // An existing scanned value is never overwritten; the USB value only fills it when
                // it is missing.
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    CurrentPhoneIdentifiers.ScannedTrackId = TrackId;
                }

                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultCode;
        }
    }
}
