/*
 * Waits for a device on the given port to enumerate by handing ArrivalTimeoutInMilliSeconds to
 * WaitForDeviceArrival.Execute, then turns the outcome into a test error code. A non-success
 * return or a TestCommandException becomes WaitForArrivalFailed. Any other exception becomes
 * UnhandledExceptionError. Exception messages are copied into parametricdata.ErrorMessage, and all
 * log entries use a static group name taken from the class itself.
 */
using System;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;

namespace CfcNexTest.Tests
{
    [Test(Code = "WFDARR",
        Name = "WAIT_FOR_ANY_INTERFACE_ARRIVAL",
        Group = "ENUMERATION", CqaGroup="Power Up",
        Description = "Wait for to device to enumerate")]

    public class WaitForAnyInterfaceArrival : BaseTest
    {
        /// <summary>
        /// This runs inside the type initializer, so GetCurrentMethod's DeclaringType is
        /// WaitForAnyInterfaceArrival, and the log group is that class name.
        /// </summary>
        static readonly string loggroup = 
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        [PreCondition]
        public enum PreConditionEnum
            {
            TestPassed = 0,
            TestSkipped = 3,
            UnitDrawingCurrentInHighMode = 4,
            UnitDrawingCurrentInLowMode = 5,
            UnitNotDrawingAnyCurrent = 6,
        };

       
        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// The timeout is passed through unchanged, so the default of 120000 allows two minutes for
        /// arrival.
        /// </summary>
        [TestParameter(DefaultValue = "120000", Description = "time to wait for device arrival in milliseconds")]
        public int ArrivalTimeoutInMilliSeconds { get; set; }

        public override int Execute(string testname, int portNumber, 
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.UnknownError;

            try
            {
                var WaitForDeviceArrival = new WaitForDeviceArrival();
                result = WaitForDeviceArrival.Execute(portNumber, ArrivalTimeoutInMilliSeconds);
                if (result != (int)eTestErrorCode.NO_FAILURE)
                {
                    result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                    // By this point result has already been replaced, so the logged "return value"
                    // is WaitForArrivalFailed, not the raw code from WaitForDeviceArrival.
                    Logger.LogMessage(LogGroup, methodname, string.Format("wait for device arrival failed, return value {0}", result), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("wait for arrival success"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }
            }
            catch (TestCommandException tex)
            {
                // This catch must come before the general Exception catch, because C# rejects a
                // more specific catch placed after one that already covers it. Command failures
                // are reported as arrival failures, not as unhandled errors.
                parametricdata.ErrorMessage = tex.Message;
                result = (int)CfcNexTestErrorCodes.WaitForArrivalFailed;
                Logger.LogMessage(LogGroup, methodname, string.Format("wait for any interface arrival failed, TestCommandException raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("TestCommandException Message {0}, Stack Trace {1}", tex.Message, tex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("wait for any interface arrival failed, Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // ErrorMessage is set only on the exception paths. A plain non-success return
                // leaves it as it was.
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // The exit entry is logged on every path, including both catch blocks.
                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }
    }
}
