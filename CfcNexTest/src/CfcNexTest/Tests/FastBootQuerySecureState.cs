/*
 * Reads the unit's secure state with fastboot getvar securestate and turns the text reply into a
 * PreConditionEnum value in parametricdata.ResultReading. Execute first requires an ADB interface
 * on the port, then calls Fastboot.FastbootGetVar with a hidden window handle and a 256-capacity
 * reply buffer. A recognized reply leaves the return value at 0, so the state travels only in
 * ResultReading; the Verify subclasses call this Execute and compare that reading. An unknown
 * reply or a native error returns a CfcNexTestErrorCodes value instead.
 */
namespace CfcNexTest.Tests
{
    using CfcNexTest.DataAccess;
    using PnPDeviceManagement;
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using testcommandsharp;

    [Test(Code = "FBQSES", Name = "FASTBOOT_QUERY_SECURE_STATE", Group = "FASTBOOT", CqaGroup = "reflash", Description = "queries the secure state of the unit")]
    public class FastBootQuerySecureState : Fastboot
    {
        #region private data
        /// <summary>
        /// Evaluated in this class's constructor, so it names FastBootQuerySecureState even when a
        /// subclass is running; each subclass declares its own field for its own logs.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region pre-conditions

        /// <summary>
        /// Values 4 to 9 are the state readings written to ResultReading. Subclasses declare no
        /// enum of their own, so they compare against this one.
        /// </summary>
        [PreConditionAttribute]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            PhoneLocked = 4,
            PhoneUnlocked = 5,
            PhoneNotSupported = 6,
            PhoneVerified = 7,
            PhoneEngineering = 8,
            OEMLocked = 9,

        }
        #endregion

        #region private properties

        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        #endregion

        #region overriden methods
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // save away my port number
            this._MyPortNumber = portNumber;
            // Delegate over IsMyFastbootDevice, passed to FastbootGetVar with the window handle.
            this._myDevice = new IsMyDevice(this.IsMyFastbootDevice);

            // Collect the method name into a string 
            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int returnValue = 0;
            // Declared outside the try so the finally can free the unmanaged command string
            // however the method exits.
            IntPtr cmd = IntPtr.Zero;

            try
            {
                parametricdata.TestHasVariableResultReading = true;

                // With no ADB interface, or one without a PnPDbccName, the test fails with
                // FastBootOEMFailed and uses the enum member's name as the error message.
                PnPDeviceInterface deviceInterface = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (deviceInterface == null || string.IsNullOrEmpty(deviceInterface.PnPDbccName))
                {
                    returnValue = (int)CfcNexTestErrorCodes.FastBootOEMFailed;
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, "could not obtain handle to ADB interface", System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), returnValue);
                    return returnValue;
                }

                // The hidden window is captioned with the port number; its handle goes to the
                // native getvar call and is destroyed as soon as that call returns.
                DummyWindow aDummyWindow = new DummyWindow();

                CreateParams newDummWinParm = new CreateParams();
                newDummWinParm.Caption = portNumber.ToString();
                aDummyWindow.CreateHandle(newDummWinParm);
                aDummyWindow.PnPPortNumber = portNumber;
                aDummyWindow.test = this;
                aDummyWindow.Logger = BaseTest.Logger;
                aDummyWindow.LogGroup = this.LogGroup;
                aDummyWindow.LogMethodName = logMethodName;

                // query platform info
                int platformName = SetProductAttributes.FastBootClass;

                cmd = Marshal.StringToHGlobalAnsi("securestate");
                // Reply buffer with capacity 256, filled by the native call.
                StringBuilder oemResponse = new StringBuilder(256);

                returnValue = Fastboot.FastbootGetVar(cmd, oemResponse, platformName, aDummyWindow.Handle, this._myDevice);
                aDummyWindow.DestroyHandle();

                // The raw native code is kept in ResultReading and the return becomes
                // FastBootOEMGetDataFailed.
                if (returnValue != 0)
                {
                    string logMessage = string.Format("getvar fastboot api returned error code {0}", returnValue.ToString());
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logMessage;
                    parametricdata.ResultReading = returnValue;
                    returnValue = (int)CfcNexTestErrorCodes.FastBootOEMGetDataFailed;
                    return returnValue;
                }

                // Matches are exact and ignore case, so UNLOCKED gives PhoneUnlocked (5); both the
                // locked and the flashing locked spellings give PhoneLocked (4), and both unlocked
                // spellings give PhoneUnlocked.
                if (oemResponse.ToString().Equals("unlocked", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneUnlocked;
                }
                else if (oemResponse.ToString().Equals("locked", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneLocked;
                }
                else if (oemResponse.ToString().Equals("verified", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneVerified;
                }
                else if (oemResponse.ToString().Equals("engineering", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneEngineering;
                }
                else if (oemResponse.ToString().ToLower().Contains("not supported"))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneNotSupported;
                }
                else if (oemResponse.ToString().Equals("OEM locked", StringComparison.OrdinalIgnoreCase) ||
                        oemResponse.ToString().Equals("oem_locked", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.OEMLocked;
                }
                else if (oemResponse.ToString().Equals("Flashing locked", StringComparison.OrdinalIgnoreCase) ||
                        oemResponse.ToString().Equals("flashing_locked", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneLocked;
                }
                else if (oemResponse.ToString().Equals("Flashing unlocked", StringComparison.OrdinalIgnoreCase) ||
                        oemResponse.ToString().Equals("flashing_unlocked", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneUnlocked;
                }
                else
                {
                    // Any other reply, including an empty one, fails with
                    // FastBootInvalidSecureStateResponse, which also goes into ResultReading; the
                    // raw reply is put in the error message.
                    returnValue = (int)CfcNexTestErrorCodes.FastBootInvalidSecureStateResponse;
                    string logMessage = string.Format("Invalid response to 'getvar securestate' '{0}'", oemResponse);
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logMessage;
                    parametricdata.ResultReading = returnValue;
                    return returnValue;
                }
            }
            catch (Exception exception)
            {
                // Exceptions become GenericExceptionRaised, with the exception message as
                // ErrorMessage.
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                returnValue = (int)CfcNexTestErrorCodes.GenericExceptionRaised;
            }
            finally
            {
                // Frees the command string on exit; cmd is still IntPtr.Zero if the method
                // returned before allocating it.
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                if (cmd != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(cmd);
                }
            }

            // Either 0 with the state reading set, or the error code chosen above.
            return returnValue;
        }
        #endregion
    }
}
