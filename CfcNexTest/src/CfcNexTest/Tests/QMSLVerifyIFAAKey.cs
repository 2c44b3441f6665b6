/*
 * Sends a fixed six-byte request to the device over the DIAG port with QLIB_SendSync, reads a
 * 16-byte reply, and returns 0 only when the reply marks success. Execute opens the port with
 * ConnectDiagPort, logs the request, the reply and the send result as hex through convertToHex,
 * and then decodes a status from the reply. A send result other than 1 gives -1, and any exception
 * gives UnhandledExceptionError. In every case the finally block disconnects the port and logs the
 * exit, including after the early returns inside the try block.
 */
using System;
using System.Reflection;
using System.Text;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "QMSLVIFAA", Name = "QMSL_VERIFY_IFAA_KEY", Group = "", CqaGroup = "", Description = "QMSL Verify ifaa key")]

    public class QMSLVerifyIFAAKey : QMSL
    {
        /// <summary>
        /// Set while the constructor runs, so the declaring type is this class and the log group
        /// reads "QMSLVerifyIFAAKey".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Converted to uint for the send, so a negative setting such as -1 turns into a timeout of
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
        /// Verify ifaa key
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
                 //0x06: verify ifaa key
                 short request_type = 6; // 6
                 byte[] request_data = new byte[6] { 0x4B, 0xFA, 0x21, 0x00, 0x01, 0x06 };
                 // Passed by ref and equal to the 16-byte reply buffer length created below.
                 short reply_type = 16; // 16

                //Create the reply_data of a fixed length
                byte[] reply_data = new byte[16];
                ushort discard_reply_length = 0;
                    
                discard_reply_length = QLIB_SendSync(hPort, request_type, request_data, ref reply_type, reply_data, responseTimeOut);

                // The logs show the reply in the order it arrived, because the decoding below
                // reverses reply_data in place.
                BaseTest.Logger.LogMessage(LogGroup, TAG, string.Format("verify ifaa key. Send command: {0}", convertToHex(request_data)), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, TAG, string.Format("verify ifaa key. Recieve data: {0}", convertToHex(reply_data)), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, TAG, string.Format("QLIB_SendSync return: {0}", discard_reply_length), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // A send result of 1 is the only value that leads to reading the reply. Every
                // other value sets the result to -1.
                if (discard_reply_length == 1)
                {
                    if (reply_data[10] == 48)
                    {
                        testResult = 0;
                    }
                    else
                    {
                        // Both branches decode reply bytes 6 to 9 as one integer, with byte 6 most
                        // significant. On a little-endian host the reversal moves original byte i
                        // to 15 - i, so offset 6 (16 - 10) starts at original byte 9, followed by
                        // bytes 8, 7 and 6. Example: bytes 6 to 9 of 00 00 00 05 give 5. If all
                        // four bytes are zero, the result is 0 and the test passes.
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
                    // The x2 format gives at least two lowercase hex digits, so a status of 5
                    // shows as 05 and -1 as ffffffff.
                    string errorMessage = string.Format("verify ifaa pki fail, error code is {0:x2}", testResult);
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
                // Exceptions from ConnectDiagPort, QLIB_SendSync or the decoding all end up here.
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

            // Builds a string with two lowercase hex digits per byte and no separator, for example
            // {0x4B, 0xFA} as "4bfa". An empty array gives an empty string.
            StringBuilder strbld = new StringBuilder();
            foreach (byte temp in array)
            {
                strbld.AppendFormat("{0:x2}", temp);
            }
            return strbld.ToString();
        }

    }
}
