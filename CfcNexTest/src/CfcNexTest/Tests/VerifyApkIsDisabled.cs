/*
 * Checks over the device's network interface that a named Android package is present and disabled.
 * It looks up the interface for the port, then holds the shared _apklock for the whole APK session
 * so that runs on other ports wait their turn. While holding the lock it sets the connect timeout,
 * connects to the interface IP, and opens a START session. It then sends a TELL asking for the app
 * count and a second TELL for per-app information, and scans the indexed PACKAGE_NAME_n and
 * ENABLED_n values for the package. The session is closed with STOP, and the lock is released in
 * the finally block on every path.
 */
using System;
using System.Reflection; 
using System.Net.Sockets;
using System.Net;
using System.Management;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;   
using Pritatro.AndroidInterface;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>Sends APK commands to determine the specific apk is disabled</para>
    /// </summary>
    [Test(Code = "VAPKDI", Name = "VERIFY_APK_DISABLED", Group = "APK", CqaGroup = "Cfc Verification", Description = "verifies a specific apk is disabled")]
    public class VerifyApkIsDisabled : BaseTest
    {

        /// <summary>
        /// Static, so it is set once per type from the static initializer; the declaring type is
        /// still this class.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }


        /// <summary>
        /// With the default of 0, no timeout prefix is sent; any other value is prepended to the
        /// app count command.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Applied through SetConnectTimeout just before ConnectToDevice.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }
        /// <summary>
        /// Compared case-insensitively with each reported package name; the empty default never
        /// matches a non-empty name, so the test ends with ApkInvalidName.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "apk package name to verify")]
        public string ApkPackageName { get; set; }


        //to allow disabling the test when it is skipped using Test plan
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3, };

        public override int Execute(string testname, int portNumber, global::testcommandsharp.testcommandclass testcommandsharp,
        ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            //return error if test fails
            int returncode = (int)CfcNexTestErrorCodes.UnknownError;


            string apkcommands = "GET_NUMBER_OF_APPS";
            // For example, a value of 500 gives "TELL_PARAM_RX_TIMEOUT_MS=500 GET_NUMBER_OF_APPS",
            // with the trailing space separating the parameter from the command.
            string timeoutStr = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (this.Internal_TimeoutIn_ms != 0)
                apkcommands = timeoutStr + apkcommands;





            // Becomes true only after START succeeds, so STOP is sent only for a session that was
            // opened.
            bool connected = false;
            // Passed by reference to Monitor.Enter, so the finally block exits the monitor only
            // when it was actually entered.
            bool lockTaken = false;
            // The same session name ties START, both TELLs and STOP together.
            string SessionNumber = "Installed_apps";
            string NumberOfApplications = "0";
            try
            {
                PnPDeviceManagement.PnPDeviceInterface ADBinterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK);


                // Both a missing interface and a missing network configuration return
                // NetworkInterfaceOrConfigNotFound, each with its own message.
                if (ADBinterface == null || ADBinterface.NetworkConfiguration == null)
                {
                    returncode = (int)CfcNexTestErrorCodes.NetworkInterfaceOrConfigNotFound;
                    if (ADBinterface == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);

                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return returncode;
                }

                string ipaddress = ADBinterface.NetworkConfiguration.IPAddress;

                bool appNameFound = false;


                // The lock object is taken here, so runs on different ports are kept
                // apart by this code as the progress text says.
                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "waiting for APK lock");

                Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                System.Threading.Monitor.Enter(_apklock, ref lockTaken);
                Logger.LogMessage(LogGroup, methodname, string.Format("using IP Address {0} to connect APK", ipaddress), TraceEventType.Information, AddTimeToLogMessage);

                if (UpdateTestProgress != null)
                    UpdateTestProgress(portNumber, "executing APK test");
                // The timeout is set while the lock is held, so another run under the same lock
                // cannot change it before this connect.
                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(this.Connect_TimeoutIn_ms);

                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipaddress);

                START start = new START(SessionNumber);
                start.Execute();

                connected = true;

                TELL MyTell = new TELL(SessionNumber, apkcommands);

                MyTell.Execute();

                int readAPKTotalNumer = 0;

                NumberOfApplications = MyTell.GetResponseParameterValue("NUMBER_OF_APPLICATIONS");

                try
                {
                    // int.Parse throws on a null or non-numeric value, and both cases return
                    // ApkInvalidNumApks; a negative count parses but makes the loop below run zero
                    // times.
                    readAPKTotalNumer = int.Parse(NumberOfApplications);
                }
                catch (Exception ex)
                {

                    Logger.LogMessage(LogGroup, methodname, string.Format("NUMBER_OF_APPLICATIONS is not valid numeric value {0}", NumberOfApplications), TraceEventType.Error, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, methodname, ex.StackTrace, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.ApkInvalidNumApks;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;  //test error 
                }

                
                //now that we know how many apks are on the phone,
                //send the get info command and check returned values
                //for a match to the specified package name
                TELL MyTell2 = new TELL(SessionNumber, "GET_APP_INFORMATION");

                MyTell2.Execute();

                // The loop does not stop at a match, so if the package appears at more than one
                // index the last match decides; a count of 3 reads indices 0, 1 and 2.
                for (int index = 0; index < readAPKTotalNumer; index++)
                {
                    string pkgName = MyTell2.GetResponseParameterValue("PACKAGE_NAME_" + index.ToString());
                    string enabled = MyTell2.GetResponseParameterValue("ENABLED_" + index.ToString());
                    Logger.LogMessage(LogGroup, methodname, string.Format("Apk Package {0} status is {1}", pkgName, enabled), TraceEventType.Information, AddTimeToLogMessage);

                    if (!string.IsNullOrEmpty(pkgName) && pkgName.ToLower().Equals(ApkPackageName.ToLower()))
                    {
                        appNameFound = true;
                        Logger.LogMessage(LogGroup, methodname, string.Format("Apk Package {0} status is {1}", ApkPackageName, enabled), TraceEventType.Information, AddTimeToLogMessage);
                        // Only "false" in any letter case counts as disabled; "true", an empty
                        // value or a missing ENABLED value gives ApkAppNotDisabled.
                        if (!string.IsNullOrEmpty(enabled) && enabled.ToLower().Equals("false"))
                        {
                            returncode = (int)CfcNexTestErrorCodes.Success;
                        }
                        else returncode = (int)CfcNexTestErrorCodes.ApkAppNotDisabled;
                    }
                    
                   
                }
                // With no match, the initial UnknownError is replaced by ApkInvalidName.
                if (!appNameFound)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("Apk Package {0} not found", ApkPackageName), TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.ApkInvalidName;
                }

                if (connected)
                {
                    STOP stop = new STOP(SessionNumber);
                    stop.Execute();
                }

            }

            catch (testcommandsharp.TestCommandException ex)
            {
                // A TestCommandException maps to VerifyApkTestCommandFailed, and any other
                // exception maps to UnhandledExceptionError below.
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.VerifyApkTestCommandFailed;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every exit, including the early returns, so a taken lock is always
                // released.
                if (lockTaken)
                    System.Threading.Monitor.Exit(_apklock);
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }



    }


}
