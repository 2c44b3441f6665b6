/*
 * Runs an adb command line, given by the adbCommand test parameter, against the current phone by
 * launching the adb executable as a child process and collecting its standard output. The device
 * serial comes from CurrentPhoneIdentifiers.UsbSerialNumber. When that is empty, the serial comes
 * from the unit data TRACK_ID field and is stored back so that later adb-based tests find it. The
 * process runs under _adbserverlock. A nonzero adb exit code or any exception becomes a failure
 * code, with ResultReading set to AdbCommandFailedWithError.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ADBCMD", Name = "ADB_COMMAND", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "adb command")]
    public class AdbCommand : BaseTest
    {
        private String loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// The value is appended verbatim after the serial, so it may carry several adb arguments;
        /// an empty value sends only -s and the serial.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "adb command to send")]
        public String adbCommand { get; set; }

        /// <summary>
        /// Public and still filled after Execute returns, so a caller can read the captured output;
        /// it is cleared only at the start of the next run.
        /// </summary>
        public String commandOutput = String.Empty;

        /// <summary>
        /// Raised on a background thread for each output line; the final callback carries null Data
        /// at end of stream, and the empty check drops it along with blank lines.
        /// </summary>
        private void ProcessOutputHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                commandOutput += outLine.Data + Environment.NewLine;
            }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int RetCode = (int)CfcNexTestErrorCodes.IdleReturnCode;

            string args = string.Empty;
            string user_serialno = string.Empty;

            // When a serial is already known, the TRACK_ID lookup is skipped entirely.
            if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.UsbSerialNumber))
            {
                // The helper's return code is passed straight back when it reports a problem, such
                // as the TRACK_ID field being missing.
                RetCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out user_serialno);

                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    parametricdata.ResultReading = (int)CfcNexTestErrorCodes.AdbCommandFailedWithError;
                    return RetCode;
                }

                // A TRACK_ID that is present but empty is a separate failure,
                // AdbCommandFailedUnknownSerialNumber.
                if (string.IsNullOrEmpty(user_serialno))
                {
                    parametricdata.ResultReading = (int)CfcNexTestErrorCodes.AdbCommandFailedWithError;
                    RetCode = (int)CfcNexTestErrorCodes.AdbCommandFailedUnknownSerialNumber;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                    return RetCode;
                }

                // Cached so that later tests target the same device; AdbLogcat, for example, reads
                // UsbSerialNumber with no fallback of its own.
                CurrentPhoneIdentifiers.UsbSerialNumber = user_serialno;

                // Example: serial X1 and adbCommand "shell getprop" give the arguments "-s X1
                // shell getprop".
                args = String.Format("-s {0} {1}", user_serialno, adbCommand);
            }
            else
            {
                args = String.Format("-s {0} {1}", CurrentPhoneIdentifiers.UsbSerialNumber, adbCommand);
            }

            Process myproc = null;
            commandOutput = String.Empty;

            try
            {
                // Only one adb process runs at a time among code that takes this lock; a return
                // from inside the block releases it.
                lock (_adbserverlock)
                {
                    myproc = new Process();
                    myproc.StartInfo.FileName = SetProductAttributes.AdbExePath;
                    // UseShellExecute must be false for standard output redirection to be allowed.
                    myproc.StartInfo.UseShellExecute = false;
                    myproc.StartInfo.CreateNoWindow = true;
                    myproc.StartInfo.RedirectStandardOutput = true;
                    myproc.OutputDataReceived += new DataReceivedEventHandler(ProcessOutputHandler);
                    myproc.StartInfo.Arguments = args;
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Executing adb command: adb {0}", args), TraceEventType.Information, AddTimeToLogMessage);
                    myproc.Start();
                    // Asynchronous reading has to start after Start; otherwise the redirected pipe
                    // is never drained and a command with a lot of output could block.
                    myproc.BeginOutputReadLine();
                    // Wait for the process to exit for 10 seconds before exiting.
                    if (myproc.WaitForExit(10000))
                    {
                        // Let the asynchronous output reads finish once the process has exited.
                        myproc.WaitForExit();
                    }
                    // If adb is still running after the 10-second wait, ExitCode throws
                    // InvalidOperationException, and the catch below reports
                    // AdbCommandUnexpectedException.
                    int myreturncode = myproc.ExitCode;
                    if (myreturncode != (uint)CfcNexTestErrorCodes.ReturnNoError)
                    {
                        // Every failure path in this method sets ResultReading to
                        // AdbCommandFailedWithError, while the return code tells which failure it
                        // was.
                        parametricdata.ResultReading = (int)CfcNexTestErrorCodes.AdbCommandFailedWithError;
                        Logger.LogMessage(LogGroup, MethodName, String.Format("adb command failed with error code {0}", myreturncode), TraceEventType.Error, AddTimeToLogMessage);
                        RetCode = (int)CfcNexTestErrorCodes.AdbCommandFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                        return RetCode;
                    }

                    parametricdata.ResultReading = (int)CfcNexTestErrorCodes.ReturnNoError;
                }
            }
            catch (Exception E)
            {
                // Every exception ends here, including a start failure when no executable exists
                // at AdbExePath.
                parametricdata.ResultReading = (int)CfcNexTestErrorCodes.AdbCommandFailedWithError;
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exmessage = String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbCommandUnexpectedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return RetCode;
        }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestCanceled = 1, TestSkipped = 3 }
    }
}
