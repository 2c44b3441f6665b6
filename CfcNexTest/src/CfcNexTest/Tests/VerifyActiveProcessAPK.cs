/*
 * Connects to a device's Android helper over its network interface and checks whether a named
 * process is running. ServiceOrApplication selects the TELL command that lists services or
 * applications, together with the response keys that hold the count and each process name. An
 * optional RX timeout setting can be placed in front of that command. The device IP comes from the
 * port's network configuration, and the connect, START and TELL steps run while holding _apklock,
 * which finally releases only if it was taken. The returned code reports a match, an incomplete or
 * unreadable listing, or a setup or exception failure.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "CHAAPK", Name = "APK_APP_RUNNING", Group = "APK", CqaGroup = "Cfc Verification",
        Description = "Check for a specific active process")]
    public class VerifyActiveProcessAPK : BaseTest
    {
        /// <summary>
        /// Pre-condition error codes.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PreConditionAction.Pass,
            TestSkipped = PreConditionAction.Skip
        }

        /// <summary>
        /// Static and set in the type initializer, whose declaring type is this class, so it holds
        /// this class's own name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// The Internal Timeout value for APK Command
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Passed to AndroidAPI.SetConnectTimeout before connecting.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Compared after upper-casing, so "Service" or "Application" in any letter case works. Any
        /// other value returns InvalidServiceOrApplication, and null throws and ends in
        /// UnknownError.
        /// </summary>
        [TestParameter(DefaultValue = "Service", Description = "Service or Application")]
        public string ServiceOrApplication { get; set; }

        /// <summary>
        /// process name
        /// </summary>
        [TestParameter(DefaultValue = "TalkBack", Description = "Both, Service or Application")]
        public string ProcessToSearchFor { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Becomes NoError only once the process count parses; the loop may then change it
            // again.
            int nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            string apkCommand = null;
            // With Internal_TimeoutIn_ms = 5000 and Service, the sent text becomes
            // "TELL_PARAM_RX_TIMEOUT_MS=5000 GET_RUNNING_SERVICE_INFO"; the trailing space
            // separates the two parts.
            string commandWithTimeOut = $"TELL_PARAM_RX_TIMEOUT_MS={Internal_TimeoutIn_ms} ";
            string serviceName = "ServiceInfo";
            string responseValue = "0";
            string processName = null;
            string multipleResponseToken = null;
            string numberOfProcess = null;
            int processCount = 0;
            bool apkLockTaken = false;
            try
            {
                if (ServiceOrApplication.ToUpper().Equals("APPLICATION"))
                {
                    apkCommand = "GET_RUNNING_APP_INFO";
                    numberOfProcess = "NUMBER_OF_RUNNING_APPLICATIONS";
                    // Names are then read from PROCESS_NAME_0, PROCESS_NAME_1 and so on for
                    // applications, and from PROCESS_0, PROCESS_1 and so on for services.
                    multipleResponseToken = "PROCESS_NAME_";
                }
                else if (ServiceOrApplication.ToUpper().Equals("SERVICE"))
                {
                    apkCommand = "GET_RUNNING_SERVICE_INFO";
                    numberOfProcess = "NUMBER_OF_RUNNING_SERVICES";
                    multipleResponseToken = "PROCESS_";
                }
                else
                {
                    parametricdata.ErrorMessage = $"ServiceOrApplication value {ServiceOrApplication} is invalid";
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    nstatus = (int)CfcNexTestErrorCodes.InvalidServiceOrApplication;
                    return nstatus;
                }

                if (Internal_TimeoutIn_ms != 0)
                {
                    apkCommand = commandWithTimeOut + apkCommand;
                }

                PnPDeviceInterface pnpnetworkinterface = testcommandclass.MyManager.FindInterfaceForDevice(
                   portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // The IP address comes from the configuration, so both the interface and its
                // configuration must exist. Either one missing returns AspenItemNotFound, with a
                // message naming which one.
                if (pnpnetworkinterface == null || pnpnetworkinterface.NetworkConfiguration == null)
                {
                    nstatus = (int)CfcNexTestErrorCodes.AspenItemNotFound;
                    if (pnpnetworkinterface == null)
                    {
                        parametricdata.ErrorMessage = $"Network Interface not found for port {portNumber}";
                    }
                    else
                    {
                        parametricdata.ErrorMessage = $"Network Configuration not found for port {portNumber}";
                    }
                    Logger.LogMessage(LogGroup, methodname, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return nstatus;
                }

                string ipAddress = pnpnetworkinterface.NetworkConfiguration.IPAddress;
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }
                Logger.LogMessage(LogGroup, methodname, "waiting for APK execute lock...", TraceEventType.Information, AddTimeToLogMessage);
                // The ref flag is set only when the lock is actually acquired, so finally releases
                // it only then, including after the early return in the parse step.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                Logger.LogMessage(LogGroup, methodname, $"using IP Address {ipAddress} to connect APK", TraceEventType.Information, AddTimeToLogMessage);
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }
                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipAddress);

                // The "ServiceInfo" service is started before the TELL command is sent to it.
                new START(serviceName).Execute();

                int counter = 0;
                var service = new TELL(serviceName, apkCommand);
                service.Execute();
                responseValue = service.GetResponseParameterValue(numberOfProcess);
                if (!string.IsNullOrEmpty(responseValue))
                {
                    try
                    {
                        // Int32.Parse throws on non-numeric text or overflow; that case returns
                        // UnitDataSetDataError with a message. A zero or negative count skips the
                        // loop and leaves NoError.
                        processCount = Int32.Parse(responseValue);
                        nstatus = (int)CfcNexTestErrorCodes.NoError;
                    }
                    catch (Exception)
                    {
                        parametricdata.ErrorMessage = $"Process Count {responseValue} returned by APK is not valid int";
                        nstatus = (int)CfcNexTestErrorCodes.UnitDataSetDataError;
                        return nstatus;
                    }
                    // Stops at the first name that contains ProcessToSearchFor, both compared
                    // upper-cased, and gives ActiveProcessFound. It also stops at the first empty
                    // name, giving ProcessNameNotPresent. For example, count "2" with PROCESS_0
                    // "alpha" and PROCESS_1 "TalkBackService" matches at index 1. If no name
                    // matches, NoError remains.
                    for (counter = 0; counter < processCount; counter++)
                    {
                        processName = service.GetResponseParameterValue(multipleResponseToken + counter.ToString());
                        if (!string.IsNullOrEmpty(processName))
                        {
                            if (processName.ToUpper().Contains(ProcessToSearchFor.ToUpper()))
                            {
                                parametricdata.ErrorMessage = $"Found Process {ProcessToSearchFor} in running state";
                                nstatus = (int)CfcNexTestErrorCodes.ActiveProcessFound;
                                break;
                            }
                        }
                        else
                        {
                            nstatus = (int)CfcNexTestErrorCodes.ProcessNameNotPresent;
                            break;
                        }
                    }
                }
                else
                {
                    // An empty count value gives UnitDataSetDataError and leaves ErrorMessage
                    // unchanged.
                    nstatus = (int)CfcNexTestErrorCodes.UnitDataSetDataError;
                }

            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                // A TestCommandException maps to PercentPassAPK with its message; any other
                // exception maps to UnknownError.
                nstatus = (int)CfcNexTestErrorCodes.PercentPassAPK;
                string message = $"TestCommandException ErrorCode {tce.ErrorCode}, Message {tce.Message}, Stack Trace {tce.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                nstatus = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return nstatus;
        }
    }
}
