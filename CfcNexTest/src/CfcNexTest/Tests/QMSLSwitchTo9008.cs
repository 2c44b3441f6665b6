/*
 * Opens a diag connection on the given port and sends one fixed four-byte request through
 * QMSL.QLIB_SendSync, with a ten-byte reply buffer. It logs the request in hex and the call
 * status, then disconnects in the finally block. The test passes whenever the connect succeeds and
 * nothing throws. A zero handle returns the cable-connection error code, and any exception returns
 * UnhandledExceptionError with its message copied into parametricdata.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using PortAudioSharp;
using System.Drawing.Imaging;
using System.Management;
using System.Windows.Forms.DataVisualization.Charting;
using System.Security.Cryptography;
using CfcNexTest.DataAccess;
using Microsoft.VisualBasic;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test for qmsl Switch to 9008
    /// </summary>
    [Test(Code = "QMSLS9008",
      Name = "QMSL_SWITCH_TO_9008",
      Group = "",
      CqaGroup = "",
      Description = "QMSL SWITCH TO 9008")]
    public class QMSLSwitchTo9008 : QMSL
    {
        /// <summary>
        /// Precondition of Test
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Set once per instance from the declaring type of the running initializer, so every log
        /// line from this test is grouped under QMSLSwitchTo9008.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Appends each byte as two lowercase hex digits, so the output is twice the array length;
        /// for example {0x0A, 0xFF} gives "0aff". Here it is used only to log the request.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            StringBuilder hexStr = new StringBuilder();
            foreach (byte b in array)
            {
                hexStr.AppendFormat("{0:x2}", b);
            }
            return hexStr.ToString();
        }

        /// <summary>
        /// Sends a single mode-switch request and reports success regardless of the reply.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string strLogString = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, strLogString, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Every path that reaches a return overwrites this starting value: the connect check,
            // the success assignment or the catch block.
            int ReturnValue = (int)MMIStatusCode.kLogicalOperationError;

            uint diagHandle = 0;
            try
            {
                // ConnectDiagPort signals failure with a zero handle. The early return below still
                // runs the finally block, which passes that zero to DisconnectDiagPort and logs
                // the exit line.
                diagHandle = ConnectDiagPort(portNumber);
                if (diagHandle == 0)
                {
                    ReturnValue = (int)CfcNexTestErrorCodes.kExecuteFirstCableConnectionCheck;
                    string strLogString1 = string.Format("Fail to connect to diag comport", new object[] { });
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                // Uses a fixed two-second timeout rather than a test parameter.
                uint qmsltimeout = 2000;
                ushort request_length = 0x0004;
                // request_length must match this four-byte array.
                byte[] request_ptr = new byte[] { 0x4B, 0x65, 0x01, 0x00 };
                // response_length goes in by ref as the ten-byte buffer capacity; nothing
                // QLIB_SendSync writes back to it or to response_ptr is read afterwards.
                short response_length = 0x0A;
                byte[] response_ptr = new byte[0x0A];
                ushort return_status = 0;
                string returndata_inhex = string.Empty;

                // The device may drop the diag link after switching modes, so no reply is
                // expected.
                return_status = QMSL.QLIB_SendSync(diagHandle, request_length, request_ptr, ref response_length, response_ptr, qmsltimeout);


                // Success is set unconditionally, and return_status is only logged, so a failed
                // send still passes unless it throws.
                ReturnValue = (int)CfcNexTestErrorCodes.kNoError;

                // The request is logged after the send, so the hex line appears even when the call
                // status reports a failure.
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("Switch to 9008, send request data: {0}",
                convertToHexString(request_ptr)), TraceEventType.Information,
                AddTimeToLogMessage);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                string.Format("QLIB_SendSync return: {0}", return_status), TraceEventType.Information,
                AddTimeToLogMessage);
            }
            catch (System.Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strLogString1 =
                    string.Format("Exception Message {0}, Stack Trace {1}",
                    ex.Message, ex.StackTrace);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // This replaces the success value set before the logging, so an exception from a
                // log call after the send also fails the test.
                ReturnValue = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every exit, including the early return for a zero handle.
                DisconnectDiagPort(diagHandle);
                BaseTest.Logger.LogMessage(LogGroup, strLogString, "exit...",
                   TraceEventType.Information, AddTimeToLogMessage);
            }
            return ReturnValue;
        }
    }
}
