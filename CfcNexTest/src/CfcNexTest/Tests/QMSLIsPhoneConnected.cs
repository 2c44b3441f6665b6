/*
 * Opens a QMSL diag port for the given port number and polls QLIB_IsPhoneConnected about once a
 * second. Polling stops when a connection is reported or TimeOutInMilliSeconds has passed, and the
 * port is released in the finally block on every path. Any nonzero poll result counts as connected
 * and is replaced by QMSLPass. A zero handle maps to DloadAPIConnectErr, and a timeout or an
 * exception maps to PhoneNotConnected.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ISPHCONN",
    Name = "QMSL_IS_PHONE_CONNECTED",
    Group = "",
    CqaGroup = "",
    Description = "QMSL Is Phone Connected")]
    public class QMSLIsPhoneConnected : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region CfcTest 4.8 Properties

        /// <summary>
        /// With the 1000 ms default, the 1 s pause after the first poll already uses up the limit,
        /// so normally only one poll is made. A value of 5000 allows about five polls.
        /// </summary>
        [TestParameter(DefaultValue = "1000", Description = "TimeoutinMilliSeconds")]
        public Int32 TimeOutInMilliSeconds { get; set; }

        #endregion CfcTest 4.8 Properties

        #region Methods

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = (int)QMSLPass;
            uint hPort = 0;

            try
            {
                // A handle of 0 means the port did not open. hPort then stays 0, and the finally
                // block still passes it to DisconnectDiagPort.
                hPort = this.ConnectDiagPort(portNumber);

                if (hPort == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.DloadAPIConnectErr;
                    string message = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return ret;
                }

                Stopwatch timeOut = Stopwatch.StartNew();

                do
                {
                    ret = QMSL.QLIB_IsPhoneConnected(hPort);
                    // The pause follows every poll, including a successful one, so even a pass
                    // takes at least about one second.
                    Thread.Sleep(1000);
                } while (ret == 0 && timeOut.ElapsedMilliseconds < TimeOutInMilliSeconds);

                if (ret == 0)
                {
                    ret = (int)QMSLErrorCodes.PhoneNotConnected;
                    string message = string.Format("Phone not Connected");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return ret;
                }

                ret = (int)QMSLPass;
            }
            catch (Exception ex)
            {
                // Here an exception is reported as PhoneNotConnected, the same code as a phone
                // that never answered within the time limit.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errormessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int) QMSLErrorCodes.PhoneNotConnected;
            }
            finally
            {
                this.DisconnectDiagPort(hPort);
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }
        #endregion
    }
}
