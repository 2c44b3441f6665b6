/*
 * Holds per-thread test settings as static properties marked as test parameters. As a setup test,
 * it copies the protocol and product family settings into the current order data and phone unit
 * data. Other tests read these properties directly, such as the MSN location and the minimum
 * driver version, so each test sees the values set on its own thread. Execute can also replace the
 * phone unit's protocol and product family with values from its download set, and can turn on the
 * device manager's switch that disables QCom HID enumeration.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest;
using CfcNexTest.DataAccess;
using Microsoft.Win32;
using System.Collections.Generic;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "STPDAT", Name = "SET_PRODUCT_ATTRIBUTES", Group = "SETUP",
        CqaGroup = "Programming Issue", Description = "Set product attributes")]
    public class SetProductAttributes : BaseTest
    {
        /// <summary>
        /// An instance field initializer runs inside the constructor, whose DeclaringType.Name is
        /// this class name.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// ThreadStatic gives each thread its own copy of this and every other backing field below.
        /// On a given thread, the field reads as null, zero or false until that thread assigns it
        /// through the setter.
        /// </summary>
        [ThreadStatic]static string _protocoloverride;
        /// <summary>
        /// Execute copies this into the PROTOCOL_OVERRIDE key of both the order data and the unit
        /// data, where a download set value may later replace the unit's copy.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "protocol override value to be used for mqs logging")]
        public static string ProtocolOverride
        {
            get
            {
                return _protocoloverride;
            }
            set
            {
                _protocoloverride = value;
            }
        }

        [ThreadStatic]static string _productfamily;
        [TestParameter(DefaultValue = "", Description = "product family value to be used for mqs logging")]
        public static string ProductFamily
        {
            get
            {
                return _productfamily;
            }
            set
            {
                _productfamily = value;
            }
        }

        [ThreadStatic]static string _factoryseemlocationinhex;
        [TestParameter(DefaultValue = "2726000100000080", Description = "factory tracking info seem location in hex")]
        public static string FactorySeemLocationInHex   // factory tracking info
        {
            get
            {
                return _factoryseemlocationinhex;
            }
            set
            {
                _factoryseemlocationinhex = value;
            }
        }

        [ThreadStatic]static string _imeiseemlocationinhex;
        /// <summary>
        /// Held as text rather than a number, so leading zeros in values such as 0226000100000009
        /// are kept.
        /// </summary>
        [TestParameter(DefaultValue = "0226000100000009", Description = "imei seem location in hex")]
        public static string IMEISeemLocationInHex // imei
        {
            get
            {
                return _imeiseemlocationinhex;
            }
            set
            {
                _imeiseemlocationinhex = value;
            }
        }

        [ThreadStatic]static string _imeinvlocationinhex;
        /// <summary>
        /// The default is the first four hex digits of the IMEI seem location default: 0226 against
        /// 0226000100000009.
        /// </summary>
        [TestParameter(DefaultValue = "0226", Description = "imei nv location in hex")]
        public static string IMEINvLocationInHex // imei
        {
            get
            {
                return _imeinvlocationinhex;
            }
            set
            {
                _imeinvlocationinhex = value;
            }
        }


        [ThreadStatic]static string _secondaryimeiseemlocationinhex;
        [TestParameter(DefaultValue = "0004000100000009", Description = "secondary imei seem location in hex")]
        public static string SecondaryIMEISeemLocationInHex // imei
        {
            get
            {
                return _secondaryimeiseemlocationinhex;
            }
            set
            {
                _secondaryimeiseemlocationinhex = value;
            }
        }


        [ThreadStatic]static string _meidseemlocationinhex;
        [TestParameter(DefaultValue = "0797000100000007", Description = "meid seem location in hex")]
        public static string MEIDSeemLocationInHex
        {
            get
            {
                return _meidseemlocationinhex;
            }
            set
            {
                _meidseemlocationinhex = value;
            }
        }

        [ThreadStatic]static string _meidnvlocationinhex;
        /// <summary>
        /// As with IMEI, the default repeats the first four digits of the MEID seem location
        /// default, 0797.
        /// </summary>
        [TestParameter(DefaultValue = "0797", Description = "meid nv location in hex")]
        public static string MEIDNvLocationInHex
        {
            get
            {
                return _meidnvlocationinhex;
            }
            set
            {
                _meidnvlocationinhex = value;
            }
        }

        [ThreadStatic]static string _flexversionseemlocationinhex;
        [TestParameter(DefaultValue = "1F4A000100000050", Description = "flex version seem location in hex")]
        public static string FlexVersionSeemLocationInHex
        {
            get
            {
                return _flexversionseemlocationinhex;
            }
            set
            {
                _flexversionseemlocationinhex = value;
            }
        }

        [ThreadStatic]static string _fsgversionseemlocationinhex;
        [TestParameter(DefaultValue = "1F6D000100000050", Description = "fsg version seem location in hex")]
        public static string FsgVersionSeemLocationInHex
        {
            get
            {
                return _fsgversionseemlocationinhex;
            }
            set
            {
                _fsgversionseemlocationinhex = value;
            }
        }


        [ThreadStatic]static int _fastbootclass;
        /// <summary>
        /// Unlike the string settings, a thread that never assigns this reads 0, which equals its
        /// declared default text.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "type of fastboot class expected by fastboot impl in fixture dll")]
        public static int FastBootClass
        {
            get
            {
                return _fastbootclass;
            }
            set
            {
                _fastbootclass = value;
            }
        }

        [ThreadStatic]static uint _fastbootmultiflashsize;
        /// <summary>
        /// 4294967295 is uint.MaxValue, the largest value this property can hold.
        /// </summary>
        [TestParameter(DefaultValue = "4294967295", Description = "max file size to store in RAM")]
        public static uint FastBootMultiFlashSize
        {
            get
            {
                return _fastbootmultiflashsize;
            }
            set
            {
                _fastbootmultiflashsize = value;
            }
        }
        

        [ThreadStatic]static string _minimumdevicedriverversion;
        /// <summary>
        /// VerifyDriverInstallerVersion compares the installed driver version against this; a
        /// thread that never assigns it reads null, not the 0.0.0 text.
        /// </summary>
        [TestParameter(DefaultValue = "0.0.0", Description = "minimum version of device driver installed on pc")]
        public static string MinimumDeviceDriverVersion
        {
            get
            {
                return _minimumdevicedriverversion;
            }
            set
            {
                _minimumdevicedriverversion = value;
            }
        }

        [ThreadStatic]static InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE _ftminterfacetype;
        /// <summary>
        /// The default text NETWORK names a member of INTERFACE_DESCRIPTOR_TYPE; a thread that
        /// never assigns this reads the enum's zero value.
        /// </summary>
        [TestParameter(DefaultValue = "NETWORK", Description = "interface type to use for all ftm commands")]
        public static InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE FtmInterfaceType
        {
            get
            {
                return _ftminterfacetype;
            }
            set
            {
                _ftminterfacetype = value;
            }
        }

        [ThreadStatic]static string _memseemlocationinhex;
        /// <summary>
        /// ProgramDefaultMSNP2K appends a fixed payload directly after this text to build its write
        /// command, so the value should hold only the hex location.
        /// </summary>
        [TestParameter(DefaultValue = "A5B500010000000A", Description = "msn seem location in hex")]
        public static string MSNSeemLocationInHex // msn seem location
        {
            get
            {
                return _memseemlocationinhex;
            }
            set
            {
                _memseemlocationinhex = value;
            }
        }

        [ThreadStatic]static string _defaultauxoutput;
        [TestParameter(DefaultValue = "AUXIN_OFF", Description = "Set the default AUX output. Valid values are AUXIN_A, AUXIN_B, AUXIN_C, AUXIN_D, AUXIN_OFF")]
        public static string DefaultAUXOutput
        {
            get
            {
                return _defaultauxoutput;
            }
            set
            {
                _defaultauxoutput = value;
            }
        }

        [ThreadStatic]static string _defaultbatteryoutput;
        [TestParameter(DefaultValue = "AUXIN_OFF", Description = "Set the default battery output. Valid values are AUXIN_A, AUXIN_B, AUXIN_C, AUXIN_D, AUXIN_OFF")]
        public static string DefaultBatteryOutput
        {
            get
            {
                return _defaultbatteryoutput;
            }
            set
            {
                _defaultbatteryoutput = value;
            }
        }

        [ThreadStatic]static string _defaultVbusSource;
        [TestParameter(DefaultValue = "VREG5", Description = "Set the default Vbus output on type-C boxes. Valid values are; OFF, USBC, VREG20, VREG12, VREG5")]
        public static string DefaultVbusSource
        {
            get
            {
                return _defaultVbusSource;
            }
            set
            {
                _defaultVbusSource = value;
            }
        }

        [ThreadStatic]static bool _disableqcomhid;
        /// <summary>
        /// Execute acts on this only when it is true, and then only sets the device manager flag to
        /// true; false leaves that flag unchanged.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "disables qcom hid enumeration")]
        public static bool DisableQComHid
        {
            get
            {
                return _disableqcomhid;
            }
            set
            {
                _disableqcomhid = value;
            }
        }

        [ThreadStatic]static string _adbexepath;
        [TestParameter(DefaultValue = "c:\\prod\\bin\\adb.exe", Description = "path of adb exe")]
        public static string AdbExePath
        {
            get
            {
                return _adbexepath;
            }
            set
            {
                _adbexepath = value;
            }
        }

        [ThreadStatic]static bool _overrideprotocolproductfamilyfromdownloadset;
        /// <summary>
        /// When true, Execute reads the unit's download set and may replace the values copied from
        /// ProtocolOverride and ProductFamily.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "uses download set values")]
        public static bool OverrideProtocolProductFamilyFromDownloadSet
        {
            get
            {
                return _overrideprotocolproductfamilyfromdownloadset;
            }
            set
            {
                _overrideprotocolproductfamilyfromdownloadset = value;
            }
        }

        [ThreadStatic]static bool _generatersusigncommandoncollect;
        [TestParameter(DefaultValue = "false", Description = "generate rsu command sign request on collect")]
        public static bool GenerateRSUSignCommandOnCollect
        {
            get
            {
                return _generatersusigncommandoncollect;
            }
            set
            {
                _generatersusigncommandoncollect = value;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue]
            TestPassed = Constants.SUCCESS,
            [PreConditionValue]
            TestSkipped = Constants.TEST_SKIPPED
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as Success, and only an exception changes it, so failed download set lookups
            // do not fail this test.
            int rc = (int)CfcNexTestErrorCodes.Success;

            try
            {
                // The order data and the unit data are each updated only when the object and its
                // OrderInfo are non-null; either one can be skipped without affecting the other.
                if (this.CurrentOrderData != null && this.CurrentOrderData.OrderInfo != null)
                {
                    this.CurrentOrderData.OrderInfo.KeyValueList["PROTOCOL_OVERRIDE"] = ProtocolOverride;
                    this.CurrentOrderData.OrderInfo.KeyValueList["PRODUCT_FAMILY"] = ProductFamily;
                }

                if (this.CurrentPhoneUnitData != null && this.CurrentPhoneUnitData.OrderInfo != null)
                {
                    this.CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL_OVERRIDE"] = ProtocolOverride;
                    this.CurrentPhoneUnitData.OrderInfo.KeyValueList["PRODUCT_FAMILY"] = ProductFamily;
                }

                //override here
                if (OverrideProtocolProductFamilyFromDownloadSet && this.CurrentPhoneUnitData != null && this.CurrentPhoneUnitData.OrderInfo != null)
                {
                    // Reached only with the override flag on and unit data present; the
                    // replacement goes to the unit's list only, so the order list keeps the
                    // parameter values.
                    string protocol = string.Empty, productfamily = string.Empty;

                    // Takes the protocol from the VERSION column of the row whose CATEGORY is
                    // MQS_PROTOCOL_PRODUCT_FAMILY. The product family comes from the COMMENT
                    // column of the same category, and that second lookup runs only if this one
                    // succeeded.
                    int downloadsetrc = (int)CfcTestUtilities.GetDownloadSetData(this.CurrentPhoneUnitData, "CATEGORY", "MQS_PROTOCOL_PRODUCT_FAMILY", "VERSION",
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryMQS_PROTOCOL_PRODUCT_FAMILY, ref parametricdata, out protocol);
                    if (downloadsetrc == (int)CfcNexTestErrorCodes.Success)
                    {
                        downloadsetrc = (int)CfcTestUtilities.GetDownloadSetData(this.CurrentPhoneUnitData, "CATEGORY", "MQS_PROTOCOL_PRODUCT_FAMILY", "COMMENT",
                            CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                            CfcNexTestErrorCodes.DownloadSetIsMissingCategoryMQS_PROTOCOL_PRODUCT_FAMILY, ref parametricdata, out productfamily);
                    }

                    // Both values must be found and non-empty; otherwise the unit keeps the
                    // parameter values. For example, VERSION p1 and COMMENT fam1 are stored as P1
                    // and FAM1.
                    if (downloadsetrc == (int)CfcNexTestErrorCodes.Success && !String.IsNullOrEmpty(protocol) && !String.IsNullOrEmpty(productfamily))
                    {
                        this.CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL_OVERRIDE"] = protocol.ToUpper();
                        this.CurrentPhoneUnitData.OrderInfo.KeyValueList["PRODUCT_FAMILY"] = productfamily.ToUpper();
                    }
                    // Cleared whether or not the lookups succeeded, so any message they wrote into
                    // parametricdata does not carry over into a passing result.
                    parametricdata.ErrorMessage = String.Empty;
                }

                if (DisableQComHid)
                {
                    // Set through the type itself, so it is not one of this class's per-thread
                    // settings; nothing in this method sets it back to false.
                    PnPDeviceManager.DisableQcomHidEnumeration = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, $"SetProductAttributes failed, Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including one raised during a download set lookup, fails the test
                // with UnknownError and the exception text.
                rc = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return rc;
        }
    }
}
