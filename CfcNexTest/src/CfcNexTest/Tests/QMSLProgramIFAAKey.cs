/*
 * Sends one fixed six-byte request to the device over the DIAG port with QLIB_SendSync, reads a
 * 68-byte reply, and returns 0 when the reply marks success or otherwise a status code taken from
 * the reply. Execute connects with ConnectDiagPort, logs the request, the reply and the send
 * result, and then decodes the reply. Failures are written to parametricdata.ErrorMessage. The
 * finally block disconnects the port and logs the exit on every path, early returns included.
 * convertToHex supplies the hex text for those log lines.
 */
using System;
using System.Reflection;
using System.Text;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "QMSLIFAA", Name = "QMSL_PROGRAM_IFAA_KEY", Group = "", CqaGroup = "", Description = "QMSL Program ifaa key")]

    public class QMSLProgramIFAAKey : QMSL
    {

        /// <summary>
        /// The field initialiser runs inside this class's constructor, so the declaring type is
        /// this class and the log group is "QMSLProgramIFAAKey".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Cast to uint before use, so a negative setting wraps to a very large timeout: -1 becomes
        /// 4294967295.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "the time wait for response")]
        public int ResponseTimeOutInMilliSeconds { get; set; }

        [PreCondition]       
        
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        };

        /// <summary>
        /// Program ifaa key
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {

            string TAG = MethodInfo.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, TAG, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            //define testResult
            int testResult = 0;
            uint hPort = 0;

            try
            {
                //connect to DIAG port
                hPort = ConnectDiagPort(portNumber);
                if (hPort == 0)
                {
                    testResult = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                    string errorMessage = string.Format("Fail to connect to diag comport");
                    BaseTest.Logger.LogMessage(LogGroup, TAG, errorMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return testResult;
                }

                //Send comand

                uint responseTimeOut = (uint)ResponseTimeOutInMilliSeconds;
                //request key and buffer types
                short request_type = 6; // 6
                byte[] request_data = new byte[6] { 0x4B, 0xFA, 0x21, 0x00, 0x01, 0x0A };
                // reply_type is passed by ref and matches the 68-byte reply buffer, just as
                // request_type 6 matches the six request bytes.
                short reply_type = 68; // 68

                //Create the reply_data of a fixed length
                byte[] reply_data = new byte[68];
                ushort discard_reply_length = 0;
                    
                discard_reply_length = QLIB_SendSync(hPort, request_type, request_data, ref reply_type, reply_data, responseTimeOut);

                // The reply is logged before it is decoded, because Array.Reverse below rewrites
                // reply_data in place.
                BaseTest.Logger.LogMessage(LogGroup, TAG, "Send command: " + this.convertToHex(request_data), TraceEventType.Information, BaseTest.AddTimeToLogMessage);                
                BaseTest.Logger.LogMessage(LogGroup, TAG, "Recieve data: " + this.convertToHex(reply_data), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, TAG, string.Format("QLIB_SendSync return: {0}", discard_reply_length), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // Only a return of 1 leads to decoding the reply. Any other value sets the result
                // to -1.
                if (discard_reply_length == 1)
                { 
                    if (reply_data[10] == 48)
                    {
                        testResult = 0;
                    }
                    else
                    {
                        // Both branches read reply bytes 6 to 9, with byte 6 as the most
                        // significant. On little-endian hosts the reversal moves original byte i
                        // to 67 - i, so offset 58 (68 - 10) holds original bytes 9, 8, 7 and 6,
                        // and ToInt32 builds the value from them in that order. Example: bytes 6
                        // to 9 of 00 00 01 02 give 258. If those four bytes are all zero, the test
                        // passes even though byte 10 was not 48.
                        if (BitConverter.IsLittleEndian)
                        {
                            //in little endian environment
                            //convert byte into little endian
                            Array.Reverse(reply_data);
                            //QCRIL2_Status (starting byte 6, length 4)
                            testResult = BitConverter.ToInt32(reply_data, (reply_data.Length - 10));
                        }
                        else
                        {
                            testResult = BitConverter.ToInt32(reply_data, 6);
                        }
                    }
                }
                else 
                {
                    testResult = -1;
                }

                if (testResult != 0)
                {
                    // x2 prints at least two lowercase hex digits, so 258 appears as 102 and -1 as
                    // ffffffff.
                    string errorMessage = string.Format("program ifaa pki fail, error code is {0:x2}", testResult);
                    BaseTest.Logger.LogMessage(LogGroup, TAG, errorMessage, TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return testResult;
                }

            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, TAG, string.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, TAG, logMessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Exceptions from the connection, the send or the decoding all end here as
                // UnhandledExceptionError.
                testResult = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                DisconnectDiagPort(hPort);
                BaseTest.Logger.LogMessage(LogGroup, TAG, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return testResult;
        }

        //convert to hex 
        public string convertToHex(byte[] array)
        {

            // Each byte becomes two lowercase hex digits with no separator, so {0x4B, 0x0A} gives
            // "4b0a" and an empty array gives an empty string.
            StringBuilder strbld = new StringBuilder();
            foreach (byte temp in array)
            {
                strbld.AppendFormat("{0:x2}", temp);
            }
            return strbld.ToString();
        }

    }
}
