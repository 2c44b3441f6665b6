/*
 * Suspends the phone's sensors with a fixed test command and checks the reply against one exact
 * value. Execute builds a command of type "0063" with a fixed data string, runs it over the
 * network interface, and maps any failure to CustomErrorBase, setting ErrorMessage to the name of
 * that code. The logging and the exception handling follow the same pattern as the other tests in
 * this group.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Registered in the same SUSPEND group as Suspend and FelicaID, under the code SENSORSUSPND.
    /// </summary>
    [Test(Code = "SENSORSUSPND", Name = "SENSORSUSPEND", Group = "SUSPEND", CqaGroup = "Programming Issue", Description = "suspend the device")]
    public class SensorSuspend : BaseTest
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
            testcommandsharp.testcommandclass sensorSuspendCmd = new testcommandsharp.testcommandclass();
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;

            // log entry level and exection time informaiton
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            int retstatus = (int)CfcNexTestErrorCodes.NoError;
            try
            {
                // Command type and data are fixed here. No TestParameter attribute lets them be
                // changed per run.
                sensorSuspendCmd.Build("0063", "0103003900030505000001");

                retstatus = sensorSuspendCmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                // A command failure sets CustomErrorBase but does not return, so the reply check
                // below still runs.
                if (retstatus != (int)CfcNexTestErrorCodes.NoError)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("sensor suspend failed with test command return code {0}", retstatus), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    retstatus = (int)CfcNexTestErrorCodes.CustomErrorBase;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retstatus);
                }

                // The reply must be exactly "000100". Any other reply, including an empty one or
                // one that differs only in letter case, fails with CustomErrorBase, the same code
                // as a command failure. The log line is the only way to tell the two apart.
                if (!sensorSuspendCmd.TestCommandDataStringHex.Equals("000100"))
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("sensor suspend failed with result reading {0}", sensorSuspendCmd.TestCommandDataStringHex), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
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
                // Command exceptions also become CustomErrorBase, and their ErrorCode appears only
                // in the log.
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
                
                // Other exceptions, for example a null reply string in the comparison above, lead
                // here.
                retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // NoError only when the command succeeded and the reply matched.
            return retstatus;
        }
    }
}
