/*
 * Defines fastboot test steps that query a phone through a native fastboot API over its ADB
 * interface and turn each reply into a return code and entries in ParametricDataStruct. Two layers
 * talk to the device: FastBootQueryLockStatus sends getvar "unlocked" and maps the reply to
 * readings 4, 5 or 6, while FastBootOEMGetResponseApi sends OemCommand and keeps the raw reply in
 * OemResponse. Every derived step calls base.Execute first and only inspects results when it
 * returned PassCode. The IMEI step parses the reply and records phone identifiers, and the UTAG
 * steps retry the OEM call, cut out the tagged value and then compare it or use it as a Bluetooth
 * address. Data moves between layers through instance properties (OemCommand, OemResponse,
 * CommandResponse) and parametricdata, so a subclass must set OemCommand before calling the base
 * and must read the results only after it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Relies on the inherited secure-state query to fill ResultReading. Any non-pass code from
    /// that query is passed through unchanged, together with the error message the query wrote.
    /// </summary>
    [Test(Code = "VFBVSV", Name = "FASTBOOT_VERIFY_STATE_VERIFIED", Group = "FASTBOOT", CqaGroup = "reflash",
        Description = "verifies the unit is verified state")]
    public class FastBootVerifySecureStateVerified : FastBootQuerySecureState
    {
        /// <summary>
        /// The field initializer resolves to this class's constructor, so the name is this type's
        /// own. Each class in the chain keeps its own private copy, so log lines written inside
        /// base.Execute carry the base class name and lines written here carry this one.
        /// </summary>
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            // parametricdata comes back with ResultReading and any error text already set by the
            // query.
            int nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            // The base query passes whenever the device answers. This step fails only when a
            // successful read reports something other than reading 7.
            if (nReturnCode == (int)CfcNexTestErrorCodes.PassCode && 
                parametricdata.ResultReading != 7)
            {
                Logger.LogMessage(LogGroup, methodname, $"phone is not verified", TraceEventType.Error, AddTimeToLogMessage);
                // The returned code replaces PassCode, and the error message becomes the enum
                // member name of that code.
                nReturnCode = (int)CfcNexTestErrorCodes.FastBootIncorrectSecureState;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nReturnCode);
            }
            return nReturnCode;
        }
    }

    /// <summary>
    /// Mirrors FastBootVerifySecureStateVerified and differs only in the required reading and the
    /// log text.
    /// </summary>
    [Test(Code = "VFBVSE", Name = "FASTBOOT_VERIFY_STATE_ENG", Group = "FASTBOOT", CqaGroup = "reflash",
        Description = "verifies the unit is engineering state")]
    public class FastBootVerifySecureStateEngineering : FastBootQuerySecureState
    {
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            // When the query fails, its code and message are returned as they are.
            int nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            // Same as the verified check, but the required reading here is 8.
            if (nReturnCode == (int)CfcNexTestErrorCodes.PassCode && 
                parametricdata.ResultReading != 8)
            {
                Logger.LogMessage(LogGroup, methodname, $"phone is not engineering", TraceEventType.Error, AddTimeToLogMessage);
                nReturnCode = (int)CfcNexTestErrorCodes.FastBootIncorrectSecureState;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nReturnCode);
            }
            return nReturnCode;
        }
    }

    /// <summary>
    /// Passes for any reply it recognises, whether locked, unlocked or not supported. Deciding what
    /// the state means is left to callers, through ResultReading or the PreCondition values.
    /// </summary>
    [Test(Code = "FBQYLC", Name = "FASTBOOT_QUERY_LOCK_STATUS", Group = "FASTBOOT", CqaGroup = "reflash",
        Description = "queries the lock state of the unit")]
    public class FastBootQueryLockStatus : Fastboot
    {
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// The readings 4, 5 and 6 go into ResultReading so that later steps can branch on the lock
        /// state without re-querying the device.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.PassCode,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedCode,
            PhoneLocked = 4,
            PhoneUnlocked = 5,
            PhoneNotSupported = 6
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            // Both fields are stored on the instance before any device access. _myDevice is handed
            // to the native call below.
            _MyPortNumber = portNumber;
            _myDevice = this.IsMyFastbootDevice;

            // The getvar variable queried is "unlocked". ATag only labels the log message.
            string methodname = MethodBase.GetCurrentMethod().Name, ATag = "ADB",
                strQueryCmd = "unlocked";

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Stays PassCode unless the native call, the reply check or the catch replaces it.
            int nReturnCode = (int)CfcNexTestErrorCodes.PassCode;
            IntPtr pCmd = IntPtr.Zero;
            try
            {
                // Set first inside try, so it is true on every later path, including early returns
                // and exceptions.
                parametricdata.TestHasVariableResultReading = true;
                string strMessage;
                StringBuilder pChunk;
                int nClass;

                // The step is aborted early if the device has no ADB interface or that interface
                // has no device name.
                PnPDeviceInterface IFace = testcommandclass.MyManager.FindInterfaceForDevice(portNumber,
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                if (IFace == null || string.IsNullOrEmpty(IFace.PnPDbccName))
                {
                    // On this early return ResultReading keeps whatever value it had on entry.
                    nReturnCode = (int)CfcNexTestErrorCodes.COMPortMissingDataError;
                    Logger.LogMessage(LogGroup, methodname, $"could not obtain handle to {ATag} interface",
                        TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nReturnCode);
                    return nReturnCode;
                }

                // The fastboot API is given a window handle for this port, which it uses to report
                // back to this test and its logger. The handle is destroyed right after the call
                // returns, whatever the result. If the call throws, DestroyHandle is skipped.
                DummyWindow win = new DummyWindow();
                CreateParams cp = new CreateParams();

                cp.Caption = portNumber.ToString();
                // The handle must exist before it is passed to the native call. The properties
                // below are filled after creation and before that call.
                win.CreateHandle(cp);

                win.PnPPortNumber = portNumber;
                win.test = this;
                win.Logger = Logger;
                win.LogGroup = LogGroup;
                win.LogMethodName = methodname;

                // The device class is read from the product settings on every run and is not
                // cached.
                nClass = SetProductAttributes.FastBootClass;

                // The native API takes an ANSI string in unmanaged memory. That memory is released
                // in finally, and only if it was allocated.
                pCmd = Marshal.StringToHGlobalAnsi(strQueryCmd);

                // The getvar reply buffer is limited to 256 characters.
                pChunk = new StringBuilder(256);

                // pChunk receives the reply text. Any return value other than PassCode is handled
                // below as a communication failure.
                nReturnCode = Fastboot.FastbootGetVar(pCmd, pChunk, nClass, win.Handle, _myDevice);
                // Destroyed before the result is checked, so the window is gone on both the
                // success and the error branch.
                win.DestroyHandle();
                if (nReturnCode != (int)CfcNexTestErrorCodes.PassCode)
                {
                    strMessage = String.Format("getvar fastboot api returned error code {0}", nReturnCode);
                    Logger.LogMessage(LogGroup, methodname, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    // On a communication failure, ResultReading carries the raw API code, while
                    // the returned code is the generic communication error.
                    parametricdata.ResultReading = nReturnCode;
                    nReturnCode = (int)CfcNexTestErrorCodes.FastBootCommunicationError;
                    return nReturnCode;
                }

                // "yes" means unlocked and "no" means locked, compared case-insensitively. Any
                // reply containing "not supported" is its own state. Anything else fails the step.
                if (pChunk.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneUnlocked;
                }
                else if (pChunk.ToString().Equals("no", StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneLocked;
                }
                else if (pChunk.ToString().ToLower().Contains("not supported"))
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.PhoneNotSupported;
                }
                else
                {
                    // Both the returned code and ResultReading become FastBootIncorrectValueFound,
                    // so ResultReading holds no lock state on this path.
                    nReturnCode = (int)CfcNexTestErrorCodes.FastBootIncorrectValueFound;
                    // The raw reply is quoted in the message; an empty reply shows as '' between
                    // the quotes.
                    strMessage = String.Format("Invalid response to 'getvar unlocked' '{0}'", pChunk);
                    Logger.LogMessage(LogGroup, methodname, strMessage, TraceEventType.Error,
                        AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    parametricdata.ResultReading = nReturnCode;
                    return nReturnCode;
                }
            }
            catch (Exception except)
            {
                // Exceptions from the interface lookup, window creation or marshalling all end
                // here as UnDefinedError. ResultReading is not changed.
                Logger.LogMessage(LogGroup, methodname, $"Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string tmpString = String.Format("Exception Message {0}, Stack Trace {1}", except.Message,
                    except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = except.Message;
                nReturnCode = (int)CfcNexTestErrorCodes.UnDefinedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                if (pCmd != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCmd);
                }
            }
            // Reached with PassCode on success and with UnDefinedError after an exception. The
            // other paths return early, but finally still runs for them.
            return nReturnCode;
        }
    }

    /// <summary>
    /// A not-supported reply (reading 6) fails with the same code as a locked phone, and the log
    /// text says "phone is locked".
    /// </summary>
    [Test(Code = "VFBULC", Name = "FASTBOOT_VERIFY_UNLOCK_STATUS", Group = "FASTBOOT", CqaGroup = "reflash",
        Description = "verifies the unit is unlocked")]
    public class FastBootVerifyUnlockStatus : FastBootQueryLockStatus
    {
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            // Lock-status errors, including an unrecognised reply, are returned unchanged.
            int nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            // A lock-status query that succeeded still fails this step unless the reading is
            // PhoneUnlocked; "not supported" also fails.
            if (nReturnCode == (int)CfcNexTestErrorCodes.PassCode && 
                parametricdata.ResultReading != (int)FastBootQueryLockStatus.PreConditionEnum.PhoneUnlocked)
            {
                Logger.LogMessage(LogGroup, methodname, $"phone is locked", TraceEventType.Error, AddTimeToLogMessage);
                nReturnCode = (int)CfcNexTestErrorCodes.FastBootIncorrectSecureState;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nReturnCode);
            }
            return nReturnCode;
        }
    }

    /// <summary>
    /// Here reading 5 (unlocked) and reading 6 (not supported) both fail with
    /// FastBootPhoneNotLocked.
    /// </summary>
    [Test(Code = "VFBLCK", Name = "FASTBOOT_VERIFY_LOCK_STATUS", Group = "FASTBOOT", CqaGroup = "reflash",
        Description = "verifies the unit is locked")]
    public class FastBootVerifyLockStatus : FastBootQueryLockStatus
    {
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            // Query failures are returned as they are; only a successful query is judged.
            int nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

            // The step fails unless the reading is PhoneLocked. A failure uses its own error code,
            // different from the unlock check.
            if (nReturnCode == (int)CfcNexTestErrorCodes.PassCode && 
                parametricdata.ResultReading != (int)FastBootQueryLockStatus.PreConditionEnum.PhoneLocked)
            {
                Logger.LogMessage(LogGroup, methodname, $"phone is not locked", TraceEventType.Error, AddTimeToLogMessage);
                nReturnCode = (int)CfcNexTestErrorCodes.FastBootPhoneNotLocked;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nReturnCode);
            }
            return nReturnCode;
        }
    }

    /// <summary>
    /// Uses the OEM response step rather than getvar. Parsing and recording of the identifiers
    /// happen after base.Execute has filled OemResponse.
    /// </summary>
    [Test(Code = "FBOEIM", Name = "FASTBOOT_OEM_QUERY_IMEIMEID", Group = "FASTBOOT",
        CqaGroup = "reflash", Description = "queries the imei/meid of the unit")]
    public class FastBootOEMQueryImeiMeid : FastBootOEMGetResponseApi
    {
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Holds the parsed identifier. After Execute it may hold a hex MEID with a check digit in
        /// place of the raw read value, when the conversion below applies.
        /// </summary>
        public string Imei
        {
            get;
            set;
        }

        /// <summary>
        /// When true, every non-zero value goes to the MEID fields, whatever its leading digits.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "treat read value as MEID always")]
        public bool AlwaysTreatAsMeidValue
        {
            get;
            set;
        }

        /// <summary>
        /// Only takes effect on the MEID branch and only for values of exactly 18 characters.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "if DMEID value found convert to MEID")]
        public bool ConvertToMEIDIfDMEID
        {
            get;
            set;
        }

        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.PassCode,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedCode
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            // _myDevice is captured before the base call, which captures it again itself.
            _myDevice = this.IsMyFastbootDevice;
            // The OEM command is forced here, which overrides any configured OemCommand for this
            // test.
            OemCommand = "config imei";

            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int nReturnCode = (int)CfcNexTestErrorCodes.PassCode;
            IntPtr pCmd = IntPtr.Zero;
            // Cleared before the read, so a failed read or parse leaves it empty and the finally
            // block records the all-zero identifiers.
            Imei = string.Empty;
            try
            {
                // Sends "config imei" and fills OemResponse on success.
                nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (nReturnCode != (int)CfcNexTestErrorCodes.PassCode)
                {
                    // ResultReading here gets the code the base returned, which is
                    // FastBootCommunicationError when the base call failed to communicate, so the
                    // raw API code the base stored in ResultReading is overwritten.
                    string strMessage = String.Format("getvar fastboot api returned error code {0}", nReturnCode);
                    Logger.LogMessage(LogGroup, methodname, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    parametricdata.ResultReading = nReturnCode;
                    nReturnCode = (int)CfcNexTestErrorCodes.FastBootCommunicationError;
                    return nReturnCode;
                }

                // The response is expected to carry the value between <value> and </value> tags;
                // if either tag is missing IndexOf returns -1 and the Substring below throws,
                // which the catch reports as UnDefinedError.
                int indexStart = OemResponse.IndexOf("<value>");
                // For example, "<value>INFO 123</value>" gives indexStart 0 and indexEnd 15, so
                // the slice is "INFO 123" and the stored value is "123".
                int indexEnd = OemResponse.IndexOf("</value>");

                // The 7 skips the length of "<value>". Any "INFO" prefixes the fastboot transport
                // adds inside the value are removed before trimming, so only the identifier
                // remains.
                Imei = OemResponse.Substring(indexStart + 7, indexEnd - (indexStart + 7)).Replace("INFO", "")
                    .Trim();

                // The value is logged between angle brackets, so leading or trailing characters
                // left after trimming stay visible.
                Logger.LogMessage(LogGroup, methodname, String.Format("Imei/Meid in Fastboot mode is <{0}>", Imei),
                    TraceEventType.Information, AddTimeToLogMessage);

                // The identifier is stored in the unit data set under "IMEI" even when it will
                // later be treated as an MEID.
                CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "IMEI", Imei,
                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata);
            }
            catch (Exception except)
            {
                // Parse failures land here too. Imei may still be empty, and then finally records
                // zeros.
                Logger.LogMessage(LogGroup, methodname, $"Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string tmpString = String.Format("Exception Message {0}, Stack Trace {1}", except.Message,
                    except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = except.Message;
                nReturnCode = (int)CfcNexTestErrorCodes.UnDefinedError;
            }
            finally
            {
                // This block runs even after an error or exception, so the phone identifiers are
                // always set. An empty value, or one whose leading IMEI_COMPARE_LENGTH characters
                // equal fourteen zeros, is recorded as fifteen zeros for both IMEI and MEID. A
                // non-empty value shorter than IMEI_COMPARE_LENGTH is not compared with the zeros
                // and is handled by the branches below.
                if (string.IsNullOrEmpty(Imei) ||
                    (Imei.Length >= CfcNexTestConstants.IMEI_COMPARE_LENGTH &&
                     Imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals("00000000000000")))
                {
                    // ScannedImei and ScannedMeid are left unchanged on this path.
                    CurrentPhoneIdentifiers.PhoneImei = "000000000000000";
                    CurrentPhoneIdentifiers.PhoneMeid = "000000000000000";
                }
                else
                {
                    // A value starting with "99", or any value when AlwaysTreatAsMeidValue is set,
                    // is recorded as an MEID; everything else is recorded as an IMEI.
                    if (Imei.StartsWith("99") || AlwaysTreatAsMeidValue)
                    {
                        // An 18-digit decimal value is split as 10 + 8 digits, and each part is
                        // rendered in hex with at least 8 and 6 digits. For example "0000000001" +
                        // "00000002" gives "00000001" + "000002". The hex result is accepted for a
                        // checksum only if it begins with "99" and has MEID_COMPARE_LENGTH
                        // characters.
                        if (Imei.Length == 18 && ConvertToMEIDIfDMEID)
                        {
                            string strTempHex = long.Parse(Imei.Substring(0, 10)).ToString("X8") +
                                                long.Parse(Imei.Substring(10, 8)).ToString("X6");
                            string strLuhnSum = "";
                            // When the hex value fails this check, strLuhnSum stays empty and the
                            // unchecked hex string is used as the MEID.
                            if (strTempHex.StartsWith("99") && strTempHex.Length == CfcNexTestConstants.MEID_COMPARE_LENGTH)
                            {
                                // The check digit comes back through strLuhnSum.
                                CfcTestUtilities.CalculateLuhnChecksum(strTempHex, out strLuhnSum);
                            }

                            Logger.LogMessage(LogGroup, methodname,
                                String.Format("Converted DMEID {0} to Hex MEID {1}, Checksum {2}", Imei, strTempHex,
                                    strLuhnSum),
                                TraceEventType.Error, AddTimeToLogMessage);
                            // The stored MEID is the hex digits followed by the Luhn check digit,
                            // if one was computed.
                            Imei = strTempHex + strLuhnSum;
                            Logger.LogMessage(LogGroup, methodname,
                                String.Format("Converted to final Hex MEID {0}", Imei),
                                TraceEventType.Error, AddTimeToLogMessage);
                        }
                        // PhoneImei is not touched on this branch, so it keeps any earlier value.
                        CurrentPhoneIdentifiers.PhoneMeid = Imei;
                        // A scanned value that is already set is kept; the read value only fills
                        // it when it is empty.
                        if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedMeid))
                        {
                            CurrentPhoneIdentifiers.ScannedMeid = Imei;
                        }
                    }
                    else
                    {
                        // PhoneMeid is not touched on this branch, so it keeps any earlier value.
                        CurrentPhoneIdentifiers.PhoneImei = Imei;
                        if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedImei))
                        {
                            CurrentPhoneIdentifiers.ScannedImei = Imei;
                        }
                    }
                }

                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                if (pCmd != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCmd);
                }
            }
            // The code reflects only the read and the parse. The identifier handling in finally
            // never changes it.
            return nReturnCode;
        }
    }

    /// <summary>
    /// Carries no Test attribute and is the shared OEM sender for the steps derived from it.
    /// Subclasses either set OemCommand themselves or take it from configuration, and read
    /// OemResponse after Execute returns.
    /// </summary>
    public class FastBootOEMGetResponseApi : Fastboot
    {
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Defaults to empty, which Execute rejects as a missing parameter unless a subclass or the
        /// configuration supplies a command.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "oem command")]
        public string OemCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Reset to empty at the start of each Execute and set only after a successful native call.
        /// </summary>
        public string OemResponse
        {
            get;
            set;
        }

        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.PassCode,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedCode
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            _myDevice = this.IsMyFastbootDevice;

            // ATag only labels the log message for a missing interface.
            string methodname = MethodBase.GetCurrentMethod().Name, ATag = "ADB";
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nReturnCode = (int)CfcNexTestErrorCodes.PassCode;
            IntPtr pCmd = IntPtr.Zero;
            OemResponse = string.Empty;
            try
            {
                // Set before any check, so it is true on every later path.
                parametricdata.TestHasVariableResultReading = true;

                // An empty command is rejected before any device access. A null command would
                // throw here and be reported as UnDefinedError.
                if (OemCommand.Length <= 0)
                {
                    // This early return leaves ResultReading unchanged and skips device access
                    // entirely.
                    nReturnCode = (int)CfcNexTestErrorCodes.CfcNexTestConfigDataParameterMissing;
                    Logger.LogMessage(LogGroup, methodname, $"Invalid value for oem command '{OemCommand}'",
                        TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nReturnCode);
                    return nReturnCode;
                }
                else
                {
                    string strMessage;
                    StringBuilder pChunk;
                    int nClass;
                    PnPDeviceInterface IFace = testcommandclass.MyManager.FindInterfaceForDevice(portNumber,
                        InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                    if (IFace == null || string.IsNullOrEmpty(IFace.PnPDbccName))
                    {
                        nReturnCode = (int)CfcNexTestErrorCodes.COMPortMissingDataError;
                        Logger.LogMessage(LogGroup, methodname, $"could not obtain handle to {ATag} interface",
                            TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), nReturnCode);
                        return nReturnCode;
                    }

                    // Same window steps as the lock-status query: the handle is created, its
                    // properties are filled, it is passed to the native call and it is destroyed
                    // as soon as the call returns.
                    DummyWindow win = new DummyWindow();
                    CreateParams cp = new CreateParams();

                    cp.Caption = portNumber.ToString();
                    win.CreateHandle(cp);

                    win.PnPPortNumber = portNumber;
                    win.test = this;
                    win.Logger = Logger;
                    win.LogGroup = LogGroup;
                    win.LogMethodName = methodname;

                    nClass = SetProductAttributes.FastBootClass;

                    // The command text is sent as it is, for example "config imei" for the IMEI
                    // step.
                    pCmd = Marshal.StringToHGlobalAnsi(OemCommand);

                    // The OEM reply buffer holds up to 512 characters, enough for multi-line INFO
                    // output.
                    pChunk = new StringBuilder(512);
                    // pChunk collects the full OEM reply, including its INFO lines.
                    nReturnCode = Fastboot.FastbootOEMWithAllResponse(pCmd, pChunk, nClass, win.Handle, _myDevice);
                    win.DestroyHandle();
                    if (nReturnCode != (int)CfcNexTestErrorCodes.PassCode)
                    {
                        strMessage = String.Format("oem fastboot api returned error code {0}", nReturnCode);
                        Logger.LogMessage(LogGroup, methodname, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = strMessage;
                        // ResultReading keeps the raw API code, while the caller gets
                        // FastBootCommunicationError.
                        parametricdata.ResultReading = nReturnCode;
                        nReturnCode = (int)CfcNexTestErrorCodes.FastBootCommunicationError;
                        return nReturnCode;
                    }

                    // OemResponse stays empty on every failure path, because it was reset at
                    // entry.
                    OemResponse = pChunk.ToString();
                }
            }
            catch (Exception except)
            {
                Logger.LogMessage(LogGroup, methodname, $"Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string tmpString = String.Format("Exception Message {0}, Stack Trace {1}", except.Message,
                    except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = except.Message;
                // ResultReading is not changed on the exception path.
                nReturnCode = (int)CfcNexTestErrorCodes.UnDefinedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                if (pCmd != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCmd);
                }
            }
            return nReturnCode;
        }
    }

    /// <summary>
    /// Adds retries and value extraction on top of the OEM call. Which tag is read depends on the
    /// configured OemCommand.
    /// </summary>
    [Test(Code = "FBRDUT", Name = "FASTBOOT_READ_UTAG", Group = "", CqaGroup = "",
        Description = "Read UTAG Entry Value")]
    public class FastbootReadUTAG : FastBootOEMGetResponseApi
    {
        /// <summary>
        /// Static here, so the type name is resolved once per type through the type initializer.
        /// </summary>
        static readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Counts the extra tries after the first one: 0 or any negative value gives a single try,
        /// and 5 gives six tries.
        /// </summary>
        [TestParameter(DefaultValue = "5", Description = "Max Test times")]
        public int nMaxTestCounter { get; set; }

        /// <summary>
        /// Holds the cleaned tag value; it is empty whenever extraction fails or the slice is too
        /// short.
        /// </summary>
        public string CommandResponse { get; set; }

        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.PassCode,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedCode
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts as GeneralFailure and is replaced by the first base call.
            int nReturnCode = (int)CfcNexTestErrorCodes.GeneralFailure;
            CommandResponse = string.Empty;

            try
            {
                int loopCounter = 0;
                // The OEM call is tried up to nMaxTestCounter + 1 times, 6 with the default, with
                // a 100 ms pause after each try. OemResponse is never null, so the first
                // successful call ends the loop.
                do
                {
                    nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                    // The pause comes before the success check, so even a success on the first try
                    // waits 100 ms.
                    Thread.Sleep(100);

                    if ((nReturnCode == (int)CfcNexTestErrorCodes.PassCode) && (OemResponse != null))
                    {
                        break;
                    }

                } while (loopCounter++ < nMaxTestCounter);

                // After the loop only the code from the last try is kept. The base has already
                // written the error message for that try.
                if (nReturnCode != (int)CfcNexTestErrorCodes.PassCode)
                {
                    return nReturnCode;
                }

                int indexStart = OemResponse.IndexOf("<value>");
                // For example, a slice of "INFO 1" has 6 characters and becomes empty, while "INFO
                // 12" passes the length check, which runs before INFO is removed, and becomes
                // "12".
                int indexEnd = OemResponse.IndexOf("</value>");

                // The 7 skips "<value>". If either tag is missing, Substring throws and the catch
                // reports UnDefinedError.
                CommandResponse = OemResponse.Substring(indexStart + 7, indexEnd - indexStart - 7);

                // A value shorter than 7 characters is treated as empty. Otherwise every "INFO"
                // and the whitespace after it is removed, which joins multi-line values.
                if (CommandResponse.Length < 7)
                    CommandResponse = "";
                else
                    CommandResponse = Regex.Replace(CommandResponse, @"INFO\s+", "");

                // CommandResponse cannot be null at this point, so this branch never runs.
                if (CommandResponse == null)
                {
                    nReturnCode = (int)CfcNexTestErrorCodes.GeneralFailure;
                    string strResponse = String.Format("Command Response is null");
                    Logger.LogMessage(LogGroup, methodname, strResponse, TraceEventType.Error, AddTimeToLogMessage);
                    return nReturnCode;
                }
                // PassCode is set explicitly once extraction has succeeded.
                nReturnCode = (int)CfcNexTestErrorCodes.PassCode;
            }
            catch (TestCommandException except)
            {
                parametricdata.ErrorMessage = except.Message;
                // Exceptions raised inside base.Execute's try block are caught there and come back
                // as UnDefinedError, so this handler only sees those raised in this method's own
                // code.
                nReturnCode = (int)CfcNexTestErrorCodes.CfcCommException;
                string tmpString = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    except.ErrorCode, except.Message, except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception except)
            {
                string tmpString = String.Format("Exception Message {0}, Stack Trace {1}", except.Message,
                    except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = except.Message;
                // A missing <value> tag ends here, because Substring throws for it.
                nReturnCode = (int)CfcNexTestErrorCodes.UnDefinedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return nReturnCode;
        }
    }

    /// <summary>
    /// Reads the tag through FastbootReadUTAG and requires the cleaned value to equal
    /// ExpectedOemResponse.
    /// </summary>
    [Test(Code = "FBVDUT", Name = "FASTBOOT_VERIFY_UTAG", Group = "", CqaGroup = "",
        Description = "Verifies UTAG Entry Value")]
    public class FastbootVerifyUTAG : FastbootReadUTAG
    {
        static readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Defaults to empty, so an unconfigured check passes only for an empty or shorter-than-7
        /// tag value.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "expected oem command response")]
        public string ExpectedOemResponse
        {
            get;
            set;
        }

        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.PassCode,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedCode
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nReturnCode = (int)CfcNexTestErrorCodes.GeneralFailure;
            // The base class resets CommandResponse again and fills it in.
            CommandResponse = string.Empty;

            try
            {
                // Runs the retry loop and extraction. CommandResponse holds the cleaned value when
                // this returns PassCode.
                nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (nReturnCode != (int)CfcNexTestErrorCodes.PassCode)
                {
                    // Read failures, including UnDefinedError for a missing tag, are returned as
                    // they are.
                    return nReturnCode;
                }

                if (CommandResponse == null)
                {
                    nReturnCode = (int)CfcNexTestErrorCodes.GeneralFailure;
                    string strResponse = String.Format("Command Response is null");
                    Logger.LogMessage(LogGroup, methodname, strResponse, TraceEventType.Error, AddTimeToLogMessage);
                    return nReturnCode;
                }

                // The comparison is exact and case-sensitive. The default expected value is empty,
                // so a short or empty tag value passes unless an expected value is configured.
                if (!CommandResponse.Equals(ExpectedOemResponse))
                {
                    // ErrorMessage is not set on a mismatch; only the log records both values.
                    nReturnCode = (int)CfcNexTestErrorCodes.UtagValueMismatch;
                    string strResponse = String.Format("Command Response is {0} does not match expected value {1}",
                        CommandResponse, ExpectedOemResponse);
                    Logger.LogMessage(LogGroup, methodname, strResponse, TraceEventType.Error, AddTimeToLogMessage);
                    return nReturnCode;
                }

                // Reached only when the strings match exactly.
                nReturnCode = (int)CfcNexTestErrorCodes.PassCode;
            }
            catch (TestCommandException except)
            {
                parametricdata.ErrorMessage = except.Message;
                nReturnCode = (int)CfcNexTestErrorCodes.CfcCommException;
                string tmpString = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    except.ErrorCode, except.Message, except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception except)
            {
                string tmpString = String.Format("Exception Message {0}, Stack Trace {1}", except.Message,
                    except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = except.Message;
                nReturnCode = (int)CfcNexTestErrorCodes.UnDefinedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return nReturnCode;
        }
    }

    /// <summary>
    /// Reads the address as a UTAG value through FastbootReadUTAG, using the configured OemCommand.
    /// </summary>
    [Test(Code = "RCBTAB", Name = "READ_BLUETOOTH_ADDRESS_Fastboot", Group = "", CqaGroup = "",
        Description = "read the bluetooth mac address using fastboot command")]
    [UnitDataSet(FieldName = "ULMA1", IsValueRequired = false,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class ReadBluetoothAddressFastboot : FastbootReadUTAG
    {
        readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Reset to empty at entry. It is the cleaned UTAG value on success and stays empty when
        /// the read fails.
        /// </summary>
        public string BluetoothAddress { get; set; }

        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.PassCode,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedCode
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int nReturnCode = (int)CfcNexTestErrorCodes.PassCode;
            BluetoothAddress = string.Empty;
            try
            {
                // Read failures keep their code from FastbootReadUTAG and skip the address checks.
                nReturnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (nReturnCode != (int)CfcNexTestErrorCodes.PassCode)
                {
                    return nReturnCode;
                }
                // The address is taken exactly as FastbootReadUTAG cleaned it, with no change of
                // case or removal of separators. The all-F check below therefore matches only
                // uppercase text with no separators.
                BluetoothAddress = CommandResponse;
                // All-F and all-zero addresses count as read failures. An empty response is not
                // checked here and passes.
                if (BluetoothAddress.Equals("FFFFFFFFFFFF") || BluetoothAddress.Equals("000000000000"))
                {
                    // ErrorMessage is not set on this return, but BluetoothAddress keeps the
                    // rejected value.
                    nReturnCode = (int)CfcNexTestErrorCodes.BluetoothReadFailure;
                    return nReturnCode;
                }
                // Any other value, including one of the wrong length, passes.
                return nReturnCode;
            }
            catch (TestCommandException except)
            {
                parametricdata.ErrorMessage = except.Message;
                // Here a TestCommandException maps to BluetoothCommunicationError rather than
                // CfcCommException.
                nReturnCode = (int)CfcNexTestErrorCodes.BluetoothCommunicationError;
                string tmpString = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    except.ErrorCode, except.Message, except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception except)
            {
                Logger.LogMessage(LogGroup, methodname, "Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string tmpString = String.Format("Exception Message {0}, Stack Trace {1}", except.Message,
                    except.StackTrace);
                Logger.LogMessage(LogGroup, methodname, tmpString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = except.Message;
                nReturnCode = (int)CfcNexTestErrorCodes.UnDefinedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached only after a caught exception, because the try block returns on every other
            // path.
            return nReturnCode;
        }
    }
}
