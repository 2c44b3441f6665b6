/*
 * Writes five audio calibration values into files under /persist/factory/audio on the device by
 * running adbTorlalio.exe, then reads each file back and fails on the first mismatch. Execute
 * merges the test parameters over built-in defaults, caches the unit's TRACK_ID, and rejects any
 * argument with characters outside a small allowed set before any process runs. It then runs
 * EnableAdbP2K, waits for the device to be listed, and sends root, disable-verity and remount
 * before the write and read loops. TorlalioAdbCommand starts one process per command and collects
 * its output through Redirected, and WaitForAdbConnect polls it with the devices command.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.IO;

using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using Microsoft.VisualBasic;

namespace CfcNexTest.Tests
{
    [Test(Code = "AUDCAL", Name = "AUDIO_CALIBRATION", Group = "", CqaGroup = "", Description = "Audio calibration")]
    public class AudioCalibration : BaseTest
    {
        /// <summary>
        /// Kept across Execute calls on the same instance, so the TRACK_ID lookup happens only
        /// while it is empty; if the lookup fails it stays empty and commands are sent without -s.
        /// </summary>
        private string mTrackId = string.Empty;
        /// <summary>
        /// Because the field is static, its initializer runs in the static constructor, whose
        /// DeclaringType is AudioCalibration.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        [TestParameter(DefaultValue = "275312", Description = "Audio ACC")]
        public string AudioAcc
        {
            get;
            set;
        }

        [TestParameter(DefaultValue = "16", Description = "Audio CNT")]
        public string AudioCnt
        {
            get;
            set;
        }

        [TestParameter(DefaultValue = "27", Description = "Audio TEMP")]
        public string AudioTemp
        {
            get;
            set;
        }

        [TestParameter(DefaultValue = "1037", Description = "Audio F0")]
        public string AudioF0
        {
            get;
            set;
        }

        [TestParameter(DefaultValue = "2006", Description = "Audio DIFF")]
        public string AudioDiff
        {
            get;
            set;
        }

        /// <summary>
        /// Milliseconds each adbTorlalio process may run in TorlalioAdbCommand; WaitForAdbConnect
        /// can spend this up to 30 times.
        /// </summary>
        [TestParameter(DefaultValue = "10000", Description = "Timeout in ms")]
        public int Timeout
        {
            get;
            set;
        }


        public string CommandResponse
        {
            get;
            set;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestCanceled,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", logLevel);

            int ret = (int)CfcNexTestErrorCodes.NoError;
            // These defaults repeat the parameters' DefaultValue strings so the test still has
            // values when a parameter is null or empty. Each index pairs with the same index in
            // variables; for example, values[3] goes to /persist/factory/audio/f0.
            string[] values = { "275312", "16", "27", "1037", "2006" };
            string[] variables = { "/persist/factory/audio/acc", "/persist/factory/audio/cnt", "/persist/factory/audio/temp", "/persist/factory/audio/f0", "/persist/factory/audio/diff" };
            // Only non-empty parameters replace a default, so an empty string keeps the built-in
            // value.
            if (!string.IsNullOrEmpty(AudioAcc))
            {
                values[0] = AudioAcc;
            }
            if (!string.IsNullOrEmpty(AudioCnt))
            {
                values[1] = AudioCnt;
            }
            if (!string.IsNullOrEmpty(AudioTemp))
            {
                values[2] = AudioTemp;
            }
            if (!string.IsNullOrEmpty(AudioF0))
            {
                values[3] = AudioF0;
            }
            if (!string.IsNullOrEmpty(AudioDiff))
            {
                values[4] = AudioDiff;
            }

            try
            {
                if (string.IsNullOrEmpty(mTrackId))
                {
                    string trackId = string.Empty;
                    // A failed lookup is not fatal: mTrackId stays empty and the test goes on with
                    // commands that name no device.
                    int lookup = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID",
                        CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackId);
                    if (lookup == (int)CfcNexTestErrorCodes.NoError)
                    {
                        mTrackId = trackId;
                        Logger.LogMessage(LogGroup, methodName, "Get trackId: " + mTrackId, logLevel);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, "Exception while getting trackId - errorMsg: " + ex.Message, logLevel);
            }
            try
            {
                // The values and the track id are pasted into command lines, so all of them are
                // checked before any process starts; "1037" passes, while "10 37" fails on the
                // space.
                if (!IsSafeAdbArgument(mTrackId) || Array.Exists(values, value => !IsSafeAdbArgument(value)))
                {
                    parametricdata.ResultReading = 1;
                    parametricdata.ErrorMessage = "Invalid characters in adb command argument";
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, logErrorLevel);
                    return (int)CfcNexTestErrorCodes.GeneralTestFailure;
                }

                new EnableAdbP2K().Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // Returns once the devices output contains mTrackId or after 30 polls; neither
                // outcome fails the test.
                WaitForAdbConnect(ref parametricdata);

                // Set to 0 so a pass reports 0; every failure path below sets it to 1.
                parametricdata.ResultReading = 0;
                string adbCmd = "root";
                string resp;
                TorlalioAdbCommand(adbCmd, ref parametricdata, out resp, mTrackId);
                Logger.LogMessage(LogGroup, methodName, string.Format("Cmd: adbTorlalio {0}, Resp: {1}", adbCmd, resp), logLevel);

                WaitForAdbConnect(ref parametricdata);

                adbCmd = "disable-verity";
                TorlalioAdbCommand(adbCmd, ref parametricdata, out resp, mTrackId);
                Logger.LogMessage(LogGroup, methodName, string.Format("Cmd: adbTorlalio {0}, Resp: {1}", adbCmd, resp), logLevel);

                adbCmd = "remount";
                TorlalioAdbCommand(adbCmd, ref parametricdata, out resp, mTrackId);
                Logger.LogMessage(LogGroup, methodName, string.Format("Cmd: adbTorlalio {0}, Resp: {1}", adbCmd, resp), logLevel);

                for (int i = 0; i < values.Length; i++)
                {
                    // With values[0] this builds: shell "echo -n "275312" >
                    // /persist/factory/audio/acc"; -n writes no trailing newline, so the file
                    // holds exactly the value string.
                    adbCmd = "shell \"echo -n \"" + values[i] + "\" > " + variables[i] + "\"";
                    TorlalioAdbCommand(adbCmd, ref parametricdata, out resp, mTrackId);
                    Logger.LogMessage(LogGroup, methodName, string.Format("Cmd: adbTorlalio {0}, Resp: {1}", adbCmd, resp), logLevel);
                }

                // No write result is checked, so a failed write shows up only as a mismatch in
                // this read loop.
                for (int i = 0; i < values.Length; i++)
                {
                    adbCmd = "shell cat " + variables[i];
                    TorlalioAdbCommand(adbCmd, ref parametricdata, out resp, mTrackId);
                    Logger.LogMessage(LogGroup, methodName, string.Format("Cmd: adbTorlalio {0}, Resp: {1}", adbCmd, resp), logLevel);
                    // This is an exact string compare. Because resp holds all stdout lines joined
                    // by CRLF plus any stderr text, extra lines or an error message cause a
                    // mismatch. The first mismatch returns DiffValueNotMatch and skips the
                    // remaining reads.
                    if (resp != values[i])
                    {
                        parametricdata.ResultReading = 1;
                        Logger.LogMessage(LogGroup, methodName, string.Format("Variable: {0} Set: {1} != Read: {2}", variables[i], values[i], resp), logErrorLevel);
                        return (int)CfcNexTestErrorCodes.DiffValueNotMatch;
                    }
                }
            }

            catch (Exception ex)
            {
                
                // Any exception, including a failure to start adbTorlalio.exe, gives ResultReading
                // 1 and GeneralTestFailure.
                parametricdata.ResultReading = 1;
                string exMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exMessage, logErrorLevel);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.GeneralTestFailure;
            }

            finally
            {
                // The finally also runs on the early returns inside the try, so "exit..." is
                // logged on every path.
                Logger.LogMessage(LogGroup, methodName, "exit...", logLevel);
            }
            return ret;
        }

        /// <summary>
        /// Null or empty counts as acceptable, so an unset track id does not block the test.
        /// Otherwise every character must be a letter, digit, '.', '-', '_' or ':'.
        /// char.IsLetterOrDigit accepts Unicode letters and digits, not only ASCII; "/x" or "a b"
        /// returns false.
        /// </summary>
        private static bool IsSafeAdbArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }
            foreach (char ch in value)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '.' && ch != '-' && ch != '_' && ch != ':')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs adbTorlalio.exe from the current directory with a Timeout ms limit and kills it if
        /// it hangs. resp is stdout lines followed directly by stderr lines. Returns false only on
        /// timeout.
        /// </summary>
        private bool TorlalioAdbCommand(string command, ref ParametricDataStruct parametricdata,out string resp, string trackId)
        {
            bool result = true;
            List<string> output = new List<string>();
            List<string> error = new List<string>();

            System.Diagnostics.Process adbProcess = new System.Diagnostics.Process();
            string methodName = MethodBase.GetCurrentMethod().Name;

            adbProcess.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory, "adbTorlalio.exe");
            // With a track id the device is chosen by a -s prefix, as in "-s ABC123 root";
            // WaitForAdbConnect passes an empty id, so devices runs without -s.
            adbProcess.StartInfo.Arguments = string.IsNullOrEmpty(trackId) ? command : "-s " + trackId  + " " + command;
            adbProcess.StartInfo.UseShellExecute = false;
            adbProcess.StartInfo.RedirectStandardInput = true;
            adbProcess.StartInfo.RedirectStandardOutput = true;
            adbProcess.StartInfo.RedirectStandardError = true;
            adbProcess.StartInfo.CreateNoWindow = true;
            adbProcess.EnableRaisingEvents = true;
                        
            adbProcess.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
            // The handlers fire on other threads while the process runs, and each appends only to
            // its own list.
            adbProcess.OutputDataReceived += (sender, e) => Redirected(output, sender, e);
            adbProcess.ErrorDataReceived += (sender, e) => Redirected(error, sender, e);
            adbProcess.Start();
            adbProcess.BeginOutputReadLine();
            adbProcess.BeginErrorReadLine();

            // With the default Timeout of 10000, a command gets ten seconds before it is killed.
            if (!adbProcess.WaitForExit(Timeout))
            {
                // kill, because it is not responding or is hung
                adbProcess.Kill();
                result = false;
                Logger.LogMessage(LogGroup, methodName, string.Format("'{0} {1}' is timed out", adbProcess.StartInfo.FileName, adbProcess.StartInfo.Arguments), logLevel);
            }
            else
            {
                // Once adb has exited, this waits for the rest of its output.
                adbProcess.WaitForExit();
            }
            // After a kill, resp holds whatever lines had arrived. There is no separator between
            // the last stdout line and the first stderr line, so "abc" and "err" give "abcerr".
            resp = string.Join("\r\n", output.ToArray()) + string.Join("\r\n", error.ToArray());
            Logger.LogMessage(LogGroup, methodName, "ADB Response: " + resp, logLevel);
            
            return result;
        }

        /// <summary>
        /// A null Data marks the end of a stream and is skipped, so the list holds only real lines.
        /// </summary>
        private void Redirected(List<string> dataList, System.Object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                dataList.Add(e.Data);
            }
        }

        private void WaitForAdbConnect(ref ParametricDataStruct parametricdata)
        {
            string resp;
            string command;
            // Up to 30 polls with 2 s sleeps between them, which is about a minute plus each
            // devices run, before it gives up without an error.
            for (var i = 0; i < 30; i++)
            {
                command = "devices";
                TorlalioAdbCommand(command, ref parametricdata, out resp, string.Empty);
                // The match can be anywhere in the output; with an empty mTrackId, Contains("") is
                // true and the loop ends on the first poll.
                if (resp.Contains(mTrackId))
                {
                    break;
                }
                Thread.Sleep(2000); 
            }
        }
    }
}
