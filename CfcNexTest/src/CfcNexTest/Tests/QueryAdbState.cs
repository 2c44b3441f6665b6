/*
 * Both tests run the adb executable at SetProductAttributes.AdbExePath without a window, with a
 * single argument: kill-server or start-server. Each then waits a bounded time for the executable
 * to exit. Each run holds _adbserverlock, so kill and start calls from different ports never
 * overlap each other or any other code that locks that object. In both tests a nonzero exit code
 * is logged and returned as ADBKILLSERVERFAILED, with the code name as ErrorMessage. Any exception
 * becomes UNKNOWNERROR.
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

namespace CfcNexTest.Tests
{
    [TestAttribute(Code = "ADBKILL", Name = "ADB_KILL_SERVER", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "kill adb server")]
    public class AdbKillServer : BaseTest
    {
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
            // Starts at zero, so a run that reaches the end of the lock with exit code zero
            // returns zero.
            int ErrorCode = 0;
            System.Diagnostics.Process p = null;
            try
            {
                // Reported before taking the lock, because another port may hold it for the length
                // of its own adb call.
                UpdateTestProgress?.Invoke(portNumber, "waiting for adb server lock");
                lock(_adbserverlock)
                {
                    p = new System.Diagnostics.Process();
                    p.StartInfo.FileName = SetProductAttributes.AdbExePath;
                    // Shell execute is off so the executable starts directly and CreateNoWindow
                    // takes effect.
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    // kill-server stops the adb server process itself, so every connection made
                    // through that server is dropped.
                    p.StartInfo.Arguments = "kill-server";
                    p.Start();
                    UpdateTestProgress?.Invoke(portNumber, "waiting for adb kill server");
                    // The bool from WaitForExit is not checked. If adb is still running after 10
                    // s, reading ExitCode throws InvalidOperationException, which the catch below
                    // turns into UNKNOWNERROR.
                    p.WaitForExit(10*1000);
                    if (p.ExitCode != 0)
                    {
                        Logger.LogMessage(LogGroup, myMethodName, string.Format("adb kill-server failed with error code {0}", p.ExitCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        ErrorCode = (int)CfcNexTestErrorCodes.ADBKILLSERVERFAILED;
                        parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)ErrorCode).ToString();
                        // Returning inside the lock releases it, and the finally block still logs
                        // exit.
                        return ErrorCode;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, myMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string logmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.UNKNOWNERROR;
            }
            finally
            {
                Logger.LogMessage(LogGroup, myMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return ErrorCode;
        }
    }

    [TestAttribute(Code = "ADBSTR", Name = "ADB_START_SERVER", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "starts adb server")]
    public class AdbStartServer : BaseTest
    {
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
            System.Diagnostics.Process p = null;
            try
            {
                UpdateTestProgress?.Invoke(portNumber, "waiting for adb server lock");
                lock (_adbserverlock)
                {
                    p = new System.Diagnostics.Process();
                    p.StartInfo.FileName = SetProductAttributes.AdbExePath;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = "start-server";
                    p.Start();
                    UpdateTestProgress?.Invoke(portNumber, "waiting for adb start server");
                    // Start gets 20 s, twice the kill timeout, and the same ExitCode rule applies
                    // if adb is still running when it ends.
                    p.WaitForExit(20*1000);
                    if (p.ExitCode != 0)
                    {
                        Logger.LogMessage(LogGroup, myMethodName, string.Format("adb kill-server failed with error code {0}", p.ExitCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        ErrorCode = (int)CfcNexTestErrorCodes.ADBKILLSERVERFAILED;
                        parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)ErrorCode).ToString();
                        return ErrorCode;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, myMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string logmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.UNKNOWNERROR;
            }
            finally
            {
                Logger.LogMessage(LogGroup, myMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return ErrorCode;
        }
    }
}
