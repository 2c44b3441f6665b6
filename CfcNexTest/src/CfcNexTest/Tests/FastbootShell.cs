/*
 * Sends a caller-supplied fastboot command line to one device by starting fastboot.exe from the
 * current directory as a child process. The device is addressed by its track ID, taken first from
 * CurrentPhoneIdentifiers, then from the TRACK_ID unit data field, and last from a nested
 * FastBootQueryTrackId run whose result is cached back. The tool's output is collected line by
 * line through Redirected, with at most 60 seconds allowed before the process is killed.
 * Afterwards only the standard error text is logged.
 */
using CfcNexTest.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "FBSHELL", Name = "FASTBOOT_SHELL", Group = "FASTBOOT", CqaGroup = "reflash", Description = "Fastboot Shell Command")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]

    public class FastbootShell : Fastboot
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PhoneConstants.TEST_RAW_RESULT_PASSED,
            TestSkipped = PhoneConstants.TEST_RAW_RESULT_SKIPPED
        }

        /// <summary>
        /// The command is passed verbatim after the serial and may hold several arguments. For
        /// example, "getvar product" with track ID "ZX1" gives "-s ZX1 getvar product", while the
        /// empty default leaves only "-s ZX1".
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Fastboot Command")]
        public string FastbootCommand { get; set; }

        /// <summary>
        /// Shared by both streams. A null Data signals that a stream has closed and is skipped, so
        /// the lists contain only received lines.
        /// </summary>
        void Redirected(List<string> dataList, object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                dataList.Add(e.Data);
            }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string trackId;
            string msg;
            string methodName = MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retval = BaseTest.NO_ERROR;

            try
            {
                // Attempt to get trackid from unit data
                if (CurrentPhoneIdentifiers.PhoneTrackId == null || CurrentPhoneIdentifiers.PhoneTrackId == string.Empty)
                {
                    try
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodName, "Getting trackID from UnitDataSet", TraceEventType.Information, AddTimeToLogMessage);
                        // The lookup result is compared directly and never stored in retval, so a
                        // missing TRACK_ID field only empties trackId and does not change the
                        // return code.
                        if (CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out trackId) != BaseTest.NO_ERROR)
                        {
                            trackId = string.Empty;
                        }
                        BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("TrackID={0} from UnitDataSet", trackId), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    catch (Exception)
                    {
                        trackId = string.Empty;
                        BaseTest.Logger.LogMessage(LogGroup, methodName, "No TrackID from UnitDataSet - exception", TraceEventType.Information, AddTimeToLogMessage);
                    }
                }
                else
                {
                    trackId = CurrentPhoneIdentifiers.PhoneTrackId;
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("TrackID={0} from CurrentPhoneIdentifiers", trackId), TraceEventType.Information, AddTimeToLogMessage);
                }

                // ...otherwise use FastBootQueryTrackId to get it
                if (trackId == string.Empty)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName, "Getting trackID with FastBootQueryTrackId", TraceEventType.Information, AddTimeToLogMessage);

                    FastBootQueryTrackId QueryTrackIdTest = new FastBootQueryTrackId();
                    QueryTrackIdTest.UpdateFrom(this);
                    // The nested test's return code is ignored. Success is judged only by whether
                    // its TrackId is empty.
                    QueryTrackIdTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    trackId = QueryTrackIdTest.TrackId;
                    // This runs before the emptiness check, so an empty track ID is written into
                    // the shared identifiers as well.
                    CurrentPhoneIdentifiers.PhoneTrackId = trackId;
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("TrackID={0} from FastBootQueryTrackId", trackId), TraceEventType.Information, AddTimeToLogMessage);

                    if (trackId == string.Empty)
                    {
                        msg = "Fail to get trackID from FastBootQueryTrackId. Cannot run FastbootShell";
                        BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        retval = (int)CfcNexTestErrorCodes.FastBootFailExecFBDevCmd;
                        parametricdata.ResultReading = retval;
                        // The failure code is copied into ResultReading before returning, and the
                        // finally block still logs the exit.
                        return retval;
                    }
                }

                // Got the track ID - run Fastboot Shell execution
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Preparing to send '{0}' to device", FastbootCommand), TraceEventType.Information, AddTimeToLogMessage);

                Process process = new Process();
                process.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory, "fastboot.exe");
                process.StartInfo.Arguments = "-s " + trackId + " " + this.FastbootCommand;
                // Redirection requires shell execution to be off. The redirect flags must be set
                // before Start for the DataReceived events below to fire.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.EnableRaisingEvents = true;
                process.StartInfo.WorkingDirectory = Environment.CurrentDirectory;

                List<string> output = new List<string>();
                List<string> error = new List<string>();

                // Separate lambdas route each stream to its own list, so standard output and
                // standard error never mix.
                process.OutputDataReceived += (sender, e) => this.Redirected(output, sender, e);
                process.ErrorDataReceived += (sender, e) => this.Redirected(error, sender, e);

                msg = "Sending cmd: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments;
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Information, AddTimeToLogMessage);

                process.Start();
                // Both asynchronous reads must begin after Start. Draining both pipes keeps the
                // tool from stalling on a full buffer during the wait.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // A false result after 60000 milliseconds means the process has not exited, so it
                // is killed and the timeout is logged.
                bool exitcode = process.WaitForExit(60000);
                if (!exitcode)
                {
                    process.Kill();
                    BaseTest.Logger.LogMessage(LogGroup, methodName, "fastboot command timed out", TraceEventType.Error, AddTimeToLogMessage);
                }

                // Only the collected standard error lines are logged, joined with spaces. The
                // output list is gathered but not used further.
                msg = "Response: " + string.Join(" ", error.ToArray());

                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retval = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retval;
        }
    }
}
