using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {
    /// <summary>
    /// test method: Switch to FTM Mode.
    /// </summary>
    [Test(Code = "SWTOFTM", Name = "QMSL_SWITCH_TO_FTM_MODE", Group = "",
        CqaGroup = "", Description = "Switch to FTM Mode")]

    public class SwitchtoFTMMode : QMSL {

        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Puts the phone into FTM mode with diag control value 3. The diag port is reconnected on
        /// each try.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;
            uint DiagHandle = 0;
            int RetryCount = 0;
            byte ReturnValue = 0;

            try {
                do {
                    DiagHandle = ConnectDiagPort(portNumber);
                    // A connect failure on any try ends the test at once with the connect error.
                    // Earlier failed switch attempts do not count toward this.
                    if (DiagHandle == 0) {
                        result = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                        string errMsg = string.Format("Fail to connect to diag comport");
                        Logger.LogMessage(LogGroup, strCurrentMethodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = errMsg;
                        return result;
                    }

                    ReturnValue = QLIB_DIAG_CONTROL_F(DiagHandle, 3);
                    // After a failed switch the handle is disconnected and the test waits 5000 ms
                    // before connecting again. At most three tries are made, so a fully failed run
                    // spends about 15 seconds sleeping.
                    if (ReturnValue == 0) {
                        DisconnectDiagPort(DiagHandle);
                        result = (int)CfcNexTestErrorCodes.FailSwitchToFTM;
                        RetryCount++;
                        System.Threading.Thread.Sleep(5000);
                    }
                    else {
                        // A successful try clears any error code left by earlier failed tries.
                        result = 0;
                    }
                }
                while (result != 0 && RetryCount < 3);

                if (result != 0) {
                    string strMsg = string.Format("Fail to switch phone to FTM Mode");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMsg;
                    return result;
                }

                Logger.LogMessage(LogGroup, strCurrentMethodName, "SwitchtoFTMMode Result: " + result.ToString(), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception ex) {
                Logger.LogMessage(LogGroup, strCurrentMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strErrorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strCurrentMethodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.FailSwitchToFTM;
            }
            finally {
                // On the failure path the last handle was already disconnected inside the loop, so
                // it is disconnected a second time here.
                DisconnectDiagPort(DiagHandle);
            }

            return result;

        }
    }
}
