using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {
    /// <summary>
    /// test method: QMSLFireHoseReset.
    /// </summary>
    [Test(Code = "FIRHSRST", Name = "QMSL_FIREHOSE_RESET", Group = "",
        CqaGroup = "", Description = "QMSL Firehose Server RESTART")]

    public class QMSLFireHoseReset : QMSL {

        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Opens the firehose port, sends a "reset" to the flashing server and retries it for up to
        /// about five seconds. Returns 0 on success and a negative error code otherwise.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;

            uint firehoseHandle = 0;

            try {
                firehoseHandle = ConnectFirehosePort(portNumber);
                // A zero handle means the port did not open. The test returns before any reset is
                // sent, and the finally block still runs with the zero handle.
                if (firehoseHandle == 0) {
                    result = (int)CfcNexTestErrorCodes.FailConnectoToFireHoseServer;
                    string errMsg = string.Format("Fail to connect to firehose comport");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return result;
                }

                byte returnValue = 0;
                Stopwatch sw = Stopwatch.StartNew();

                // The first reset is always sent, and each try waits 500 ms before the loop checks
                // again. So about ten tries fit into the 5000 ms window. The deadline is checked
                // only after a sleep, so the last try can end a little after five seconds.
                do {
                    returnValue = QLIB_QPHONEMS_FireHosePower(firehoseHandle, "reset");
                    Thread.Sleep(500);
                } while (returnValue != 1 && sw.ElapsedMilliseconds < 5000);

                // A value of 1 is the only success. Any other value still present when the window
                // closes fails the test.
                if (returnValue != 1) {
                    result = (int)CfcNexTestErrorCodes.FailFireHoseReset;
                    string errMsg = string.Format("Fail to send firehose reset");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return result;
                }

                Logger.LogMessage(LogGroup, strCurrentMethodName, "FireHoseReset Result: " + result.ToString(), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception ex) {
                Logger.LogMessage(LogGroup, strCurrentMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strErrorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strCurrentMethodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                // An exception gets the same error code as a failed reset, so the two cannot be
                // told apart by the code alone.
                result = (int)CfcNexTestErrorCodes.FailFireHoseReset;
            }
            finally {
                // This runs on every exit path, including the early returns.
                QLIB_DisconnectServer_FireHose(firehoseHandle);
            }

            return result;

        }
    }
}
