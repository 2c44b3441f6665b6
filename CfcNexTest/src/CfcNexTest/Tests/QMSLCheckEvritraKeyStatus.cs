/*
 * Polls the device over its diagnostic port until a reply shows one of two recognised states, or
 * until the polling time runs out. Execute connects the port and sends one fixed request through
 * QLIB_SendSync on each attempt, logging the request and the reply as hex before it inspects the
 * reply bytes. Either recognised state counts as a pass and returns 0. The two states are told
 * apart only by the value written to parametricdata.ResultReading. A timeout, a failed connect or
 * an exception returns an error code and sets ErrorMessage, and the finally block disconnects the
 * port on every way out of the try.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Text;
using CfcNexTest.Tests;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using System.Windows.Forms;

namespace CfcNexTest.Tests
{
    [Test(Code = "CLENKSTATUS", Name = "QMSL_CHECK_EVRITRA_KEY_STATUS", Group = "", CqaGroup = "",
        Description = "check evritra key status")]
    public class QMSLCheckEvritraKeyStatus : QMSL
    {
        /// <summary>
        /// This is set in a field initializer, so GetCurrentMethod returns this class's
        /// constructor, and DeclaringType.Name is "QMSLCheckEvritraKeyStatus" even in a derived
        /// class.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Execute in this class only ever writes EvritraKeyReady or EvritraKeyUnGenerate to
        /// ResultReading; it never assigns TestPassed or TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// EvritraKeyReady and EvritraKeyUnGenerate are written to ResultReading and act as
            /// precondition values for steps that depend on this one.
            /// </summary>
            TestPassed = 0, TestSkipped = 3, EvritraKeyReady = 5, EvritraKeyUnGenerate = -5
        }

        /// <summary>
        /// This is the total polling budget, checked after each attempt's sleep. With the defaults
        /// of 60000 and a 7500 interval, and replies that return quickly, the loop makes about
        /// eight attempts before it gives up.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "the time for polling")]
        public int PollingTimeOutInMilliSeconds { get; set; }

        [TestParameter(DefaultValue = "5000", Description = "the time wait for response")]
        public int ResponseTimeOutInMilliSeconds { get; set; }

        [TestParameter(DefaultValue = "7500", Description = "interval time for two commands")]
        public int IntervalTimeInMilliSeconds { get; set; }

        /// <summary>
        /// Renders each byte as two lowercase hex digits with no separator, so {0xAB, 0x0C} becomes
        /// "ab0c". Byte n therefore starts at character 2n, which Execute relies on when it indexes
        /// the reply string.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte item in array)
            {
                sb.AppendFormat("{0:x2}", item);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps each byte to the character with the same code point (0 to 255) and builds a new
        /// string for every byte.
        /// </summary>
        public string convertToASCIIString(byte[] array)
        {
            string sHex = string.Empty;

            foreach (byte item in array)
            {
                sHex += System.Char.ConvertFromUtf32((int)item);
            }
            return sHex;
        }
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retVal = (int)CfcNexTestErrorCodes.TestExecutionFailure;
            uint diagPortId = 0;
            try
            {
                diagPortId = ConnectDiagPort(portNumber);
                if (diagPortId == 0)
                {
                    retVal = (int)CfcNexTestErrorCodes.ConnectDiagPortFailed;
                    string errorMessage = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                uint responseTimeOutInMilliSeconds = (uint)ResponseTimeOutInMilliSeconds;
                short Command_Code = 0x06;

                byte[] transmitData1 = new byte[] { 0x4B, 0xFA, 0x21, 0x00, 0x03, 0x12 };
                short Rsp_Buf_Size = 16;
                // Sixteen bytes cover everything the checks read: byte 10, and hex characters 12
                // to 19, which are bytes 6 to 9.
                byte[] receiveData1 = new byte[Rsp_Buf_Size];

                ushort ret = 0;
                string respString1 = string.Empty;
                string AsciiResult1 = string.Empty;

                Stopwatch sw = Stopwatch.StartNew();

                int pollCount = 0;

                do
                {
                    // Rsp_Buf_Size is passed by ref, so the call can change it. It is reset to the
                    // full buffer length before every attempt.
                    Rsp_Buf_Size = (short)receiveData1.Length;
                    // Clearing the buffer stops bytes left over from an earlier, longer reply from
                    // matching the checks below.
                    Array.Clear(receiveData1, 0, receiveData1.Length);
                    ret = QMSL.QLIB_SendSync(diagPortId, Command_Code, transmitData1, ref Rsp_Buf_Size, receiveData1, responseTimeOutInMilliSeconds);

                    Logger.LogMessage(LogGroup, logMethodName, string.Format("evritra key polling: {0}", pollCount), TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("check evritra key status, send request data: {0}", convertToHexString(transmitData1)), TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("check evritra key status, receive data: {0}", convertToHexString(receiveData1)), TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("QLIB_SendSync return: {0}", ret), TraceEventType.Information, AddTimeToLogMessage);

                    // Only a return of 1 is treated as a usable reply. Any other value just sleeps
                    // and polls again.
                    if (ret == 1)
                    {
                        respString1 = convertToHexString(receiveData1);

                        //convert back to ascii, incase you didn't to have payload in hex format.
                        AsciiResult1 = Conversion.HexStringToAsciiString(respString1);

                        // Byte 10 equal to 0x30 means ready. Otherwise hex characters 12 to 19
                        // (bytes 6 to 9) are compared with "FDFFFF8F", ignoring case because
                        // convertToHexString writes lowercase. Any other reply keeps polling.
                        if (receiveData1[10] == 0x30)
                        {
                            retVal = 0;
                            Logger.LogMessage(LogGroup, logMethodName, string.Format("evritra key is ready"), TraceEventType.Information, AddTimeToLogMessage);
                            parametricdata.ResultReading = (int)PreConditionEnum.EvritraKeyReady;
                            goto exit;
                        }
                        else if (respString1.Substring(12, 8).Equals("FDFFFF8F", StringComparison.OrdinalIgnoreCase))
                        {
                            retVal = 0;
                            Logger.LogMessage(LogGroup, logMethodName, string.Format("can not generate evritra key"), TraceEventType.Information, AddTimeToLogMessage);
                            parametricdata.ResultReading = (int)PreConditionEnum.EvritraKeyUnGenerate;
                            goto exit;
                        }
                    }
                    pollCount++;
                    // The sleep comes before the elapsed-time check, so after the final
                    // unsuccessful attempt the method still waits a full interval before it
                    // reports the timeout.
                    System.Threading.Thread.Sleep(IntervalTimeInMilliSeconds);
                } while (sw.ElapsedMilliseconds < PollingTimeOutInMilliSeconds);

                Logger.LogMessage(LogGroup, logMethodName, string.Format("check evritra key status timeout exceeded."), TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = string.Format("check evritra key status timeout exceeded.");
                retVal = (int)CfcNexTestErrorCodes.TestExecutionFailure;
                goto exit;

            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                // ErrorMessage gets only the exception message; the stack trace goes to the log
                // alone.
                parametricdata.ErrorMessage = e.Message;
                retVal = (int)CfcNexTestErrorCodes.TestExecutionException;
            }
            finally
            {
                // This also runs on the goto exit paths, including the connect failure where
                // diagPortId is still 0.
                DisconnectDiagPort(diagPortId);
                Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        exit:
            return retVal;
        }
    }
}
