/*
 * Sends two device commands over the network interface on the given port and reports whether the
 * handset then went away. The first command is sent without reading a reply, and any nonzero
 * result from it stops the test with ADBENABLEFAILED. A nonzero result from the second command is
 * not itself a failure. It is followed by a 5-second wait for device removal, and the outcome of
 * that wait becomes the test result. Exceptions from the command layer map to ADBENABLEFAILED, any
 * other exception to UNKNOWNERROR, and the finally block logs exit on every path.
 */
using System;
using testcommandsharp;
using CfcNexTest.DataAccess;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using System.Reflection;
using CfcNexTest.Tests;
using System.Collections.Generic;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using static testcommandsharp.CRTL_ADB;
using static PnPDeviceManagement.PnPDeviceManager;

namespace CfcNexTest.Tests
{
    [TestAttribute(Code = "EADBR2", Name = "ENABLE_ADB_RESTART_P2K", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "enables adb interface enumeration using restart")]
    public class EnableAdbUsingRestartP2K : BaseTest
    {
        /// <summary>
        /// Resolves to the declaring class name through reflection, so every log line from this
        /// test carries that name as its group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string myMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, myMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int ErrorCode = 0;

            // A fresh command object is built per run, and the same instance is rebuilt and sent
            // for the second command.
            testcommandclass tc = new testcommandclass();
            try
            {
                tc.Build("0097", "0001");
                // SkipRead is set only here, before the first Execute; nothing in this method
                // clears it before the second command is sent.
                tc.SkipRead = true;
                ErrorCode = tc.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ErrorCode != 0)
                {
                    Logger.LogMessage(LogGroup, myMethodName, string.Format("enable adb test command return code {0}", ErrorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    ErrorCode = (int)CfcNexTestErrorCodes.ADBENABLEFAILED;
                    parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)ErrorCode).ToString();
                    return ErrorCode;
                }

                tc.Build("0022", "");
                ErrorCode = tc.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // Zero skips the removal wait entirely and the test passes; only a nonzero result
                // leads to waiting for the handset to drop off.
                if (ErrorCode != 0)
                {
                    WaitForDeviceRemoval waitfordeviceremovaltest = new WaitForDeviceRemoval();
                    waitfordeviceremovaltest.UpdateFrom(this);
                    waitfordeviceremovaltest.RemovalTimeoutInMilliSeconds = 5000;
                    ErrorCode = waitfordeviceremovaltest.Execute(testname, portNumber, testcommandsharp, ref parametricdata); // driver requires time to unload otherwise
                    // Any nonzero result from the removal wait is reported as
                    // DEVICEINTERFACEREMOVALTIMEOUT, whatever code the wait returned.
                    if (ErrorCode != 0)
                        ErrorCode = (int)CfcNexTestErrorCodes.DEVICEINTERFACEREMOVALTIMEOUT;
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.ADBENABLEFAILED;
                string logmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message,ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, myMethodName, "Exception raised", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string logmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.UNKNOWNERROR;
            }
            finally
            {
                Logger.LogMessage(LogGroup, myMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            // Zero here means the second command returned zero, or it failed and the device was
            // removed within 5 s.
            return ErrorCode;
        }
    }
}
