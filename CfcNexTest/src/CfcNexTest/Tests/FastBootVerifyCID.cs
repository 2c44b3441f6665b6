/*
 * Reads one fastboot getvar value, named by CIDVariable, from the device on a port. It then either
 * classifies that value or checks it against an expected string. FastBootQueryCID.Execute first
 * confirms that the port has an interface with a non-empty PnPDbccName. It then creates a hidden
 * window whose handle goes to Fastboot.FastbootGetVar, which fills the shared getvarresponse
 * buffer, and maps that text to a PreConditionEnum value stored in parametricdata.ResultReading.
 * FastBootVerifyCID.Execute runs the base method first and only then compares the same buffer,
 * ignoring case, with ExpectedCIDValue, so the comparison depends on the base call having passed.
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
    [Test(Code = "FBQCID", Name = "FASTBOOT_QUERY_CID", Group = "FASTBOOT", CqaGroup = "reflash",
        Description = "queries the value of the CID")]
    public class FastBootQueryCID : Fastboot
    {
        #region Parameters

        [TestParameter(DefaultValue="cid", Description="CID variable name")]
        public string CIDVariable
        {
            get;
            set;
        }
        #endregion

        #region private members

        /// <summary>
        /// The initializer runs inside the constructor, so GetCurrentMethod returns the constructor
        /// and DeclaringType is the class that declares this field. Here that gives
        /// "FastBootQueryCID", while the derived class's own private copy gives
        /// "FastBootVerifyCID".
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region public members
        /// <summary>
        /// Receives the native getvar text, with room for 256 characters. It is public so the
        /// derived verify test can read it after base.Execute returns.
        /// </summary>
        public StringBuilder getvarresponse = new StringBuilder(256);
        #endregion
        #region accessors
        private String LogGroup { get { return loggroup; } }

        #endregion

        /// <summary>
        /// Execute writes values from this enum into parametricdata.ResultReading as doubles. Its
        /// own code writes only 4 to 7 here; TestPassed and TestSkipped are never set by this
        /// method.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            Customer = 4,
            Unlocked = 5,
            Factory = 6,
            DEAD = 7
        }

        /// <summary>
        /// On success the return is TEST_PASS and ResultReading holds the classification. On a
        /// failed getvar, ResultReading holds the raw native code, while the returned value is
        /// ErrorgettingCIDFromPhone.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // The port and the device-matching delegate are stored on the instance before the
            // native call, which receives _myDevice.
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            String CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
            IntPtr getvarElementPtr = IntPtr.Zero;

            try
            {
                // Set before any early return, so the flag stays true on the failure paths as
                // well.
                parametricdata.TestHasVariableResultReading = true;
                //get fastboot interface to make sure the phone is in fastboot mode
                PnPDeviceInterface fastbootInterface = global::testcommandsharp.testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);

                // A missing interface, or one with an empty PnPDbccName, ends the test before any
                // window or unmanaged memory exists, so the finally block has nothing to free.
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
                // The handle must exist before FastbootGetVar runs, since that call receives
                // theDummyWindow.Handle. The properties set below give the window the port, this
                // test and the logging context.
                theDummyWindow.CreateHandle(dummyWindowParams);
                theDummyWindow.PnPPortNumber = portNumber;
                theDummyWindow.test = this;
                theDummyWindow.Logger = Logger;
                theDummyWindow.LogGroup = LogGroup;
                theDummyWindow.LogMethodName = CurrentMethodName;
                int eventClass = SetProductAttributes.FastBootClass;

                //getvar cid command
                getvarElementPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(this.CIDVariable);
                testResult = Fastboot.FastbootGetVar(getvarElementPtr, getvarresponse, eventClass, theDummyWindow.Handle, _myDevice);
                // The window is destroyed right after the call, before the result is checked.
                theDummyWindow.DestroyHandle();
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    string errMsg = string.Format("getvar fastboot api returned error code {0}", testResult);
                    Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    // The raw native code is kept as the reading, and the return value is replaced
                    // by a fixed CID error code.
                    parametricdata.ResultReading = testResult;
                    testResult = (int)CfcNexTestErrorCodes.ErrorgettingCIDFromPhone;
                    return testResult;
                }
                Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("CID value returned is: {0}", getvarresponse.ToString()), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                
                //map the CID value to a precondition result
                if(getvarresponse.ToString().ToUpper().Contains("0000"))
                    parametricdata.ResultReading = (double)PreConditionEnum.Unlocked;
                else if (getvarresponse.ToString().ToUpper().Contains("00FF"))
                    parametricdata.ResultReading = (double)PreConditionEnum.Factory;
                else if (getvarresponse.ToString().ToUpper().Contains("DEAD"))
                    parametricdata.ResultReading = (double)PreConditionEnum.DEAD;
                else
                    parametricdata.ResultReading = (double)PreConditionEnum.Customer;
                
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
                // Early returns that happen before the allocation leave the pointer at
                // IntPtr.Zero, so nothing is freed on those paths.
                if (getvarElementPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(getvarElementPtr);
                }
            }
        }
    }

    /// <summary>
    /// Inherits the query's parameters, the getvarresponse buffer and its Execute, and adds only
    /// the comparison against an expected value.
    /// </summary>
    [Test(Code = "FBVCID", Name = "FASTBOOT_VERIFY_CID", Group = "FASTBOOT", CqaGroup = "reflash", Description = "verifies the value of the CID")]
    public class FastBootVerifyCID : FastBootQueryCID
    {
        #region Parameters

        [TestParameter(DefaultValue = "", Description = "CID variable name")]
        public String ExpectedCIDValue
        {
            get;
            set;
        }
        #endregion

        #region private members
        /// <summary>
        /// This field is separate from the base class's private loggroup, so messages from
        /// base.Execute still use the base class name.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region public members

        #endregion
        #region accessors
        private String LogGroup { get { return loggroup; } }

        #endregion

        /// <summary>
        /// Lists only 0 and 3, yet base.Execute still writes values 4 to 7 from the base class's
        /// enum into ResultReading.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }


        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            String CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = (int)CfcNexTestErrorCodes.TEST_PASS;

            try
            {
                
                // Runs the query, which resets _MyPortNumber and _myDevice, fills getvarresponse
                // and sets ResultReading. Any code other than a pass is returned unchanged.
                testResult = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    return testResult;
                }
                Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("CID value returned is: {0}", getvarresponse.ToString()), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // Both sides are upper-cased, so "abc" matches an expected "ABC". With the default
                // empty ExpectedCIDValue, only an empty response matches. A null ExpectedCIDValue
                // throws here and ends in the catch block with CfcExceptionOccured.
                if (!getvarresponse.ToString().ToUpper().Equals(ExpectedCIDValue.ToUpper()))
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("CID value returned {0} does not match expected {1}",getvarresponse.ToString().ToUpper(),
                        ExpectedCIDValue.ToUpper()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // On a mismatch, ResultReading keeps the classification set by base.Execute.
                    testResult = (int)CfcNexTestErrorCodes.CIDValueVerificationFailed;
                }
                else
                {
                    // On a match, the reading is reset to 0 (the TestPassed value), replacing the
                    // base classification.
                    parametricdata.ResultReading = 0.0;
                    testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
                }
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
            }
        }
    }
}
