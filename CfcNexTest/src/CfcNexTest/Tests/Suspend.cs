/*
 * Sends a suspend command to the phone using a dedicated SUSPEND command object with Mode "00".
 * Execute builds the command, runs it over the network interface, and turns any non-NoError return
 * or command exception into CustomErrorBase. Unlike SensorSuspend, the reply content is not
 * checked: only the command's status decides the result.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "SUSPND", Name = "SUSPEND", Group = "SUSPEND", CqaGroup="Programming Issue", Description = "suspend the device")]
    public class Suspend : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // log entry level and exection time informaiton
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            int retstatus = (int)CfcNexTestErrorCodes.NoError;
            // A typed command whose only setting here is Mode. Build takes no arguments.
            testcommandsharp.SUSPEND suspendcommand = new testcommandsharp.SUSPEND();
            try
            {
                // Mode must be set before Build, or the built command will not include it.
                suspendcommand.Mode = "00";
                suspendcommand.Build();                

                retstatus = suspendcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                // Any non-NoError status is replaced by CustomErrorBase, so the original code
                // survives only in the log message.
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("suspend failed with test command return code {0}", retstatus), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    retstatus = (int)CfcNexTestErrorCodes.CustomErrorBase;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retstatus);
                }
            }
            catch (testcommandsharp.TestCommandException exp)
            {
                // save last exception message to the unit data log
                parametricdata.ErrorMessage = exp.Message;
                // retrieve test command return status
                retstatus = (int)CfcNexTestErrorCodes.CustomErrorBase;                            
                // The exception's ErrorCode is logged, and the value returned is still
                // CustomErrorBase.
                string logmessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exp.ErrorCode, exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception exp)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logmessage = String.Format("Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                
                //set error description
                parametricdata.ErrorMessage = exp.Message;
                
                // Exceptions that do not come from the command object give the generic programming
                // error.
                retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // NoError only when the suspend command reported success.
            return retstatus;
        }
    }
}
