/*
 * Asks the device's app layer to stop all running activities with a single STOP_ALL command. It
 * locates the port's network interface, waits for the shared APK lock, connects to the device's IP
 * address and sends the command. By default a failure to stop is ignored. With IgnoreStopFailures
 * false it returns APKStopCommandFailed instead. Other exceptions become CatchAllErrorCode, and
 * the lock is released in finally on every path.
 */
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;
using PnPDeviceManagement;
using System;
using System.Reflection;
using System.Windows.Forms;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "STPALL",
        Name = "STOP_ALL_APK",
        Group = "APK",
        CqaGroup = "Cfc Verification",
        Description = "Clean-up activities is complete using APK STOP_ALL command")]
    public class StopAllActivitiesAPK : BaseTest
    {
        /// <summary>
        /// Static, so it is set in the static constructor, whose DeclaringType is this class,
        /// giving "StopAllActivitiesAPK".
        /// </summary>
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        #region Parameters
        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Defaults to true here, so a STOP_ALL exception leaves the result at Passed unless this
        /// is turned off.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures { get; set; }
        #endregion

        #region Pre Conditions
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        #endregion

        /// <summary>
        /// Sends no TELL commands and reads no response fields. The outcome depends only on finding
        /// the interface, connecting, and whether STOP_ALL throws.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.Passed;
            bool apkLockTaken = false;
            try
            {

                PnPDeviceInterface mydevice = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if (mydevice == null || mydevice.NetworkConfiguration == null)
                {
                    result = (int)CfcNexTestErrorCodes.ExpectedValueNotFound;
                    if (mydevice == null)
                        parametricdata.ErrorMessage = string.Format("Network Interface not found for port {0}", portNumber);
                    else
                        parametricdata.ErrorMessage = string.Format("Network Configuration not found for port {0}", portNumber);
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    return result;
                }

                string ipaddr = mydevice.NetworkConfiguration.IPAddress;

                if (UpdateTestProgress != null)
                    UpdateTestProgress((int)portNumber, "waiting for APK lock");

                Logger.LogMessage(LogGroup, MethodName, "waiting for APK execute lock...",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Uses the same _apklock as the eSIM test, so STOP_ALL cannot run while another
                // test holds an APK session.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);

                Logger.LogMessage(LogGroup, MethodName, string.Format("using IP Address {0} to connect APK", ipaddr),
                   System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                if (UpdateTestProgress != null)
                    UpdateTestProgress((int)portNumber, "executing APK test");

                AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                AndroidAPI.ConnectToDevice(ipaddr);
                // The inner try separates a STOP_ALL failure, which IgnoreStopFailures can excuse,
                // from connection failures, which reach the outer catch.
                try
                {
                    Logger.LogMessage(LogGroup, MethodName, "Sending STOP_ALL_PROPERTIES",
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    STOP_ALL cmd = new STOP_ALL();
                    cmd.Execute();
                }
                catch (Exception ex)
                {
                    if (!IgnoreStopFailures)
                    {
                        string message = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                        Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = ex.Message;
                        result = (int)CfcNexTestErrorCodes.APKStopCommandFailed;
                        // Returning from inside the try still runs the finally block, so the lock
                        // is released on this path too.
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.CatchAllErrorCode;
            }
            finally
            {
                // apkLockTaken stays false when the method returns before Enter, for example when
                // the network interface is missing, so Exit is never called without the lock held.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }
}
