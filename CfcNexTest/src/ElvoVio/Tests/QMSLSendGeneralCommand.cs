/*
 * Sends one diagnostic request, set by the test parameters, over the diag port, and passes only if
 * the hex text of the reply equals an expected hex string. Execute opens the port with
 * ConnectDiagPort and turns RequestCommand into bytes with strToHexByte. It sends them with
 * QLIB_SendSync, trims the reply to the length the call reports, renders it with
 * convertToHexString and compares it with ResponseExpected, ignoring case. On a mismatch the last
 * LenOfStatusCode bytes of the reply are kept as a status code for the error message. The port is
 * closed in a finally block on every exit path.
 */
using ElvoVioErrorCodes = ElvoVio.ApplicationErrorCodes;
using System;
using System.Collections.Generic;
using System.Text;
using Conversion = Pritatro.DraleBex.Conversions.Conversion;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;

namespace ElvoVio.Tests
{
    /// <summary>
    /// qmsl send general command
    /// </summary>
    [Test(Code = "QMSLSGC",
        Name = "QMSL_SEND_GENERAL_COMMAND",
        Group = "", CqaGroup = "",
        Description = "QMSL SEND GENERAL COMMAND")]
    public class QMSLSendGeneralCommand : QMSL
    {
        /// <summary>
        /// Hex text of the request. Spaces are removed before parsing, so "4B 0B" and "4B0B" both
        /// give the two bytes 0x4B, 0x0B.
        /// </summary>
        [TestParameter(DefaultValue = "4B0B008040800100000000", Description = "diag command")]
        public string RequestCommand { get; set; }

        /// <summary>
        /// Trimmed and compared with the lowercase hex of the reply using OrdinalIgnoreCase, so
        /// upper- or lowercase digits here both match.
        /// </summary>
        [TestParameter(DefaultValue = "4B0B008040800100000000", Description = "expected response")]
        public string ResponseExpected { get; set; }

        /// <summary>
        /// A byte count, not a character count. Execute takes LenOfStatusCode * 2 hex characters
        /// from the end of the reply, so the default 4 yields the last 8 characters.
        /// </summary>
        [TestParameter(DefaultValue = "4", Description = "the length of the status code")]
        public int LenOfStatusCode { get; set; }

        /// <summary>
        /// Sets the size of the receive buffer and the starting value of the length passed by ref
        /// to QLIB_SendSync, which is cast to short for that call.
        /// </summary>
        [TestParameter(DefaultValue = "256", Description = "the size of the response buffer")]
        public int SizeOfResponseBuffer { get; set; }

        /// <summary>
        /// enumertate status code
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Execute returns 0 when the reply matches, which has the same value as TestPassed;
            /// its other returns are ElvoVio error codes.
            /// </summary>
            TestPassed = 0x00,
            TestSkipped = 0x03
        }

