/*
 * Checks that the phone's WLAN MAC address, read with the WLAN_Utility_NexTest helper app, matches
 * the WLAN value from the unit data set. After finding the port's network interface and taking the
 * shared _apklock, Execute connects once. It then runs enable_wlan, GET_WLAN_MAC and disable_wlan
 * in that order, starting the app and running a TELL retry loop bounded by
 * PropertiesTimeoutInMilliSeconds for each one. Only the GET_WLAN_MAC pass reads the unit data and
 * compares addresses. The app is stopped once after all three commands, and the lock is released
 * in finally.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using Pritatro.AndroidInterface;
using CfcNexTest.DataAccess;
using System.Text.RegularExpressions;

namespace CfcNexTest.Tests
{
    [Test(Code = "VWMACAPK", Name = "CQA_VERIFY_WLAN_MAC_APK", Group = "APK", CqaGroup = "WLAN", Description = "Verify wlan mac using APK command")]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    public class VerifyWlanMacAPK : BaseTest
    {
        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// When true, colons are stripped from the phone's reply, so "AA:BB:CC:DD:EE:FF" is
        /// compared as "AABBCCDDEEFF".
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "include : for mac address utags")]
        public bool IncludeMacAddressColon
        {
            get; set;
        }

        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms
        {
            get; set;
        }

        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms
        {
            get; set;
        }

        /// <summary>
        /// Defaults to true, so a STOP failure is dropped.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures
        {
            get; set;
        }

        /// <summary>
        /// Static and shared by all instances; each command's retry loop gets this much time,
        /// measured from that command's own START.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "time to wait for device to perform system properties query in milliseconds")]
        public static long PropertiesTimeoutInMilliSeconds
        {
            get; set;
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,                 // test passed
            TestSkipped = 3,                // test skipped
        };

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as UnknownError and, inside the loops, is changed only by the GET_WLAN_MAC
            // branch.
            int error = (int)CfcNexTestErrorCodes.UnknownError;
            bool HasDeviceResource = false;
            string APK = "WLAN_Utility_NexTest";
            // Sent in this order, so the MAC read happens between the enable and disable commands.
            string[] Commands = { "enable_wlan", "GET_WLAN_MAC", "disable_wlan" };

            string utagName = "WLAN";

            string PhoneSetMacAddress = string.Empty;
            string BusinessMacAddress = string.Empty;
            string message;
         
            bool apkLockTaken = false;
            try
            {
                //
                // get the specified testport IP Interface from the PNP_DEVICES.XML file
                //
                var found = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice((int)portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if (found == null || found.NetworkConfiguration == null)
                {
                    error = (int)CfcNexTestErrorCodes.NetworkInterfaceNotFoundError;
                    if (found == null)
                    {
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return error;
                }

                string IPAddress = found.NetworkConfiguration.IPAddress;
                if (UpdateTestProgress != null) UpdateTestProgress((int)(portNumber), "waiting for APK lock");
                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // Taken after the network lookup, so the early return above leaves apkLockTaken
                // false.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, methodName, string.Format("using IP Address {0} to connect APK", IPAddress), TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null) UpdateTestProgress((int)(portNumber), "executing APK test");
                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(IPAddress);
                foreach (var cmd in Commands)
                {
                    string CMD = cmd;

                    // Rebuilt for each command: with Internal_TimeoutIn_ms = 2000 the second
                    // command becomes "TELL_PARAM_RX_TIMEOUT_MS=2000 GET_WLAN_MAC", while cmd
                    // keeps the bare name for the check below.
                    string TimeOutCMD = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

                    if (Internal_TimeoutIn_ms != 0)
                    {
                        CMD = TimeOutCMD + CMD;
                    }

                    // A new stopwatch per command, so each command gets its own time budget, which
                    // includes its START.
                    Stopwatch watch = Stopwatch.StartNew();
                    Pritatro.AndroidInterface.START START = new Pritatro.AndroidInterface.START(APK);
                    START.Execute();
                    // START runs for every command but STOP only once after all of them; this flag
                    // records that a START succeeded.
                    HasDeviceResource = true;

                    Pritatro.AndroidInterface.TELL TELLObject = new Pritatro.AndroidInterface.TELL(APK, CMD);
                    int PropertiesQueriedCount = 0;
                    // The loop ends when the time limit passes or error is NoError. Because only
                    // the GET_WLAN_MAC branch changes error, the other commands loop on whatever
                    // value error held when they began.
                    do
                    {
                        TELLObject.Execute();
                        PhoneSetMacAddress = string.Empty;
                        BusinessMacAddress = string.Empty;
                        // 3500 ms pause per pass; with the default 60000 ms this allows at most 18
                        // passes for one command.
                        System.Threading.Thread.Sleep(3500);
						
                        // Compared against the bare name in cmd, not CMD, so a timeout prefix does
                        // not prevent the match.
                        if (cmd.Equals("GET_WLAN_MAC", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // If the WLAN unit data is missing, its code is returned at once
                            // without the STOP step; finally still releases the lock.
                            error = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, utagName, CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing,
                                                                             ref parametricdata, out BusinessMacAddress);
                            if (error != (int)CfcNexTestErrorCodes.NoError)
                            {
                                return error;
                            }

                            PhoneSetMacAddress = TELLObject.GetResponseParameterValue("MAC_ADDRESS");
                            Logger.LogMessage(LogGroup, methodName, string.Format("System property parameter is MAC_ADDRESS with Tell CMD {0} and response is {1}", CMD, PhoneSetMacAddress), TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
							
							// format response without color or whatever character has in it
							if(IncludeMacAddressColon)
							{
								PhoneSetMacAddress = Regex.Replace(PhoneSetMacAddress, @"[:]", string.Empty);
							}
							
							// Ordinal and case-insensitive, so "aabbccddeeff" equals
							// "AABBCCDDEEFF". A mismatch sets WLAN_MAC_MISMATCH, and the loop
							// retries the TELL.
							if (!PhoneSetMacAddress.Equals(BusinessMacAddress, StringComparison.OrdinalIgnoreCase))
							{
								error = (int)CfcNexTestErrorCodes.WLAN_MAC_MISMATCH;
								parametricdata.ErrorMessage = string.Format("business system WLAN MAC_ADDRESS <{0}> does not match phone value <{1}>", BusinessMacAddress, PhoneSetMacAddress);
								Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
							}
                        }
                        PropertiesQueriedCount++;

                    } while ((watch.ElapsedMilliseconds < PropertiesTimeoutInMilliSeconds) && (error != (int)CfcNexTestErrorCodes.NoError));
                }

                // Runs once after all three commands, stopping the app that was started for each
                // of them.
                if (HasDeviceResource)
                {
                    try
                    {
                        Pritatro.AndroidInterface.STOP STOP = new Pritatro.AndroidInterface.STOP(APK);
                        STOP.Execute();
                    }
                    catch (Exception e3)
                    {
                        if (!IgnoreStopFailures)
                        {
                            string exceptionMsg = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", e3.Message, e3.StackTrace);
                            Logger.LogMessage(LogGroup, methodName, exceptionMsg, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = e3.Message;
                            error = (int)CfcNexTestErrorCodes.StopActivityException;
                            return error;
                        }
                    }
                }
                error = (int)CfcNexTestErrorCodes.NoError;
            }
            catch (testcommandsharp.TestCommandException tcs)
            {
                parametricdata.ErrorMessage = tcs.Message;
                error = (int)CfcNexTestErrorCodes.ADBSHEXCEPTIONERROR;
                string exceptionMsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcs.ErrorCode, tcs.Message, tcs.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exceptionMsg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e2)
            {
                string exceptionMsg = string.Format("Exception Message {0}, Stack Trace {1}", e2.Message, e2.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exceptionMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e2.Message;
                error = (int)CfcNexTestErrorCodes.GenericExceptionError;
            }
            finally
            {
                // Releases the monitor only if Enter succeeded, including after returns from
                // inside the loops.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return error;
        }
    }
}
