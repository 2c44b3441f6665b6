using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {
    /// <summary>
    /// test method: Switch to Online Mode.
    /// </summary>
    [Test(Code = "SWONLINE", Name = "QMSL_SWITCH_TO_ONLINE_MODE", Group = "",
    CqaGroup = "", Description = "Switch to ONLINE Mode")]

    public class SwitchtoOnlineMode : QMSL {
        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3
        }
        /// <summary>
        /// Puts the phone back into online mode with diag control value 4. One try is made, with no
        /// retry.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;

            uint DiagHandle = 0;

            try {
                DiagHandle = ConnectDiagPort(portNumber);
                if (DiagHandle == 0) {
                    result = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                    string errMsg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return result;
                }

                // A zero from the control call means the switch failed. The port is still closed
                // in the finally block.
                if (QLIB_DIAG_CONTROL_F(DiagHandle, 4) == 0) {
                    result = (int)CfcNexTestErrorCodes.FailSwitchToONLINE;
                    string errMsg = string.Format("Fail to switch phone to Online Mode");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return result;
                }

                Logger.LogMessage(LogGroup, strCurrentMethodName, "SwitchtoOnlineMode Result: " + result.ToString(), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception ex) {
                Logger.LogMessage(LogGroup, strCurrentMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strErrorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strCurrentMethodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // An exception gets the same code as a failed switch.
                result = (int)CfcNexTestErrorCodes.FailSwitchToONLINE;
            }
            finally {
                DisconnectDiagPort(DiagHandle);
            }

            return result;

        }
    }

}
