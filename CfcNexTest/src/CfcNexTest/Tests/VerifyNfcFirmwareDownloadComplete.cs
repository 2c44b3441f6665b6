/*
 * Polls the device for the NFC firmware download status by repeatedly executing command 0106 with
 * data 05. A response of "00" passes with 0, and "01" fails with NFCFirmwareDownloadFail. Any
 * other response is retried every 7.5 s until MaximumTimeToLoopForDownloadCompletion milliseconds
 * have elapsed. A failing command execution, the timeout and TestCommandException all report
 * NFCFirmwareDownloadFail; only other exceptions give UnhandledExceptionError.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VNFCDC",
        Name = "VERIFY_NFC_FIRMWARE_DOWNLOAD",
        Group = "VERSION",
        CqaGroup = "Cfc Verification",
        Description = "verifies nfc firmware is downloaded"
        )]
    public class VerifyNfcFirmwareDownloadComplete : BaseTest
    {
        #region Enums

        [PreCondition()]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        #endregion

        #region Local Members

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Milliseconds, checked only after each poll and its 7500 ms sleep, so the real wait can
        /// exceed it. With 60000, polls fall near 0, 7.5, …, 52.5 s: about eight polls, fewer if
        /// commands are slow.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "time to wait for download completion")]
        public int MaximumTimeToLoopForDownloadCompletion { get; set; }
       
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string executeMethod = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, executeMethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retVal;
            // Built once below and executed again on every pass, so each iteration sends the same
            // 0106 request.
            testcommandclass command = new testcommandclass();

            try
            {
                //nfcl and validation support command check the status
                /*
                *example
                *real response processed by the response sorting engine would look like
                *00             #means that the nfc firmware downloaded fine - leads to pass
                *or
                *01             #means that the nfc firmware failed to download - leads to failure
                */
                command.Build("0106", "05");
                Stopwatch timer = Stopwatch.StartNew();
                do
                {
                    retVal = command.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,WriteTimeOutInMilliseconds,ReadTimeOutInMilliseconds);
                    if (retVal == 0)
                    {
                        // Exact, case-sensitive string match on the whole response data. Any other
                        // response, including an empty one, keeps the loop going.
                        if (command.TestCommandDataStringHex.Equals("00"))
                        {
                            return retVal;
                        }
                        else if (command.TestCommandDataStringHex.Equals("01"))
                        {
                            Logger.LogMessage(LogGroup, executeMethod, string.Format("nfc firmware download failed with return data {0}",
                                command.TestCommandDataStringHex), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                            retVal = (int)CfcNexTestErrorCodes.NFCFirmwareDownloadFail;
                            // ErrorMessage carries the enum member name of the failure code, not
                            // the raw response.
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                            return retVal;
                         }
                    }
                    // The sleep also runs after a failed command, so a nonzero retVal still costs
                    // 7.5 s before the loop condition ends the loop.
                    Thread.Sleep(7500);
                }
                while (timer.ElapsedMilliseconds < MaximumTimeToLoopForDownloadCompletion && retVal == 0);                

                // Reaching here with a nonzero retVal means the command itself failed. Its code is
                // logged and then replaced by NFCFirmwareDownloadFail.
                if (retVal != 0)
                {
                    Logger.LogMessage(LogGroup, executeMethod, string.Format("nfc firmware download with test command return code {0}",
                        retVal), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.NFCFirmwareDownloadFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                    return retVal;
                }
                else
                {
                    // Timeout path. The last response is logged and put into ErrorMessage, and
                    // retVal reaches the final return after the finally block logs the exit.
                    Logger.LogMessage(LogGroup, executeMethod, string.Format("nfc firmware download timeout exceeded, test command response is {0}",
                        command.GetTestCommandDataStringHex()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.NFCFirmwareDownloadFail;
                    parametricdata.ErrorMessage = string.Format("command returned response {0}", command.GetTestCommandDataStringHex());
                }
             }
            catch (TestCommandException tcEx)
            {
                parametricdata.ErrorMessage = tcEx.Message;
                // Command exceptions count as a download failure, not as an unhandled exception.
                retVal = (int)CfcNexTestErrorCodes.NFCFirmwareDownloadFail;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcEx.ErrorCode, tcEx.Message, tcEx.StackTrace);
                Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, executeMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, executeMethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, executeMethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retVal;
        }
    }
}
