/*
 * Runs an adb stop, start, stop sequence once per process, then confirms that HOME\.android holds
 * both adbkey and adbkey.pub before setting BaseTest.SecureAdbKeysSetupComplete. Every port calls
 * Execute, but a static lock lets one port run the sequence while the rest wait. Any port that
 * enters after the flag is set records SKIP and returns Success. The kill and start helpers are
 * separate test steps run through their own Execute with this step's parametric data, so their
 * failure codes and messages reach the caller unchanged. Any failure leaves the flag unset, so a
 * later unit tries the whole sequence again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test step that restarts the adb server once per process and checks that its key pair exists
    /// under HOME\.android.
    /// </summary>
    [Test(
        Code = "SADBK",
        Name = "SETUP_SECURE_ADB_KEYS",
        Group = "SETUP",
        CqaGroup = "Programming Issue",
        Description = "setups android keys for secure adb")]
    public class AdbSetupSecureKeys : BaseTest
    {
        /// <summary>
        /// Each member is cast from BaseTest's own precondition value, so the two enums stay
        /// numerically equal.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)BaseTest.PreConditionEnum.TestPassed,
            TestSkipped = (int)BaseTest.PreConditionEnum.TestSkipped
        }

        /// <summary>
        /// This is evaluated in a field initializer, where the current method is this class's
        /// constructor, so the log group is the class name.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
        
        /// <summary>
        /// Serializes ports so only one runs the adb restart and key check; the others wait and
        /// then skip.
        /// </summary>
        private static readonly object _setupandroidkeys = new object();

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logmethod = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logmethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int result = (int)CfcNexTestErrorCodes.Success;
            // Both helpers are created on every call, even one that will skip. They are prepared
            // with UpdateFrom only after the lock is held and the flag is still false.
            AdbKillServer killserver = new AdbKillServer();
            AdbStartServer startserver = new AdbStartServer();
            try
            {
                // The message is posted before waiting on the lock, so a port blocked behind
                // another port's setup shows why it is idle.
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for setup android keys lock");
                }
                // The flag is read and set inside the same lock, so the setup runs once even when
                // ports start together.
                lock(_setupandroidkeys)
                {
                    // The flag is set only after every check passes, so a failed attempt is
                    // retried by the next unit.
                    if (BaseTest.SecureAdbKeysSetupComplete)
                    {
                        // The skip path keeps result at Success, so a unit arriving after setup is
                        // not failed.
                        parametricdata.ResultReading = (double)TestResult.SKIP;
                        Logger.LogMessage(LogGroup, logmethod, "setup secure adb keys passed previously, skipping", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        return result;
                    }

                    // Both helpers are prepared from this step before any check, so they are ready
                    // for the three Execute calls below.
                    killserver.UpdateFrom(this);
                    startserver.UpdateFrom(this);

                    // Uses HOME, not the Windows user profile, because the key folder is looked
                    // for under HOME.
                    string homedir = System.Environment.GetEnvironmentVariable("HOME");
                    if (string.IsNullOrEmpty(homedir))
                    {
                        Logger.LogMessage(LogGroup, logmethod, "Environment variable HOME is missing", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        result = (int)CfcNexTestErrorCodes.UserHomeEnvVariableMissing;
                        // The error message is the enum member's name for the code, since no other
                        // detail is available here.
                        parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                        return result;
                    }

                    // The adb executable is checked before any server call, so a missing file
                    // fails without touching a running server.
                    if (!File.Exists(SetProductAttributes.AdbExePath))
                    {
                        result = (int)CfcNexTestErrorCodes.AdbExeIsMissing;
                        parametricdata.ErrorMessage = string.Format("adb exe {0} does not exist", SetProductAttributes.AdbExePath);
                        Logger.LogMessage(LogGroup, logmethod, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return result;
                    }

                    // Stop, start, stop: starting the server is what creates the key pair when it
                    // is missing; a failure in any step returns before the flag is set.
                    result = killserver.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    // The helpers fill parametricdata themselves, so on failure this step returns
                    // their code and keeps their error message.
                    if (result != (int)CfcNexTestErrorCodes.Success)
                    {
                        return result;
                    }

                    result = startserver.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (result != (int)CfcNexTestErrorCodes.Success)
                    {
                        return result;
                    }

                    result = killserver.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (result != (int)CfcNexTestErrorCodes.Success)
                    {
                        return result;
                    }

                    // Checked after the server restarts because that restart can create the folder
                    // and both key files.
                    string androiddir = Path.Combine(homedir, ".android");
                    if (!Directory.Exists(androiddir))
                    {
                        result = (int)CfcNexTestErrorCodes.AndroidFolderIsMissing;
                        parametricdata.ErrorMessage = string.Format(".android folder missing in directory {0}", homedir);
                        Logger.LogMessage(LogGroup, logmethod, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return result;
                    }

                    string adbpublickeyfile = Path.Combine(androiddir, "adbkey.pub");
                    if (!File.Exists(adbpublickeyfile))
                    {
                        result = (int)CfcNexTestErrorCodes.AdbPublicKeyIsMissing;
                        parametricdata.ErrorMessage = string.Format("Adb public key file {0} not found", adbpublickeyfile);
                        Logger.LogMessage(LogGroup, logmethod, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return result;
                    }

                    string adbprivatekeyfile = Path.Combine(androiddir, "adbkey");
                    if (!File.Exists(adbprivatekeyfile))
                    {
                        result = (int)CfcNexTestErrorCodes.AdbPrivateKeyIsMissing;
                        parametricdata.ErrorMessage = string.Format("Adb private key file {0} not found", adbprivatekeyfile);
                        Logger.LogMessage(LogGroup, logmethod, parametricdata.ErrorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        return result;
                    }

                    // The flag is set last and inside the lock, after both key files are found.
                    // From here every later call in the process takes the skip path.
                    BaseTest.SecureAdbKeysSetupComplete = true;
                }
            }
            catch (Exception ex)
            {
                // The lock is already released when this runs and the flag was not set, so an
                // exception here lets the next unit retry.
                Logger.LogMessage(LogGroup, logmethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                // This runs on every path, including the early returns inside the lock, so each
                // enter has a matching exit in the log.
                Logger.LogMessage(LogGroup, logmethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }

    }

}
