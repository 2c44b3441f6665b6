/*
 * Reboots a fastboot device through Fastboot.FastbootRebootNoWait. Execute sets the port and the
 * _myDevice matcher, creates a hidden DummyWindow captioned with the port number, passes its
 * handle and platformType to the native call, and destroys the window after it returns. The native
 * code is returned as the test result without translation, and no WaitForRemoval call follows.
 * Only exceptions are mapped, to TestExecutionError.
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
    [Test(Code = "FBRBTN", Name = "FASTBOOT_REBOOT_NO_WAIT_FOR_REMOVAL", Group = "FASTBOOT", CqaGroup = "Power Up", Description = "uses fastboot to reboot")]
    public class FastBootRebootNoWait : Fastboot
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
        /// Evaluated during construction, so the log group is "FastBootRebootNoWait".
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup { get { return loggroup; } }


        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            // The matcher delegate is set before the native call, which takes it as its last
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
                // Set even though the reading is never filled in on this path.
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
                dummy_window.test = this;
                dummy_window.Logger = BaseTest.Logger;
                dummy_window.LogGroup = LogGroup;
                dummy_window.LogMethodName = thisMethod;

                // The return value goes straight to the caller, so a fastboot error code such as 4
                // is reported as 4 rather than as a reboot failure code, and ErrorMessage stays
                // untouched.
                result = Fastboot.FastbootRebootNoWait(platformType, dummy_window.Handle, _myDevice);

                // The window is released once the call returns, whatever code came back.
                dummy_window.DestroyHandle();

            }
            catch (Exception ex)
            {
                // Any exception is logged with its stack trace and reported as TestExecutionError,
                // the only case where result is overwritten.
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;

                result = (int)CfcNexTestErrorCodes.TestExecutionError;
            }
            finally
            {
                // Logs the exit on every path, both after a normal return and after an exception.
                BaseTest.Logger.LogMessage(LogGroup, thisMethod, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                if (pUnitId != IntPtr.Zero) Marshal.FreeHGlobal(pUnitId);
                if (pFileName != IntPtr.Zero) Marshal.FreeHGlobal(pFileName);
            }

            // Carries the native reboot code unchanged, or TestExecutionError after an exception.
            return result;
        }


    }

}
