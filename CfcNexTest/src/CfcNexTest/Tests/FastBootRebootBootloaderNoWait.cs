/*
 * Reboots a fastboot device into its bootloader through Fastboot.FastbootRebootBootloaderNoWait.
 * Execute sets the port and the _myDevice matcher, creates a hidden DummyWindow captioned with the
 * port number, passes its handle and platformType to the native call, and destroys the window once
 * the call returns. A non-Passed code maps to RebootBootloaderFailed, the same code
 * FastBootRebootBootloader uses, with the raw code kept as the reading. Exceptions become
 * TestExecutionError.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CfcNexTest;

using testcommandsharp;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    [Test(Code = "FBRBNW", Name = "FASTBOOT_REBOOT_BOOTLOADER_NO_WAIT", Group = "FASTBOOT", CqaGroup = "Power Up", Description = "uses fastboot to reboot to bootloader")]
    public class FastBootRebootBootloaderNoWait : Fastboot
    {
        #region Pre Condition Enum
        /// <summary>
        /// TestPassed is implicitly 0 and TestSkipped is fixed at 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3
        }
        #endregion

        /// <summary>
        /// Evaluated during construction, so the log group is "FastBootRebootBootloaderNoWait".
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup { get { return loggroup; } }


        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            // The matcher delegate is set before the native call, which receives it as its last
            // argument.
            _MyPortNumber = portNumber;
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);//set delegate method

            string thisMethod = System.Reflection.MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, thisMethod, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.Passed;
            IntPtr pUnitId = IntPtr.Zero;
            IntPtr pFileName = IntPtr.Zero;

            try
            {
                // Lets the raw fastboot code be stored as the reading when the call fails.
                parametricdata.TestHasVariableResultReading = true;

                DummyWindow dummy_window = new DummyWindow();
                CreateParams dummy_params = new CreateParams();

                // The caption must be set before CreateHandle, which applies it; it holds the port
                // number as text.
                dummy_params.Caption = portNumber.ToString();
                dummy_window.CreateHandle(dummy_params);
                // in case the device does not return a serial number, augment the hardware PnPPortNumber with the dummy windows handle to
                // produce a unique device id (port). This works well with multiple unknown devices connected that do no yet have a registered unique id (serial number) 
                dummy_window.PnPPortNumber = portNumber;
                // The test and logging context are attached after the handle is created and before
                // the handle goes to the native call.
                dummy_window.test = this;
                dummy_window.Logger = BaseTest.Logger;
                dummy_window.LogGroup = LogGroup;
                dummy_window.LogMethodName = thisMethod;

                // platformType comes from the base class and is passed unchanged with the window
                // handle and the matcher.
                result = Fastboot.FastbootRebootBootloaderNoWait(platformType, dummy_window.Handle, _myDevice);

                // The window is released once the call returns, whatever code it returned.
                dummy_window.DestroyHandle();

                // Example: a return of 3 gives ResultReading 3.0, ErrorMessage naming code 3, and
                // the return code RebootBootloaderFailed.
                if (result != (int)CfcNexTestErrorCodes.Passed)
                {
                    string logMessage = string.Format("fastboot api returned error code {0}", result);
                    BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ResultReading = (double)result;
                    parametricdata.ErrorMessage = logMessage;

                    result = (int)CfcNexTestErrorCodes.RebootBootloaderFailed;

                    return result;

                }

            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack trace and reported as TestExecutionError.
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;

                result = (int)CfcNexTestErrorCodes.TestExecutionError;
            }
            finally
            {
                // Logs the exit on every path, including the early return on failure.
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                if (pUnitId != IntPtr.Zero) Marshal.FreeHGlobal(pUnitId);
                if (pFileName != IntPtr.Zero) Marshal.FreeHGlobal(pFileName);
            }

            return result;
        }


    }

}
