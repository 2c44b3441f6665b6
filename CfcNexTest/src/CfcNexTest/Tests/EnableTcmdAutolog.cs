/*
 * Sends one fixed test command to the phone over the network interface to turn on TCMD autologging
 * on failure, and returns a status code to the test framework. Execute builds the request and runs
 * it with the base class write and read timeouts. A non-success device status or a
 * TestCommandException becomes EnableTcmdAutologFailed, and any other exception becomes
 * FatalErrorException. In each failure case a message is stored in the parametric data.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
     /// <summary>
	/// ENABLE_TCMD_AUTOLOG class.
	/// </summary>
    [Test(Code = "ENAULG",
      Name = "ENABLE_TCMD_AUTOLOG",
      Group = "FEATURETCMDS",
      Description = "enables TCMD autologging on fail, must pull logs from phone with adb")]
    public class EnableTcmdAutolog : BaseTest
    {
        #region Private Data
        
        /// <summary>
        /// Evaluated once in the static initializer, where the current method's declaring type is
        /// this class, so every log entry from the test is grouped under the class name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        #endregion //Private Data

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as ErrorGeneral and is replaced only by the command result or a mapped error
            // code; on success, the Success value returned by Execute is what reaches the final
            // return.
            int status = (int)IDiagErrors.ErrorGeneral;
            testcommandclass requestTcmd = new testcommandclass();
            
            try
            {
                requestTcmd.Build("009E", "00050000");
                status = requestTcmd.Execute(portNumber,
                                             InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, 
                                             WriteTimeOutInMilliseconds, 
                                             ReadTimeOutInMilliseconds);
                // The raw device status goes only to the log; the caller gets the test-specific
                // code, and that enum member's name becomes the error message. Returning here
                // still runs the finally block, so the exit line is always logged.
                if(status != (int)IDiagErrors.Success)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("EnableTcmdAutolog failed with status {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.EnableTcmdAutologFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
            }
            catch (TestCommandException tcex)
            {
                // This handler comes before the general one, so command failures report
                // EnableTcmdAutologFailed, the same code as a bad status, while the exception text
                // and stack trace go to the log.
                parametricdata.ErrorMessage = tcex.Message;
                status = (int)CfcNexTestErrorCodes.EnableTcmdAutologFailed;
                Logger.LogMessage(
                    LogGroup,
                    methodName,
                    string.Format("EnableTcmdAutolog failed, TestCommandException raised"),
                    TraceEventType.Error, AddTimeToLogMessage);
                string ttSpecificmsg =
                    string.Format("TestCommandException Message {0}, Stack Trace {1}", tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, ttSpecificmsg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(
                    LogGroup,
                    methodName,
                    string.Format("Exception raised"),
                    TraceEventType.Error, AddTimeToLogMessage);
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception is reported as fatal rather than as a command failure.
                status = (int)CfcNexTestErrorCodes.FatalErrorException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return status;
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
