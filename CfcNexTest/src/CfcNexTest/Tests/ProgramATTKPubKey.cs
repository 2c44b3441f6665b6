/*
 * Runs a factory test step that makes a phone unit produce an ATTK public key, reads the key and
 * its UID back over a network test-command interface, checks their declared sizes, and stores them
 * with brand, product model and security level in the unit data set. Execute first reads the
 * product model version from the download set and runs CheckIfATTKPubKeyGenerated. It sends the
 * generate command only when that check reports no earlier key. After storing the fields, Execute
 * hands off to UpLoadATTKData, which distributes the unit data, asks the data manager for its copy
 * of the ATTK values and fails on the first field that differs. Every outcome is an int code, with
 * parametricdata.ErrorMessage set on many failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System.Reflection;
using static CfcNexTest.Tests.ProgramATTKPubKey;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Registers the step under code PGMATT in the PKI group. The DownloadSet attribute names the
    /// ATTK_PRODUCT_MODEL category that Execute reads its VERSION from, and ties
    /// DownloadSetIsMissing to a missing category.
    /// </summary>
    [Test(Code = "PGMATT", Name = "PROGRAM_ATTK_PUB_KEY", Group = "PKI", CqaGroup = "PKI", Description = "generates attk pub key")]
    [DownloadSet(CategoryName = "ATTK_PRODUCT_MODEL", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class ProgramATTKPubKey : BaseTest
    {
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod here has
        /// ProgramATTKPubKey as its declaring type. The log group is therefore the class name, and
        /// every log call in both methods uses it.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Read-only access to the class-name log group; nothing in this class reassigns the
        /// backing field.
        /// </summary>
        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }


        /// <summary>
        /// Static, so one value is shared by every instance of this test. Execute stores whatever
        /// it holds as ATTK_BRAND_NAME without checking it, and UpLoadATTKData later compares it
        /// with the data manager's copy.
        /// </summary>
        [TestParameter(DefaultValue = "Evritra", Description = "wechat specific, brand name for attk upload")]
        public static String AttkBrandName { get; set; }

        /// <summary>
        /// Declared with an empty default, yet Execute fails with TestCommandError when this is
        /// null or empty, before the check step or any command runs. Every recipe running this step
        /// must therefore supply it. The value is stored as ATTK_SECURITY_LEVEL and compared during
        /// upload.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "wechat specific, security level of wechat impl in sw")]
        public static String AttkSecurityLevel { get; set; }

        /// <summary>
        /// Marked with the PreCondition attribute. The numeric values 0 and 3 are set explicitly,
        /// so reordering the members does not change them.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)0x0,
            TestSkipped = (int)0x3
        }


        /// <summary>
        /// Publishes the stored ATTK fields and cross-checks them with the data manager. Otherwise
        /// it writes PASS_FAIL, STATION_ID and HOST and distributes the unit data. It then reads
        /// back the five ATTK fields and requests the business system's view, keyed by order and
        /// unit identifiers. Fields are compared one by one, and the first mismatch returns
        /// PhoneAttkDataDoesNotMatchBusinessSystemIfaaData.
        /// </summary>
        private int UpLoadATTKData(ref ParametricDataStruct parametricdata)
        {
            int ret = 0;
            String LogInfo = MethodBase.GetCurrentMethod().Name;
            string key_value = string.Empty;
            string key_uid = string.Empty;
            string product_model = string.Empty;
            string brand_name = string.Empty;
            string security_level = string.Empty;

            Logger.LogMessage(LogGroup, LogInfo, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // With no DataManager, nothing is distributed or compared and 0 is returned, so the
            // step can pass without any business-system check.
            if (DataManager == null)
            {
                Logger.LogMessage(LogGroup, LogInfo, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                return ret;
            }

            // The LOCAL connector check runs only when StationSetup is non-null. With no station
            // setup, the upload goes ahead whatever the connector type.
            if (StationSetup != null)
            {
                if (CfcDataConnector.CreateDataConnector().DistributeType
                    == CfcDataConnector.DataConnectorType.LOCAL)
                {
                    Logger.LogMessage(LogGroup, LogInfo, string.Format("skipping uploading of attk to business system"), TraceEventType.Information, AddTimeToLogMessage);
                    Logger.LogMessage(LogGroup, LogInfo, "exit...", TraceEventType.Information, AddTimeToLogMessage);
                    return ret;
                }
            }

            // PASS_FAIL is set to the literal attk. Each of these three calls overwrites ret and
            // none is tested, so only the distribute result below decides whether this stage
            // continues.
            ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "attk", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);

            ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);

            // HOST takes the DNS host name when no station is given on the command line; otherwise
            // it repeats the station value. STATION_ID and HOST are therefore equal whenever the
            // argument is set.
            ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? System.Net.Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);

            string dataManagerErrorMessage = string.Empty;

            // Distribution runs before the read-backs below. On failure, the data manager's
            // message becomes the test error and a fixed negative code is returned.
            if (!DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out dataManagerErrorMessage))
            {
                Logger.LogMessage(LogGroup, LogInfo, string.Format("distribute ifaa failed for reason : {0}", dataManagerErrorMessage), TraceEventType.Error, AddTimeToLogMessage);
                ret = -7739741;
                parametricdata.ErrorMessage = dataManagerErrorMessage;
                return ret;
            }

            // The five ATTK fields are read back in the same order they are compared later. A
            // failed lookup returns that helper's code at once, without the exit log.
            ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing, ref parametricdata, out key_value);
            if (ret != 0)
            {
                return ret;
            }

            ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY_UID", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata, out key_uid);
            if (ret != 0)
            {
                return ret;
            }

            ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PRODUCT_MODEL", CfcNexTestErrorCodes.UnitDataSetAttkProductModelFieldMissing, ref parametricdata, out product_model);
            if (ret != 0)
            {
                return ret;
            }

            ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_SECURITY_LEVEL", CfcNexTestErrorCodes.UnitDataSetAttkSecurityLevelFieldMissing, ref parametricdata, out security_level);
            if (ret != 0)
            {
                return ret;
            }

            ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_BRAND_NAME", CfcNexTestErrorCodes.UnitDataSetAttkBrandNameFieldMissing, ref parametricdata, out brand_name);
            if (ret != 0)
            {
                return ret;
            }

            // The request carries PROTOCOL and ORDER_NUMBER from the order info, plus four unit
            // identifiers added below.
            CfcKeyValueList inputkeyvaluelist = new CfcKeyValueList();
            inputkeyvaluelist.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
            inputkeyvaluelist.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);

            string imei = string.Empty;
            // Unlike the ATTK reads, these four lookups do not stop the method. Each variable goes
            // into the request with whatever the helper placed in its out parameter.
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);

            string meid = string.Empty;
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);

            string trackid = string.Empty;
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackid);

            string msn = string.Empty;
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);


            inputkeyvaluelist.KeyValueList.Add("IMEI", imei);
            inputkeyvaluelist.KeyValueList.Add("MEID", meid);
            inputkeyvaluelist.KeyValueList.Add("TRACK_ID", trackid);
            inputkeyvaluelist.KeyValueList.Add("MSN", msn);

            // A null list and a non-empty error message both count as failure. A list returned
            // together with a message is still rejected with ValidateIfaaTransactionFailed.
            CfcKeyValueList outputkeyvaluelist = DataManager.CollectAttkIfaaValidationData(
                inputkeyvaluelist,
                out dataManagerErrorMessage);
            if (outputkeyvaluelist == null || !string.IsNullOrEmpty(dataManagerErrorMessage))
            {
                Logger.LogMessage(LogGroup, LogInfo, string.Format("collect attk data failed for reason : {0}", dataManagerErrorMessage), TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CfcNexTestErrorCodes.ValidateIfaaTransactionFailed;
                parametricdata.ErrorMessage = dataManagerErrorMessage;
                return ret;
            }

            // string.Equals compares ordinally and is case-sensitive, so a key that differs only
            // in letter case fails here. Checks run in the order key, UID, model, brand, security
            // level and stop at the first difference, so only that field appears in ErrorMessage.
            string businesssystemattkkeyvalue = outputkeyvaluelist.KeyValueList["ATTK_PUB_KEY"];
            if (!businesssystemattkkeyvalue.Equals(key_value))
            {
                dataManagerErrorMessage = string.Format("collect attk key value {0} does not match phone key value {1}", businesssystemattkkeyvalue, key_value);
                Logger.LogMessage(LogGroup, LogInfo, dataManagerErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CfcNexTestErrorCodes.PhoneAttkDataDoesNotMatchBusinessSystemIfaaData;
                parametricdata.ErrorMessage = dataManagerErrorMessage;
                return ret;
            }

            string businesssystemattkkeyuidvalue = outputkeyvaluelist.KeyValueList["ATTK_PUB_KEY_UID"];
            if (!businesssystemattkkeyuidvalue.Equals(key_uid))
            {
                dataManagerErrorMessage = string.Format("collect attk key uid value {0} does not match phone  key uid value {1}", businesssystemattkkeyuidvalue, key_uid);
                Logger.LogMessage(LogGroup, LogInfo, dataManagerErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CfcNexTestErrorCodes.PhoneAttkDataDoesNotMatchBusinessSystemIfaaData;
                parametricdata.ErrorMessage = dataManagerErrorMessage;
                return ret;
            }

            string businesssystemattkproductmodel = outputkeyvaluelist.KeyValueList["ATTK_PRODUCT_MODEL"];
            if (!businesssystemattkproductmodel.Equals(product_model))
            {
                dataManagerErrorMessage = string.Format("collect attk model value {0} does not match phone model value {1}", businesssystemattkproductmodel, product_model);
                Logger.LogMessage(LogGroup, LogInfo, dataManagerErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CfcNexTestErrorCodes.PhoneAttkDataDoesNotMatchBusinessSystemIfaaData;
                parametricdata.ErrorMessage = dataManagerErrorMessage;
                return ret;
            }

            string businesssystemattkbrandname = outputkeyvaluelist.KeyValueList["ATTK_BRAND_NAME"];
            if (!businesssystemattkbrandname.Equals(brand_name))
            {
                dataManagerErrorMessage = string.Format("collect attk brand name {0} does not match phone model value {1}", businesssystemattkbrandname, brand_name);
                Logger.LogMessage(LogGroup, LogInfo, dataManagerErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CfcNexTestErrorCodes.PhoneAttkDataDoesNotMatchBusinessSystemIfaaData;
                parametricdata.ErrorMessage = dataManagerErrorMessage;
                return ret;
            }

            string businesssystemattksecuritylevel = outputkeyvaluelist.KeyValueList["ATTK_SECURITY_LEVEL"];
            if (!businesssystemattksecuritylevel.Equals(security_level))
            {
                dataManagerErrorMessage = string.Format("collect attk security level value {0} does not match phone model value {1}", businesssystemattksecuritylevel, security_level);
                Logger.LogMessage(LogGroup, LogInfo, dataManagerErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                ret = (int)CfcNexTestErrorCodes.PhoneAttkDataDoesNotMatchBusinessSystemIfaaData;
                parametricdata.ErrorMessage = dataManagerErrorMessage;
                return ret;
            }

            Logger.LogMessage(LogGroup, LogInfo, "exit...", TraceEventType.Information, AddTimeToLogMessage);

            // Reaching this point means every ATTK lookup returned 0, and the identifier lookups
            // never assign ret, so the method returns 0.
            return ret;

        }


        /// <summary>
        /// Reads the product model version and runs the check step, then generates a key only when
        /// none exists. It reads and validates the key and UID, writes the unit data fields, and
        /// ends with UpLoadATTKData, whose code becomes the result. ret starts at TestNotExecuted.
        /// </summary>
        public override int Execute(String testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String LogInfo = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, LogInfo, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = (int)CfcNexTestErrorCodes.TestNotExecuted;
            // A fresh command object is built here for the generate, key and UID commands. The
            // caller's testcommandsharp object is only passed on to the check step.
            testcommandsharp.testcommandclass testcommandobject = new testcommandsharp.testcommandclass();


            // The check step is a separate test object. UpdateFrom(this) is called on it before
            // its Execute, and its AttkKeyPreviouslyGenerated flag is read only after that Execute
            // returns 0.
            CheckIfATTKPubKeyGenerated checkIfATTKPubKeyGenerated = new CheckIfATTKPubKeyGenerated();

            string CATEGORY = "CATEGORY";
            string ATTK_PRODUCT_MODEL = "ATTK_PRODUCT_MODEL";
            string VERSION = "VERSION";
            String modelVersion = string.Empty;

            try
            {
                // get product model and attk version from the download set
                ret = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CATEGORY, ATTK_PRODUCT_MODEL, VERSION,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnATTK_PRODUCT_MODEL, ref parametricdata, out modelVersion);

                // Any code other than TestPassed from the download set lookup is returned
                // unchanged.
                if (ret != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return ret;
                }

                // A VERSION that is found but empty is treated as missing, with the same category
                // error code. The value is stored later as ATTK_PRODUCT_MODEL and compared during
                // upload.
                if (string.IsNullOrEmpty(modelVersion))
                {
                    string resultInfo = string.Format("ATTK_PRODUCT_MODEL VERSION field is mandatory");
                    parametricdata.ErrorMessage = resultInfo;
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnATTK_PRODUCT_MODEL;
                    return ret;
                }

                checkIfATTKPubKeyGenerated.UpdateFrom(this);

                if(string.IsNullOrEmpty(AttkSecurityLevel))
                {
                    String resultInfo = string.Format("test parameters AttkSecurityLevel not setup in recipe");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandError;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }
                

                // A nonzero code from the check step ends this test with that same code.
                ret = checkIfATTKPubKeyGenerated.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (ret != 0)
                {
                    return ret;
                }

                // Generation is skipped when the check reports an existing key, so rerunning the
                // step keeps that key. The read commands below run in both cases.
                if (!checkIfATTKPubKeyGenerated.AttkKeyPreviouslyGenerated)
                {
                    String resultInfo = string.Format("Attk Key not previously Generated, going to generate");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    testcommandobject.Build("006A", "0600");

                    // A nonzero return from the command transport maps to TestCommandError, and
                    // the raw code is kept only in the message.
                    ret = testcommandobject.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (ret != 0)
                    {
                        resultInfo = string.Format("program attk pub key failed with test command return code {0}", ret);
                        Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.TestCommandError;
                        parametricdata.ErrorMessage = resultInfo;
                        return ret;
                    }

                
                    // A null hex response skips the status check. Otherwise the response must
                    // start with the byte 00; on failure, the ASCII response from its second
                    // character onward is reported.
                    if (testcommandobject.TestCommandDataStringHex != null)
                    {
                        if (!testcommandobject.TestCommandDataStringHex.StartsWith("00"))
                        {
                            string resultInfo2 = string.Format("ATTK Pub Key generation failed with response " + testcommandobject.TestCommandDataStringAscii.Substring(1));
                            Logger.LogMessage(LogGroup, LogInfo, resultInfo2, TraceEventType.Information, AddTimeToLogMessage);
                            ret = (int)CfcNexTestErrorCodes.TestCommandError;
                            parametricdata.ErrorMessage = resultInfo2;
                            return ret;
                        }
                    }

                }
                else
                {
                    String resultInfo = string.Format("Attk Key previously Generated, skipping");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                }

                // Runs whether or not generation happened, so the stored key always comes from the
                // unit's current reply.
                testcommandobject.Build("006A", "0602");

                ret = testcommandobject.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (ret != 0)
                {
                    string resultInfo = string.Format("get attk pub key failed with test command return code {0}", ret);
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandError;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // Uses the same 00 status rule as the generate reply, but this path returns
                // TestCommandWriteTimeOut.
                if (!testcommandobject.TestCommandDataStringHex.StartsWith("00"))
                {
                    string resultInfo = string.Format("get ATTK Pub Key failed with response {0}", testcommandobject.TestCommandDataStringAscii.Substring(1));
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // Checking hardware reliable attestation parameters
                Int32 pubkeysizeint = Int32.Parse(testcommandobject.TestCommandDataStringHex.Substring(2, 4), System.Globalization.NumberStyles.HexNumber);
                // The size is the four hex digits after the two status digits, and the key is the
                // ASCII response from its fourth character onward. For example, a hex reply
                // beginning 000041 gives Substring(2, 4) = 0041, which parses as 65, so exactly 65
                // characters of key data are required.
                String pubkeysizedata = testcommandobject.TestCommandDataStringAscii.Substring(3);
                Logger.LogMessage(LogGroup, LogInfo, string.Format("attk pub key size {0} and pub key data length {1}", pubkeysizeint, pubkeysizedata.Length), TraceEventType.Information, AddTimeToLogMessage);


                // A zero size is rejected even when the data is also empty, so an empty key is
                // never stored.
                if (pubkeysizedata.Length != pubkeysizeint || pubkeysizeint == 0)
                {
                    string attkpubkeyinfo = string.Format("pub key size {0} doesnt match expected length {1} or size is 0", pubkeysizedata.Length, pubkeysizeint);
                    Logger.LogMessage(LogGroup, LogInfo, attkpubkeyinfo, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = attkpubkeyinfo;
                    ret = (int)CfcNexTestErrorCodes.TestCommandError;
                    return ret;
                }

                // ATTK_PUB_KEY holds the key text exactly as checked above, and UpLoadATTKData
                // later reads it back and compares it.
                ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY", pubkeysizedata, CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing, ref parametricdata);
                if (ret != 0)
                {
                    String resultInfo = string.Format("unit data set missing field ATTK_PUB_KEY");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                testcommandobject.Build("006A", "0603");

                ret = testcommandobject.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (ret != 0)
                {
                    string resultInfo = string.Format("get attk uid failed with test command return code {0}", ret);
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandError;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                if (!testcommandobject.TestCommandDataStringHex.StartsWith("00"))
                {
                    string resultInfo = string.Format("get ATTK UID failed with response {0}", testcommandobject.TestCommandDataStringAscii.Substring(1));
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.TestCommandWriteTimeOut;
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // The UID reply has the same layout, but its data is kept as hex from digit 6
                // onward. The length test therefore doubles the size: a size of 0x0010 = 16
                // requires 32 hex digits.
                Int32 pubkeyuidsizeint = Int32.Parse(testcommandobject.TestCommandDataStringHex.Substring(2, 4), System.Globalization.NumberStyles.HexNumber);
                String pubkeyuidsizedata = testcommandobject.TestCommandDataStringHex.Substring(6, testcommandobject.TestCommandDataStringHex.Length - 6);
                Logger.LogMessage(LogGroup, LogInfo, string.Format("attk uid size {0} and attk uid data length {1}", pubkeyuidsizeint, pubkeyuidsizedata.Length), TraceEventType.Information, AddTimeToLogMessage);


                if (pubkeyuidsizedata.Length != pubkeyuidsizeint * 2 || pubkeyuidsizeint == 0)
                {
                    string csrdata = string.Format("pub key size {0} doesnt match expected length {1} or size is 0", pubkeyuidsizedata.Length, pubkeyuidsizeint * 2);
                    Logger.LogMessage(LogGroup, LogInfo, csrdata, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = csrdata;
                    ret = (int)CfcNexTestErrorCodes.TestCommandError;
                    return ret;
                }

                // The checked hex digits are passed through Conversion.HexStringToAsciiString.
                // That result is what gets stored, and later compared, as ATTK_PUB_KEY_UID.
                string pubkeyuidsizeasciidata = Conversion.HexStringToAsciiString(pubkeyuidsizedata);

                ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY_UID", pubkeyuidsizeasciidata, CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata);
                if (ret != 0)
                {
                    String resultInfo = string.Format("unit data set missing field ATTK_PUB_KEY_UID");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // Brand, product model and security level come from test parameters and the
                // download set, not from the unit. Each field must exist in the unit data set, or
                // its missing-field code is returned.
                ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_BRAND_NAME", AttkBrandName, CfcNexTestErrorCodes.UnitDataSetAttkBrandNameFieldMissing, ref parametricdata);
                if (ret != 0)
                {
                    String resultInfo = string.Format("unit data set missing field ATTK_BRAND_NAME");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PRODUCT_MODEL", modelVersion, CfcNexTestErrorCodes.UnitDataSetAttkProductModelFieldMissing, ref parametricdata);
                if (ret != 0)
                {
                    String resultInfo = string.Format("unit data set missing field ATTK_PRODUCT_MODEL");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                ret = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_SECURITY_LEVEL", AttkSecurityLevel, CfcNexTestErrorCodes.UnitDataSetAttkSecurityLevelFieldMissing, ref parametricdata);
                if (ret != 0)
                {
                    String resultInfo = string.Format("unit data set missing field ATTK_SECURITY_LEVEL");
                    Logger.LogMessage(LogGroup, LogInfo, resultInfo, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = resultInfo;
                    return ret;
                }

                // The upload result is the test result. When upload is skipped for a null
                // DataManager or a LOCAL connector, this is 0.
                ret = UpLoadATTKData(ref parametricdata);

            }
            catch (testcommandsharp.TestCommandException testcommandexception)
            {
                // Command-layer exceptions map to TestCommandError with the exception's message.
                // C# requires this more specific handler to stay before the general one.
                parametricdata.ErrorMessage = testcommandexception.Message;
                ret = (int)CfcNexTestErrorCodes.TestCommandError;
                String exceptionInfo = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, LogInfo, exceptionInfo, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                // Any other exception becomes InternalTestFailure. Examples are a FormatException
                // from a non-hex size field or an ArgumentOutOfRangeException from Substring on a
                // reply too short for its layout.
                Logger.LogMessage(LogGroup, LogInfo, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exceptionInfo = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, LogInfo, exceptionInfo, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                ret = (int)CfcNexTestErrorCodes.InternalTestFailure;
            }
            finally
            {
                // The finally block logs exit on every path, including the early returns inside
                // try.
                Logger.LogMessage(LogGroup, LogInfo, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;

        }



    }
}
