/*
 * Connects to the diag port, asks QMSL whether the unit is in FTM mode, and turns the pin state it
 * reports into a pass or an error code. A failed connect returns a connect error at once. A state
 * of 1, or a state left at 255, fails with a QMSL error code and a message in the parametric data.
 * The finally block calls DisconnectDiagPort on every exit path, including the early return.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test that passes only when the phone is not in FTM mode.
    /// </summary>
    [Test(Code = "ISONMODE",
    Name = "QMSL_ISONLINEMODE",
    Group = "",
    CqaGroup = "",
    Description = "Verify unit is ONLINE Mode")]
    public class QMSLIsOnlineMode : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region Methods

        /// <summary>
        /// Returns QMSLPass only when the connect gives a nonzero handle and the pin state read
        /// back is neither 1 nor 255. For example, a state of 0 passes, and a state of 1 fails with
        /// NotInOnlineMode.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = (int)QMSLPass;
            uint hPort = 0;
            // Both constants go through string.Format with no arguments, so their text is used
            // unchanged as the log line and error message.
            const string errMessage = "Fail to connect to diag comport";
            const string errMessage2 = "Unit Not in Online Mode";

            try
            {
                hPort = this.ConnectDiagPort(portNumber);
                // A zero handle means the connect failed. The early return still runs the finally
                // block, so DisconnectDiagPort is called with 0.
                if (hPort == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.DloadAPIConnectErr;
                    string message = string.Format(errMessage);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return ret;
                }

                // The pin state starts at 255, so if the call leaves it unset the test fails.
                byte gpioPinState = byte.MaxValue;
                // The return value of this call is not checked. Only the pin state decides the
                // outcome.
                ret = QMSL.QLIB_IsFTM_Mode(hPort, ref gpioPinState);

                // A state of 1 means FTM mode, so the unit is not online.
                if (gpioPinState == 1)
                {
                    ret = (int) QMSLErrorCodes.NotInOnlineMode;
                    string message = string.Format(errMessage2);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                }
                else if (gpioPinState == byte.MaxValue)
                {
                    // An unread state is reported with the same code as an exception. The two
                    // cases differ only in their error message.
                    ret = (int) QMSLErrorCodes.PhoneNotConnected;
                    string message = "Unit mode could not be read";
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                }
                else
                {
                    // Any state other than 1 or 255 replaces whatever the QMSL call returned with
                    // the pass value.
                    ret = (int)QMSLPass;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errmessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errmessage, TraceEventType.Error, AddTimeToLogMessage);
                // The error text is the raw exception message, not one of the constants above.
                parametricdata.ErrorMessage = ex.Message;
                // Exceptions are reported with the not-connected code.
                ret = (int) QMSLErrorCodes.PhoneNotConnected;
            }
            finally
            {
                // This runs after the early return, after either failure branch and after an
                // exception, so every handle this method got from ConnectDiagPort is passed back
                // here.
                this.DisconnectDiagPort(hPort);
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }
        #endregion
    }
}
