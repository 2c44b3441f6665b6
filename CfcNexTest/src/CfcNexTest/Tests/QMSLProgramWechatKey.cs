/*
 * Takes a payload from each of two device replies over the diagnostic port and stores them as
 * ATTK_PUB_KEY and ATTK_PUB_KEY_UID. The brand name, product model and security level go into the
 * unit data set alongside them, and then the method uploads and cross-checks all five. Before it
 * touches the device, Execute requires a non-empty value from a download-set lookup and a
 * non-empty AttkSecurityLevel. It then sends two fixed requests through QLIB_SendSync and parses a
 * length-prefixed payload out of each reply. UpLoadATTKData runs last, because it reads back the
 * fields Execute has just written. It compares them with data that DataManager collects, and the
 * first nonzero code ends the run.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;
using CfcNexTest.Tests;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using System.Windows.Forms;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The DownloadSet attribute names ATTK_PRODUCT_MODEL, the same category Execute passes to
    /// GetDownloadSetData.
    /// </summary>
    [Test(Code = "PGMWECHAT", Name = "QMSL_PROGRAM_WECHAT_KEY", Group = "PKI", CqaGroup = "PKI",
        Description = "generates wechat key")]
    [DownloadSet(CategoryName = "ATTK_PRODUCT_MODEL", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class QMSLProgramWechatKey : QMSL
    {
        /// <summary>
        /// Set in a field initializer, so GetCurrentMethod is the constructor and the group is this
        /// class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Neither Execute nor UpLoadATTKData writes ResultReading, so this class sets neither
        /// value.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        /// <summary>
        /// The property is static, so one value is shared by every instance. Execute copies it into
        /// ATTK_BRAND_NAME without checking it for empty.
        /// </summary>
        [TestParameter(DefaultValue = "Evritra", Description = "wechat specific, brand name for attk upload")]
        public static string AttkBrandName { get; set; }

        /// <summary>
        /// Also static and shared. Execute rejects a null or empty value with
        /// TestParameterAttkSecurityLevelIsInvalid before it connects, and stores the value as
        /// ATTK_SECURITY_LEVEL.
        /// </summary>
        [TestParameter(DefaultValue = "9", Description = "wechat specific, security level of wechat impl in sw")]
        public static string AttkSecurityLevel { get; set; }

        /// <summary>
        /// Cast to uint and used as the response timeout for both requests.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "the time wait for response")]
        public int ResponseTimeOutInMilliSeconds { get; set; }

        /// <summary>
        /// Returns 0 without uploading when DataManager is null, or when StationSetup is set and
        /// the data connector is LOCAL. Otherwise it stamps PASS_FAIL, STATION_ID and HOST and
        /// distributes the unit data, then reads back the five ATTK fields and requests collected
        /// data for this unit. Every collected value must equal the stored one, and the first
        /// failure's code is returned. The early returns skip the "exit..." log line.
        /// </summary>
        private int UpLoadATTKData(ref ParametricDataStruct parametricdata)
        {
            int retVal = 0;
            string logMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string PubKey = string.Empty;
            string PubKeyUid = string.Empty;
            string ProductModel = string.Empty;
            string BrandName = string.Empty;
            string SecurityLevel = string.Empty;

            Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            if (DataManager == null)
            {
                goto exit;
            }

            // The skip needs both conditions; with StationSetup null, the upload runs whatever the
            // connector type.
            if (StationSetup != null && CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL)
            {
                Logger.LogMessage(LogGroup, logMethodName, string.Format("skipping uploading of attk to business system"), TraceEventType.Information, AddTimeToLogMessage);
                goto exit;
            }

            retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "attk", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
            retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
            // HOST falls back to the machine's DNS host name only when SystemStation is null or
            // empty, while STATION_ID takes SystemStation as it is.
            retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? System.Net.Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);
            string errorMessage = string.Empty;
            // When this returns false, the method returns DistributeParametricDataFailed and
            // copies the out message into ErrorMessage.
            if (!DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out errorMessage))
            {
                Logger.LogMessage(LogGroup, logMethodName, string.Format("distribute ifaa failed for reason : {0}", errorMessage), TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.DistributeParametricDataFailed;
                parametricdata.ErrorMessage = errorMessage;
                return retVal;
            }

            // Each of these reads stops at the first missing field and returns that field's own
            // error code. The values are the ones Execute wrote just before calling this method.
            retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing, ref parametricdata, out PubKey);
            if (retVal != 0)
            {
                return retVal;
            }

            retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY_UID", CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata, out PubKeyUid);
            if (retVal != 0)
            {
                return retVal;
            }

            retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PRODUCT_MODEL", CfcNexTestErrorCodes.UnitDataSetAttkProductModelFieldMissing, ref parametricdata, out ProductModel);
            if (retVal != 0)
            {
                return retVal;
            }

            retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_SECURITY_LEVEL", CfcNexTestErrorCodes.UnitDataSetAttkSecurityLevelFieldMissing, ref parametricdata, out SecurityLevel);
            if (retVal != 0)
            {
                return retVal;
            }

            retVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ATTK_BRAND_NAME", CfcNexTestErrorCodes.UnitDataSetAttkBrandNameFieldMissing, ref parametricdata, out BrandName);
            if (retVal != 0)
            {
                return retVal;
            }

            CfcKeyValueList collectData = new CfcKeyValueList();
            // PROTOCOL and ORDER_NUMBER come from the unit's order info, not from the unit data
            // set.
            collectData.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
            collectData.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
            string IMEI = string.Empty;
            // The return codes of these four reads are ignored, so a missing identifier does not
            // stop the collect request; whatever the out value holds is sent.
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out IMEI);
            string MEID = string.Empty;
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out MEID);
            string TRACK_ID = string.Empty;
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out TRACK_ID);
            string MSN = string.Empty;
            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out MSN);
            collectData.KeyValueList.Add("IMEI", IMEI);
            collectData.KeyValueList.Add("MEID", MEID);
            collectData.KeyValueList.Add("TRACK_ID", TRACK_ID);
            collectData.KeyValueList.Add("MSN", MSN);

            CfcKeyValueList collectResults = DataManager.CollectAttkIfaaValidationData(collectData, out errorMessage);
            // A null result or any non-empty errorMessage counts as failure. errorMessage here is
            // the out value of this call and replaces the earlier one.
            if (collectResults == null || !string.IsNullOrEmpty(errorMessage))
            {
                Logger.LogMessage(LogGroup, logMethodName, string.Format("collect attk data failed for reason : {0}", errorMessage), TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.CollectAttkDataFailed;
                parametricdata.ErrorMessage = errorMessage;
                return retVal;
            }

            string tmpPubkey = collectResults.KeyValueList["ATTK_PUB_KEY"];
            // string.Equals is ordinal and case-sensitive. Checks run in the order key, uid,
            // product model, brand name, security level, and the first mismatch returns
            // ValueDoNotMatch with both values in the message.
            if (!tmpPubkey.Equals(PubKey))
            {
                errorMessage = string.Format("collect attk key value {0} does not match phone key value {1}", tmpPubkey, PubKey);
                Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.ValueDoNotMatch;
                parametricdata.ErrorMessage = errorMessage;
                return retVal;
            }
            string tmpPubKeyUid = collectResults.KeyValueList["ATTK_PUB_KEY_UID"];
            if (!tmpPubKeyUid.Equals(PubKeyUid))
            {
                errorMessage = string.Format("collect attk key uid value {0} does not match phone  key uid value {1}", tmpPubKeyUid, PubKeyUid);
                Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.ValueDoNotMatch;
                parametricdata.ErrorMessage = errorMessage;
                return retVal;
            }
            string tmpProductModel = collectResults.KeyValueList["ATTK_PRODUCT_MODEL"];
            if (!tmpProductModel.Equals(ProductModel))
            {
                errorMessage = string.Format("collect attk model value {0} does not match phone model value {1}", tmpProductModel, ProductModel);
                Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.ValueDoNotMatch;
                parametricdata.ErrorMessage = errorMessage;
                return retVal;
            }
            string tmpBrandName = collectResults.KeyValueList["ATTK_BRAND_NAME"];
            if (!tmpBrandName.Equals(BrandName))
            {
                errorMessage = string.Format("collect attk brand name {0} does not match phone model value {1}", tmpBrandName, BrandName);
                Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.ValueDoNotMatch;
                parametricdata.ErrorMessage = errorMessage;
                return retVal;
            }
            string tmpSecurityLevel = collectResults.KeyValueList["ATTK_SECURITY_LEVEL"];
            if (!tmpSecurityLevel.Equals(SecurityLevel))
            {
                errorMessage = string.Format("collect attk security level value {0} does not match phone model value {1}", tmpSecurityLevel, SecurityLevel);
                Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                retVal = (int)CfcNexTestErrorCodes.ValueDoNotMatch;
                parametricdata.ErrorMessage = errorMessage;
                return retVal;
            }

        // Reached on success, with retVal 0 from the last GetUnitDataSetData, and from the two
        // skip paths with retVal still at its initial 0.
        exit:
            Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return retVal;

        }

        /// <summary>
        /// Two lowercase hex digits per byte, so byte n of a reply starts at character 2n. The
        /// offsets 22, 24 and 26 used in Execute are bytes 11, 12 and 13.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte item in array)
            {
                sb.AppendFormat("{0:x2}", item);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One character per byte, with a code point equal to the byte value.
        /// </summary>
        public string convertToASCIIString(byte[] array)
        {
            string sHex = string.Empty;

            foreach (byte item in array)
            {
                sHex += System.Char.ConvertFromUtf32((int)item);
            }
            return sHex;
        }
        /// <summary>
        /// Returns the first nonzero code from the download-set or parameter checks, the connect,
        /// either device request, a unit-data write, or UpLoadATTKData. Exceptions become
        /// TestExecutionException, including a Substring that runs past the end of a reply string.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retVal = (int)CfcNexTestErrorCodes.TestExecutionFailure;
            uint diagPortId = 0;
            // These three names go to GetDownloadSetData, which returns wechatValidVersion. That
            // value is later written to the ATTK_PRODUCT_MODEL field.
            string strDownloadSetValue = "CATEGORY";
            string strDataSetKey1 = "ATTK_PRODUCT_MODEL";
            string strDataSetKey2 = "VERSION";
            string wechatValidVersion = string.Empty;
            try
            {
                retVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, strDownloadSetValue,
                    strDataSetKey1, strDataSetKey2, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnATTK_PRODUCT_MODEL, ref parametricdata, out wechatValidVersion);
                // A nonzero code from the lookup is returned unchanged.
                if (retVal != 0)
                {
                    goto exit;
                }

                // An empty value is rejected even when the lookup itself succeeded.
                if (string.IsNullOrEmpty(wechatValidVersion))
                {
                    string errorMessage = string.Format("ATTK_PRODUCT_MODEL VERSION field is mandatory");
                    parametricdata.ErrorMessage = errorMessage;
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.DownloadSetATTK_PRODUCT_MODEL_VERSION_IsInvalid;
                    goto exit;
                }

                if (string.IsNullOrEmpty(AttkSecurityLevel))
                {
                    string errorMessage = string.Format("test parameters AttkSecurityLevel not setup in recipe");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.TestParameterAttkSecurityLevelIsInvalid;
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                // The connect happens only after the download-set and parameter checks, so those
                // failures never reach the device.
                diagPortId = ConnectDiagPort(portNumber);
                if (diagPortId == 0)
                {
                    retVal = (int)CfcNexTestErrorCodes.ConnectDiagPortFailed;
                    string errorMessage = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                uint responseTimeOutInMilliSeconds = (uint)ResponseTimeOutInMilliSeconds;
                //step 1 program wechat key
                short Command_Code = 0x06;

                byte[] transmitData1 = new byte[] { 0x4B, 0xFA, 0x21, 0x00, 0x00, 0x09 };
                // The payload starts at byte 13, so 512 bytes leave room for at most 499 payload
                // bytes (512 - 13).
                short Rsp_Buf_Size = 512;
                byte[] receiveData1 = new byte[Rsp_Buf_Size];

                ushort ret = 0;
                string respString1 = string.Empty;
                string AsciiResult1 = string.Empty;
                ret = QMSL.QLIB_SendSync(diagPortId, Command_Code, transmitData1, ref Rsp_Buf_Size, receiveData1, responseTimeOutInMilliSeconds);
                if (ret == 1)
                {
                    // Byte 10 equal to 0x30 marks success. Only then are the hex and converted
                    // strings built, and the length parsing below needs them.
                    if (receiveData1[10] == 0x30)
                    {
                        respString1 = convertToHexString(receiveData1);
                        //convert back to ascii, incase you didn't to have payload in hex format.
                        AsciiResult1 = Conversion.HexStringToAsciiString(respString1);
                        retVal = 0;
                    }
                    else
                    {
                        // Both branches read bytes 6 to 9 as a big-endian int. On a little-endian
                        // machine the reversed array holds original bytes 9, 8, 7, 6 at Length-10
                        // to Length-7, and ToInt32 reads them least significant first. For bytes 6
                        // to 9 of 00 00 01 02 the code is 0x102, which is 258.
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(receiveData1);
                            retVal = BitConverter.ToInt32(receiveData1, receiveData1.Length - 10);
                            // Reversing again restores the received order, so the reply is logged
                            // as it arrived.
                            Array.Reverse(receiveData1);
                        }
                        else
                        {
                            retVal = BitConverter.ToInt32(receiveData1, 6);
                        }
                    }
                }
                else
                {
                    // A QLIB_SendSync result other than 1 becomes -1, which the error message
                    // prints as ffffffff.
                    retVal = -1;
                }

                // The logging comes after the parse, so the same lines are written on success and
                // on failure.
                Logger.LogMessage(LogGroup, logMethodName, string.Format("program wechat key, send request data: {0}", convertToHexString(transmitData1)), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("program wechat key, receive data: {0}", convertToHexString(receiveData1)), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("QLIB_SendSync return: {0}", ret), TraceEventType.Information, AddTimeToLogMessage);

                if (retVal != 0)
                {
                    // {0:x2} prints the code in lowercase hex with at least two digits; 258 prints
                    // as 102.
                    string errorMessage = string.Format("program wechat pki fail, error code is {0:x2}", retVal);
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                // The payload length is a 16-bit little-endian value in bytes 11 and 12: hex
                // characters 24-25 (byte 12) go in front of 22-23 (byte 11). Bytes 0x41, 0x00 give
                // "0041", a length of 65.
                int pubKeySize = int.Parse(respString1.Substring(24, 2) + respString1.Substring(22, 2), NumberStyles.HexNumber);

                // The key is taken as text from index 13 of the converted string and stored in
                // that form. The hex log below reads the same bytes from character 26 (2 × 13).
                string pubKeyData = AsciiResult1.Substring(13, pubKeySize);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("attk pub key size {0} and pub key data length {1}", pubKeySize, pubKeyData.Length), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("string hex wechat key: {0}", respString1.Substring(26, pubKeySize * 2)), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("string ascii wechat key: {0}", pubKeyData), TraceEventType.Information, AddTimeToLogMessage);
                // A nonzero code from this write is returned as it is, and the message names the
                // missing field.
                retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY", pubKeyData, CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing, ref parametricdata);
                if (retVal != 0)
                {
                    string errorMessage = string.Format("unit data set missing field ATTK_PUB_KEY");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                //step 2 get wechat uid
                uint responseTimeOutInMilliSeconds2 = (uint)ResponseTimeOutInMilliSeconds;
                short Command_Code2 = 0x06;

                // Only the last byte differs from step 1's request.
                byte[] transmitData2 = new byte[] { 0x4B, 0xFA, 0x21, 0x00, 0x00, 0x00 };
                // Thirty bytes leave at most 17 payload bytes after byte 13; a longer length makes
                // the Substring below throw.
                short Rsp_Buf_Size2 = 30;
                byte[] receiveData2 = new byte[Rsp_Buf_Size2];

                ushort ret2 = 0;
                string respString2 = string.Empty;
                string AsciiResult2 = string.Empty;
                ret2 = QMSL.QLIB_SendSync(diagPortId, Command_Code2, transmitData2, ref Rsp_Buf_Size2, receiveData2, responseTimeOutInMilliSeconds2);
                if (ret2 == 1)
                {
                    // Same success test and error-code decoding as step 1, applied to
                    // receiveData2.
                    if (receiveData2[10] == 0x30)
                    {
                        respString2 = convertToHexString(receiveData2);
                        //convert back to ascii, incase you didn't to have payload in hex format.
                        AsciiResult2 = Conversion.HexStringToAsciiString(respString2);
                        retVal = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(receiveData2);
                            retVal = BitConverter.ToInt32(receiveData2, receiveData2.Length - 10);
                            Array.Reverse(receiveData2);
                        }
                        else
                        {
                            retVal = BitConverter.ToInt32(receiveData2, 6);
                        }
                    }
                }
                else
                {
                    retVal = -1;
                }

                Logger.LogMessage(LogGroup, logMethodName, string.Format("get wechat uid, send request data: {0}", convertToHexString(transmitData2)), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("get wechat uid, receive data: {0}", convertToHexString(receiveData2)), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("QLIB_SendSync return: {0}", ret2), TraceEventType.Information, AddTimeToLogMessage);

                if (retVal != 0)
                {
                    string errorMessage = string.Format("get wechat uid failed, error code is {0:x2}", retVal);
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // The decoded device code appears only in the message. The method returns
                    // TestParameterAttkSecurityLevelIsInvalid for any failure of this step.
                    retVal = (int)CfcNexTestErrorCodes.TestParameterAttkSecurityLevelIsInvalid;
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                int wechatUidSize = int.Parse(respString2.Substring(24, 2) + respString2.Substring(22, 2), NumberStyles.HexNumber);
                // Unlike the key, the uid is stored as hex text with two characters per byte, so a
                // 16-byte uid becomes 32 characters.
                string wechatUid = respString2.Substring(26, wechatUidSize * 2);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("attk uid size {0} and attk uid data length {1}", wechatUidSize, wechatUid.Length), TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, logMethodName, string.Format("string hex wechat uid: {0}", respString2.Substring(26, wechatUidSize * 2)), TraceEventType.Information, AddTimeToLogMessage);
                retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PUB_KEY_UID", wechatUid, CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata);
                if (retVal != 0)
                {
                    string errorMessage = string.Format("unit data set missing field ATTK_PUB_KEY_UID");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_BRAND_NAME", AttkBrandName, CfcNexTestErrorCodes.UnitDataSetAttkBrandNameFieldMissing, ref parametricdata);
                if (retVal != 0)
                {
                    string errorMessage = string.Format("unit data set missing field ATTK_BRAND_NAME");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                // The download-set value fetched at the start becomes ATTK_PRODUCT_MODEL.
                retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_PRODUCT_MODEL", wechatValidVersion, CfcNexTestErrorCodes.UnitDataSetAttkProductModelFieldMissing, ref parametricdata);

                if (retVal != 0)
                {
                    string errorMessage = string.Format("unit data set missing field ATTK_PRODUCT_MODEL");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                retVal = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ATTK_SECURITY_LEVEL", AttkSecurityLevel, CfcNexTestErrorCodes.UnitDataSetAttkSecurityLevelFieldMissing, ref parametricdata);
                if (retVal != 0)
                {
                    string errorMessage = string.Format("unit data set missing field ATTK_SECURITY_LEVEL");
                    Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    goto exit;
                }

                // Its code is the final result. It must come after these writes, because
                // UpLoadATTKData reads the fields back.
                retVal = UpLoadATTKData(ref parametricdata);

            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message goes to ErrorMessage; the stack trace is logged.
                parametricdata.ErrorMessage = e.Message;
                retVal = (int)CfcNexTestErrorCodes.TestExecutionException;
            }
            finally
            {
                //disconnect diag port
                DisconnectDiagPort(diagPortId);
                Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        // Every goto exit from inside the try runs the finally block and its disconnect before
        // reaching this label. That includes the download-set and parameter failures, when
        // diagPortId is still 0.
        exit:
            return retVal;
        }
    }
}
