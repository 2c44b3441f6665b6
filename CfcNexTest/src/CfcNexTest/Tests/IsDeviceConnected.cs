/*
 * Checks whether a device is attached to a test port by running the testcommandsharp
 * IsDeviceConnected command, maps its result onto this project's error codes, and exposes the
 * interface count the command reported. Exceptions from the command are caught and turned into
 * error codes, with their message copied to the parametric data.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "ISDVCN", Name = "IS_DEVICE_CONNECTED", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Check if device is connected to usb port")]
    public class IsDeviceConnected : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Reset to 0 at the start of each Execute and then copied from the command, so it stays 0
        /// if the command throws.
        /// </summary>
        public int InterfaceCount { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string me = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, me, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Placeholder only: every path below overwrites it, either with the command's result
            // or with a catch block's code.
            int retVal = (int)CfcNexTestErrorCodes.UnknownError;
            try
            {
                this.InterfaceCount = 0;
                // Fully qualified with global:: because this class has the same name as the
                // command class it wraps.
                global::testcommandsharp.IsDeviceConnected tc = new global::testcommandsharp.IsDeviceConnected();
                retVal = tc.Execute(portNumber);
                this.InterfaceCount = tc.InterfaceCount;
                // Any nonzero command result is replaced by NoDeviceIsConnected, so the command's
                // own code is not passed on, and the log line reports the replaced value.
                if (retVal != 0)
                {
                    retVal = (int)CfcNexTestErrorCodes.NoDeviceIsConnected;
                    Logger.LogMessage(LogGroup, me, string.Format("no device is connected, return value {0}", retVal), TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                    Logger.LogMessage(LogGroup, me, "isdeviceconnected success", TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnknownTestCommandError;
                Logger.LogMessage(LogGroup, me, string.Format("isdeviceconnected failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                string additionalinfo = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, me, additionalinfo, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, me, string.Format("isdeviceconnected failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string additionalinfo = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, me, additionalinfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, me, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return (retVal);
        }
        /// <summary>
        /// Execute returns 0 on success, which equals TestPassed; it never returns TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            /// <summary>
            /// test passed with no issues, device is in search specific mode and we are happy
            /// </summary>
            TestPassed = 0x0,
            TestSkipped = 0x3,
        }
    }
}
