/*
 * Polls the device with one status command over the network test-command interface until a reply
 * matches a known marker or a time limit passes. The command is built once and executed again
 * every second. Each reply's hex data is searched for three marker sequences: two count as
 * success, one as failure, and anything else as invalid data. Any non-zero result keeps the loop
 * polling until EmmcUpgradeTimeoutInMilliSeconds elapses, and every code still left at that point
 * is reported as EMMCFirmwareUpgradeFailed.
 */
using PnPDeviceManagement;
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "EMMCFUST", Name = "EMMC_FIRMWARE_UPGRADE_STATUS", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "waits for device to complete full power up sequence")]
    public class EMMCFirmwareUpgradeStatus : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string LogGroup
        {
            get { return loggroup; }
        }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Static, so a value set through any instance applies to all instances. With the default
        /// of 20000 and a one-second sleep per pass, the loop makes about twenty polls plus the
        /// time each command takes.
        /// </summary>
        [TestParameter(DefaultValue = "20000", Description = "time to wait for device to perform firmware upgrade on in milliseconds")]
        public static long EmmcUpgradeTimeoutInMilliSeconds
        {
            get;
            set;
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retvalue = 0;
            testcommandsharp.testcommandclass tcEmmcStatus = new testcommandsharp.testcommandclass();

            try
            {
                // Built once, outside the loop, and every pass executes the same request again.
                tcEmmcStatus.Build("0102", "007379732E656D6D632E6666755F73746174757300");

                // The do-while polls once before it checks the clock, so even a timeout of 0 gives
                // one attempt.
                Stopwatch sw = Stopwatch.StartNew();

                do
                {
                    // A non-zero Execute result skips the marker checks and leaves ResultReading
                    // untouched, and the loop simply polls again.
                    retvalue = tcEmmcStatus.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    Logger.LogMessage(LogGroup, methodName, $"EMMC upgrade command status {retvalue} and value {tcEmmcStatus.TestCommandDataStringHex.ToString()}", TraceEventType.Information, AddTimeToLogMessage);

                    if (retvalue == 0)
                    {
                        // Both success markers keep retvalue at 0, which ends the loop. The
                        // failure marker and unrecognised data write non-zero codes into retvalue
                        // and ResultReading but keep the loop polling, so a later success reply
                        // can still finish with 0.
                        if (tcEmmcStatus.TestCommandDataStringHex.Contains("636F6D706C65746564")) { parametricdata.ResultReading = retvalue; }
                        else if (tcEmmcStatus.TestCommandDataStringHex.Contains("756E6E6563657373617279")) { parametricdata.ResultReading = retvalue; }
                        else if (tcEmmcStatus.TestCommandDataStringHex.Contains("6661696C6564")) {
                            retvalue = (int)CfcNexTestErrorCodes.EMMCFirmwareUpgradeFailed;
                            parametricdata.ResultReading = retvalue; 
                        }
                        else {
                            retvalue = (int)CfcNexTestErrorCodes.DataIsNotValid;
                            parametricdata.ResultReading = retvalue;
                        }
                    }
                    System.Threading.Thread.Sleep(1000);
                } while ((sw.ElapsedMilliseconds < EmmcUpgradeTimeoutInMilliSeconds) && retvalue != 0);

                // Any code left at timeout, whether a transport error, the failure marker or
                // invalid data, becomes EMMCFirmwareUpgradeFailed. Returning here still runs the
                // finally log.
                if (retvalue != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, $"EMMC upgrade failed with test command return code {retvalue}", TraceEventType.Error, AddTimeToLogMessage);
                    retvalue = (int)CfcNexTestErrorCodes.EMMCFirmwareUpgradeFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retvalue);
                    return retvalue;
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command exceptions map to the same upgrade-failed code rather than
                // UnknownErrorCode.
                retvalue = (int)CfcNexTestErrorCodes.EMMCFirmwareUpgradeFailed;

                string exceptionMessage = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, $"Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                retvalue = (int)CfcNexTestErrorCodes.UnknownErrorCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retvalue;
        }
    }
}