        /// <summary>
        /// define log group
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// get loggroup in readonly mode
        /// </summary>
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Convert hex bytes to hex string.
        /// </summary>
        /// <param name="array"> byte array.</param>
        /// <returns> string </returns>
        public string convertToHexString(byte[] array)
        {
            // Each byte becomes exactly two lowercase hex digits, so {0x4B, 0x0B} gives "4b0b" and
            // an empty array gives an empty string.
            StringBuilder strBuilder = new StringBuilder();

            foreach (byte arrayb in array)
            {
                strBuilder.AppendFormat("{0:x2}", arrayb);
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Convert hex string to hex bytes.
        /// </summary>
        /// <param name="hexString">hex string.</param>
        /// <returns>byte array.</returns>
        public byte[] strToHexByte(string hexString)
        {
            // Spaces are stripped first so that grouped input parses. An odd-length string gets
            // one space appended, so the last Substring still has two characters to take.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            // Output byte i is parsed in base 16 from characters 2i and 2i+1; for example "4B0B"
            // yields 0x4B and then 0x0B.
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);

            return returnBytes;
        }

        /// <summary>
        /// execute test
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starts as General_Failure, so any path that does not reach the success assignment
            // reports failure.
            int status = ElvoVioErrorCodes.General_Failure;
            int retValue = 0;
            // Stays 0 until ConnectDiagPort returns. The finally block passes whatever it holds to
            // DisconnectDiagPort, including 0 after a failed connect.
            uint diagckt = 0;

            try
            {
                diagckt = ConnectDiagPort(portNumber);
                // A handle of 0 is treated as a failed connection. The early return below still
                // runs the finally block.
                if (diagckt == 0)
                {
                    status = ElvoVioErrorCodes.QCATClient_ConnectionFailure;
                    string iDataMissingErrMsg = String.Format("Fail to connect to diag comport");
                    BaseTest.Logger.LogMessage(LogGroup, methodName, iDataMissingErrMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = iDataMissingErrMsg;

                    return status;
                }

                // The reply timeout is fixed at two seconds and does not depend on the test
                // parameters.
                uint responseTimeOutInMilliSeconds = 2000;
                byte[] CommandToSend = strToHexByte(RequestCommand);
                // The request length is cast to short for QLIB_SendSync.
                short sendLength = (short)CommandToSend.Length;
                // Passed by ref: it goes in as the buffer capacity and comes back as the number of
                // bytes the reply holds.
                short responseBufferReceived = (short)SizeOfResponseBuffer;
                byte[] ResponseReceived = new byte[SizeOfResponseBuffer];
                UInt16 QMSLStatus = 0;
                string recvStrInput = string.Empty;
                string resultStatus = string.Empty;

                QMSLStatus = QLIB_SendSync(diagckt, sendLength, CommandToSend, ref responseBufferReceived, ResponseReceived, responseTimeOutInMilliSeconds);
                // ResponseReceived include 2 parts, 1: the length of the result 2:the string
                // if (expected value == received value) return OK
                // if (expect value != received value)
                // record the received value, and check the StatusCode
                if (QMSLStatus == 1)
                {
                    // Only the reported byte count is converted, so unused tail bytes of the
                    // buffer do not spoil the match; an 11-byte reply becomes a 22-character
                    // string.
                    byte[] responseBufferReceivedTrim = new byte[responseBufferReceived];
                    Array.Copy(ResponseReceived, responseBufferReceivedTrim, responseBufferReceivedTrim.Length);
                    recvStrInput = convertToHexString(responseBufferReceivedTrim);
                    // succeed to send the command
                    if (recvStrInput.Equals(ResponseExpected.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        retValue = 0;
                    }
                    else
                    {
                        // Keeps the trailing status bytes. With an 11-byte reply (22 characters)
                        // and LenOfStatusCode 4 this is Substring(14, 8). A reply shorter than
                        // LenOfStatusCode bytes makes Substring throw, and the catch turns that
                        // into QCATClient_NexTestSendCommandFailure.
                        resultStatus = recvStrInput.Substring(recvStrInput.Length - LenOfStatusCode * 2, LenOfStatusCode * 2);
                        retValue = ElvoVioErrorCodes.General_Failure;
                    }
                }
                else
                {
                    // fail to send the command
                    // not sure what the QMSLStatus's value is when it fails
                    retValue = -1;
                }

                // The request, the reply and the send status are logged whether or not the reply
                // matched; recvStrInput is still empty when the send did not return 1.
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("send request data: {0}", convertToHexString(CommandToSend)),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("receive data: {0}", recvStrInput),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("QLIB_SendSync return: {0}", QMSLStatus),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // retValue is General_Failure for a mismatch and -1 when the send did not return
                // 1. Formatting with {0:x2} prints -1 as ffffffff, and resultStatus is empty in
                // the send-failure case.
                if (retValue != 0)
                {
                    string logErrMsg = String.Format("General command failed with test command return code {0:x2}, status code is {1}",
                        retValue, resultStatus);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, logErrMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    status = ElvoVioErrorCodes.General_Failure; ;
                    parametricdata.ErrorMessage = logErrMsg;
                    return status;
                }

                // Reached only on a match, so this sets status to 0.
                status = retValue;
            }
            catch (Exception ex)
            {
                // Any exception ends here, including a FormatException from non-hex characters in
                // RequestCommand. The message goes into parametric data and the result becomes
                // QCATClient_NexTestSendCommandFailure.
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string exceptionMsg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = ElvoVioErrorCodes.QCATClient_NexTestSendCommandFailure;
            }
            finally
            {
                // Runs on every exit, including the early returns above.
                DisconnectDiagPort(diagckt);
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return status;
        }
    }
}
