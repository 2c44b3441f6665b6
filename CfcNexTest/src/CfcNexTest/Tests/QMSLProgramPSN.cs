/*
 * Writes the scanned PSN together with the phone's current GSN into NV item 2497 as one 60-byte
 * record. After the diag port opens, the PSN is right-padded with spaces to 30 characters. Because
 * the write covers all 60 bytes, the GSN currently on the phone is read first and placed in the
 * second half. Both strings are converted with the system default encoding and joined into one
 * buffer. The finally block disconnects the port on every path.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;
    
    [Test(Code = "QMSLWTRK", Name = "QMSL_WRITE_PSN", Group = TestGroup.Empty, CqaGroup = CqaGroup.Empty, Description = "QMSL Write PSN")]
    public class QMSLProgramPSN : QMSL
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
            string PSN = string.Empty;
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

                //Write PSN
                PSN = CurrentPhoneIdentifiers.ScannedPSN;
                string gsnCurrentValue = string.Empty;
                // Example: "PSN1234" (7 characters) gets 23 spaces, making 30. A PSN of 30 or more
                // characters gets no padding and is not truncated.
                string returnPSN = PSN;
                
                // QTEST rule - 30 character must be filled - make up for the 30 spaces.
                for (int i = 0; i < (30 - PSN.Length); i++)
                {
                    returnPSN += " ";
                }
                      
                //Read GSN
                ReadGSN(diag_port, out gsnCurrentValue);
                //convert psn and gsn into byte array
                byte[] b_six = new byte[30];
                byte[] b_gsn = new byte[30];
                // The merged buffer is always 60 bytes. PSN bytes start at offset 0 and GSN bytes
                // start right after them. A shorter GSN leaves the tail as zeros. Input too long
                // to fit makes BlockCopy throw, and the catch below reports that as a failure.
                byte[] b_six_gsn = new byte[b_six.Length + b_gsn.Length];

                b_six = System.Text.Encoding.Default.GetBytes(returnPSN);
                b_gsn = System.Text.Encoding.Default.GetBytes(gsnCurrentValue);

                //merge byte arrays            
                System.Buffer.BlockCopy(b_six, 0, b_six_gsn, 0, b_six.Length);
                System.Buffer.BlockCopy(b_gsn, 0, b_six_gsn, b_six.Length, b_gsn.Length);               
                // The write length is fixed at 60 regardless of how many bytes were copied. The
                // NVWrite result is the test result and is logged next.
                ret = this.NVWrite(diag_port, 2497, b_six_gsn, 60);
                
                Logger.LogMessage(LogGroup, methodName, "WritePSN Result: " + ret, TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any exception, including a null ScannedPSN hitting PSN.Length, returns this
                // fixed code with the exception message in ErrorMessage.
                ret = -7739267;
            }
            finally
            {
                // Runs on every exit path, including the early return after a failed connect.
                DisconnectDiagPort(diag_port);
            }

            return ret;
        }
    }
}
