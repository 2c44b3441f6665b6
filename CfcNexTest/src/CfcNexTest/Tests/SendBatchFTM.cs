/*
 * Sends a batch of FTM commands read from a file named in the download set. Execute looks up the
 * FILE_PATH and FILE_NAME values for DownloadSetTag under the CATEGORY column and joins them. It
 * then copies the file locally with CopyFileHelper and checks that the copy exists. Each nonblank
 * line goes to one reused SendRawFTMCommand as command[,response], and the first failing command
 * ends the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "SBFTMC", Name = "SEND_BATCH_FTM", Group = "MODEM", CqaGroup = "Power Up",
        Description = "sends a series of ftm commands from a file")]
    public class SendBatchFTM : BaseTest
    {
        /// <summary>
        /// This runs in the field initializer, so the current method is the constructor and
        /// DeclaringType.Name gives the class name used as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Selects the download set entry whose FILE_PATH and FILE_NAME give the command file.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Download Set tag for additional file to flash")]
        public string DownloadSetTag { get; set; }

        /// <summary>
        /// TestSkipped is 3, the same value the other precondition enums here use.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = TestPassed + 3
        }

        private int PortNumber { get; set; }
        /// <summary>
        /// copy file to ui delegate
        /// </summary>
        /// <param name="message"></param>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // Forwards copy progress to the UI tagged with PortNumber; the null-conditional call
            // does nothing when no listener is attached.
            UpdateTestProgress?.Invoke(PortNumber, message);
        }

        /// <summary>
        /// Returns SUCCESS or a CfcNexTestErrorCodes value. Any exception is logged and reported as
        /// UNKNOWN_EXCEPTION, and the exit message is logged on every path.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = SUCCESS;
            SendRawFTMCommand sendRawFTMCommand = new SendRawFTMCommand();
            try
            {
                if (DownloadSetTag.Length <= 0)
                {
                    status = (int) CfcNexTestErrorCodes.DownloadSetTagFieldMissing;
                }

                //get the ftm command file to run
                string commandFileName = string.Empty;
                string commandFilePath = string.Empty;

                //get file path from downloadset
                status = (int) CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY",
                    DownloadSetTag, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, ref parametricdata,
                    out commandFilePath);
                // On failure the path lookup's status is returned unchanged, before the name is
                // looked up.
                if (status != SUCCESS)
                {
                    return status;
                }

                //get file name from downloadset
                status = (int) CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY",
                    DownloadSetTag, "FILE_NAME", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, ref parametricdata,
                    out commandFileName);
                // A failed name lookup likewise returns its own status, and nothing is copied.
                if (status != SUCCESS)
                {
                    return status;
                }

                //is there a file path else use file name
                if (!string.IsNullOrEmpty(commandFilePath))
                {
                    // With a path the name becomes path\name, e.g. cmds and batch.txt give
                    // cmds\batch.txt; with an empty path the bare name goes to the copy.
                    commandFileName = commandFilePath + "\\" + commandFileName;
                }

                //copy files
                string copiedFilePath = string.Empty;
                string copiedFileInfo = string.Empty;
                // A failed copy and a copy whose result is not on disk are reported alike, with
                // INPUT_FLASH_FILE_MISSING and the copied path in the message.
                if (!CopyFileHelper.CopyFileFrom(commandFileName, Logger, DisplyMessageFromCopyFileHelper,
                    out copiedFilePath, out copiedFileInfo))
                {
                    status = (int) CfcNexTestErrorCodes.INPUT_FLASH_FILE_MISSING;
                    var message = $"Flash file {copiedFilePath} does not exist";
                    Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return status;
                }
                else
                {
                    if (!System.IO.File.Exists(copiedFilePath))
                    {
                        status = (int) CfcNexTestErrorCodes.INPUT_FLASH_FILE_MISSING;
                        var message = $"Flash file {copiedFilePath} does not exist";
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return status;
                    }
                }

                // read the contents of the file in a string array, split it and send the commands
                var commandsInFile = System.IO.File.ReadAllLines(copiedFilePath);
                if (commandsInFile == null)
                {
                    Logger.LogMessage(LogGroup, methodName, $"SubsidyNvm file {copiedFilePath} is empty",
                        TraceEventType.Error,
                        AddTimeToLogMessage);
                    status = (int) CfcNexTestErrorCodes.FTM_COMMAND_FILE_EMPTY;
                    return status;
                }
                else
                {
                    // Blank lines are skipped and every other line is split on commas. "cmd,resp"
                    // sends cmd and expects resp, "cmd" alone expects nothing, and fields after
                    // the second are ignored.
                    foreach (string ftmCommand in commandsInFile)
                    {
                        if (!string.IsNullOrEmpty(ftmCommand))
                        {
                            var commandDetails = ftmCommand.Split(new[] { ',' });
                            sendRawFTMCommand.RawFTMCommand = commandDetails[0];
                            sendRawFTMCommand.RawFTMResponse = commandDetails.Length >= 2 &&
                                                               !string.IsNullOrEmpty(commandDetails[1])
                                ? commandDetails[1]
                                : string.Empty;
                            // The same instance is reused, with its command and response set
                            // afresh for each line.
                            status = sendRawFTMCommand.Execute(testname, portNumber, testcommandsharp,
                                ref parametricdata);
                            // Stops at the first failing command, so earlier lines have already
                            // been sent. The raw code is logged and then replaced by
                            // FTMCOMMANDFILE_AND_EXECUTION_FAIL.
                            if (status != SUCCESS)
                            {
                                Logger.LogMessage(LogGroup, methodName,
                                    $"ftm command returned fail code {status}",
                                    TraceEventType.Error, AddTimeToLogMessage);
                                status = (int) CfcNexTestErrorCodes.FTMCOMMANDFILE_AND_EXECUTION_FAIL;
                                parametricdata.ErrorMessage = CfcNexTestErrorCodes.FTMCOMMANDFILE_AND_EXECUTION_FAIL.ToString();
                                return status;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the lookups, the copy, reading the file or sending a command all
                // end here as UNKNOWN_EXCEPTION.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error,
                    AddTimeToLogMessage);
                var message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = (int) CfcNexTestErrorCodes.UNKNOWN_EXCEPTION;
            }
            finally
            {
                // Logs the exit on every path, early returns included.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
