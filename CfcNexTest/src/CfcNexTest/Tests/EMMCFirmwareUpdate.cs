/*
 * Sends a query command to the device over its network test-command interface and, when the reply
 * flags a request, sends a second command to start the update. One testcommandclass instance is
 * built with the query payload and executed in a retry loop, with a one-second pause after each
 * attempt, until a reply parses or the retries in nMaxTestCounter run out. The third byte of a
 * parsed reply sets bUpgradeRequested, and only then is the same object rebuilt with the start
 * payload and executed once. The method returns 0 on success and an error code otherwise, filling
 * parametricdata.ErrorMessage on each failure path.
 */
using PnPDeviceManagement;
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "EMMFRMUP", Name = "EMMC_FIRMWARE_UPDATE", Group = "MSD", CqaGroup = "Firmware upgrade", Description = "Queries the unit to see if a firmware update is needed")]
    public class EMMCFirmwareUpdate : BaseTest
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
        /// Counts retries after the first attempt. With the loop condition counter++ &lt;
        /// nMaxTestCounter, the default of 5 allows up to 6 attempts, and 0 still allows one.
        /// </summary>
        [TestParameter(DefaultValue = "5", Description = "Max Test attempts")]
        public int nMaxTestCounter { get; set; }

        public EMMCFirmwareUpdate() : base() { }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retvalue = 0;
            // A fresh command object is used instead of the testcommandsharp parameter, and the
            // same instance is rebuilt later for the start command.
            testcommandsharp.testcommandclass tcUpdateStatus = new testcommandsharp.testcommandclass();

            try
            {
                int counter = 0;

                string CmdForEMMCFwUpdRequest = "007379732E656D6D632E6666755F6E656564656400";
                string CmdForEMMCFwUpdIsStarted = "010201157379732E656D6D632E6666755F73746172745F65663100";

                // Set only inside a successfully parsed reply, so the start command is never sent
                // if every attempt fails.
                bool bUpgradeRequested = false;

                do
                {
                    tcUpdateStatus.Build("0102", CmdForEMMCFwUpdRequest);
                    // A non-zero return from Execute is mapped to WriteReadPnpTestCommand, which
                    // leaves retvalue non-zero so the loop tries again.
                    retvalue = tcUpdateStatus.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (retvalue != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, $"Enable failed with test command return code {retvalue}", TraceEventType.Error, AddTimeToLogMessage);
                        retvalue = (int)CfcNexTestErrorCodes.WriteReadPnpTestCommand;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retvalue);
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, methodName, $"EMMC upgrade status return code {tcUpdateStatus.GetTestCommandDataStringHex().ToString()}", TraceEventType.Error, AddTimeToLogMessage);

                        // Characters 4 and 5 of the hex reply are its third byte: "30" means no
                        // update is needed and "31" requests one. A reply shorter than six hex
                        // characters makes Substring throw ArgumentOutOfRangeException. The
                        // general catch then returns UnknownErrorCode without further attempts.
                        if (tcUpdateStatus.GetTestCommandDataStringHex().Substring(4, 2).Equals("30"))
                        {
                            bUpgradeRequested = false;
                        }
                        else if (tcUpdateStatus.GetTestCommandDataStringHex().Substring(4, 2).Equals("31"))
                        {
                            bUpgradeRequested = true;
                        }
                        else
                        {
                            // Any other byte value marks the reply invalid, and the non-zero
                            // retvalue sends the loop round again.
                            retvalue = (int)CfcNexTestErrorCodes.DataIsNotValid;
                            Logger.LogMessage(LogGroup, methodName, $"Integrate number is not '00' from phone return code {retvalue}", TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retvalue);
                        }
                    }

                    // The pause runs after every attempt, including a successful one, before the
                    // break check, so even a first-try success costs one second.
                    System.Threading.Thread.Sleep(1000);
                    if (retvalue == 0) break;

                } while (counter++ < nMaxTestCounter);

                // True only when the last attempt succeeded, because an earlier success would
                // already have broken out of the loop. A failure of the start command overrides
                // retvalue, and its success leaves 0.
                if (bUpgradeRequested)
                {
                    tcUpdateStatus.Build("0102", CmdForEMMCFwUpdIsStarted);
                    retvalue = tcUpdateStatus.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (retvalue != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, $"Upgrade command failed with test command return code {retvalue}", TraceEventType.Error, AddTimeToLogMessage);
                        retvalue = (int)CfcNexTestErrorCodes.WriteReadPnpTestCommand;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retvalue);
                    }
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // A TestCommandException returns this fixed literal, which is not a
                // CfcNexTestErrorCodes member.
                retvalue = -7739930;

                string exceptionMessage = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, $"Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                // Any other exception, including a short reply failing in Substring, ends the
                // attempts at once.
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
