/*
 * Checks that the phone's clock agrees with the host PC's local clock, field by field. Execute
 * finds the port's network interface, then, inside a lock on the shared _apklock, connects, starts
 * the SystemTime helper app and sends one GET_SYSTEMTIME TELL. It reads the host time once and,
 * for each name in ValuestoValidate, compares the reply parameter of that name with the host field
 * formatted as digits. The first unknown name, empty reply or mismatch returns its error code. If
 * all fields match, the app is stopped and NoError is returned.
 */
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "VRSYST", Name = "VERIFY_SYSTEM_TIME_APK", Group = "APK", CqaGroup = "Cfc Verification", Description = "Verify system time using APK command")]
    public class VerifySystemTimeAPK : BaseTest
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
        /// Split on commas with no trimming, so "YEAR, MONTH" yields " MONTH", which reaches the
        /// default case and returns InvalidParameter. Accepted names are YEAR, MONTH, DAY, HOUR,
        /// MINUTE and SECOND, matched case-sensitively.
        /// </summary>
        [TestParameter(DefaultValue = "YEAR,MONTH,DAY,HOUR,MINUTE", Description = "System time parameters to verify")]
        public string ValuestoValidate
        {
            get;
            set;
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
        /// Defaults to false here, so a STOP failure returns StopActivityException even when every
        /// field matched.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures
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
            bool HasDeviceResource = false;
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
            int error = (int)CfcNexTestErrorCodes.UnknownError;

            string APK = "SystemTime";
            string CMD = "GET_SYSTEMTIME";
            string TimeOutCMD = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);
            if (Internal_TimeoutIn_ms != 0)
            {
                CMD = TimeOutCMD + CMD;
            }

            string ResponseValue = string.Empty;
            string ExpectedValue = string.Empty;

            Pritatro.AndroidInterface.TELL TELLObject = null;
            DateTime HostDateTime;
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
                // A lock statement releases the monitor however control leaves the block,
                // including the returns and exceptions below, so no taken-flag is needed here.
                lock (_apklock)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("using IP Address {0} to connect APK", IPAddress), TraceEventType.Information, AddTimeToLogMessage);
                    if (UpdateTestProgress != null) UpdateTestProgress((int)(portNumber), "executing APK test");
                    Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                    Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(IPAddress);
                    Pritatro.AndroidInterface.START START = new Pritatro.AndroidInterface.START(APK);
                    START.Execute();
                    HasDeviceResource = true;

                    TELLObject = new Pritatro.AndroidInterface.TELL(APK, CMD);
                    TELLObject.Execute();

                    // Read once after the TELL has completed, so every field is checked against
                    // one host instant. DateTime.Now is local time, so the phone's reply matches
                    // only in the same local time.
                    HostDateTime = System.DateTime.Now;
                    //
                    // parse the PC's system time and compare it with the Android's system properties
                    //
                    foreach (var v in ValuestoValidate.Split(','))
                    {
                        ResponseValue = string.Empty;
                        ExpectedValue = string.Empty;

                        // The reply is read before the switch, so an unknown name is rejected in
                        // the default case before its empty reply would be tested.
                        ResponseValue = TELLObject.GetResponseParameterValue(v);
                        switch (v)
                        {
                            case "YEAR":
                                // Example: at 09:05:07 local time, HOUR gives "09", MINUTE "05"
                                // and SECOND "07"; YEAR is formatted with four digits.
                                ExpectedValue = string.Format("{0}", HostDateTime.Year.ToString("D4"));
                                break;
                            case "MONTH":
                                ExpectedValue = string.Format("{0}", HostDateTime.Month.ToString("D2"));
                                break;
                            case "DAY":
                                ExpectedValue = string.Format("{0}", HostDateTime.Day.ToString("D2"));
                                break;
                            case "HOUR":
                                ExpectedValue = string.Format("{0}", HostDateTime.Hour.ToString("D2"));
                                break;
                            case "MINUTE":
                                ExpectedValue = string.Format("{0}", HostDateTime.Minute.ToString("D2"));
                                break;
                            case "SECOND":
                                ExpectedValue = string.Format("{0}", HostDateTime.Second.ToString("D2"));
                                break;
                            default:
                                string InvalidParameterMsg = string.Format("Invalid parameter '{0}' used", v);
                                Logger.LogMessage(LogGroup, methodName, InvalidParameterMsg, TraceEventType.Error, AddTimeToLogMessage);
                                return (int)CfcNexTestErrorCodes.InvalidParameter;

                        }

                        //
                        // day, month, hour, minute and second values should have leading 0s so adjust the response when neccessary
                        //
                        if (!string.IsNullOrEmpty(ResponseValue) && ResponseValue.Length < 2)
                        {
                            ResponseValue = string.Format("0{0}", ResponseValue);
                        }

                        Logger.LogMessage(LogGroup, methodName, string.Format("PC's system {0} is {1}", v, ExpectedValue), TraceEventType.Information, AddTimeToLogMessage);
                        Logger.LogMessage(LogGroup, methodName, string.Format("Phone's system {0} is {1}", v, ResponseValue), TraceEventType.Information, AddTimeToLogMessage);

                        // An empty reply gives InvalidParameter, the same code as an unknown name;
                        // neither path sets parametricdata.ErrorMessage.
                        if (string.IsNullOrEmpty(ResponseValue))
                        {
                            string InvalidParameterMsg = string.Format("Check for invalid parameter '{0}' used", v);
                            Logger.LogMessage(LogGroup, methodName, InvalidParameterMsg, TraceEventType.Error, AddTimeToLogMessage);
                            return (int)CfcNexTestErrorCodes.InvalidParameter;
                        }
                        else if (!ResponseValue.Equals(ExpectedValue, StringComparison.InvariantCultureIgnoreCase))
                        {
                            string msg = string.Format("Phone's system '{0}={1}' does NOT match PC's system '{2}={3}' ", v, ResponseValue, v, ExpectedValue);
                            Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                            // Assigns and returns in one step; like the other returns in this
                            // loop, it leaves before the STOP step.
                            return error = (int)CfcNexTestErrorCodes.INVALID_SYSTEM_TIME_ERROR;
                        }
                    }

                    // Reached only when every listed field matched.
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

                    // Set while still inside the lock, after the app was stopped or its STOP
                    // failure was ignored.
                    error = (int)CfcNexTestErrorCodes.NoError;

                } // end lock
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
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return error;
        }
    }
}
