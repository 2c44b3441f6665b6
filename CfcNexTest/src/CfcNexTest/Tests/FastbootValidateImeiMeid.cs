/*
 * Reads the fastboot "imei" variable from a device on a given port. When the reply is 18 decimal
 * digits, it converts the reply to a hex MEID with a Luhn check digit and stores the result in
 * CurrentPhoneIdentifiers. Execute first confirms that the port has an ADB interface. It then
 * creates a hidden native window and passes that window's handle, the port and a device-matching
 * delegate to the inherited FastbootGetVar call. The unmanaged ANSI copy of the variable name is
 * freed in the finally block on every exit path. A reply of any other length is logged, leaves the
 * identifiers untouched, and the test still returns SUCCESS.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads the Imei from an unlocked phone put in Fastboot mode and syncs the PhoneImei property in current phones identifiers.
    /// </summary>
    [Test(Code = "FBVAIM", Name = "FASTBOOT_VALIDATE_IMEIMEID", Group = "FASTBOOT",
        CqaGroup = "reflash", Description = "validate the imei/meid of the unit")]
    public class FastbootValidateImeiMeid : Fastboot
    {
        // Dedicated Log Class and Group - Don't Remove them!

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Supplies the declaring type's name, captured once per instance, as the group tag for
        /// every log call in this class.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Carries the PreCondition attribute; its members pair the passed and skipped outcomes
        /// with the codes 0 and 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FastbootValidateImeiMeid()
            : base()
        {
        }  

        /// <summary>
        /// Executes the Imei test.
        /// </summary>
        /// <param name="testname">Name of the test.</param>
        /// <param name="portNumber">The port number.</param>
        /// <param name="testcommandsharp">The testcommandsharp object.</param>
        /// <param name="parametricdata">The parametricdata struct - to store test specific data e.g. parametric  upper and lower limits. </param>
        /// <returns>
        /// 0, pass
        /// -7739840, could not obtain handle to ADB interface
        /// -7739690, getvar fastboot api returned error
        /// -7739999, catch all unhandled exception
        /// </returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // This is only a starting value, because every path below assigns tcErrorValue again
            // before returning.
            int tcErrorValue = (int)CfcNexTestErrorCodes.FastbootExecutionFailed;

            // The port number and the matcher are stored on the instance before the getvar call,
            // which receives _myDevice below.
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            var testMethodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, testMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // Fails early with FastbootHandleADBFailed when the port has no ADB interface or
                // that interface has an empty device name, before any window or unmanaged memory
                // exists.
                PnPDeviceInterface ifc = testcommandclass.MyManager.FindInterfaceForDevice(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (ifc == null || string.IsNullOrEmpty(ifc.PnPDbccName))
                {
                    tcErrorValue = (int)CfcNexTestErrorCodes.FastbootHandleADBFailed;
                    Logger.LogMessage(LogGroup, testMethodName, "could not obtain handle to ADB interface", TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), tcErrorValue);
                    return tcErrorValue;
                }
#pragma warning disable 0618
                // The hidden window supplies a native handle for the getvar call; its caption and
                // PnPPortNumber carry the port, and it also receives this test and the log
                // settings.
                var w32 = new DummyWindow();
#pragma warning restore 0618
                var cp = new CreateParams
                {
                    Caption = portNumber.ToString()
                };
                w32.CreateHandle(cp);
                w32.PnPPortNumber = portNumber;
                w32.test = this;
                w32.Logger = Logger;
                w32.LogGroup = LogGroup;
                w32.LogMethodName = testMethodName;
                int fbClass = SetProductAttributes.FastBootClass;

                // Allocated on the unmanaged heap as ANSI text for the native call; the finally
                // block releases it whichever way the method exits.
                unmanagedString = Marshal.StringToHGlobalAnsi("imei");
                // Capacity of 256 characters for the reply that FastbootGetVar writes.
                StringBuilder buf = new StringBuilder(256);

                tcErrorValue = FastbootGetVar(unmanagedString, buf, fbClass, w32.Handle,
                    _myDevice);
                // The window is destroyed as soon as the call returns, before its result is
                // examined.
                w32.DestroyHandle();
                if (tcErrorValue != SUCCESS)
                {
                    string msg = string.Format("getvar fastboot api returned error code {0}", tcErrorValue);
                    Logger.LogMessage(LogGroup, testMethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    // The raw getvar code is kept in ResultReading, while the value returned by
                    // the method is replaced with FastbootExecutionFailed.
                    parametricdata.ResultReading = tcErrorValue;
                    tcErrorValue = (int)CfcNexTestErrorCodes.FastbootExecutionFailed;
                    return tcErrorValue;
                }

                string imei = buf.ToString().ToUpper();
                Logger.LogMessage(LogGroup, testMethodName, String.Format("Imei/Meid in Fastboot mode is <{0}>", imei),
                                    TraceEventType.Information, AddTimeToLogMessage);

                // Only an 18-character reply is converted; any other length keeps tcErrorValue at
                // SUCCESS and updates no identifiers.
                if (imei.Length == 18)
                {
                    // Splits the decimal string into 10 and 8 digits and renders each part as
                    // uppercase hex, padded to at least 8 and 6 digits. For example,
                    // 000000025500000016 gives 255 → 000000FF and 16 → 000010, so Meid becomes
                    // 000000FF000010. A non-digit character makes long.Parse throw, and that ends
                    // in UnspecifiedError.
                    string Meid = long.Parse(imei.Substring(0, 10)).ToString("X8") + long.Parse(imei.Substring(10, 8)).ToString("X6");
                    string strLuhnChecksumBit = "";
                    CfcTestUtilities.CalculateLuhnChecksum(Meid, out strLuhnChecksumBit);
                    Logger.LogMessage(LogGroup, testMethodName, String.Format("Converted DMEID {0} to Hex MEID {1}, Checksum {2}",imei, Meid, strLuhnChecksumBit),
                          TraceEventType.Error, AddTimeToLogMessage);
                    // The stored value is the hex MEID followed by the Luhn digit computed from
                    // it.
                    imei = Meid + strLuhnChecksumBit;
                    Logger.LogMessage(LogGroup, testMethodName, String.Format("Converted to final Hex MEID {0}", imei),
                          TraceEventType.Error, AddTimeToLogMessage);

                    // Only a hex MEID that begins with 99 is also stored as PhoneMeid, and
                    // ScannedMeid is filled only while it is still empty. PhoneImei and
                    // ScannedImei are overwritten in every 18-digit case.
                    if (Meid.StartsWith("99"))
                    {
                        CurrentPhoneIdentifiers.PhoneMeid = imei;
                        if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMeid))
                            CurrentPhoneIdentifiers.ScannedMeid = imei;
                    }
                    CurrentPhoneIdentifiers.PhoneImei = imei;

                    CurrentPhoneIdentifiers.ScannedImei = imei;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string Message = string.Format("Exception Message {0}, Stack Trace {1}",
                                               ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, Message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including the parse failures above, becomes UnspecifiedError,
                // with the exception text placed in ErrorMessage.
                tcErrorValue = (int)CfcNexTestErrorCodes.UnspecifiedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodBase.GetCurrentMethod().Name, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                if (unmanagedString != IntPtr.Zero)
                    Marshal.FreeHGlobal(unmanagedString);
            }

            return tcErrorValue;
        }
    }
}
