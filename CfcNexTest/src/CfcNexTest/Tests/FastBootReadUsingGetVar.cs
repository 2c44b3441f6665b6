/*
 * Reads one fastboot getvar field from the device on a given PnP port and exposes the value,
 * upper-cased, through GetVarData for derived tests. Execute first requires an ADB interface for
 * the port, then creates a window handle and passes it, with the field name, product class and the
 * IsMyFastbootDevice filter, to FastbootGetVar. Derived tests set GetVarField before calling base
 * Execute and read GetVarData only when it returns Sucess.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads a fastboot getvar field from the phone. The field name is taken from <code>GetVarField</code>.
    /// </summary>
    public class FastBootReadUsingGetVar : Fastboot
    {
        /// <summary>
        /// This member overrides Execute defined in TestBase class.
        /// </summary>
        /// <param name="testName">Name of the test</param>
        /// <param name="portNumber">Pnp Port Number</param>
        /// <param name="testCommand">An object of Testtool API that allows interaction with tests</param>
        /// <returns>A result structure populated with all the results of this test execution</returns>
        public override int Execute(string testName,
                                    int portNumber,
                                    testcommandsharp.testcommandclass testCommandSharp,
                                    ref CfcNexTest.DataAccess.ParametricDataStruct parametricData)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int resultValue = 0;
            _MyPortNumber = portNumber;

            // Stored with the port in inherited fields, and the same delegate is passed to
            // FastbootGetVar as its device filter.
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);
            
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starts at zero so the finally block frees memory only if the allocation below ran.
            var getVarFieldPointer = IntPtr.Zero;

            try
            {
                PnPDeviceInterface pnPDeviceInterface = testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber,
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);

                // A missing interface or an empty device name both fail early with
                // AdbHdlUnavailable. The finally block still logs the exit, and nothing is freed
                // because the pointer is still zero.
                if (pnPDeviceInterface == null || string.IsNullOrEmpty(pnPDeviceInterface.PnPDbccName))
                {
                    resultValue = (int)CfcNexTestErrorCodes.AdbHdlUnavailable;
                    BaseTest.Logger.LogMessage(LogGroup, methodName, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricData.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultValue);
                    return resultValue;
                }

                // The window's caption is the port number as text, and its handle is passed to the
                // native call below.
                DummyWindow window = new DummyWindow();
                CreateParams p = new CreateParams();
                p.Caption = portNumber.ToString();
                window.CreateHandle(p);
                window.PnPPortNumber = portNumber;

                // for delegate access
                window.test = this;
                window.Logger = BaseTest.Logger;
                window.LogGroup = LogGroup;
                window.LogMethodName = methodName;

				int class_type = SetProductAttributes.FastBootClass;

                // Unmanaged ANSI copy of the field name; it is released with FreeHGlobal in the
                // finally block.
                getVarFieldPointer = Marshal.StringToHGlobalAnsi(GetVarField);

                // Output buffer with a capacity of 256 characters that receives the getvar value.
                System.Text.StringBuilder getVarFieldData = new System.Text.StringBuilder(256);

                resultValue = FastbootGetVar(getVarFieldPointer, getVarFieldData, class_type, window.Handle, _myDevice);

                window.DestroyHandle();


                // The native code is kept in ResultReading while the returned code is replaced.
                // For example, an API result of 7 leaves ResultReading = 7 and the caller receives
                // OemFastbootdCommandFailed.
                if (resultValue != (int)CfcNexTestErrorCodes.Sucess)
                {
                    string errorMessage = string.Format("getvar fastboot api returned error code {0}", resultValue);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricData.ErrorMessage = errorMessage;
                    parametricData.ResultReading = resultValue;
                    resultValue = (int)CfcNexTestErrorCodes.OemFastbootdCommandFailed;
                    return resultValue;
                }

                // Upper-cased, so "abc" becomes "ABC". GetVarData is set only on this success path
                // and otherwise keeps any earlier value.
                GetVarData = (getVarFieldData.ToString()).ToUpper();

                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("getvar field {0} has value <{1}>", GetVarField, GetVarData),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            }

            catch (Exception e)
            {
                // Any exception becomes UnexpectedError, with its message copied into
                // parametricData.
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricData.ErrorMessage = e.Message;
                resultValue = (int)CfcNexTestErrorCodes.UnexpectedError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                if (getVarFieldPointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(getVarFieldPointer);
                }
            }

            return resultValue;
        }

        /// <summary>
        /// The field initializer runs in this class's constructor, so the name is always this
        /// class's own name. Each derived test declares its own private LogGroup.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Virtual so a derived test can override it and attach a TestParameter attribute.
        /// </summary>
        public virtual string GetVarField { get; set; }

        public string GetVarData { get; set; }
    }
}
