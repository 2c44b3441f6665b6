/*
 * Stands in for the P2K track id read without talking to the phone. It builds a synthetic id from
 * the port number and stores it where the real reader does: parametricdata.TestTextValue,
 * CurrentPhoneIdentifiers.UsbSerialNumber, PhoneTrackId and, if still empty, ScannedTrackId. It
 * carries the same test code and name as ReadTrackIdP2K. It returns CfcNexTestNoError unless an
 * exception is caught.
 */
using System;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "RTIDP2",
        Name = "READ_TRACK_ID_P2K",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Read Track Id using P2K command")]
    public class FakeReadTrackIdP2K : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        public string TrackId { get; set; }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
          ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retcode = (int)CfcNexTestErrorCodes.CfcNexTestNoError;
            // The port is left-padded with zeros to two digits, so port 3 gives 9999999903 and
            // port 12 gives 9999999912. A three-digit port such as 123 is not cut short and gives
            // 99999999123.
            TrackId = "99999999" + portNumber.ToString().PadLeft(2, '0');
            try
            {
                parametricdata.TestTextValue = TrackId.ToUpper();
                // Storing the id as the USB serial number means the later serial-number check and
                // update tests compare against it.
                CurrentPhoneIdentifiers.UsbSerialNumber = TrackId.ToUpper();
                Logger.LogMessage(LogGroup, methodName, string.Format("Track ID is {0}", TrackId.ToString()), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (testcommandsharp.TestCommandException ex)
            {
                retcode = (int)CfcNexTestErrorCodes.TestCommnandException;
                parametricdata.ErrorMessage = ex.Message;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.GenericErrorCode;
            }
            finally
            {
                // These assignments run in finally, so PhoneTrackId is set even when the try block
                // fails, and a track id that was already scanned is not overwritten.
                CurrentPhoneIdentifiers.PhoneTrackId = TrackId;
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    CurrentPhoneIdentifiers.ScannedTrackId = TrackId;
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retcode;
        }
    }
}
