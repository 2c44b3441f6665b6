/*
 * Two tests share one flow through the AdBState property. QueryAdbStateP2K sends a state query
 * over the network interface under a static lock. It records the answer in AdBState and as a
 * ResultReading of 4, 5 or 6. SingularQueryEnableAdbStateP2K overrides Execute and first runs that
 * query through base.Execute. Then, under a second lock of its own, it restarts the handset to
 * enable adb when the state is disabled, waits for the adb interface and then for all interfaces,
 * pauses 60 s and connects to adb.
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
using System.Threading;
using static PnPDeviceManagement.PnPDeviceManager;

namespace CfcNexTest.Tests
{
    [TestAttribute(Code = "QADBP2", Name = "QUERY_ADB_STATE_P2K", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "queries adb state of device")]
    public class QueryAdbStateP2K : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Static, so every instance of this class, and of its subclass through base.Execute,
        /// queries one device at a time across all ports.
        /// </summary>
        private static readonly object _adblock = new object();

        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            AdbEnabled = 4,
            AdbDisabled = 5,
            AdbUnknown =6
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string myMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, myMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int ErrorCode = (int)CfcNexTestErrorCodes.CRASHCOMMANDFAILED;
            CRTL_ADB adb = null;
            try
            {
                
                lock (_adblock)
                {
                    // Reset before the query so that a failed or thrown query leaves AdBState
                    // unknown rather than holding the previous run's answer.
                    AdBState = AdbStateQueryResponse.ADBIsUnknown;
                    adb = new CRTL_ADB();
                    adb.CRTL_ADB_Action = CRTL_ADB.Action.Check_ADB_State;
                    adb.Build();
                    ErrorCode = adb.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (ErrorCode != 0)
                    {
                        ErrorCode = (int)CfcNexTestErrorCodes.CRASHCOMMANDFAILED;
                        parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)ErrorCode).ToString();
                        // Returning inside the lock releases it, and the finally block still logs
                        // exit.
                        return ErrorCode;
                    }

                    // The raw response is cast straight to the enum. Anything that is neither
                    // unknown nor enabled, including values outside the enum, falls to the else
                    // branch below and reads 5.
                    AdBState = (AdbStateQueryResponse)adb.CRTL_ADB_DataResponse;
                    if (AdBState == AdbStateQueryResponse.ADBIsUnknown)
                    {
                        ErrorCode = (int)CfcNexTestErrorCodes.ADBUNKNOWNSTATE;
                        parametricdata.ErrorMessage = ((CfcNexTestErrorCodes)ErrorCode).ToString();
                        // The reading of 6 is recorded alongside the error code, so the unknown
                        // state is visible in the results even though the test fails.
                        parametricdata.ResultReading = (float)PreConditionEnum.AdbUnknown;
                        return ErrorCode;
                    }

                    // On both the enabled and the disabled branch, ErrorCode keeps the zero
                    // returned by Execute, so the query passes.
                    if (AdBState == AdbStateQueryResponse.ADBIsEnabled)
                    {
                        parametricdata.ResultReading = (float)PreConditionEnum.AdbEnabled;
                    }
                    else
                    {
                        parametricdata.ResultReading = (float)PreConditionEnum.AdbDisabled;
                    }
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.CRASHCOMMANDFAILED;
                string logmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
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
            return ErrorCode;
        }

        /// <summary>
        /// Written only by the base Execute and read by the subclass after base.Execute returns. It
        /// is per instance, so each run sees only its own query.
        /// </summary>
        public AdbStateQueryResponse AdBState { get; set; }
    }

    [TestAttribute(Code = "QEADBP", Name = "QUERY_ENABLE_ADB_STATE_P2K", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "queries and enables adb one device at time")]
    public class SingularQueryEnableAdbStateP2K : QueryAdbStateP2K
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// This private static object is distinct from the base class's lock. The base query
        /// releases its lock before this one is taken. This one guards only the enable and
        /// reconnect sequence, one instance of this class at a time.
        /// </summary>
        private static readonly object _adblock = new object();
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            AdbEnabled = 4,
            AdbDisabled = 5,
            AdbUnknown = 6
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string myMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, myMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int ErrorCode = (int)CfcNexTestErrorCodes.CRASHCOMMANDFAILED;
            Dictionary<string, string> killAdbServerSettings = new Dictionary<string, string>();
            // The same settings are passed to both Connect calls below.
            killAdbServerSettings.Add("KillServerIfOffline", "yes"); // kill adb server if no adb device
            EnableAdbUsingRestartP2K enableadb_restart = null;
            WaitForDeviceRemoval waitfordeviceremoval = null;
            try
            {
                ErrorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata); // QueryAdbState
                // Any query failure, including an unknown state, returns here before this class's
                // lock is taken.
                if (ErrorCode != (int)CfcNexTestErrorCodes.TESTPASSED)
                    return ErrorCode;

                lock (_adblock)
                {
                    // Only a disabled state triggers the restart; an enabled handset skips
                    // straight to the interface waits below.
                    if(AdBState == AdbStateQueryResponse.ADBIsDisabled)
                    {
                        UpdateTestProgress?.Invoke(portNumber, "enabling adb for device");
                        // With cnt starting at 1 the loop body runs once: after it, --cnt gives 0
                        // and 0 > 0 ends the loop. A start of 3 would allow three restart attempts
                        // while removal keeps timing out.
                        int cnt = 1;
                        enableadb_restart = new EnableAdbUsingRestartP2K(); enableadb_restart.UpdateFrom(this);
                        waitfordeviceremoval = new WaitForDeviceRemoval(); waitfordeviceremoval.UpdateFrom(this); waitfordeviceremoval.RemovalTimeoutInMilliSeconds = 60000;
                        WaitForNetworkInterfaceArrival waitfornetworkinterfacearrrival = new WaitForNetworkInterfaceArrival(); waitfornetworkinterfacearrrival.UpdateFrom(this); waitfornetworkinterfacearrrival.ArrivalTimeoutInMilliSeconds = 60000;
                        do
                        {
                            // A restart failure returns at once, without another attempt.
                            ErrorCode = enableadb_restart.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                            if (ErrorCode != (int)CfcNexTestErrorCodes.TESTPASSED)
                            {
                                Logger.LogMessage(LogGroup, myMethodName, string.Format("enableadbrestart test failed, {0}", ErrorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                                return ErrorCode;
                            }

                            ErrorCode = waitfordeviceremoval.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                            // A successful removal leaves the loop, and a failed one falls through
                            // to the check after the loop.
                            if (ErrorCode == (int)CfcNexTestErrorCodes.TESTPASSED)
                                break;
                        }
                        while (--cnt > 0);

                        if (ErrorCode != (int)CfcNexTestErrorCodes.TESTPASSED)
                        {
                            Logger.LogMessage(LogGroup, myMethodName, string.Format("waitforremoval test failed, {0}", ErrorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            return ErrorCode;
                        }
                    }


                    // Waits up to 300 s for the adb interface, on both the already-enabled and the
                    // just-restarted path.
                    WaitForAdbInterfaceArrival waitforadb = new WaitForAdbInterfaceArrival(); waitforadb.UpdateFrom(this); waitforadb.ArrivalTimeoutInMilliSeconds = 300000;
                    ErrorCode = waitforadb.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (ErrorCode != (int)CfcNexTestErrorCodes.TESTPASSED)
                    {
                        Logger.LogMessage(LogGroup, myMethodName, string.Format("waitforadb test failed, {0}", ErrorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return ErrorCode;
                    }

                    UpdateTestProgress?.Invoke(portNumber, "waiting for device arrival");
                    // Waits up to 120 s for every interface of the handset to be present.
                    WaitForAllInterfaceArrival waitforall = new WaitForAllInterfaceArrival(); waitforall.UpdateFrom(this); waitforall.ArrivalTimeoutInMilliSeconds = 120000;
                    ErrorCode = waitforall.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (ErrorCode != (int)CfcNexTestErrorCodes.TESTPASSED)
                    {
                        // Even when the wait fails, one adb connect is tried with
                        // KillServerIfOffline. Its result is ignored and the wait's error code is
                        // returned.
                        testcommandclass.MyManager.Connect(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, killAdbServerSettings);
                        Logger.LogMessage(LogGroup, myMethodName, string.Format("waitfordevice test failed, {0}", ErrorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return ErrorCode;
                    }
                    Logger.LogMessage(LogGroup, myMethodName, string.Format("going to sleep for 60 seconds"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    UpdateTestProgress?.Invoke(portNumber, "delay 60 seconds");
                    // The sleep happens while _adblock is held, so any other thread running this
                    // subclass waits at least this minute.
                    Thread.Sleep(60 * 1000);

                    UpdateTestProgress?.Invoke(portNumber, "connecting to adb device");
                    // When the connect succeeds, ErrorCode still holds the passing result of the
                    // all-interface wait, and that is what is returned.
                    if (!testcommandclass.MyManager.Connect(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, killAdbServerSettings))
                    {
                        ErrorCode = (int)CfcNexTestErrorCodes.ADBCONNECTIONFAILED;
                        Logger.LogMessage(LogGroup, myMethodName, string.Format("adb connection failed, {0}", ErrorCode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return ErrorCode;
                    }
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command-layer exceptions map to CRASHCOMMANDFAILED, and the lock is released as
                // the exception leaves it.
                ErrorCode = (int)CfcNexTestErrorCodes.CRASHCOMMANDFAILED;
                string logmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, myMethodName, "Exception raised ", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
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
