/*
 * Dumps the phone's logcat buffer with adb logcat -d and saves the captured text to a timestamped
 * file under c:\prod\log. The adb child process runs under _adbserverlock, and its standard output
 * is collected line by line into commandOutput. The finally block writes whatever was captured,
 * even when adb fails or an exception occurs, then empties the buffer so that the next call on the
 * instance starts clean. The serial is read from CurrentPhoneIdentifiers.UsbSerialNumber with no
 * fallback, so it must already be set.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "ADBLCT", Name = "ADB_LOGCAT", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "adb logcat")]
    public class AdbLogcat : BaseTest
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
        /// Filled by the output event handler and cleared in the finally block of Execute.
        /// </summary>
        private String commandOutput = String.Empty;

        private void ProcessOutputHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            // Collect the adb command output.
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                // Add the text to the collected output.
                commandOutput += outLine.Data + Environment.NewLine;
            }
        }

        /// <summary>
        /// Set at the start of each Execute and read by the finally block when the output is saved.
        /// </summary>
        private String filename = String.Empty;
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String methodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int RetCode = (int)CfcNexTestErrorCodes.IdleReturnCode;

            // Example: track id T1 gives c:\prod\log\T1_logcat_ followed by a 14-digit stamp from
            // year to second and .txt; two runs within the same second share a name, and the later
            // write replaces the earlier file.
            filename = String.Format(@"c:\prod\log\{0}_logcat_{1}.txt", CurrentPhoneIdentifiers.PhoneTrackId, DateTime.Now.ToString("yyyyMMddHHmmss"));
            // With -d, logcat prints the current buffer and exits instead of streaming, which lets
            // the 10-second wait below complete.
            String args = String.Format("-s {0} {1} {2}", CurrentPhoneIdentifiers.UsbSerialNumber, "logcat", "-d");

            Process myproc = null;
            try
            {
                // This lock keeps the run from overlapping any other adb invocation that takes the
                // same lock, such as AdbCommand.
                lock(_adbserverlock)
                {
                    myproc = new Process();
                    myproc.StartInfo.FileName = SetProductAttributes.AdbExePath;
                    myproc.StartInfo.UseShellExecute = false;
                    myproc.StartInfo.CreateNoWindow = true;
                    myproc.StartInfo.RedirectStandardOutput = true;
                    myproc.OutputDataReceived += new DataReceivedEventHandler(ProcessOutputHandler);
                    myproc.StartInfo.Arguments = args;
                    Logger.LogMessage(LogGroup, methodName, String.Format("Executing adb command: adb {0}", args), TraceEventType.Information, AddTimeToLogMessage);
                    myproc.Start();
                    myproc.BeginOutputReadLine();
                    // Wait for the process to exit for 10 seconds before exiting.
                    if (myproc.WaitForExit(10000))
                    {
                        // The parameterless wait also lets the asynchronous output handler finish.
                        myproc.WaitForExit();
                    }
                    // If adb has not exited after 10 seconds, ExitCode throws, and the catch
                    // reports AdbLogcatUnexpectedException.
                    int myreturncode = myproc.ExitCode;
                    if (myreturncode != (uint)CfcNexTestErrorCodes.ReturnNoError)
                    {
                        Logger.LogMessage(LogGroup, methodName, String.Format("adb logcat failed with error code {0}", myreturncode), TraceEventType.Error, AddTimeToLogMessage);
                        // A nonzero adb exit code maps to AdbFlashFailedToRunShellCommand.
                        RetCode = (int)CfcNexTestErrorCodes.AdbFlashFailedToRunShellCommand;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                        return RetCode;
                    }
                }
            }
            catch (Exception E)
            {
                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exmessage = String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbLogcatUnexpectedException;
            }
            finally
            {
                // Runs on every path, so partial output from a failed run is still saved; an empty
                // capture writes no file.
                if (commandOutput.Length > 0)
                {
                    File.WriteAllText(filename, commandOutput);

                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                // Cleared here rather than at the start of Execute, so a later run on this
                // instance never appends to old text.
                commandOutput = String.Empty;
            }

            return RetCode;
        }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }
    }
}
