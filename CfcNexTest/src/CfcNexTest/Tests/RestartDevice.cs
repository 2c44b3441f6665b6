/*
 * Sends a restart test command to the device once over the network interface and reports whether
 * it was accepted. A failing return code or a TestCommandException maps to
 * RestartErrorReceptionError, and any other exception maps to UnknownError.
 */
using PnPDeviceManagement;
using System;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "RSTDEV", Name = "RESTART_DEVICE", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "restarts the unit")]
    public class RestartDevice : BaseTest
    {
        /// <summary>
        /// The initializer runs in this class's constructor, so the log group is "RestartDevice".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        /// <summary>
        /// Protected, so derived tests can read or change it.
        /// </summary>
        protected int Timeout = 30 * 1000;   // 30 second timeout

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.UnknownError;
            // The command is built and sent on this local instance.
            testcommandclass testcommandsharp_temp = new testcommandclass();

            try
            {
                testcommandsharp_temp.Build("0022", "");
                result = testcommandsharp_temp.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // Only the return code is checked and no response data is read, so any successful
                // reply counts as the restart being accepted.
                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    // The original return code is dropped, and ErrorMessage is not set on this
                    // path.
                    result = (int)CfcNexTestErrorCodes.RestartErrorReceptionError;
                }
                // Returning inside try still runs the finally block, so "exit..." is logged on
                // every path.
                return result;
            }
            catch (TestCommandException tex)
            {
                // A command-layer exception gets the same restart error code as a failing return
                // code, with its message kept in ErrorMessage.
                parametricdata.ErrorMessage = tex.Message;
                result = (int)CfcNexTestErrorCodes.RestartErrorReceptionError;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }
}
