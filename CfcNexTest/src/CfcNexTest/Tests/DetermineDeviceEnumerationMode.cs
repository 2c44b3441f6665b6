/*
 * Classifies how a USB device on a test port has enumerated by checking the interface descriptor
 * types reported for it, and writes the matching mode code into the parametric result. Each
 * IsDevicePoweredUpIn... predicate looks the device up again through the shared device manager. It
 * returns false when the device or its descriptor-type array is null, and otherwise tests for one
 * or more descriptor types. Execute runs the predicates as a fixed priority chain, and the first
 * that returns true decides the reading, so a device exposing several kinds of interface is
 * reported as the earliest match. Two test parameters tune the chain: a substring search over
 * interface PnPDbcc names, and an optional check of the fastboot interface descriptor text.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using testcommandsharp;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Execute reports the detected mode through ParametricDataStruct.ResultReading and uses its
    /// return value only for success (0) or an error code.
    /// </summary>
    [Test(Code = "DDVENM", Name = "DETERMINE_DEVICE_ENUM", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "determine in what mode the device enumerated as")]
    public class DetermineDeviceEnumerationMode : BaseTest
    {
        /// <summary>
        /// Set by reflection at construction to the declaring type's name, so log entries are
        /// grouped under this class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Matched case-insensitively against each interface's PnPDbccName; a null or empty value
        /// turns that check off, so it never matches.
        /// </summary>
        [TestParameter(Description = "string value to look for in device PnPDbcc Name for searched interface, leave blank to disable", DefaultValue = "")]
        public string SpecificInterfacePnPDbccSubstring { get; set; }

        /// <summary>
        /// When true, the fastboot check also requires the ADB interface descriptor text to contain
        /// the expected fastboot name; when false, the descriptor text is not looked at there.
        /// </summary>
        [TestParameter(Description = "Check Interface Descriptor Name or not", DefaultValue = "false")]
        public bool BoolCheckInterfaceDescriptorName { get; set; }

        /// <summary>
        /// True only when the device reports the WPD descriptor type. It is first in Execute's
        /// chain, so it wins over every other mode the device also exposes.
        /// </summary>
        public bool IsDevicePoweredUpInWPDMode(int portnumber)
        {
            PnPDevice device;

            // A device the manager does not return makes every predicate false, so Execute falls
            // through to Unknown.
            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.WPD))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other predicates, this one also records its outcome in
        /// CurrentPhoneIdentifiers.DidPhonePowerUpAsMSD, true or false, once a descriptor array is
        /// available; on a null device or array the flag is left as it was. In Execute it is
        /// reached only after all earlier checks fail, so a device classified earlier leaves the
        /// flag unchanged.
        /// </summary>
        public bool IsDevicePoweredUpInMassStorageMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_MASS_STORAGE))
            {
                CurrentPhoneIdentifiers.DidPhonePowerUpAsMSD = true;
                return true;
            }

            CurrentPhoneIdentifiers.DidPhonePowerUpAsMSD = false;
            return false;
        }

        /// <summary>
        /// Matches either of two blank-flash descriptor types. Execute tests the QCOM-only
        /// predicate first, so a device with QCOM_BLANK_FLASH reads QCOMBlankFlash (1), and this
        /// predicate yields BlankFlash (13) only for the other blank-flash type.
        /// </summary>
        public bool IsDevicePoweredUpInBlankFlashMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH)
                || InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.INTEL_BLANK_FLASH))
                return true;

            return false;
        }

        /// <summary>
        /// Narrow counterpart of the blank-flash check: only QCOM_BLANK_FLASH counts.
        /// </summary>
        public bool IsDevicePoweredUpInQCOMBlankFlashMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH))
                return true;

            return false;
        }

        /// <summary>
        /// Only the DIAGNOSTIC type counts here. DIAGNOSTIC_5G alone does not make this true,
        /// though it still rules out fastboot.
        /// </summary>
        public bool IsDevicePoweredUpInDiagnosticMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC))
                return true;

            return false;
        }

        /// <summary>
        /// True for an AT descriptor type. It is checked after fastboot and before diagnostic, so a
        /// device with both AT and DIAGNOSTIC reads AT (10).
        /// </summary>
        public bool IsDevicePoweredUpInATMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.AT))
                return true;

            return false;
        }

        /// <summary>
        /// True for a MODEM descriptor type. It is checked after AT and diagnostic, so only a
        /// device with neither of those reads Modem (11).
        /// </summary>
        public bool IsDevicePoweredUpInModemMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM))
                return true;

            return false;
        }

        /// <summary>
        /// Any one of the five listed flash descriptor types is enough.
        /// </summary>
        public bool IsDevicePoweredUpInFlashMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.FLASH)
                || InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.FLASH_AP)
                || InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.FLASH_BP)
                || InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SECURE_FLASH_AP)
                || InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SECURE_FLASH_BP))
                return true;

            return false;
        }

        /// <summary>
        /// Combines exclusions and requirements. The device must report ADB and must not report
        /// DIAGNOSTIC, DIAGNOSTIC_5G or MODEM. Its ADB interface must have a non-empty USB
        /// configuration name, and it must have no NETWORK interface.
        /// </summary>
        public bool IsDevicePoweredUpInFastbootMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            // Any of these types rules out fastboot at once, before the ADB interface is looked
            // up; such a device falls through to the later checks in Execute.
            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC)
                || InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G)
                || InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM))
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB))
            {
                PnPDeviceInterface iface = device.FindInterface(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);

                // An ADB interface whose configuration name is empty does not count; the name must
                // be set.
                if (iface != null && !string.IsNullOrEmpty(iface.UsbConfiguration.Name))
                {
                    // With the descriptor check enabled, a descriptor lacking the fastboot name is
                    // rejected here. Such a device can still match ADB-only mode later if its
                    // descriptor contains "ADB Interface".
                    if (BoolCheckInterfaceDescriptorName && !iface.InterfaceDescriptor.Contains("Pritatro Fastboot Interface"))
                        return false;

                    // A NETWORK interface alongside ADB means not fastboot; such a device can end
                    // up as Blan in Execute.
                    if (device.FindInterface(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK) == null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True whenever a NETWORK descriptor type is present. It is last in Execute's chain, so it
        /// applies only when nothing else matched. For example, ADB plus NETWORK fails both the
        /// fastboot and ADB-only checks and ends here as Blan (6).
        /// </summary>
        public bool IsDevicePoweredUpInBlanMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            return InterfaceDescriptorTypes.Contains(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);

        }

        /// <summary>
        /// Finds an interface by name rather than by type. It walks every reported descriptor type,
        /// fetches that type's interface, and returns true at the first whose PnPDbccName contains
        /// the parameter. With the parameter empty it returns false without looking up the device.
        /// </summary>
        public bool IsDevicePoweredUpWithSpecificPnPDbccInfo(int portnumber)
        {
            if (!string.IsNullOrEmpty(SpecificInterfacePnPDbccSubstring))
            {
                PnPDevice device;

                device = testcommandclass.MyManager.GetDevice(portnumber);
                if (device == null)
                    return false;

                InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
                if (InterfaceDescriptorTypes == null)
                    return false;


                foreach (var item in InterfaceDescriptorTypes)
                {
                    var CurrentInterface = device.FindInterface(item);
                    // Both sides are upper-cased so the match ignores case: a parameter of "mi_02"
                    // matches a name containing "MI_02".
                    if (CurrentInterface != null && CurrentInterface.PnPDbccName.ToUpper().Contains(SpecificInterfacePnPDbccSubstring.ToUpper()))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for the single FTM factory interface type; second in Execute's chain, after WPD.
        /// </summary>
        public bool IsDevicePoweredUpInFIHFTMFactoryInterfaceMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.PELRIVEX_FTM_INTERFACE))
                return true;

            return false;
        }

        /// <summary>
        /// Uses the same ADB, configuration-name and no-NETWORK requirements as the fastboot check,
        /// but the descriptor must exist and contain "ADB Interface". Take an ADB-only device whose
        /// descriptor is "ADB Interface" and the descriptor check is enabled. Fastboot then fails
        /// at its name check, AT, diagnostic and modem fail, and this returns true, giving ADBONLY
        /// (17). With the check disabled, the same device reads FastBoot (5).
        /// </summary>
        public bool IsDevicePoweredUpInADBOnlyMode(int portnumber)
        {
            PnPDevice device;

            device = testcommandclass.MyManager.GetDevice(portnumber);
            if (device == null)
                return false;

            InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes = device.InterfaceDescriptorTypes;
            if (InterfaceDescriptorTypes == null)
                return false;

            if (InterfaceDescriptorTypes.Contains<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE>(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB))
            {
                PnPDeviceInterface iface = device.FindInterface(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);

                if (iface != null && !string.IsNullOrEmpty(iface.UsbConfiguration.Name)
                    && device.FindInterface(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK) == null 
					&& iface.InterfaceDescriptor != null && iface.InterfaceDescriptor.Contains("ADB Interface"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The numeric values, not the declaration order, are what land in ResultReading. Execute
        /// here writes only the mode members and Unknown; TestPassed, TestSkipped,
        /// AuxEngineNotReady and the two SwVersion members are never set by it.
        /// </summary>
        [PreCondition]
        public enum EnumerationMode : int
        {
            /// <summary>
            /// test passed with no issues, device is in search specific mode and we are happy
            /// </summary>
            TestPassed = 0x0,
            TestSkipped = 0x3,
            /// <summary>
            /// Reading 1, for the QCOM-only blank-flash type; Execute checks it before the generic
            /// BlankFlash (13).
            /// </summary>
            QCOMBlankFlash = 0x1,
            /// <summary>
            /// device is in diagnostic mode
            /// </summary>
            Diagnostic = 0x2,
            /// <summary>
            /// device is in flash mode
            /// </summary>
            Flash = 0x4,
            /// <summary>
            /// device is in fastboot mode
            /// </summary>
            FastBoot = 0x5,
            /// <summary>
            /// device is in BLAN mode
            /// </summary>
            Blan = 0x6,
            AuxEngineNotReady = 0x7,
            /// <summary>
            /// sw version on device is as expected
            /// </summary>
            SwVersionMatch = 0x8,
            /// <summary>
            /// sw version on device not as expected
            /// </summary>
            SwVersionMismatch = 0x9,

            /// <summary>
            /// device is in AT mode
            /// </summary>
            AT = 0x0a,

            /// <summary>
            /// device is in modem mode
            /// </summary>
            Modem = 0x0b,

            /// <summary>
            /// device is in unknown mode
            /// </summary>
            Unknown = 0x0c,

            /// <summary>
            /// device is in blankflashinterface mode
            /// </summary>
            BlankFlash = 0x0d,

            /// <summary>
            /// device is in WPD mode
            /// </summary>
            WPD = 0x0e,

            /// <summary>
            /// device has the searched interface
            /// </summary>
            SearchedInterface = 0x0f,

            /// <summary>
            /// device is in FIHFTM mode
            /// </summary>
            FIHFTM = 0x10,

            /// <summary>
            /// device is in ADB Only mode
            /// </summary>
            ADBONLY = 0x11,

            /// <summary>
            /// device is in Mass Storage mode
            /// </summary>
            MASS_STORAGE = 0x12
        }

        /// <summary>
        /// Returns 0 whenever a mode is found, with the mode itself in ResultReading; only the
        /// unknown branch and the two catch blocks return nonzero.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string me = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, me, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retVal = 0;
            try
            {
                // The order sets the priority: the first true predicate decides, and later ones
                // are not called. Reordering these branches changes the reported mode for devices
                // that expose several interface types; for example, a device reporting WPD and
                // MODEM reads WPD (14), not Modem (11).
                if (IsDevicePoweredUpInWPDMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.WPD;
                else if (IsDevicePoweredUpInFIHFTMFactoryInterfaceMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.FIHFTM;
                else if (IsDevicePoweredUpWithSpecificPnPDbccInfo(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.SearchedInterface;
                else if (IsDevicePoweredUpInQCOMBlankFlashMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.QCOMBlankFlash;
                else if (IsDevicePoweredUpInBlankFlashMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.BlankFlash;
                else if (IsDevicePoweredUpInQCOMBlankFlashMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.QCOMBlankFlash;
                else if (this.IsDevicePoweredUpInFlashMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.Flash;
                else if (this.IsDevicePoweredUpInFastbootMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.FastBoot;
                else if (IsDevicePoweredUpInATMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.AT;
                else if (IsDevicePoweredUpInDiagnosticMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.Diagnostic;
                else if (IsDevicePoweredUpInModemMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.Modem;
                else if (IsDevicePoweredUpInADBOnlyMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.ADBONLY;
                else if (IsDevicePoweredUpInMassStorageMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.MASS_STORAGE;
                else if (IsDevicePoweredUpInBlanMode(portNumber))
                    parametricdata.ResultReading = (int)EnumerationMode.Blan;

                else
                {
                    testcommandclass.MyManager.GetDevice(portNumber);
                    Logger.LogMessage(LogGroup, me, "Enumeration mode determined is unknown", TraceEventType.Error, AddTimeToLogMessage);
                    // Reached when no predicate matched, which includes a device not found at all,
                    // since every predicate returns false for a null device.
                    parametricdata.ResultReading = (int)EnumerationMode.Unknown;
                    retVal = (int)CfcNexTestErrorCodes.NoValidEnumerationModeFound;
                }

            }

            catch (TestCommandException ex)
            {
                // ResultReading is not set on either exception path, so it keeps whatever value
                // the caller passed in, and only the return code signals the failure.
                parametricdata.ErrorMessage = ex.Message;
                retVal = (int)CfcNexTestErrorCodes.UnknownTestCommandError;
                Logger.LogMessage(LogGroup, me, string.Format("determine enumeration mode failed, TestCommandException raised"), TraceEventType.Error, AddTimeToLogMessage);
                string additionalinfo = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, me, additionalinfo, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, me, string.Format("wait for csr arrival failed, Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string additionalinfo = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, me, additionalinfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception becomes UnhandledExceptionError, with its message copied to
                // ErrorMessage.
                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Logged on every path, including after an exception.
                Logger.LogMessage(LogGroup, me, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return (retVal);
        }
    }
}
