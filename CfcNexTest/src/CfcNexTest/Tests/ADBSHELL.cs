using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Base of the adb steps: runs "adb -s &lt;serial&gt; &lt;Command&gt;" for the current phone and keeps
    /// its standard output in CommandResponse. Steps set Command and call base.Execute.
    /// </summary>
    public class ADBSHELL : BaseTest
    {
        private String loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        protected String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// The adb arguments after the serial number, e.g. "shell getprop ro.serialno"; steps set
        /// it, or the recipe does.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "adb command after the serial number")]
        public String Command { get; set; }

        /// <summary>
        /// The command's output lines, without the last line break.
        /// </summary>
        public String CommandResponse { get; set; }

        /// <summary>
        /// How long adb may run, in milliseconds.
        /// </summary>
        public int Timeout { get; set; } = 10000;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            CommandResponse = String.Empty;
            if (String.IsNullOrEmpty(Command))
            {
                return (int)CfcNexTestErrorCodes.EmptyAdbshellCommand;
            }
            string serialno = CurrentPhoneIdentifiers.UsbSerialNumber;

            // With no USB serial known, the TRACK_ID field of the unit data is used as the serial
            // and stored back for later steps.
            if (string.IsNullOrEmpty(serialno))
            {
                int RetCode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out serialno);
                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    return RetCode;
                }
                if (string.IsNullOrEmpty(serialno))
                {
                    RetCode = (int)CfcNexTestErrorCodes.AdbCommandFailedUnknownSerialNumber;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                    return RetCode;
                }
                CurrentPhoneIdentifiers.UsbSerialNumber = serialno;
            }

            string args = String.Format("-s {0} {1}", serialno, Command);
            StringBuilder output = new StringBuilder();
            try
            {
                // Shares the adb server lock with the other adb steps.
                lock (_adbserverlock)
                {
                    using (Process myproc = new Process())
                    {
                        myproc.StartInfo.FileName = SetProductAttributes.AdbExePath;
                        myproc.StartInfo.UseShellExecute = false;
                        myproc.StartInfo.CreateNoWindow = true;
                        myproc.StartInfo.RedirectStandardOutput = true;
                        myproc.StartInfo.Arguments = args;
                        myproc.OutputDataReceived += (sender, line) =>
                        {
                            if (line.Data != null)
                            {
                                lock (output) { output.Append(line.Data).Append(Environment.NewLine); }
                            }
                        };
                        Logger.LogMessage(LogGroup, MethodName, String.Format("Executing adb command: adb {0}", args), TraceEventType.Information, AddTimeToLogMessage);
                        myproc.Start();
                        myproc.BeginOutputReadLine();
                        if (!myproc.WaitForExit(Timeout))
                        {
                            myproc.Kill();
                            parametricdata.ErrorMessage = String.Format("adb {0} timed out after {1} ms", args, Timeout);
                            return (int)CfcNexTestErrorCodes.AdbCommandFailed;
                        }
                        // Waits for the rest of the output.
                        myproc.WaitForExit();
                        lock (output) { CommandResponse = output.ToString().TrimEnd('\r', '\n'); }
                        if (myproc.ExitCode != 0)
                        {
                            Logger.LogMessage(LogGroup, MethodName, String.Format("adb command failed with error code {0}", myproc.ExitCode), TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.AdbCommandFailed);
                            return (int)CfcNexTestErrorCodes.AdbCommandFailed;
                        }
                    }
                }
                Logger.LogMessage(LogGroup, MethodName, String.Format("adb response: {0}", CommandResponse), TraceEventType.Information, AddTimeToLogMessage);
                return (int)CfcNexTestErrorCodes.ReturnNoError;
            }
            catch (Exception E)
            {
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                return (int)CfcNexTestErrorCodes.AdbCommandUnexpectedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }

    /// <summary>
    /// Pushes SourceFile to DestinationFile on the phone with "adb push".
    /// </summary>
    public class ADBPUSH : ADBSHELL
    {
        public String SourceFile { get; set; }

        public String DestinationFile { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            Command = String.Format("push \"{0}\" \"{1}\"", SourceFile, DestinationFile);
            int RetCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            return RetCode == (int)CfcNexTestErrorCodes.AdbCommandFailed ? (int)CfcNexTestErrorCodes.AdbPushTestFailed : RetCode;
        }
    }
}
