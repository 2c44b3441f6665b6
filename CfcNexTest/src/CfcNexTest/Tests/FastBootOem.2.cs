/*
 * Runs a fastboot OEM command on the device at the given port through the native
 * Fastboot.FastbootOEM call and keeps the text reply in OemResponse. Execute rejects an empty
 * command first. It then creates a hidden window whose caption is the port number and whose handle
 * goes to the native call. The command is copied into unmanaged ANSI memory and a 256-character
 * reply buffer is passed in. A native error code is logged and stored as the result reading, while
 * the test returns its own failure code, and the finally block frees the unmanaged string on every
 * path.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace CfcNexTest.Tests
{
    public class FastBootOem : Fastboot
    {
        /// <summary>
        /// A field initializer runs inside this class's constructor, so DeclaringType is
        /// FastBootOem even for a derived type, and that name becomes the log group.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PhoneConstants.TEST_RAW_RESULT_PASSED,
            TestSkipped = PhoneConstants.TEST_RAW_RESULT_SKIPPED
        }

        [TestParameter(DefaultValue = "", Description = "oem command")]
        public string OemCommand { get; set; }

        /// <summary>
        /// Reset to empty at the start of each Execute, so after a failed run it never holds a
        /// reply from an earlier run.
        /// </summary>
        public string OemResponse { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            // Both inherited fields are set before anything else because _myDevice is handed to
            // FastbootOEM below.
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);

            string methodName = MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retval = BaseTest.NO_ERROR;

            IntPtr intPtrS = IntPtr.Zero;
            OemResponse = string.Empty;

            try
            {
                parametricdata.TestHasVariableResultReading = true;

                // An empty command returns FastBootFailExecFBOemBadParam before any window or
                // unmanaged memory exists. A null command throws here instead and ends in the
                // catch block.
                if (this.OemCommand.Length <= 0)
                {
                    retval = (int)CfcNexTestErrorCodes.FastBootFailExecFBOemBadParam;
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Invalid value for oem command '{0}'", this.OemCommand), TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retval);
                    return retval;
                }
              
                var dummyWnd = new DummyWindow();

                var createParams = new CreateParams();
                createParams.Caption = portNumber.ToString();
                // The handle is created with the port number as caption and is passed to
                // FastbootOEM. The properties set after it give the window the port, this test and
                // the logging context.
                dummyWnd.CreateHandle(createParams);
                dummyWnd.PnPPortNumber = portNumber;
                dummyWnd.test = this;
                dummyWnd.Logger = BaseTest.Logger;
                dummyWnd.LogGroup = LogGroup;
                dummyWnd.LogMethodName = methodName;

                int tool = SetProductAttributes.FastBootClass;
               
                // Once intPtrS is non-zero, the finally block frees this allocation on every path,
                // including the early return on a native error and any exception.
                intPtrS = Marshal.StringToHGlobalAnsi(this.OemCommand);
                StringBuilder resBuf = new StringBuilder(256);

                retval = Fastboot.FastbootOEM(intPtrS, resBuf, tool, dummyWnd.Handle, _myDevice);

                dummyWnd.DestroyHandle();
                
                if (retval != (int)CfcNexTestErrorCodes.FastBootNoError)
                {
                    string exceptionMsg = string.Format("oem fastboot api returned error code {0}", retval);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = exceptionMsg;
                    parametricdata.ResultReading = retval;
                    // The native code is kept in ResultReading and ErrorMessage, and the caller
                    // receives FastBootFailExecFBOem instead.
                    retval = (int)CfcNexTestErrorCodes.FastBootFailExecFBOem;
                    return retval;
                }

                // Reached only on FastBootNoError. ResultReading is not written on this path.
                OemResponse = resBuf.ToString();

            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retval = -7739999;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);

                if (intPtrS != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(intPtrS);
                }
            }

            return retval;
        }
    }

}
