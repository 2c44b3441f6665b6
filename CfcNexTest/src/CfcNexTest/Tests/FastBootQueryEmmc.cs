/*
 * Reads the emmc getvar variable from a handset in bootloader mode and fails the unit when the
 * uppercased reply contains EmmcToScreen. Execute first checks that the port has an ADB-type
 * interface with a device name. It then builds a DummyWindow whose handle is passed to the native
 * FastbootGetVar call, along with an unmanaged ANSI copy of the variable name. The reply is kept
 * in Emmc, and the finally block logs the exit and frees that unmanaged name on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Fails the unit when the eMMC reply contains the listed part string, so a match means the
    /// part is rejected.
    /// </summary>
    [Test(Code = "FBQYEM", Name = "FASTBOOT_QUERY_EMMC", Group = "FASTBOOT", CqaGroup = "reflash",
        Description = "queries the emmc part of the unit")]
    public class FastBootQueryEmmc : Fastboot
    {
        #region Parameters
        /// <summary>
        /// Matched as a case-sensitive substring against the uppercased reply, so this value must
        /// be written in upper case to ever match.
        /// </summary>
        [TestParameter(DefaultValue="ID=15", Description="eMMC part to screen for")]
        public string EmmcToScreen
        {
            get;
            set;
        }
        #endregion

        #region Return Results params

        /// <summary>
        /// Holds the uppercased getvar reply, set only after a successful read; EmmcToScreen is
        /// matched against this value.
        /// </summary>
        public String Emmc
        {
            get;
            set;
        }

        #endregion
        #region private members

        /// <summary>
        /// Set by reflection when the object is built, so the log group is the class name,
        /// FastBootQueryEmmc.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region public members

        #endregion
        #region accessors
        private String LogGroup { get { return loggroup; } }

        #endregion

        /// <summary>
        /// Holds only the shared pass (0) and skip (3) values, unlike the CID query's enum.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Port and delegate are stored on the base before any call, because FastbootGetVar
            // below receives _myDevice.
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            String CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
            // Stays Zero until the name is allocated, so the finally block frees memory only after
            // StringToHGlobalAnsi has run.
            IntPtr getvarElementPtr = IntPtr.Zero;

            // Cleared before the try so a caller sees an empty value after any early failure.
            Emmc = String.Empty;
            try
            {
                //get fastboot interface to make sure the phone is in fastboot mode
                PnPDeviceInterface fastbootInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                // With no interface, or one with an empty device name, the method returns before
                // any window or unmanaged memory is created.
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
                // The native call takes this handle, so it must exist before FastbootGetVar runs
                // and is destroyed right after it.
                theDummyWindow.CreateHandle(dummyWindowParams);
                theDummyWindow.PnPPortNumber = portNumber;
                theDummyWindow.test = this;
                theDummyWindow.Logger = Logger;
                theDummyWindow.LogGroup = LogGroup;
                theDummyWindow.LogMethodName = CurrentMethodName;
                int eventClass = SetProductAttributes.FastBootClass;

                //getvar emmc command
                getvarElementPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi("emmc");
                // The reply buffer holds 256 characters, the same size the CID query uses.
                StringBuilder emmcresponse = new StringBuilder(256);
                testResult = Fastboot.FastbootGetVar(getvarElementPtr, emmcresponse, eventClass, theDummyWindow.Handle, _myDevice);
                theDummyWindow.DestroyHandle();
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    string errMsg = string.Format("getvar fastboot api returned error code {0}", testResult);
                    Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    // The native error code is kept as the reading, while the returned code
                    // becomes a fixed eMMC read error.
                    parametricdata.ResultReading = testResult;
                    testResult = (int)CfcNexTestErrorCodes.ErrorgettingEMMCFromPhoneError;
                    return testResult;
                }

                //compare command to eMMCToScreen
                Emmc = emmcresponse.ToString().ToUpper();
                Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("eMMC vendor in Fastboot mode is <{0}>", Emmc), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                
                //see if value contains eMMCToScreen
                if (Emmc.Contains(EmmcToScreen))
                {
                    string errMsg = String.Format("eMMC part <{0}> match the part we are screening for <{1}>", Emmc, EmmcToScreen);
                    Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // A match returns the wrong-device code without touching parametricdata, so
                    // the message goes only to the log.
                    return (int)CfcNexTestErrorCodes.ErrorFastbootVerifyEMMCFoundWrongdEMMCDevice;
                }
                // testResult is TEST_PASS here, because any other getvar result has already
                // returned above.
                return testResult;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string errMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including one from a null EmmcToScreen, ends here with
                // CfcExceptionOccured and the exception message in ErrorMessage.
                testResult = (int)CfcNexTestErrorCodes.CfcExceptionOccured;
                return testResult;
            }
            finally
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                if (getvarElementPtr != IntPtr.Zero)
                {
                    // Frees the ANSI copy on every exit path, including the match and exception
                    // returns.
                    Marshal.FreeHGlobal(getvarElementPtr);
                }
            }
        }
    }
}
