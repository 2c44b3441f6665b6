/*
 * Writes the scanned track ID together with the phone's current GSN into NV item 2497. It uses the
 * same 60-byte layout and the same item number as QMSLProgramPSN. The track ID is right-padded
 * with spaces to 30 characters. The GSN is read from the phone so the second half of the record
 * carries its current value. Both are encoded with the system default encoding and written in one
 * NVWrite. The finally block disconnects the port on every path.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;
    
    [Test(Code = "QMSLWTRK", Name = "QMSL_WRITE_TRACKID", Group = TestGroup.Empty, CqaGroup = CqaGroup.Empty, Description = "QMSL Write TrackID")]
    public class QMSLProgramTrackID : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = 0;
            string phoneTrackID = string.Empty;
            uint diag_port = 0;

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

                //Write TrackID
                phoneTrackID = CurrentPhoneIdentifiers.ScannedTrackId;
                string gsnCurrentValue =string.Empty;
                // Example: a 10-character track ID gets 20 spaces, making 30. One of 30 or more
                // characters is left as is.
                string returnPhoneTrackID = phoneTrackID;

                // QTEST rule - 30 character must be filled - make up for the 30 spaces.
                for(int i = 0; i < (30 - phoneTrackID.Length); i++)
                {
                    returnPhoneTrackID += " ";
                }

                //Read GSN
                this.ReadGSN(diag_port, out gsnCurrentValue);
                //convert tracksid and gsn into byte array
                byte[] b_trackID = new byte[30];
                byte[] b_gsn = new byte[30];
                // The merged buffer is always 60 bytes: track ID bytes from offset 0, then GSN
                // bytes directly after them. A short GSN leaves trailing zeros, and input that
                // cannot fit makes BlockCopy throw into the catch.
                byte[] b_trackID_gsn = new byte[b_trackID.Length + b_gsn.Length];

                b_trackID = System.Text.Encoding.Default.GetBytes(returnPhoneTrackID);
                b_gsn = System.Text.Encoding.Default.GetBytes(gsnCurrentValue);

                //merge byte arrays            
                System.Buffer.BlockCopy(b_trackID, 0, b_trackID_gsn, 0, b_trackID.Length);
                System.Buffer.BlockCopy(b_gsn, 0, b_trackID_gsn, b_trackID.Length, b_gsn.Length);
               
                // The NVWrite return is passed straight through as the test result.
                ret = this.NVWrite(diag_port, 2497, b_trackID_gsn, 60);                               

                Logger.LogMessage(LogGroup, methodName, "WriteTrackID Result: " + ret, TraceEventType.Information, AddTimeToLogMessage);
                   
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Exceptions, including a null ScannedTrackId hitting phoneTrackID.Length, become
                // FailWriteTrackID with the exception text in ErrorMessage.
                ret = (int)CfcNexTestErrorCodes.FailWriteTrackID;
            }
            finally
            {
                // Runs after the early return too, so a port of 0 reaches DisconnectDiagPort.
                DisconnectDiagPort(diag_port);
            }

            return ret;
        }
    }
}
