/*
 * Defines two test steps that wait for the device on a port to lose or to gain its CSR interface,
 * each handing the wait to a helper object with the configured timeout passed as both of its
 * timeout arguments. Both steps follow the same path: log entry, run the wait, turn a nonzero
 * helper result into a CSR-specific error code, turn exceptions into error codes with the message
 * stored in the parametric data, and log exit. The two classes share no state; each caches its own
 * class name as its log group.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
    [Test(Code = "CSIRRV",
          Name = "WAIT_FOR_CSR_REMOVAL",
          Group = "CSR",
          CqaGroup = "Power Up",
          Description = "Wait for to device to de-enumerate as CSR Interface")]
    public class WaitForCsrInterfaceRemoval : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// A static field initializer runs inside the type's static constructor, so
        /// GetCurrentMethod().DeclaringType is this class and the log group becomes
        /// "WaitForCsrInterfaceRemoval" without naming it by hand.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// The default of 120000 milliseconds is two minutes of waiting before the helper gives up.
        /// </summary>
        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface in milliseconds")]
        public int RemovalTimeoutInMilliSeconds { get; set; }

        //******************************************************************************
        //*** Method Name - Execute                                                   **
        //*** Description - This function implementes the test that will be run on   **
        //*** the unit.                                                               **
        //******************************************************************************
        public override Int32 Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            // Generic is only a starting value: every path that reaches the return overwrites it,
            // either with the helper result or in a catch block.
            Int32 returnCode = (int)CfcNexTestErrorCodes.Generic;
            try
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("using timeout value of {0} milliseconds", RemovalTimeoutInMilliSeconds),
                                   System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                WaitForRemoval waitForDeviceRemovalWinsock = new WaitForRemoval();

                // The same timeout fills both timeout arguments, so with the default each is
                // 120000 ms; a result of 0 counts as success, and any other value is collapsed
                // into the single removal-timeout code below.
                returnCode = waitForDeviceRemovalWinsock.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.CSR, RemovalTimeoutInMilliSeconds, RemovalTimeoutInMilliSeconds);
                if (returnCode != 0)
                {
                    returnCode = (int)CfcNexTestErrorCodes.CSRInterfaceRemovalTimeout;
                    // returnCode has already been replaced at this point, so the logged value is
                    // the mapped error code rather than the helper's raw result.
                    Logger.LogMessage(LogGroup, methodName, string.Format("wait for csr removal failed, return value {0}", returnCode),
                                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, "wait for csr removal success", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                }
            }
            catch (TestCommandException ex)
            {
                // This handler must stay ahead of the general Exception handler, because C#
                // rejects a catch clause made unreachable by an earlier one; it keeps the
                // exception message for the result record and sets a CSR timeout code.
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.CSRInterfaceDetectionTimeout;
                Logger.LogMessage(LogGroup, methodName, string.Format("wait for csr removal failed, TestCommandException raised"),
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("TestCommandException Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including one from constructing the helper or from logging
                // inside try, yields the generic Exception code with its message kept in the
                // parametric data.
                Logger.LogMessage(LogGroup, methodName, string.Format("wait for csr removal failed, Exception raised"),
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                // Runs after success and after either handler, so the exit line follows the enter
                // line on each of those paths.
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
    }

    [Test(Code = "CSIARV",
          Name = "WAIT_FOR_CSR_ARRIVAL",
          Group = "CSR",
          CqaGroup = "Power Up",
          Description = "Wait for to device to enumerate as CSR Interface")]
    public class WaitForCsrInterfaceArrival : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Same static-initializer pattern as the removal step, giving the log group
        /// "WaitForCsrInterfaceArrival".
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "120000", Description = "time to wait for interface in milliseconds")]
        public int ArrivalTimeoutInMilliSeconds { get; set; }

        //******************************************************************************
        //*** Method Name - Execute                                                   **
        //*** Description - This function implementes the test that will be run on   **
        //*** the unit.                                                               **
        //******************************************************************************
        public override Int32 Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            Int32 returnCode = (int)CfcNexTestErrorCodes.Generic;
            try
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("using timeout value of {0} milliseconds", ArrivalTimeoutInMilliSeconds),
                                   System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                WaitForDeviceArrival waitForDeviceArrivalWinsock = new WaitForDeviceArrival();

                // Mirrors the removal step with the arrival helper: one timeout value, 120000 ms
                // by default, is used for both timeout arguments, and 0 means the CSR interface
                // appeared in time.
                returnCode = waitForDeviceArrivalWinsock.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.CSR, ArrivalTimeoutInMilliSeconds, ArrivalTimeoutInMilliSeconds);
                if (returnCode != 0)
                {
                    // Any nonzero helper result, whatever its value, becomes the detection-timeout
                    // code, and that mapped code is what the following log line prints.
                    returnCode = (int)CfcNexTestErrorCodes.CSRInterfaceDetectionTimeout;
                    Logger.LogMessage(LogGroup, methodName, string.Format("wait for csr arrival failed, return value {0}", returnCode),
                                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, "wait for csr arrival success", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                }
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException is reported with the same detection-timeout code as an
                // ordinary timeout, so only the stored message tells the two apart.
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.CSRInterfaceDetectionTimeout;
                Logger.LogMessage(LogGroup, methodName, string.Format("wait for csr arrival failed, TestCommandException raised"),
                                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions get the generic Exception code, and their message is copied to
                // the parametric data after both log lines are written.
                Logger.LogMessage(LogGroup, methodName, string.Format("wait for csr arrival failed, Exception raised"),
                                   System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                // Logs exit after success or after a handled failure, keeping enter and exit lines
                // paired in the log.
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returnCode;
        }
    }
}
