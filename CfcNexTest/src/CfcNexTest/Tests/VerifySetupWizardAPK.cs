/*
 * Waits for the phone's setup wizard to finish by polling a status value over the APK connection.
 * Execute finds the device's network address, takes the shared APK lock, connects and starts the
 * SetupWizard feature. It then repeats one GET_SETUPWIZARD_STATUS TELL, 5 seconds apart, until the
 * status is COMPLETED or the wizard timeout has passed. Both exception handlers turn errors into
 * codes, and finally releases the lock if it was taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Diagnostics.Contracts;
using testcommandsharp;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using Pritatro.AndroidInterface;

namespace CfcNexTest.Tests
{
    [Test(
        Code = "VRSWIZ",
        Name = "VERIFY_SETUP_WIZARD_APK",
        Group = "APK",
        CqaGroup = "Cfc Verification",
        Description = "Verify setup wizard is complete using APK command")]
    public class VerifySetupWizardAPK : BaseTest
    {
        // Local Static Variables
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Returns the log group name. The static initializer above sets it to
        /// "VerifySetupWizardAPK" through the type initializer's DeclaringType.
        /// </summary>
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [TestParameter(DefaultValue = "SETUPWIZARD_STATUS", Description = "identifiers to validate")]
        public string ValuestoValidate { get; set; }

        [TestParameter(DefaultValue = "0", Description = "internal apk timeout in ms, leave as 0 to disable command")]
        public int Internal_TimeoutIn_ms { get; set; }

        [TestParameter(DefaultValue = "60000", Description = "apk socket connect timeout in ms")]
        public int Connect_TimeoutIn_ms { get; set; }

        /// <summary>
        /// Static, so one value is shared by every instance of this test in the process. With the
        /// default 60000 ms and 5000 ms between polls there are at most 13 status reads, since the
        /// 13th cannot come before 12 × 5000 = 60000 ms.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "time to wait for device to perform full power on in milliseconds")]
        public static long WizardTimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// Preconditions for this test
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
        }

        /// <summary>
        /// Main point of execution for individual test.  Called from main execution thread.
        /// </summary>
        /// <param name="testname">Test Name</param>
        /// <param name="portNumber">Port Number currently being executed on</param>
        /// <returns>Result of the test case (pass \ fail), and the current test step</returns>
        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandsharp.testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Apart from errors, this changes only when a RUNNING or COMPLETED status is read. Any
            // other status leaves the previous code in place.
            int returnCode = (int)CfcNexTestErrorCodes.TestNotRun;
            string cfcDataResult = String.Empty;
            String myFunctionname = "SetupWizard";
            string testapkcommands = "GET_SETUPWIZARD_STATUS";
            // With a non-zero timeout, for example 500, the TELL text becomes
            // "TELL_PARAM_RX_TIMEOUT_MS=500 GET_SETUPWIZARD_STATUS". Zero leaves the bare command.
            string apkTimeout = String.Format("{0}{1}", "TELL_PARAM_RX_TIMEOUT_MS=" + Internal_TimeoutIn_ms, " ");
            if (Internal_TimeoutIn_ms != 0)
            {
                testapkcommands = apkTimeout + testapkcommands;
            }

            string tempDataResult = String.Empty;

            bool apkLockTaken = false;
            try
            {
                // get ip address only for connection to APK
                PnPDeviceInterface apkNetworkIf;
                // A missing interface or configuration returns DeviceIsOff before the lock is
                // taken, so finally only logs the exit.
                apkNetworkIf = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if ((apkNetworkIf == null) || (apkNetworkIf.NetworkConfiguration == null))
                {
                    returnCode = (int)CfcNexTestErrorCodes.ADBCommandWithResponse_DeviceIsOff;
                    if (apkNetworkIf == null)
                    {
                        parametricdata.ErrorMessage = String.Format("Network Interface not found for port {0}", portNumber);
                    }
                    else
                    {
                        parametricdata.ErrorMessage = String.Format("Network Configuration not found for port {0}", portNumber);
                    }
                    Logger.LogMessage(LogGroup, methodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return returnCode;
                }
                string ipAddress = apkNetworkIf.NetworkConfiguration.IPAddress;


                // update status
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "waiting for APK lock");
                }

                Logger.LogMessage(LogGroup, methodName, "waiting for APK execute lock...",
                                      TraceEventType.Information, AddTimeToLogMessage);
                // Held from here until finally, across the whole polling loop. Any other code
                // locking _apklock waits for the entire wizard check.
                System.Threading.Monitor.Enter(_apklock, ref apkLockTaken);
                Logger.LogMessage(LogGroup, methodName, "using IP Address " + ipAddress + " to connect APK",
                                      TraceEventType.Information, AddTimeToLogMessage);

                // update status
                if (UpdateTestProgress != null)
                {
                    UpdateTestProgress(portNumber, "executing APK test");
                }


                Pritatro.AndroidInterface.AndroidAPI.SetConnectTimeout(Connect_TimeoutIn_ms);
                Pritatro.AndroidInterface.AndroidAPI.ConnectToDevice(ipAddress);

                Stopwatch myStopwatch = Stopwatch.StartNew();

                // One START opens the feature, and the same TELL object is executed again on every
                // poll.
                START myStart = new START(myFunctionname);
                TELL myTell = new TELL(myFunctionname, testapkcommands);
                int counter = 0;

                myStart.Execute();

                while (true)
                {
                    // The first poll runs at once and later polls wait 5000 ms, so a wizard that
                    // is already complete causes no delay.
                    if (counter > 0)
                    {
                        Thread.Sleep(5000);  //milliseconds
                    }
                    myTell.Execute();

                    // If the response has no status and this returns null, the Equals call below
                    // throws and the test ends with GeneralException.
                    tempDataResult = myTell.GetResponseParameterValue("SETUPWIZARD_STATUS");
                    Logger.LogMessage(LogGroup, methodName,
                                                     String.Format("Setup Wizard status is {0}", tempDataResult),
                                                     TraceEventType.Error, AddTimeToLogMessage);

                    // Case is ignored. A RUNNING status records NotCompleted, which becomes the
                    // result if time runs out; a code set by an earlier poll survives later
                    // unrecognised replies.
                    if (tempDataResult.Equals("RUNNING", StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnCode = (int)CfcNexTestErrorCodes.VerifySetupWizard_NotCompleted;
                    }
                    else if (tempDataResult.Equals("COMPLETED", StringComparison.InvariantCultureIgnoreCase))
                    {
                        returnCode = (int)CfcNexTestErrorCodes.Success;
                    }

                    counter++;

                    // Both exit conditions are checked only after a poll, so the status is always
                    // read at least once, even with a timeout of zero or less.
                    if ((myStopwatch.ElapsedMilliseconds >= WizardTimeoutInMilliSeconds) ||
                        (returnCode == (int)CfcNexTestErrorCodes.Success))
                    {
                        break;
                    }
                }
            }
            catch (TestCommandException testcommandExcept)
            {
                // A TestCommandException reports ADBCommandWithResponse_Exception with its
                // message; any other exception becomes GeneralException.
                parametricdata.ErrorMessage = testcommandExcept.Message;
                returnCode = (int)CfcNexTestErrorCodes.ADBCommandWithResponse_Exception;
                string result = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandExcept.ErrorCode, testcommandExcept.Message, testcommandExcept.StackTrace);
                Logger.LogMessage(LogGroup, methodName, result, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                String result = String.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, result, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returnCode = (int)CfcNexTestErrorCodes.GeneralException;
            }
            finally
            {
                // Exit runs only when Enter succeeded; the early missing-interface return never
                // took the lock.
                if (apkLockTaken)
                {
                    System.Threading.Monitor.Exit(_apklock);
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }   // end Execute
    }   // end class VerifySetupWizardAPK
}   // end namespace CfcNexTest.Tests
