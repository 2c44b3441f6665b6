/*
 * Formats one partition on a device by running the fastboot command-line tool as a child process.
 * Execute first resolves the device's track ID, which serves as the fastboot serial. It takes the
 * cached CurrentPhoneIdentifiers.PhoneTrackId, else the TRACK_ID unit data field, else runs a
 * nested FastBootQueryTrackId whose result is cached back. It then starts fastboot.exe from the
 * current directory with "-s <trackId> format <PartitionName>", collects both output streams
 * through Redirected, and waits up to 60 seconds. Finally it logs the standard error text it
 * collected.
 */
using CfcNexTest.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "FBFOPA", Name = "FASTBOOT_FORMAT_PARTITION", Group = "FASTBOOT", CqaGroup = "reflash", Description = "Fastboot format a partition")]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]

    public class FastbootFormatPartition : Fastboot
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
        /// The name is appended to the command line without quoting, so a name containing a space
        /// reaches fastboot as separate arguments.
        /// </summary>
        [TestParameter(DefaultValue = "userdata", Description = "partition name")]
        public string PartitionName { get; set; }
        
        /// <summary>
        /// Both output streams share this handler. A null Data marks the end of a stream and is not
        /// stored, so each list holds only real lines.
        /// </summary>
        void Redirected(List<string> dataList, object sender, DataReceivedEventArgs e) {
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
                        // The lookup can report a missing field through its return code without
                        // throwing, and that case is mapped to an empty track ID.
                        retval = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out trackId);
                        if (retval != BaseTest.NO_ERROR)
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
                    // The nested test's return value is not checked. Only an empty TrackId counts
                    // as failure, and it returns FastBootFailExecFBDevCmd with the same code
                    // copied into ResultReading.
                    QueryTrackIdTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    trackId = QueryTrackIdTest.TrackId;
                    // The value is stored in the shared identifiers before the emptiness check, so
                    // an empty result is cached as well.
                    CurrentPhoneIdentifiers.PhoneTrackId = trackId;

                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("TrackID={0} from FastBootQueryTrackId", trackId), TraceEventType.Information, AddTimeToLogMessage);

                    if (trackId == string.Empty)
                    {
                        msg = "Fail to get trackID from FastBootQueryTrackId. Cannot run FastbootFormatPartition";
                        BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        retval = (int)CfcNexTestErrorCodes.FastBootFailExecFBDevCmd;
                        parametricdata.ResultReading = retval;
                        return retval;
                    }
                }

                // Got the track ID - run Fastboot Format on the partition
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Preparing to send 'fastboot format {0}' to device", PartitionName), TraceEventType.Information, AddTimeToLogMessage);

                Process process = new Process();
                process.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory, "fastboot.exe");
                // For example, trackId "ZX1" with the default partition gives "-s ZX1 format
                // userdata". In fastboot, -s selects the device by its serial number.
                process.StartInfo.Arguments = "-s " + trackId + " format " + PartitionName;                
                // Shell execution must be off for the stream redirection below to work. Standard
                // output and standard error must be redirected before BeginOutputReadLine and
                // BeginErrorReadLine can raise events.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.EnableRaisingEvents = true;
                process.StartInfo.WorkingDirectory = Environment.CurrentDirectory;

                List<string> output = new List<string>();
                List<string> error = new List<string>();
                // Each lambda binds one stream to its own list, so standard output lines and
                // standard error lines are kept apart.
                process.OutputDataReceived += (sender, e) => this.Redirected(output, sender, e);
                process.ErrorDataReceived += (sender, e) => this.Redirected(error, sender, e);

                msg = "Sending cmd: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments;
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Information, AddTimeToLogMessage);

                process.Start();
                // Asynchronous reads can only start after Start. Reading both streams this way
                // keeps the child from blocking on a full pipe while WaitForExit is waiting.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // The limit is 60000 milliseconds, which is 60 seconds. A false result means the
                // tool was still running, and it is killed.
                bool exitcode = process.WaitForExit(60000);
                
                if (!exitcode)
                {
                    process.Kill();
                    BaseTest.Logger.LogMessage(LogGroup, methodName, "format command timed out", TraceEventType.Error, AddTimeToLogMessage);
                }

                // Only the standard error lines are logged, joined with single spaces. The
                // standard output list is filled but never written out.
                msg = "Response: " + string.Join(" ", error.ToArray());
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Information, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // This catches exceptions from the tool launch, the wait or the kill. The nested
                // lookup failures above do not reach it because they are caught separately.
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
