/*
 * Reads the run-in status record from the phone through the DATABASE helper app and stores it as a
 * numeric reading. Execute looks up the port's network interface and takes the shared _apklock. It
 * then connects to that IP, starts the app, sends one get_record TELL and stops the app. The first
 * comma-separated field of the VALUES reply is mapped to a PreConditionEnum value in
 * parametricdata.ResultReading. The lock is held from before connecting until the finally block,
 * so tests sharing _apklock use the Android connection one at a time, and failures come back as
 * CfcNexTestErrorCodes values rather than exceptions.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using Pritatro.AndroidInterface;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "GRUNIN", Name = "GET_RUNIN_TEST_APK", Group = "modem", CqaGroup = "modem", Description = "gets the status of runin test process")]
    public class GetRunInTestFlagAPK : BaseTest
    {
        /// <summary>
        /// This is an instance field initializer, so GetCurrentMethod returns the constructor, and
        /// its DeclaringType gives this class's name as the log group.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// A nonzero value is put in front of the TELL command as a TELL_PARAM_RX_TIMEOUT_MS
        /// prefix; 0 sends the command unchanged.
        /// </summary>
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

        [TestParameter(DefaultValue = "false", Description = "whether to ignore stop activity failuers")]
        public bool IgnoreStopFailures
        {
            get; set;
        }

        /// <summary>
        /// Values written to ResultReading: PASS gives 1, FAIL gives 2 and UNTESTED gives 3.
        /// TestSkipped and RunInTestNotExecuted share the value 3, so an untested reading equals
        /// the skipped value.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,                 // test passed
            TestSkipped = 3,                // test skipped
            RunInTestPass = 1,              // pass
            RunInTestFail = 2,              // fail
            RunInTestNotExecuted = 3,       // untested
        };

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
            int error = (int)CfcNexTestErrorCodes.NoError;

            string APK = "DATABASE";
            string CMD = "get_record table=runin_test record=RunIn_test_tag";
            // Example: with Internal_TimeoutIn_ms = 5000 the command sent is
            // "TELL_PARAM_RX_TIMEOUT_MS=5000 get_record table=runin_test record=RunIn_test_tag".
            // The trailing space in the format keeps the prefix apart from the command.
            string TimeOutCMD = string.Format("TELL_PARAM_RX_TIMEOUT_MS={0} ", Internal_TimeoutIn_ms);

            if (Internal_TimeoutIn_ms != 0)
            {
                CMD = TimeOutCMD + CMD;
            }

            bool HasDeviceResource = false;
            string response = null;
            bool apkLockTaken = false;
            try
            {
                //
                // get the specified testport IP Interface from the PNP_DEVICES.XML file
                //
                var found = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice((int)portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                // This return happens before the lock is taken, so apkLockTaken stays false and
                // finally does not call Monitor.Exit.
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
                // The ref flag is set only once the monitor is really acquired, so finally
                // releases it exactly when it was taken, even if Enter itself is interrupted.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, methodName, string.Format("using IP Address {0} to connect APK", IPAddress), TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
                if (UpdateTestProgress != null) UpdateTestProgress((int)(portNumber), "executing APK test");
                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(IPAddress);
                Pritatro.AndroidInterface.START START = new Pritatro.AndroidInterface.START(APK);
                START.Execute();
                // Records that START succeeded, so STOP is sent only for an app that was started.
                HasDeviceResource = true;

                Pritatro.AndroidInterface.TELL TELLObject = new Pritatro.AndroidInterface.TELL(APK, CMD);
                TELLObject.Execute();
                response = TELLObject.GetResponseParameterValue("VALUES");
                Logger.LogMessage(LogGroup, methodName, string.Format("Phone response: {0}", response), TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);

                // If STOP fails, StopActivityException is returned unless IgnoreStopFailures is
                // true. In that case the exception is dropped and the response is still evaluated.
                try
                {
                    if (HasDeviceResource)
                    {
                        Pritatro.AndroidInterface.STOP STOP = new Pritatro.AndroidInterface.STOP(APK);
                        STOP.Execute();
                    }
                }
                catch (Exception e3)
                {
                    if (!IgnoreStopFailures)
                    {
                        string exceptionMsg = string.Format("StopActivity Exception Message {0}, Stack Trace {1}", e3.Message, e3.StackTrace);
                        Logger.LogMessage(LogGroup, methodName, exceptionMsg, TraceEventType.Error, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = e3.Message;
                        error = (int)CfcNexTestErrorCodes.StopActivityException;
                        return error;
                    }
                }

                error = (int)CfcNexTestErrorCodes.NoError;

                // Only the first field is compared; for example "PASS,extra" becomes "PASS" and
                // gives a reading of 1.
                if (response.Contains(","))
                {
                    response = response.Split(',')[0];
                }

                // Matching ignores case, so "pass" also counts. Any other text leaves
                // ResultReading untouched and returns InvalidResponseData.
                if (response.Equals("PASS", StringComparison.InvariantCultureIgnoreCase))
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.RunInTestPass;
                }
                else if (response.Equals("FAIL", StringComparison.InvariantCultureIgnoreCase))
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.RunInTestFail;
                }
                else if (response.Equals("UNTESTED", StringComparison.InvariantCultureIgnoreCase))
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.RunInTestNotExecuted;
                }
                else
                {
                    error = (int)CfcNexTestErrorCodes.InvalidResponseData;
                }
            }
            catch (Exception e2)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised, ignoring due to 12M request"), TraceEventType.Error, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
                string exceptionMsg = string.Format("Exception Message {0}, Stack Trace {1}", e2.Message, e2.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exceptionMsg, TraceEventType.Error, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = e2.Message;
                error = (int)CfcNexTestErrorCodes.GenericExceptionError;
            }
            finally
            {
                // Runs on every exit path, including the returns inside try, so the lock is never
                // left held.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, CfcNexTest.Tests.BaseTest.AddTimeToLogMessage);
            }

            return error;
        }
    }
}
