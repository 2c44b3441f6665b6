/*
 * Checks that the phone's Bluetooth MAC address, read through the Bluetooth_MacAddress helper app,
 * matches the ULMA1 value from the unit data set. Execute finds the port's network interface,
 * takes the shared _apklock, connects and starts the app. It then repeats a TELL query, a 3.5 s
 * pause, the ULMA1 lookup and the comparison until they match or PropertiesTimeoutInMilliSeconds
 * has passed. After the loop the app is stopped and the last comparison result is returned, while
 * finally releases the lock taken with Monitor.Enter.
 */
using System;
using System.Diagnostics;
using PnPDeviceManagement;
using Pritatro.AndroidInterface;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Text.RegularExpressions;

namespace CfcNexTest.Tests
{
    [Test(Code = "VBTMACAPK", Name = "CQA_VERIFY_BLUETOOTH_MAC_ADDRESS_APK", Group = "APK", CqaGroup = "BLUETOOTH", Description = "Verify bluetooth mac address using APK command")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class VerifyBlueToothMacAPK : BaseTest
    {
        /// <summary>
        /// This is a static field initializer, so it runs once per type; GetCurrentMethod is the
        /// static constructor, whose DeclaringType gives this class's name.
        /// </summary>
        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// When true, colons are removed from the phone's reply before comparing, so
        /// "AA:BB:CC:DD:EE:FF" is compared as "AABBCCDDEEFF". When false, the reply is compared as
        /// received.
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
        /// Defaults to true here, so a failing STOP is dropped and the comparison result stands.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures
        {
            get; set;
        }

        /// <summary>
        /// Static, so a value set through one instance applies to every instance of this class; it
        /// bounds the retry loop below.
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
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
            // Starts as UnknownError; each loop pass overwrites it through the unit data lookup
            // before it is tested.
            int error = (int)CfcNexTestErrorCodes.UnknownError;
            bool HasDeviceResource = false;
            string APK = "Bluetooth_MacAddress";
            string CMD = "GET_MAC_ADDRESS";
            string TimeOutCMD = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

            if (Internal_TimeoutIn_ms != 0)
            {
                CMD = TimeOutCMD + CMD;
            }
			
			string BusinessMacAddress = string.Empty;
			
			string PhoneSetBusinessBDADDR = string.Empty;

            string message = string.Empty;

            string utagName = "ULMA1";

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
                // Taken only after the network lookup, so the early return above leaves
                // apkLockTaken false.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, methodName, string.Format("using IP Address {0} to connect APK", IPAddress), TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null) UpdateTestProgress((int)(portNumber), "executing APK test");
                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(IPAddress);
                // The stopwatch starts before START, so app start-up time counts against
                // PropertiesTimeoutInMilliSeconds.
                Stopwatch watch = Stopwatch.StartNew();
                Pritatro.AndroidInterface.START START = new Pritatro.AndroidInterface.START(APK);
                START.Execute();
                HasDeviceResource = true;

                // Built once and executed again on every pass of the loop.
                Pritatro.AndroidInterface.TELL TELLObject = new Pritatro.AndroidInterface.TELL(APK, CMD);
                int PropertiesQueriedCount = 0;
                do
                {
                    TELLObject.Execute();
                    PhoneSetBusinessBDADDR = string.Empty;
                    BusinessMacAddress = string.Empty;
                    // Each pass sleeps 3500 ms. With the default 60000 ms limit there are at most
                    // 18 passes: after 17 passes at least 59500 ms have elapsed, which can still
                    // be under the limit, and after 18 at least 63000 ms have.
                    System.Threading.Thread.Sleep(3500);
					
                    // ULMA1 is read again on every pass. If it is missing, its error code is
                    // returned at once without the STOP step, while finally still releases the
                    // lock.
                    error = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, utagName, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing,
                                                                     ref parametricdata, out BusinessMacAddress);
                    if (error != (int)CfcNexTestErrorCodes.NoError)
                    {
                        return error;
                    }
                    
                    PhoneSetBusinessBDADDR = TELLObject.GetResponseParameterValue("BLUETOOTH_MAC_ADDRESS");
                    Logger.LogMessage(LogGroup, methodName, string.Format("System property parameter is BT MAC_ADDRESS with Tell CMD {0} and response is {1}", CMD, PhoneSetBusinessBDADDR), TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);

					// format response without color or whatever character has in it
					if(IncludeMacAddressColon)
					{
						PhoneSetBusinessBDADDR = Regex.Replace(PhoneSetBusinessBDADDR, @"[:]", string.Empty);
					}
					
                    // Ordinal and case-insensitive, so "aabbccddeeff" matches "AABBCCDDEEFF". A
                    // mismatch sets BLUETOOTH_MAC_MISMATCH and the message, which keeps the loop
                    // retrying.
                    if (!PhoneSetBusinessBDADDR.Equals(BusinessMacAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        error = (int)CfcNexTestErrorCodes.BLUETOOTH_MAC_MISMATCH;
                        parametricdata.ErrorMessage = string.Format("business system BT MAC_ADDRESS <{0}> does not match phone value <{1}>", BusinessMacAddress, PhoneSetBusinessBDADDR);
                        Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    }

                    PropertiesQueriedCount++;

                } while ((watch.ElapsedMilliseconds < PropertiesTimeoutInMilliSeconds) && (error != (int)CfcNexTestErrorCodes.NoError));

                // The helper app is stopped before a mismatch that outlasted the retry time is
                // returned.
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
                // A mismatch code is returned only after the app has been stopped; NoError falls
                // through.
                if (error != (int)CfcNexTestErrorCodes.NoError)
                {
                    return error;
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
                // inside the loop.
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
