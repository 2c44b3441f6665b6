/*
 * Checks that the installed driver version is at least the minimum that SetProductAttributes holds
 * for the current thread. The version is read from the registry and cached in a static field
 * shared by all runs in the process. The first read uses double-checked locking, so concurrent
 * runs share one result. A version below the minimum returns
 * InstalledDeviceDriverInstallerVersionNotMatch, and any exception returns UnknownError.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "VDRINV", Name = "VERIFY_DRIVER_VERSION", Group = "SETUP",
        CqaGroup = "Cfc Verification", Description = "verifies the device driver installed is of minimum version")]
    public class VerifyDriverInstallerVersion : BaseTest
    {
        /// <summary>
        /// Static and not thread-local, so once a non-empty version is found, every later run in
        /// the process reuses it without reading the registry again.
        /// </summary>
        static string DriverVersion = string.Empty;
        static readonly object _lock = new object();

        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue]
            TestPassed = Constants.SUCCESS,
            [PreConditionValue]
            TestSkipped = Constants.TEST_SKIPPED
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, true);
            int rc = (int)CfcNexTestErrorCodes.Success;

            try
            {
                // Checked first without the lock so that runs after a successful read never wait.
                // The second check inside the lock stops a thread that was waiting from reading
                // again after another thread filled the cache.
                if (String.IsNullOrEmpty(DriverVersion))
                {
                    lock (_lock)
                    {   //lock requried when multiple next stations are active
                        if (String.IsNullOrEmpty(DriverVersion))
                        {
                            // Both registry views are read. The 32-bit view's value is used
                            // whenever it is non-null, and the 64-bit value only when it is null.
                            string driverversion32bit = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey32(
                                Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Pritatro\\Pritatro Driver Installation", "Version");
                            string driverversion64bit = Read64bitRegistryFrom32bitApp.RegistryWOW6432.GetRegKey64(
                                Read64bitRegistryFrom32bitApp.RegHive.HKEY_LOCAL_MACHINE, "SOFTWARE\\Pritatro\\Pritatro Driver Installation", "Version");

                            DriverVersion = driverversion32bit != null ? driverversion32bit : driverversion64bit;
                        }

                        // A null result becomes empty so that the comparison below cannot throw. An empty
                        // version then sorts below any non-empty minimum, so the check fails, and
                        // the registry is read again on the next run.
                        if (String.IsNullOrEmpty(DriverVersion))
                        {
                            DriverVersion = string.Empty;
                        }
                    }
                }

                // Digit runs are compared by numeric value, so "1.10.0" is not below "1.9.0".
                if (CfcTestUtilities.CompareVersionText(DriverVersion, SetProductAttributes.MinimumDeviceDriverVersion) < 0)
                {
                    // Only a result below zero fails; an equal or higher version passes. For
                    // example, installed 2.1.0 against minimum 2.0.5 compares above zero and
                    // leaves rc at Success.
                    string message = string.Format("Registry Driver Version {0} does not match Expected Minimum Version {1}", 
                        DriverVersion, SetProductAttributes.MinimumDeviceDriverVersion);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.InstalledDeviceDriverInstallerVersionNotMatch;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, $"{methodname}, Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // An exception raised before DriverVersion is assigned leaves the cache empty, so
                // the next run reads the registry again.
                rc = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, true);
            }

            return rc;
        }
    }
}
