/*
 * Polls the port's connection check until the device reports interfaces, rather than checking
 * once. Each attempt builds a fresh command, keeps its result code and interface count, then
 * sleeps; the loop goes on only while the command succeeds with zero interfaces and attempts
 * remain. After the loop those two values alone decide between success and the not-connected code.
 * Exceptions end polling at once and map to the test-command or generic failure code, with their
 * message copied into the reading.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Polling variant: repeats the connection check until interfaces appear, the command fails or
    /// the retry limit is reached.
    /// </summary>
    [Test(Code = "ISDVCL", Name = "IS_DEVICE_CONNECTED_LONG", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Check if device is connected to usb port")]
    public class IsDeviceConnectedLong : BaseTest
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Because the loop is a do-while, a value of 0 or less still gives exactly one attempt:
        /// nRetryCount becomes 1 and the limit test fails.
        /// </summary>
        [TestParameter(Description = "test counts to connect to TI Blank Interface", DefaultValue = "20")]
        public int nMaxConnectionStatusCounter { get; set; }

        /// <summary>
        /// Milliseconds handed to Thread.Sleep after each attempt.
        /// </summary>
        [TestParameter(Description = "test counts to connect to TI Blank Interface", DefaultValue = "10000")]
        public int nSleepTime { get; set; }

        /// <summary>
        /// Holds the interface count from the last attempt only, and stays readable after Execute
        /// returns.
        /// </summary>
        public int InterfaceCount { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string me = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, me, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retVal = 0;
            int nRetryCount = 0;

            try
            {
                // Reset so that an exception on the first attempt leaves 0 rather than a count
                // from an earlier run.
                this.InterfaceCount = 0;

                do
                {
                    global::testcommandsharp.IsDeviceConnected tc = new global::testcommandsharp.IsDeviceConnected();
                    // A nonzero result stops the loop after this attempt's sleep with no further
                    // tries; for example, with the defaults, a device showing interfaces on the
                    // third try passes after three attempts and about 30 seconds.
                    retVal = tc.Execute(portNumber);
                    this.InterfaceCount = tc.InterfaceCount;

                    nRetryCount++;
                    // Sleeps after every attempt, including the last, so with the defaults of 20
                    // tries at 10000 ms a device that never shows interfaces takes about 200
                    // seconds before failing.
                    Thread.Sleep(nSleepTime);
                } while ((retVal == 0) && ((InterfaceCount == 0) && (nRetryCount < nMaxConnectionStatusCounter)));

                // A device that answers but still shows zero interfaces after the last try is
                // treated as not connected.
                if (retVal != 0 || this.InterfaceCount == 0)
                {
                    // Replaces the command's own nonzero value, so only this single code reaches
                    // the caller.
                    retVal = (int)CfcNexTestErrorCodes.NoDeviceIsConnected;
                    Logger.LogMessage(LogGroup, me, string.Format("no device is connected, return value {0}", retVal), TraceEventType.Error, AddTimeToLogMessage);
                }
                else
                    Logger.LogMessage(LogGroup, me, "isdeviceconnected success", TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Raised inside the loop, this skips any remaining attempts and sleeps.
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
            // Zero only when the last attempt returned 0 and reported at least one interface.
            return (retVal);
        }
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
