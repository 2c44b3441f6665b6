/*
 * Polls the device over the network interface until it reports that its full power-up sequence has
 * finished, or until a configurable timeout passes. Execute builds one test command and sends it
 * repeatedly, pausing 7.5 s between attempts. It stops at the first of three outcomes: a "01"
 * response (pass), a non-success return code (fail), or the elapsed time reaching
 * FullPowerOnTimeoutInMilliSeconds (fail). Every outcome writes ResultReading, and every failure
 * also writes ErrorMessage into the caller's parametric data.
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
    /* FUPWON */
    [Test(Code = "FUPWON", Name = "FULL_POWER_ON_CHECK_P2K", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "waits for device to complete full power up sequence")]
    public class FullPowerOnCheckP2K : BaseTest
    {
        /// <summary>
        /// The initializer runs in this class's constructor, so DeclaringType resolves to
        /// FullPowerOnCheckP2K.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestFailed = 1, TestSkipped = 3 }

        /// <summary>
        /// With the default of 200000 ms and the 7500 ms pause, the check after poll k sees about k
        /// × 7.5 s. That first reaches 200 s at k = 27 (202.5 s), so about 27 polls are sent,
        /// ignoring the time each command takes.
        /// </summary>
        [TestParameter(DefaultValue = "200000", Description = "time to wait for device to perform full power on in milliseconds")]
        public long FullPowerOnTimeoutInMilliSeconds { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Preset to UnknownError, but the first loop pass overwrites it with the command's
            // return code before any check reads it.
            int result = (int)CfcNexTestErrorCodes.UnknownError;
            // Commands are built and sent on this local instance, so its response string is what
            // the checks below read.
            testcommandclass testcommandsharp_temp = new testcommandclass();

            try
            {
                testcommandsharp_temp.Build("009A", "00");
                // Started after Build, so the timeout covers only the polling itself.
                var stopwatch = Stopwatch.StartNew();

                do
                {
                    // Each attempt uses the base class write and read timeouts. A failing return
                    // code here is not retried; the while condition ends the loop.
                    result = testcommandsharp_temp.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    // The response must equal "01" exactly; any other successful response, for
                    // example "00", keeps the loop polling.
                    if (result == (int)CfcNexTestErrorCodes.Success &&
                        testcommandsharp_temp.TestCommandDataStringHex.Equals("01")) // device has completed full power on test has passed
                    {
                        parametricdata.ResultReading = TESTRESULT_PASS;
                        return result;
                    }
                    // The sleep comes before the timeout check, so the final wait can carry the
                    // total past the timeout by up to 7.5 s.
                    System.Threading.Thread.Sleep(7500);
                } while ((stopwatch.ElapsedMilliseconds < FullPowerOnTimeoutInMilliSeconds) && result == (int)CfcNexTestErrorCodes.Success);

                // The loop ended either on a failing return code or on timeout; only the first
                // leaves result different from Success, and a timeout falls through to the branch
                // below.
                if (result != (int)CfcNexTestErrorCodes.Success)
                {
                    string message = string.Format("full power on check failed with test command return code {0}", result);
                    Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.ConnectAndPowerOn_DeviceNotReady_Failure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    parametricdata.ResultReading = TESTRESULT_FAIL;
                    return result;
                }

                // Reached when every response was successful but never "01" in time. The last
                // response is both logged and stored, so the device's final reply is recorded.
                string callbackmessage = string.Format("full power on check timeout exceeded, test command response is {0}", testcommandsharp_temp.GetTestCommandDataStringHex());
                Logger.LogMessage(LogGroup, functionname, callbackmessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                result = (int)CfcNexTestErrorCodes.ConnectAndPowerOn_DeviceNotReady_Failure;
                parametricdata.ErrorMessage = string.Format("command returned response {0}", testcommandsharp_temp.GetTestCommandDataStringHex());
                parametricdata.ResultReading = TESTRESULT_FAIL;
                return result;
            }
            catch (TestCommandException tex)
            {
                // Command-layer exceptions are reported with the same device-not-ready code as a
                // failed poll, not as UnknownError.
                parametricdata.ErrorMessage = tex.Message;
                result = (int)CfcNexTestErrorCodes.ConnectAndPowerOn_DeviceNotReady_Failure;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ResultReading = TESTRESULT_FAIL;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnknownError;
                parametricdata.ResultReading = TESTRESULT_FAIL;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Only the catch paths reach this return, because the try block returns on every path.
            return result;
        }
    }
}
