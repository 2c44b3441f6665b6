/*
 * Looks for a per-unit database file named from AtvcFilePath and the phone track id, and passes at
 * once when the file is absent. When the file is present and the thread-static flag x is zero, the
 * file is pushed to the handset twice and the handset is rebooted. The test then waits up to 60 s
 * for the handset to leave and up to 300 s for its adb interface to return. After a 5 s pause,
 * four shell rm -rf commands run in order against persist and pds paths. Each step runs only if
 * every earlier one returned zero, so the first nonzero code is the one returned.
 */
using System;
using testcommandsharp;
using CfcNexTest.DataAccess;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;
using System.Reflection;
using CfcNexTest.Tests;
using System.Collections.Generic;
using System.IO;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;

namespace CfcNexTest.Tests
{
    [TestAttribute(Code = "ERSPKI", Name = "ERASE_PKI_ADB_SHELL", Group = "", CqaGroup = "", Description = "Queries network camped via adb shell")]
    public class ErasePkiKeysUsingADBSHELL : BaseTest
    {
        static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// ThreadStatic gives each thread its own copy, starting at zero. While it is nonzero on
        /// the running thread, the push, reboot and waits are skipped and only the erase commands
        /// run. Nothing in this method changes it.
        /// </summary>
        [ThreadStatic]
        public static int x = 0;
        private static string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            DeviceCampedOnLTENetwork = 4,
            DeviceNotCampedOnLTENetwork = 5,
        }

        /// <summary>
        /// Used as both the write and the read timeout of every ADB command below, but not for the
        /// ADBPUSH step, which has its own fixed 20000 ms.
        /// </summary>
        [TestParameter(DefaultValue = "10000", Description = "timeout in ms")]
        public int Timeout { get; set; }


        [TestParameter(DefaultValue = "", Description = "atvc path for unit")]
        public string AtvcFilePath { get; set; }

        public string CommandResponse { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string myMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, myMethodName, "enter...", System.Diagnostics.TraceEventType.Information, false);
            int ErrorCode = (int)CfcNexTestErrorCodes.CRASHCOMMANDFAILED;
            try
            {
                // The same path is built four times in this method by plain concatenation: with
                // AtvcFilePath C:\atvc and track id 42 it is C:\atvc\atvc_42.db.
                if (!File.Exists(this.AtvcFilePath + "\\atvc_" + this.CurrentPhoneIdentifiers.PhoneTrackId + ".db"))
                {
                    Logger.LogMessage(LogGroup, myMethodName, string.Format("skipping, cannot find file {0}", this.AtvcFilePath + "\\atvc_" + this.CurrentPhoneIdentifiers.PhoneTrackId + ".db"), System.Diagnostics.TraceEventType.Information, false);
                    // Returning here still runs the finally block, so the exit line is logged.
                    return 0; // Pass ATVC may not be required
                }

                // One ADB object serves every raw command; each step sets Command before calling
                // Execute.
                ADB adbcommand = new ADB();
                CommandResponse = string.Empty;
                // atvc may not be required, so proceed only for those units which exist atvc file
                ADBPUSH adbpush = new ADBPUSH();
                adbpush.UpdateFrom(this);
                adbpush.SourceFile = this.AtvcFilePath + "\\atvc_" + this.CurrentPhoneIdentifiers.PhoneTrackId + ".db";
                adbpush.DestinationFile = "/pds/public/atvc/atvc.db";
                adbpush.Timeout = 20000;
                if (x == 0)
                {
                    // A nonzero result here skips the second push, the reboot and both waits,
                    // because each later block checks ErrorCode first.
                    ErrorCode = adbpush.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (ErrorCode == 0)
                    {
                        // A second push is sent after the push has already succeeded. Its result
                        // also has to be zero before the handset is rebooted.
                        adbcommand.Command = "push " + this.AtvcFilePath + "\\atvc_" + this.CurrentPhoneIdentifiers.PhoneTrackId + ".db /pds/public/atvc/atvc.db";
                        ErrorCode = adbcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, Timeout, Timeout);
                    }

                    if (ErrorCode == 0)
                    {
                        adbcommand.Command = "reboot ";
                        ErrorCode = adbcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, Timeout, Timeout);
                    }

                    if (ErrorCode == 0)
                    {
                        // The arrival wait runs only after removal succeeded, so a handset that
                        // never drops off fails with the removal code instead of spending the 300
                        // s arrival wait.
                        WaitForDeviceRemoval waitfordeviceremovaltest = new WaitForDeviceRemoval(); waitfordeviceremovaltest.UpdateFrom(this);
                        waitfordeviceremovaltest.RemovalTimeoutInMilliSeconds = 60000;
                        ErrorCode = waitfordeviceremovaltest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        if (ErrorCode == 0)
                        {
                            WaitForAdbInterfaceArrival waitforadbarrival = new WaitForAdbInterfaceArrival(); waitforadbarrival.UpdateFrom(this);
                            waitforadbarrival.ArrivalTimeoutInMilliSeconds = 300000;
                            ErrorCode = waitforadbarrival.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        }
                    }
                }
                else
                    ErrorCode = 0;

                // Reached with zero both after a completed reboot and when x skipped it, and the 5
                // s pause happens in both cases.
                if (ErrorCode == 0)
                {
                    System.Threading.Thread.Sleep(5000);
                    // The erase commands form a chain: a failing one skips every later one and its
                    // code is returned.
                    adbcommand.Command = "shell rm -rf /persist/data/dxhdcp2";
                    ErrorCode = adbcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, Timeout, Timeout);
                }
                if (ErrorCode == 0)
                {
                    adbcommand.Command = "shell rm -rf /persist/data/app_g";
                    ErrorCode = adbcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, Timeout, Timeout);
                }
                if (ErrorCode == 0)
                {
                    // The asterisk is part of the command text and is left for the device shell to
                    // expand.
                    adbcommand.Command = "shell rm -rf /pds/security/*";
                    ErrorCode = adbcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, Timeout, Timeout);
                }
                if (ErrorCode == 0)
                {
                    adbcommand.Command = "shell rm -rf /pds/persist/prov/*";
                    ErrorCode = adbcommand.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.ADB, Timeout, Timeout);
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command-layer exceptions are reported as CHECKCOMMANDFAILED and other exceptions
                // as UNKNOWNERROR; both store the exception message in ErrorMessage.
                ErrorCode = (int)CfcNexTestErrorCodes.CHECKCOMMANDFAILED;
                string logmsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, myMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
                string logmsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, myMethodName, logmsg, System.Diagnostics.TraceEventType.Error, false);
                parametricdata.ErrorMessage = ex.Message;
                ErrorCode = (int)CfcNexTestErrorCodes.UNKNOWNERROR;
            }
            finally
            {
                Logger.LogMessage(LogGroup, myMethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
            }
            return ErrorCode;
        }
    }
}
