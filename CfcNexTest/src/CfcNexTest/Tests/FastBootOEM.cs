/*
 * Sends one fastboot OEM command, taken from the recipe, to the device on a given port and stores
 * the reply text in OemResponse. Execute first checks that the command is not empty and that the
 * port has an ADB interface. It then creates a hidden window and passes its handle, an ANSI copy
 * of the command, a reply buffer, a timeout and the _myDevice delegate to the inherited
 * FastbootOEM call. Every exit path goes through the finally block, which logs the exit and frees
 * the unmanaged copy of the command.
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
    [Test(Code = "FBSOEM",
        Name = "FASTBOOT_SEND_OEM",
        Group = "FASTBOOT",
        CqaGroup = "reflash",
        Description = "sends oem command")]

    public class FastBootOEM : Fastboot
    {
        /// <summary>
        /// Required recipe value, sent to the device exactly as typed; Execute rejects an empty
        /// string before any device work.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "oem command")]
        public string OemCommand
        { get; set; }

        /// <summary>
        /// Cleared at the start of each run, so it holds a reply only after a run whose native call
        /// returned 0; every failure leaves it empty.
        /// </summary>
        public string OemResponse
        { get; set; }

        //Indicate the group that should appear in the log
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// The field initializer runs in this class's constructor, so DeclaringType is this class
        /// and log entries are grouped under FastBootOEM.
        /// </summary>
        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // These inherited fields are set before any native call; _myDevice is passed as the
            // last argument to FastbootOEM.
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);

            int iStatus = 0;
            string sMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, sMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Declared outside the try so the finally block can free it; it stays IntPtr.Zero on
            // paths that return before the allocation, and finally skips those.
            IntPtr pOEMCommand = IntPtr.Zero;

            OemResponse = string.Empty;

            try
            {
                // Set before any check, so the flag is on even when Execute returns early with an
                // error.
                parametricdata.TestHasVariableResultReading = true;

                // A null OemCommand throws here and ends in the catch as UnknownException, not
                // TagValueParamEmptyStringBlank.
                if (OemCommand.Length <= 0)
                {
                    iStatus = (int)CfcNexTestErrorCodes.TagValueParamEmptyStringBlank;
                    Logger.LogMessage(LogGroup, sMethodName, string.Format("Invalid value for oem command '{0}'", OemCommand), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Enum.GetName turns the code back into its member name, so the error text
                    // reads TagValueParamEmptyStringBlank.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                // Checked before the window or any unmanaged memory exists, so this early return
                // needs no cleanup beyond the exit log in finally.
                PnPDeviceInterface pnpInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (pnpInterface == null || string.IsNullOrEmpty(pnpInterface.PnPDbccName))
                {
                    iStatus = (int)CfcNexTestErrorCodes.ADBInterfaceNoHandle;
                    Logger.LogMessage(LogGroup, sMethodName, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iStatus);
                    return iStatus;
                }

                // The window lives only for the native call: it is captioned with the port number,
                // its handle goes to FastbootOEM, and it is destroyed as soon as the call returns.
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

                // The native side gets an ANSI copy in unmanaged memory and a StringBuilder with
                // capacity 256 for its reply.
                pOEMCommand = Marshal.StringToHGlobalAnsi(OemCommand);
                StringBuilder ResponseBuffer = new StringBuilder(256);
                iStatus = (int)FastbootOEM(pOEMCommand, ResponseBuffer, TimeoutInMilliseconds, dummyWindow.Handle, _myDevice);
                dummyWindow.DestroyHandle();
                // The native status is kept in ResultReading and the test returns its own code;
                // for example, a native 7 gives ResultReading 7 and the return value
                // OemSendWriteApiReturnedBad.
                if (iStatus != 0)
                {
                    string message = string.Format("oem fastboot api returned error code {0}", iStatus);
                    Logger.LogMessage(LogGroup, sMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    parametricdata.ResultReading = iStatus;
                    iStatus = (int)CfcNexTestErrorCodes.OemSendWriteApiReturnedBad;
                    return iStatus;
                }
                OemResponse = ResponseBuffer.ToString();
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, sMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string eMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, sMethodName, eMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including one from window setup or the native call, is reported
                // as UnknownException with ex.Message as the error text.
                iStatus = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, sMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                if (pOEMCommand != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pOEMCommand);
                }
            }
            // On success iStatus still holds the native call's 0.
            return iStatus;
        }
        /// <summary>
        /// Both members reuse CfcNexTestErrorCodes values, so they compare directly with the codes
        /// Execute returns.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.TestSkipped
        }
    }
}
