/*
 * Waits, through the shared device manager, until every interface of the handset on the given port
 * has arrived within a configured timeout, and turns the outcome into a test result code. A false
 * return from the manager and a TestCommandException both map to WaitForArrivalFailed, while any
 * other exception maps to UnhandledExceptionError. Exception text and the manager's message go
 * into the parametric ErrorMessage, and entry and exit are logged on every path.
 */
using System;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that waits until every interface of the handset on the given port has arrived,
    /// using the device manager directly rather than a helper.
    /// </summary>
    [Test(Code = "WFALAR",
        Name = "WAIT_FOR_ALL_INTERFACE_ARRIVAL",
        Group = "ENUMERATION", 
        CqaGroup="Power Up",
        Description = "Wait for to device to fully enumerate")]

    public class WaitForAllInterfaceArrival : BaseTest
    {
        /// <summary>
        /// Evaluated once, when the type is initialized. The method reflected on is the static
        /// initializer, so DeclaringType is this class and the group is its class name.
        /// </summary>
        static readonly string loggroup = 
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };


        /// <summary>
        /// Read-only static wrapper, so every instance logs under the same group.
        /// </summary>
        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Passed to the manager unchanged, and this step adds no timing of its own. With the
        /// 120000 default, the call may block for about two minutes before reporting false.
        /// </summary>
        [TestParameter(DefaultValue = "120000", Description = "time to wait for device arrival in milliseconds")]
        public int ArrivalTimeoutInMilliSeconds { get; set; }

        public override int Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // This starts as success and stays that way unless the manager reports false or an
            // exception is thrown.
            int result = (int)eTestErrorCode.NO_FAILURE;

            try
            {
                // The manager is reached through the static testcommandclass.MyManager, not
                // through the testcommandsharp argument, which this method never reads.
                string message = string.Empty;
                // On failure, the manager's out message is what gets copied into the parametric
                // error message.
                bool returnstatus = testcommandclass.MyManager.WaitForAllInterfaceArrival(portNumber, ArrivalTimeoutInMilliSeconds, out message);
                if (!returnstatus)
                {
                    result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                    // Only this failure path records the code in ResultReading. The exception
                    // paths set only ErrorMessage.
                    parametricdata.ResultReading = result;
                    parametricdata.ErrorMessage = message;
                    Logger.LogMessage(LogGroup, methodname, string.Format("wait for device arrival failed, return value {0}, error message {1}", result, message), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, "wait for arrival success", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            catch (TestCommandException tex)
            {
                // Gets the same code as a false return, so the code alone does not tell a thrown
                // TestCommandException from a timed-out wait.
                parametricdata.ErrorMessage = tex.Message;
                result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                Logger.LogMessage(LogGroup, methodname, string.Format("wait for any interface arrival failed, TestCommandException raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("TestCommandException Message {0}, Stack Trace {1}", tex.Message, tex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("wait for any interface arrival failed, Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception other than TestCommandException lands here and gets the separate
                // unhandled code.
                result = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs after either catch as well, so every enter message is paired with an exit
                // message.
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }
    }
}
