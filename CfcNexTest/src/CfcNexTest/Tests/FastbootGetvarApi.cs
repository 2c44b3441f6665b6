/*
 * Runs one fastboot getvar query for the variable named in GetvarElement and leaves the answer in
 * GetvarResponse, for other tests to read after Execute returns. Execute rejects an empty name and
 * checks that the device on the port exposes an interface with a non-empty PnPDbccName. It then
 * creates a hidden window and passes its handle, with an unmanaged ANSI copy of the name, to
 * Fastboot.FastbootGetVar, and frees that copy in finally. Callers create an instance, set
 * GetvarElement, call Execute, and check its return code before using GetvarResponse.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System.Reflection;

namespace CfcNexTest.Tests
{
    public class FastBootGetvarApi : Fastboot
    {
        #region Parameters

        [TestParameter(DefaultValue = "", Description = "getvar element")]
        public String GetvarElement
        {
            get;
            set;
        }
        #endregion

        #region Return Results params

        /// <summary>
        /// Execute clears this at the start and assigns it only after a passing native call, so it
        /// is empty on every failure path.
        /// </summary>
        public String GetvarResponse
        {
            get;
            set;
        }

        #endregion
        #region private members

        /// <summary>
        /// Evaluated in the constructor, so this yields "FastBootGetvarApi" as the log group.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region public members

        #endregion
        #region accessors
        private String LogGroup { get { return loggroup; } }

        #endregion

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Returns TEST_PASS only when the native call returns TEST_PASS. Because parametricdata
        /// comes from the caller, a calling test sees the ErrorMessage and ResultReading written
        /// here.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            String CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
            IntPtr getvarElementPtr = IntPtr.Zero;
            // Reset first, so a value from an earlier Execute on the same instance cannot survive
            // a failed run.
            GetvarResponse = String.Empty;

            try
            {
                parametricdata.TestHasVariableResultReading = true;
                //null checks
                if (GetvarElement.Length <= 0)
                {
                    testResult = (int)CfcNexTestErrorCodes.FastbootGetVarReturnInvalidElementName;
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("Invalid value for getvar element '{0}'", GetvarElement), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }

                //get fastboot interface to make sure the phone is in fastboot mode
                PnPDeviceInterface fastbootInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (fastbootInterface == null || String.IsNullOrEmpty(fastbootInterface.PnPDbccName))
                {
                    testResult = (int)CfcNexTestErrorCodes.GetDBCCNameFromPnPManagerReadFailed;
                    Logger.LogMessage(LogGroup, CurrentMethodName, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }

                //create dummy window for the fastboot dll to use
                DummyWindow theDummyWindow = new DummyWindow();
                CreateParams dummyWindowParams = new CreateParams();
                dummyWindowParams.Caption = portNumber.ToString();
                // The handle must exist before FastbootGetVar receives it. The properties below
                // pass the port, this test and the logging context to the window.
                theDummyWindow.CreateHandle(dummyWindowParams);
                theDummyWindow.PnPPortNumber = portNumber;
                theDummyWindow.test = this;
                theDummyWindow.Logger = Logger;
                theDummyWindow.LogGroup = LogGroup;
                theDummyWindow.LogMethodName = CurrentMethodName;
                int eventClass = SetProductAttributes.FastBootClass;

                //getvar <getvarElement> command
                getvarElementPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.GetvarElement);
                // A fresh 512-character buffer is made for each call, so no text from an earlier
                // run can remain.
                StringBuilder response = new StringBuilder(512);
                testResult = Fastboot.FastbootGetVar(getvarElementPtr, response, eventClass, theDummyWindow.Handle, _myDevice);
                // Destroyed immediately after the call, before the result is checked.
                theDummyWindow.DestroyHandle();
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    string errMsg = string.Format("getvar fastboot api returned error code {0}", testResult);
                    Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    // The raw native code is kept as the reading, while the return value becomes a
                    // fixed error code.
                    parametricdata.ResultReading = testResult;
                    testResult = (int)CfcNexTestErrorCodes.ErrorgettingEMMCFromPhoneError;
                    return testResult;
                }

                // The text is copied out of the buffer only after the call passed.
                GetvarResponse = response.ToString();
                return testResult;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string errMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)CfcNexTestErrorCodes.CfcExceptionOccured;
                return testResult;
            }
            finally
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Early returns made before the allocation leave the pointer at IntPtr.Zero, so
                // they free nothing.
                if (getvarElementPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(getvarElementPtr);
                }
            }
        }
    }
}
