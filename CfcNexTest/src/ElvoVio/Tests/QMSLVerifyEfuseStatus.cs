/*
 * Asks the device over the diag port for a fixed reply, and passes only when three characters in
 * it, decoded as ASCII, read "yes" (ignoring case). Execute connects, sends a constant four-byte
 * request through QMSL.QLIB_SendSync into a 10-byte buffer, renders the whole buffer as hex with
 * convertToHexString and decodes bytes 4 to 6 as text. Any other text, a failed send or an
 * exception yields a failure code with a message in parametric data. The port is closed in finally
 * on every exit path.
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
    /// qmsl verify if the device has efused
    /// </summary>
    [Test(Code = "QMSLVEFUSE",
        Name = "QMSL_VERIFY_EFUSE_STATUS",
        Group = "SECURITY", CqaGroup = "Security",
        Description = "qmsl verify if the device has efused")]
    public class QMSLVerifyEfuseStatus : QMSL
    {
        /// <summary>
        /// enumertate status code
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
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
            // Two lowercase hex digits per byte, so the 10-byte reply buffer always gives a
            // 20-character string.
            StringBuilder strBuilder = new StringBuilder();

            foreach (byte arrayb in array)
            {
                strBuilder.AppendFormat("{0:x2}", arrayb);
            }
            return strBuilder.ToString();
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

            // Starts at NoError, because the passing path never assigns status and falls through
            // to the final return with this value.
            int status = ElvoVioErrorCodes.NoError;
            int retValue = 0;
            uint diagckt = 0;

            try
            {
                diagckt = ConnectDiagPort(portNumber);
                if (diagckt == 0)
                {
                    status = ElvoVioErrorCodes.QCATClient_ConnectionFailure;
                    string iDataMissingErrMsg = String.Format("Fail to connect to diag comport");
                    BaseTest.Logger.LogMessage(LogGroup, methodName, iDataMissingErrMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = iDataMissingErrMsg;

                    return status;
                }

                // The timeout, request bytes and reply size are fixed here rather than taken from
                // test parameters.
                uint responseTimeOutInMilliSeconds = 2000;
                short sendLength = 4;
                byte[] CommandToSend = new byte[4] { 0x4B, 0xfa, 0x10, 0x00 };
                // recvLength is passed by ref to the send call, but the parsing below does not use
                // it and reads the full 10-byte buffer.
                short recvLength = 10;
                byte[] ResponseReceived = new byte[10];
                UInt16 QMSLStatus = 0;
                string responseTrim = string.Empty;

                QMSLStatus = QMSL.QLIB_SendSync(diagckt, sendLength, CommandToSend, ref recvLength, ResponseReceived, responseTimeOutInMilliSeconds);
                // ResponseReceived include 2 parts, 1: the length of the result 2:the string
                if (QMSLStatus == 1)
                {
                    string recvStrInput = convertToHexString(ResponseReceived);
                    // Hex character offsets are twice the byte offsets. Substring(8, 6) covers
                    // reply bytes 4 to 6, and the Substring(8, 4) below covers only bytes 4 and 5;
                    // that shorter text is what the failure log shows.
                    string recvStrOutput = Conversion.HexStringToAsciiString (recvStrInput.Substring(8, 6));
                    string recvEfuseStrOutput = Conversion.HexStringToAsciiString(recvStrInput.Substring(8, 4));
                    //0x79 0x65 0x73 string "yes"
                    if (recvStrOutput.Equals("yes", StringComparison.OrdinalIgnoreCase))
                    {
                        retValue = 0;
                    }
                    else
                    {
                        // This only logs the two-character text; the failure code and message are
                        // set further down.
                        BaseTest.Logger.LogMessage(LogGroup, methodName, 
                            String.Format("Efuse status is {0}", recvEfuseStrOutput), 
                            System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        retValue = ElvoVioErrorCodes.General_Failure;
                    }
                }
                else
                {
                    // not sure what the QMSLStatus's value is when it fails
                    retValue = -1;
                }

                // Logging happens after the result is decided and shows the whole 10-byte buffer,
                // even if fewer bytes arrived.
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Check efuse, send request data: {0}", convertToHexString(CommandToSend)),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Check efuse, receive data: {0}", convertToHexString(ResponseReceived)),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("QLIB_SendSync return: {0}", QMSLStatus),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // Formatting with {0:x2} prints the -1 from a failed send as ffffffff.
                if (retValue != 0)
                {
                    string logErrMsg = String.Format("Check efuse failed with test command return code {0:x2}", retValue);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, logErrMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    status = ElvoVioErrorCodes.General_Failure;
                    parametricdata.ErrorMessage = logErrMsg;
                    return status;
                }               
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string exceptionMsg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Exceptions from the send or the ASCII conversion land here and replace status
                // with QCATClient_NexTestSendCommandFailure.
                status = ElvoVioErrorCodes.QCATClient_NexTestSendCommandFailure;
            }
            finally
            {
                // Runs on every exit, including the return after a failed connect, when diagckt is
                // 0.
                DisconnectDiagPort(diagckt);
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Reached only with NoError after a pass, or with the catch code after an exception;
            // every failure before this returns early.
            return status;
        }
    }
}
