/*
 * Asks the phone to restart by sending a diag control call with mode value 2 through
 * QLIB_DIAG_CONTROL_F. The result starts as the pass code and changes only on a failed connect, a
 * zero return from the control call, or an exception. The port is disconnected in finally on every
 * path.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;

    [Test(Code = "QCREBOOT", Name = "QMSL_REBOOT_PHONE", Group = TestGroup.Empty, CqaGroup = CqaGroup.Empty, Description = "Reboot phone on Diag mode")]
    public class QMSLRestartUnit : QMSL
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
            // Starting at the pass code means success needs no further assignment. Only the
            // failure branches below overwrite it.
            int ret = CfcNexTestErrorCodesMriMe.TestPassedCode;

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

                // A return of 0 counts as failure. Any other value leaves ret at TestPassedCode.
                if (QMSL.QLIB_DIAG_CONTROL_F(diag_port, 2) == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.FailToRestartUnit;
                    string errMsg = string.Format("Fail to restart unit");
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }
                // Reached only on success, so this always logs the pass code.
                Logger.LogMessage(LogGroup, methodName, "QMSLRestartUnit Result: " + ret, TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Exceptions share FailToRestartUnit with a rejected control call. Only
                // ErrorMessage tells the two apart.
                ret = (int)CfcNexTestErrorCodes.FailToRestartUnit;
            }
            finally
            {
                // Runs after early returns as well, including when diag_port is still 0.
                DisconnectDiagPort(diag_port);
            }

            return ret;
        }
    }
}
