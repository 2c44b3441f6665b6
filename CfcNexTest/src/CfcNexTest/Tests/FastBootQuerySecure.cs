/*
 * Reads one fastboot variable from the device on a port, "secure" unless the recipe says
 * otherwise, and maps its text reply to a security-state reading. Execute checks for an ADB
 * interface and creates a hidden window for the native call. It passes an ANSI copy of the
 * variable name, a reply buffer with capacity 256, a timeout and the _myDevice delegate to
 * FastbootGetVar, then destroys the window. A reply of yes or on sets ResultReading to
 * PhoneSecure, no or off sets PhoneUnsecure, and any other reply fails the test. The finally block
 * logs the exit and frees the unmanaged variable name on every path.
 */
using System;
using System.Windows.Forms;
using testcommandsharp;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CfcNexTest.Tests
{
    [Test(Code = "FBQYSC",
        Name = "FASTBOOT_QUERY_SECURE",
        Group = "FASTBOOT",
        CqaGroup = "reflash",
        Description = "queries the security state of the unit")]
    public class FastBootQuerySecure : Fastboot
    {
        /// <summary>
        /// Sent to FastbootGetVar as the name of the variable whose value is read.
        /// </summary>
        [TestParameter(DefaultValue = "secure", Description = "secure variable name")]
        public string SecureVariable
        { get; set; }

        //Indicate the group that should appear in the log
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// The initializer runs in this class's constructor, so log entries are grouped under
        /// FastBootQuerySecure.
        /// </summary>
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// PhoneSecure (4) and PhoneUnsecure (5) are the values Execute writes to ResultReading for
        /// a recognised reply; the other two members reuse CfcNexTestErrorCodes values.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped,
            PhoneSecure = 4,
            PhoneUnsecure = 5
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);

            int iStatus = 0;
            string sMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, sMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            IntPtr pPolarity = IntPtr.Zero;

            try
            {
                // Set before any check, so the flag is on even when Execute returns early.
                parametricdata.TestHasVariableResultReading = true;

                // Checked before the window or unmanaged memory is created, so this return needs
                // no cleanup.
                PnPDeviceInterface pnpInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (pnpInterface == null || string.IsNullOrEmpty(pnpInterface.PnPDbccName))
                {
                    iStatus = (int)CfcNexTestErrorCodes.ADBInterfaceNoHandle;
                    Logger.LogMessage(LogGroup, sMethodName, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                // The window exists only for the FastbootGetVar call and is destroyed as soon as
                // it returns.
                DummyWindow dummyWindow = new DummyWindow();
                CreateParams CP1 = new CreateParams();
                CP1.Caption = portNumber.ToString();
                dummyWindow.CreateHandle(CP1);
                dummyWindow.PnPPortNumber = portNumber;
                dummyWindow.test = this;
                dummyWindow.Logger = Logger;
                dummyWindow.LogGroup = LogGroup;
                dummyWindow.LogMethodName = sMethodName;

                int TimeoutInMilliseconds = SetProductAttributes.FastBootClass;

                // pPolarity holds the ANSI copy of the variable name; finally frees it if it was
                // allocated.
                pPolarity = Marshal.StringToHGlobalAnsi(SecureVariable);
                StringBuilder ResponseBuffer = new StringBuilder(256);
                iStatus = (int)FastbootGetVar(pPolarity, ResponseBuffer, TimeoutInMilliseconds, dummyWindow.Handle, _myDevice);
                dummyWindow.DestroyHandle();
                // The native status goes to ResultReading and the test returns
                // OemSendWriteApiReturnedBad, the same code the OEM test uses.
                if (iStatus != 0)
                {
                    string message = string.Format("getvar fastboot api returned error code {0}", iStatus);
                    Logger.LogMessage(LogGroup, sMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    parametricdata.ResultReading = iStatus;
                    iStatus = (int)CfcNexTestErrorCodes.OemSendWriteApiReturnedBad;
                    return iStatus;
                }

                // The match ignores case but is otherwise exact, so "ON" matches while "yes " with
                // a trailing space falls to the invalid branch.
                if ((ResponseBuffer.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase)) || (ResponseBuffer.ToString().Equals("on", StringComparison.OrdinalIgnoreCase)))
                {
                    // On this path iStatus keeps the native 0, so the test passes and the security
                    // state is carried only in ResultReading.
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneSecure;
                }
                else if ((ResponseBuffer.ToString().Equals("no", StringComparison.OrdinalIgnoreCase)) || (ResponseBuffer.ToString().Equals("off", StringComparison.OrdinalIgnoreCase)))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneUnsecure;
                }
                else
                {
                    // Here both the return value and ResultReading carry
                    // SecurityStateQueryInvalidResponse, and the error message quotes the reply
                    // text.
                    iStatus = (int)CfcNexTestErrorCodes.SecurityStateQueryInvalidResponse;
                    string message = string.Format("Invalid response to 'getvar secure' '{0}'", ResponseBuffer);
                    Logger.LogMessage(LogGroup, sMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    parametricdata.ResultReading = iStatus;
                    return iStatus;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, sMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string eMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, eMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception is reported as UnknownException with ex.Message as the error text.
                iStatus = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, sMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                if (pPolarity != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pPolarity);
                }
            }
            return iStatus;
        }
    }
}
