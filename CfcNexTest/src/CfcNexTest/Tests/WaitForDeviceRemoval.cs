/*
 * Waits for the device on a port to de-enumerate by handing the wait to a WaitForRemoval helper
 * with a configurable timeout. A zero result from the helper is returned as success, and a
 * non-zero result becomes ERR_TEST_STEP_FAILED. A command-layer exception becomes
 * ERR_EXCEPTION_TEST_COMMAND and any other exception becomes ERR_EXCEPTION; in both cases the
 * exception text is copied into the error message of the parametric data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "WFDREM", Name="WAIT_FOR_DEVICE_REMOVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to de-enumerate")]
    public class WaitForDeviceRemoval : BaseTest
    {
        /// <summary>
        /// Evaluated in a static field initializer, so the name is WaitForDeviceRemoval, and every
        /// log line from this class is grouped under it.
        /// </summary>
        static private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static private String LogGroup { get { return loggroup; } }

        /// <summary>
        /// Default is 120000 ms, which is two minutes, and the value is passed to the helper
        /// unchanged.
        /// </summary>
        [TestParameter(DefaultValue="120000",Description="time to wait for device removal in milliseconds")]
        public int RemovalTimeoutInMilliSeconds { get; set; }

        
        public override int Execute(String testname, Int32 portNumber, testcommandclass testcommandsharp,ref ParametricDataStruct parametricdata)
        {
            String functioname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functioname , "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returnStatus = (int)CfcNexTestErrorCodes.ERR_GENERIC_UNKNOWN;
            try
            {
               // A new helper is created for each run and given only the port and the timeout.
               WaitForRemoval wfr = new WaitForRemoval();
               returnStatus = wfr.Execute(portNumber,RemovalTimeoutInMilliSeconds);
               // The helper's own non-zero value appears only in the error log. ErrorMessage is
               // not set on this path, unlike on the exception paths.
               if (returnStatus != 0)
               {
                   Logger.LogMessage(LogGroup, functioname, String.Format("wait for device removal failed, return value {0}", returnStatus), TraceEventType.Error, AddTimeToLogMessage);
                   returnStatus = (int)CfcNexTestErrorCodes.ERR_TEST_STEP_FAILED;
               }
               else
               {
                   Logger.LogMessage(LogGroup, functioname, "wait for removal success", TraceEventType.Information, AddTimeToLogMessage);                    
               }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                returnStatus = (int)CfcNexTestErrorCodes.ERR_EXCEPTION_TEST_COMMAND;
                Logger.LogMessage(LogGroup, functioname, String.Format("wait for device removal failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("TestCommandException Message {0}, Stack Trace {1}", tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functioname, String.Format("wait for device removal failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionmessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functioname, exceptionmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)CfcNexTestErrorCodes.ERR_EXCEPTION;
            }
            finally
            {
                // Runs on every path, so each enter line is matched by an exit line.
                Logger.LogMessage(LogGroup, functioname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }            
            return returnStatus;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
