/*
 * Runs the EFS2 make-golden-copy diagnostic on a device and turns its outcome into the test's
 * integer result. Execute opens a diag port from the port number and makes one
 * QLIB_EFS2_DIAG_MAKE_GOLDEN_COPY call. It then maps the library return and the EFS2 status into
 * ReturnValue and closes the port in the finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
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
    /// Test for qmsl EFS Make Golden Copy
    /// </summary>
    [Test(Code = "QMSLEFSGC",
      Name = "QMSL_EFS2_GOLDEN_COPY",
      Group = "",
      CqaGroup = "",
      Description = "QMSL EFS2 Make Golden Copy")]
    public class QMSLEFS2MakeGoldenCopy : QMSL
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
        /// Set in a field initializer, which runs inside the constructor, so GetCurrentMethod
        /// returns the constructor and DeclaringType gives this class's own name as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Holds "Execute", the source tag passed with every log entry of this run.
            string strLogString = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, strLogString, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ReturnValue = (int)CfcNexTestErrorCodes.kNoError;

            uint diagHandle = 0;

            try
            {
                diagHandle = ConnectDiagPort(portNumber);
                // A zero handle means the port did not open, so the test returns
                // kExecuteFirstCableConnectionCheck before any diag call; the finally block still
                // calls DisconnectDiagPort, with the handle still 0.
                if (diagHandle == 0)
                {
                    ReturnValue = (int)CfcNexTestErrorCodes.kExecuteFirstCableConnectionCheck;
                    string strLogString1 = string.Format("Fail to connect to diag comport", new object[] { });
                    BaseTest.Logger.LogMessage(LogGroup, strLogString, strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strLogString1;
                    return ReturnValue;
                }

                byte status = 0;
                uint efs2StatusVal = 0;

                // Passed by reference to the library call together with efs2StatusVal; only
                // efs2StatusVal is read afterwards.
                status = 0x2F;

                ushort returnStatus = 0;

                returnStatus = QLIB_EFS2_DIAG_MAKE_GOLDEN_COPY(diagHandle, ref status, ref efs2StatusVal);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                "QLIB_EFS2_DIAG_MAKE_GOLDEN_COPY return: " + returnStatus, TraceEventType.Information,
                AddTimeToLogMessage);

                // Only a library return of 1 lets the EFS2 status decide the result: status 0
                // gives kNoError, and any other status becomes the result itself, so a status of 5
                // returns 5. Every other library return gives -1.
                if (returnStatus == 1)
                {
                    if (efs2StatusVal == 0x00000000)
                    {
                        ReturnValue = (int)CfcNexTestErrorCodes.kNoError;
                    }
                    else
                    {
                        ReturnValue = (int)efs2StatusVal;
                    }
                }
                else
                {
                    ReturnValue = -1;
                }

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                "Make Golden Copy Result: " + ReturnValue.ToString(), TraceEventType.Information,
                AddTimeToLogMessage);
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from ConnectDiagPort, is logged with its stack
                // trace and becomes UnhandledExceptionError; only the message goes into
                // parametricdata.
                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strLogString1 =
                    string.Format("Exception Message {0}, Stack Trace {1}",
                    ex.Message, ex.StackTrace);

                BaseTest.Logger.LogMessage(LogGroup, strLogString,
                    strLogString1, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ReturnValue = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs after success, failure and exception alike, so a port opened above is
                // always released.
                DisconnectDiagPort(diagHandle);
            }
            return ReturnValue;
        }
    }
}
