/*
 * Reads a public key and its UID from a phone over a diag port using two fixed QMSL requests,
 * stores them with recipe and download-set values in the unit data set, then has the business
 * system confirm them. Execute runs the steps in order: read VERSION from the download set, check
 * the security-level parameter, open the port, send the key request, parse and store the key, send
 * the UID request, parse and store the UID, write brand name, product model and security level,
 * then call UpLoadEvritraKeyData. That method marks pass/fail and station fields, distributes the
 * unit data, fetches the values the business system holds for the unit's identifiers, and fails on
 * the first field that differs from what Execute stored. A failing step returns early with a
 * status code and sets parametricdata.ErrorMessage, exceptions become UnhandledExceptionError, and
 * the finally block disconnects the port on every exit.
 */
using System;
using CfcNexTest.DataAccess;
 
namespace CfcNexTest.Tests
{
    /// <summary>
    /// The DownloadSet category named here matches the column name Execute passes to
    /// GetDownloadSetData, whose VERSION value becomes the product model stored for the unit.
    /// </summary>
    [Test(Code = "PGMLENOVO", Name = "QMSL_PROGRAM_EVRITRA_KEY", Group = "PKI", CqaGroup = "PKI", Description = "generates evritra key")]
    [DownloadSet(CategoryName = "EVRITRA_KEY_PRODUCT_MODEL", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
 
    public class QMSLProgramEvritraKey : QMSL
    {
        #region Parameters
        
        /// <summary>
        /// Declares two members with explicit values 0 and 3 and carries the PreCondition
        /// attribute; no other outcome value is listed.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3

        }     
 
        /// <summary>
        /// Parameter is passed from recipe and will be used during the test.
        /// </summary>
 
        [TestParameter(DefaultValue = "9", Description = "evritra key specific, security level of evritra key impl in sw")]
        public static string EvritraKeySecurityLevel { get; set; }
        /// <summary>
        /// Like EvritraKeySecurityLevel above, this parameter is static, so its value is shared by
        /// every instance of the test; Execute writes it unchanged into EVRITRA_KEY_BRAND_NAME, and
        /// the business system must later return exactly the same string.
        /// </summary>
        [TestParameter(DefaultValue = "Evritra", Description = "evritra key specific, brand name for evritra key upload")]
        public static string EvritraKeyBrandName { get; set; }
        /// <summary>
        /// An instance value, cast to uint and used as the timeout for both QLIB_SendSync calls;
        /// with the default of 5000 each request may wait up to 5000 ms.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "the time wait for response")]
        public int ResponseTimeOutInMilliSeconds { get; set; }
        #endregion
 
        #region Local Fields

        /// <summary>
        /// Read-only accessor over loggroup; every log call in this class passes it as the group,
        /// with the calling method's name as the second argument.
        /// </summary>
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Reads the declaring type's name once per instance, so log entries are grouped under
        /// QMSLProgramEvritraKey.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion
        /// <summary>
        /// Confirms the business system holds the same key data that Execute wrote to the unit data
        /// set. Returns 0 without doing anything when DataManager is null, or when a station setup
        /// exists and the data connector is LOCAL. Otherwise it marks PASS_FAIL, distributes the
        /// unit data, reads back the five key fields, requests the business system's copy using
        /// order and unit identifiers, and compares field by field, returning a specific error code
        /// at the first mismatch.
        /// </summary>
        private int UpLoadEvritraKeyData(ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            int returnStatus = 0;
            // Reflection yields the name UpLoadEvritraKeyData, used as the log source for every
            // entry in this method.
            string currentTestName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            string evritra_pub_key = String.Empty;
            string evritra_pub_key_uid = String.Empty;
            string evritra_key_model = String.Empty;
            string evritra_key_security_level = String.Empty;
            string evritra_key_brand_name = String.Empty;


            //log entering this function.
            BaseTest.Logger.LogMessage(LogGroup, currentTestName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            if (DataManager != null)
            {
                // Short-circuit evaluation means the connector type is only queried when
                // StationSetup is non-null, so a null StationSetup always takes the upload path.
                if ((StationSetup != null) && CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL) 
                {
                    // skip distribute on local
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("skipping uploading of evritra key to business system", Array.Empty<object>()), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                }
                else // upload evritra key data to business (website)
                {
                    // PASS_FAIL is set to the literal evritra_key before distribution; the
                    // statuses of these three writes are replaced by the PASS_FAIL read below,
                    // which is the first status that is checked.
                    returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "evritra_key", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
                    returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
                    // HOST falls back to the machine's DNS host name only when the command-line
                    // station is null or empty; otherwise HOST and STATION_ID hold the same value.
                    returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? System.Net.Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);


                    string errorMessage = string.Empty;
                    string errorCodes = string.Empty;
                    // Reads PASS_FAIL back into errorCodes (the variable receives the field value)
                    // so it can be logged before distributing; a non-zero status is returned as
                    // is.
                    returnStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata, out errorCodes);
                    if (returnStatus != 0)
                    {
                        return returnStatus;
                    }
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("PASS_FAIL is : {0}", errorCodes), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    // Sends the unit data, including the key fields written in Execute, to the
                    // business system; on failure the connector's message becomes the test's
                    // ErrorMessage and the fixed status below is returned.
                    if (!DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out errorMessage))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("distribute ifaa failed for reason : {0}", errorMessage), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        returnStatus = -7739741;
                        parametricdata.ErrorMessage = errorMessage;
                        return returnStatus;
                    }

                    // Reads back the five values Execute stored, in the order key, UID, product
                    // model, security level, brand name; the first missing field returns its own
                    // field-missing code.
                    returnStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_PUB_KEY", CfcNexTestErrorCodes.UnitDataSetEvritraPubKeyFieldMissing, ref parametricdata, out evritra_pub_key);
                    if (returnStatus != 0)
                    {
                        return returnStatus;
                    }

                    returnStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_PUB_KEY_UID", CfcNexTestErrorCodes.UnitDataSetEvritraPubKeyUidFieldMissing, ref parametricdata, out evritra_pub_key_uid);
                    if (returnStatus != 0)
                    {
                        return returnStatus;
                    }

                    returnStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_KEY_PRODUCT_MODEL", CfcNexTestErrorCodes.UnitDataSetEvritraProductModelFieldMissing, ref parametricdata, out evritra_key_model);
                    if (returnStatus != 0)
                    {
                        return returnStatus;
                    }

                    returnStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_KEY_SECURITY_LEVEL", CfcNexTestErrorCodes.UnitDataSetEvritraSecurityLevelFieldMissing, ref parametricdata, out evritra_key_security_level);
                    if (returnStatus != 0)
                    {
                        return returnStatus;
                    }

                    returnStatus = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_KEY_BRAND_NAME", CfcNexTestErrorCodes.UnitDataSetEvritraBrandNameFieldMissing, ref parametricdata, out evritra_key_brand_name);
                    if (returnStatus != 0)
                    {
                        return returnStatus;
                    }

                    // get data from website
                    CfcKeyValueList attestOrderInfo = new CfcKeyValueList();
                    //add order information, but remove real product_model to prevent distribute to business, as the product_model is different with the original unittestdata
                    attestOrderInfo.KeyValueList.Add("PROTOCOL", this.CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
                    // The request carries only PROTOCOL and ORDER_NUMBER from the order info, plus
                    // the four unit identifiers read below.
                    attestOrderInfo.KeyValueList.Add("ORDER_NUMBER", this.CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
                    //add unit data
                    string imei = string.Empty;
                    // The statuses of these four reads are not checked, so the request is built
                    // from whatever values come back, even when a field is missing.
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                    string meid = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
                    string track_id = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);
                    string msn = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
                    attestOrderInfo.KeyValueList.Add("IMEI", imei);
                    attestOrderInfo.KeyValueList.Add("MEID", meid);
                    attestOrderInfo.KeyValueList.Add("TRACK_ID", track_id);
                    attestOrderInfo.KeyValueList.Add("MSN", msn);
                    // The reply is expected to carry all five EVRITRA fields, because the
                    // comparisons below read each one directly through the indexer.
                    CfcKeyValueList webData = this.DataManager.CollectAttkIfaaValidationData(attestOrderInfo, out errorMessage);
                    // Either a null reply or any non-empty error message fails with
                    // ValidateIfaaTransactionFailed, so a reply is only used when the call
                    // reported no error.
                    if (webData == null || !String.IsNullOrEmpty(errorMessage))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("collect evritra key data failed for reason : {0}", errorMessage), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        returnStatus = (int)CfcNexTestErrorCodes.ValidateIfaaTransactionFailed;
                        parametricdata.ErrorMessage = errorMessage;
                        return returnStatus;
                    }

                    //Compare key data with web, and check the result after write back, due to pass_fail is not written back when fail
                    string webPubKey = webData.KeyValueList["EVRITRA_PUB_KEY"];
                    // string.Equals is an ordinal, case-sensitive comparison, so the base64 text
                    // must match character for character; webPubKey is the receiver, so a null
                    // value in the reply would throw and end in Execute's catch.
                    if (!webPubKey.Equals(evritra_pub_key))
                    {
                        errorMessage = string.Format("collect evritra key value {0} does not match phone key value {1}", webPubKey, evritra_pub_key);
                        BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        returnStatus = (int)CfcNexTestErrorCodes.PhoneEvritraDataDoesNotMatchBusinessSystemIfaaData;
                        parametricdata.ErrorMessage = errorMessage;
                        return returnStatus;
                    }

                    // The UID is compared as the lowercase hex text that Execute produced with
                    // convertToHexString, so the business system must return the same lowercase
                    // hex.
                    string webPubKeyUid = webData.KeyValueList["EVRITRA_PUB_KEY_UID"];
                    if (!webPubKeyUid.Equals(evritra_pub_key_uid))
                    {
                        errorMessage = string.Format("collect evritra key uid value {0} does not match phone  key uid value {1}", webPubKeyUid, evritra_pub_key_uid);
                        BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        returnStatus = (int)CfcNexTestErrorCodes.PhoneEvritraDataDoesNotMatchBusinessSystemIfaaData;
                        parametricdata.ErrorMessage = errorMessage;
                        return returnStatus;
                    }

                    string webModel = webData.KeyValueList["EVRITRA_KEY_PRODUCT_MODEL"];
                    // Compared with the download-set VERSION value that Execute stored as the
                    // product model.
                    if (!webModel.Equals(evritra_key_model))
                    {
                        errorMessage = string.Format("collect evritra key model value {0} does not match phone model value {1}", webModel, evritra_key_model);
                        BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        returnStatus = (int)CfcNexTestErrorCodes.PhoneEvritraDataDoesNotMatchBusinessSystemIfaaData;
                        parametricdata.ErrorMessage = errorMessage;
                        return returnStatus;
                    }

                    string webBrandName = webData.KeyValueList["EVRITRA_KEY_BRAND_NAME"];
                    // Brand name and security level are checked against the recipe parameter
                    // values that Execute wrote.
                    if (!webBrandName.Equals(evritra_key_brand_name))
                    {
                        errorMessage = string.Format("collect evritra key brand name {0} does not match phone model value {1}", webBrandName, evritra_key_brand_name);
                        BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        returnStatus = (int)CfcNexTestErrorCodes.PhoneEvritraDataDoesNotMatchBusinessSystemIfaaData;
                        parametricdata.ErrorMessage = errorMessage;
                        return returnStatus;
                    }

                    string webSecurityLevel = webData.KeyValueList["EVRITRA_KEY_SECURITY_LEVEL"];
                    // Security level is the last check; passing it means all five fields matched
                    // and returnStatus still holds 0 from the last read-back.
                    if (!webSecurityLevel.Equals(evritra_key_security_level))
                    {
                        errorMessage = string.Format("collect evritra key security level value {0} does not match phone model value {1}", webSecurityLevel, evritra_key_security_level);
                        BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        returnStatus = (int)CfcNexTestErrorCodes.PhoneEvritraDataDoesNotMatchBusinessSystemIfaaData;
                        parametricdata.ErrorMessage = errorMessage;
                        return returnStatus;
                    }
                }
            }

            //log exiting this funtion.
            BaseTest.Logger.LogMessage(LogGroup, currentTestName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            // Returns 0 on the skip paths and after every check passes; each failure has already
            // returned above.
            return returnStatus;
        }

        /// <summary>
        /// Formats each byte as two lowercase hex digits, so byte n of the input starts at
        /// character 2n of the output; for example {0x4B, 0xFA} gives 4bfa, and a 512-byte buffer
        /// gives 1024 characters. Execute relies on this fixed width when it slices fields out of
        /// the hex string.
        /// </summary>
        public String convertToHexString(byte[] array)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder();
            foreach (byte b in array)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Maps each byte to the character with the same code point (0 to 255) through
        /// char.ConvertFromUtf32, one character per byte, so {0x41, 0x42} gives AB; each step
        /// builds a new string.
        /// </summary>
        public String convertToASCIIString(byte[] array)
        {
            string str = string.Empty;
            foreach (byte b in array)
                str = str + char.ConvertFromUtf32(b);
            return str;
        }
 
        /// <summary>
        /// Runs the whole test for one phone on the given port and returns 0 on success or a status
        /// code on failure, setting parametricdata.ErrorMessage on each failure path. The
        /// download-set VERSION and the security level parameter are checked before the diag port
        /// is opened; the finally block disconnects the port on every exit, including those early
        /// returns where diagPort is still 0.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {

            string currentTestName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            //log entering this function.
            BaseTest.Logger.LogMessage(LogGroup, currentTestName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int returnStatus = (int)CfcNexTestErrorCodes.UnknownError;

            // Zero means no port is open; it stays 0 until ConnectDiagPort returns, and the
            // finally block passes it to DisconnectDiagPort either way.
            UInt32 diagPort = 0;

            //QMSL special
            string categoryName = "CATEGORY";
            // This column name matches the DownloadSet attribute's category; the VERSION cell of
            // that row is read into version.
            string columnProductModel = "EVRITRA_KEY_PRODUCT_MODEL";
            string columnVersion = "VERSION";
            string version = string.Empty;

            try
            {
                //get parameter product_model from download set
                returnStatus = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, categoryName, columnProductModel, columnVersion, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnEVRITRA_KEY_PRODUCT_MODEL, ref parametricdata, out version);
                if (returnStatus != 0)
                {
                    return returnStatus;
                }
                // A successful lookup can still yield an empty VERSION; that is rejected here
                // because the value is later written as EVRITRA_KEY_PRODUCT_MODEL and compared
                // with the business system.
                if (string.IsNullOrEmpty(version))
                {
                    string var_errorMessage = string.Format("EVRITRA_KEY_PRODUCT_MODEL VERSION field is mandatory", Array.Empty<object>());
                    parametricdata.ErrorMessage = var_errorMessage;
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, var_errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    returnStatus = (int)CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnEVRITRA_KEY_PRODUCT_MODEL;
                    return returnStatus;
                }
                // fetch input parameter
                if (string.IsNullOrEmpty(EvritraKeySecurityLevel))
                {
                    //Parameter EvritraKeySecurityLevel is null, write this message to test log.
                    string errorMessage = string.Format("test parameters EvritraKeySecurityLevel not setup in recipe", Array.Empty<object>());
                  
                    //log this message.
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    //Also add the error string for local used.
                    returnStatus = (int)CfcNexTestErrorCodes.ProgramEvritraPubKeyTestFailed;
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;                 
                }

                //Open diag port for sending command
                diagPort = ConnectDiagPort(portNumber);
                // ConnectDiagPort signals failure with 0, which maps to FailConnectoToServer.
                if (diagPort == 0)
                {
                    returnStatus = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                    string errorMessage = string.Format("Fail to connect to diag comport", Array.Empty<object>());
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                //step1.write product model to phone
                UInt32 txTimeout = (uint)ResponseTimeOutInMilliSeconds;
                // transmitSize matches the six bytes in transmitPacket.
                Int16 transmitSize = 6;
                // Request for the public key; it differs from the second request only in its last
                // byte (0x11 here, 0x10 there), and its reply is parsed below as the key.
                byte[] transmitPacket = { (byte)75, (byte)0xFA, (byte)0x21, (byte)0x00, (byte)0x03, (byte)0x11 };

                // recvSize is passed by ref, so QLIB_SendSync can change it; the 512-byte buffer
                // bounds how long a key the parse below can slice.
                Int16 recvSize = 512;
                byte[] receivedPacket = new byte[512];

                UInt16 qlibReturn = 0;
                string strHex = String.Empty;
                string strAscii = String.Empty;

                // A return value of 1 is treated as success; any other value sets status -1
                // without the buffer being examined.
                qlibReturn = QMSL.QLIB_SendSync(diagPort, transmitSize, transmitPacket, ref recvSize, receivedPacket, txTimeout);

                if (qlibReturn == 1)
                {
                    // Reply layout the code relies on: byte 10 equal to 0x30 means success;
                    // otherwise bytes 6 to 9 hold a big-endian error status; on success, bytes 11
                    // and 12 hold a little-endian length and the payload starts at byte 13.
                    if (0x30 == receivedPacket[10])
                    {
                        strHex = convertToHexString(receivedPacket);
                        strAscii = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(strHex);
                        returnStatus = 0;
                    }
                    else
                    {
                        // Both branches read bytes 6 to 9 as a big-endian Int32. On a
                        // little-endian host the array is reversed, so original bytes 9, 8, 7, 6
                        // sit at reversed indices Length-10 to Length-7, and ToInt32 takes the
                        // first of those as the low byte; the second Reverse restores the buffer
                        // for the log line below.
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(receivedPacket);
                            // For example, with Length 512 and bytes 6 to 9 equal to 00 00 01 02,
                            // reversed indices 502 to 505 hold 02 01 00 00, which gives 258.
                            returnStatus = BitConverter.ToInt32(receivedPacket, receivedPacket.Length - 10);
                            Array.Reverse(receivedPacket);
                        }
                        else
                        {
                            // On a big-endian host, ToInt32 at offset 6 already reads the bytes in
                            // that order.
                            returnStatus = BitConverter.ToInt32(receivedPacket, 6);
                        }
                    }
                }
                else
                {
                    returnStatus = -1;
                }

                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("program evritra key, send request data: {0}", convertToHexString(transmitPacket)), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("program evritra key, receive data: {0}", convertToHexString(receivedPacket)), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("QLIB_SendSync return: {0}", qlibReturn), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // A non-zero device status is returned as is, not mapped to a test error code. If
                // bytes 6 to 9 are zero on a non-success reply, the status stays 0, strHex stays
                // empty, and the Substring calls below throw into the catch.
                if (returnStatus != 0)
                {
                    // x2 prints the status in hex with at least two digits, so 258 appears as 102.
                    string errorMessage = string.Format("program evritra key fail, error code is {0:x2}", returnStatus);
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                //parse evritra key data
                int evritra_pub_key_size = Int32.Parse(strHex.Substring(24, 2) + strHex.Substring(22, 2), System.Globalization.NumberStyles.HexNumber);
                // The length is the hex of byte 12 followed by the hex of byte 11, so byte 11 =
                // 0x5C and byte 12 = 0x01 give 015C, which is 348; the key text then starts at
                // byte 13, matching the hex slice at character 26 logged below.
                string evritra_pub_key_in_base64_string = strAscii.Substring(13, evritra_pub_key_size);
                 
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("evritra pub key size {0} and pub key data length {1}", evritra_pub_key_size, evritra_pub_key_in_base64_string.Length), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // 26 + 2 × size must stay within the 1024 hex characters of the 512-byte buffer,
                // so a size above 499 throws here and reaches the catch.
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("string hex evritra key: {0}", strHex.Substring(26, evritra_pub_key_size * 2)), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("string ascii evritra key: {0}", evritra_pub_key_in_base64_string), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // The key is stored as the ASCII text read from the phone; UpLoadEvritraKeyData
                // later compares it with the business system's EVRITRA_PUB_KEY.
                returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_PUB_KEY", evritra_pub_key_in_base64_string, CfcNexTestErrorCodes.UnitDataSetEvritraPubKeyFieldMissing, ref parametricdata);
                if (returnStatus != 0)
                {
                    string errorMessage = string.Format("unit data set missing field EVRITRA_PUB_KEY", Array.Empty<object>());
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    //No write back error code, QMSL error code is not in CFC lookup table
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                //step2. get evritra key stored in phone
                UInt32 txTimeout2 = (uint)ResponseTimeOutInMilliSeconds;
                Int16 transmitSize2 = 6;
                // Second request, for the key UID; it has the same header as the first and a last
                // byte of 0x10.
                byte[] transmitPacket2 = { (byte)75, (byte)0xFA, (byte)0x21, (byte)0x00, (byte)0x03, (byte)0x10 };

                // The UID reply buffer holds only 100 bytes, so the UID size can be at most 87 (13
                // + 87 = 100) before the hex slice below throws.
                Int16 recvSize2 = 100;
                byte[] receivedPacket2 = new byte[100];

                UInt16 qlibReturn2 = 0;
                string strHex2 = String.Empty;
                string strAscii2 = String.Empty;

                qlibReturn2 = QMSL.QLIB_SendSync(diagPort, transmitSize2, transmitPacket2, ref recvSize2, receivedPacket2, txTimeout2);

                if (qlibReturn2 == 1)
                {
                    // Uses the same reply layout and status decoding as the first request.
                    if (0x30 == receivedPacket2[10])
                    {
                        strHex2 = convertToHexString(receivedPacket2);
                        strAscii2 = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(strHex2);
                        returnStatus = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(receivedPacket2);
                            returnStatus = BitConverter.ToInt32(receivedPacket2, receivedPacket2.Length - 10);
                            Array.Reverse(receivedPacket2);
                        }
                        else
                        {
                            returnStatus = BitConverter.ToInt32(receivedPacket2, 6);
                        }
                    }
                }
                else
                {
                    returnStatus = -1;
                }

                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("get evritra key uid, send request data: {0}", convertToHexString(transmitPacket2)), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // The hex log is trimmed to recvSize2 bytes (two characters each), using the value
                // left in recvSize2 after QLIB_SendSync.
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("get evritra key uid, receive data: {0}", convertToHexString(receivedPacket2).Substring(0, recvSize2 * 2)), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("QLIB_SendSync return: {0}", qlibReturn2), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                if (returnStatus != 0)
                {
                    string errorMessage = string.Format("get evritra key uid failed, error code is {0:x2}", returnStatus);
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // Unlike the first request, a failure here is replaced by
                    // ProgramEvritraPubKeyTestFailed, while the message keeps the device status in
                    // hex.
                    returnStatus = (int)CfcNexTestErrorCodes.ProgramEvritraPubKeyTestFailed;
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                //parse evritra key uid data 
                int evritra_pub_key_uid_size = Int32.Parse(strHex2.Substring(24, 2) + strHex2.Substring(22, 2), System.Globalization.NumberStyles.HexNumber);
                // The UID is kept as lowercase hex from character 26 (byte 13); a size of 16 gives
                // 32 hex characters.
                string evritra_pub_key_uid_in_hex = strHex2.Substring(26, evritra_pub_key_uid_size * 2);

                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("evritra key uid size {0} and evritra key uid data length {1}", evritra_pub_key_uid_size, evritra_pub_key_uid_in_hex.Length), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("string hex evritra key uid: {0}", strHex2.Substring(26, evritra_pub_key_uid_size * 2)), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // Stored as hex, not ASCII, which is the form the business system's
                // EVRITRA_PUB_KEY_UID must match.
                returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_PUB_KEY_UID", evritra_pub_key_uid_in_hex, CfcNexTestErrorCodes.UnitDataSetEvritraPubKeyUidFieldMissing, ref parametricdata);
                if (returnStatus != 0)
                {
                    string errorMessage = string.Format("unit data set missing field EVRITRA_PUB_KEY_UID", Array.Empty<object>());
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    //No write back error code, QMSL error code is not in CFC lookup table
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                // Brand name and security level come from the recipe parameters and product model
                // from the download-set VERSION; none of them comes from the device.
                returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_KEY_BRAND_NAME", EvritraKeyBrandName, CfcNexTestErrorCodes.UnitDataSetEvritraBrandNameFieldMissing, ref parametricdata);
                if (returnStatus != 0)
                {
                    string errorMessage = string.Format("unit data set missing field EVRITRA_KEY_BRAND_NAME", Array.Empty<object>());
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    //No write back error code, QMSL error code is not in CFC lookup table
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_KEY_PRODUCT_MODEL", version, CfcNexTestErrorCodes.UnitDataSetEvritraProductModelFieldMissing, ref parametricdata);
                if (returnStatus != 0)
                {
                    string errorMessage = string.Format("unit data set missing field EVRITRA_KEY_PRODUCT_MODEL", Array.Empty<object>());
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    //No write back error code, QMSL error code is not in CFC lookup table
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                // After this last write the upload step runs, and its status becomes the test's
                // result; that step reads these same fields back, so all four writes must succeed
                // first.
                returnStatus = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "EVRITRA_KEY_SECURITY_LEVEL", EvritraKeySecurityLevel, CfcNexTestErrorCodes.UnitDataSetEvritraSecurityLevelFieldMissing, ref parametricdata);
                if (returnStatus != 0)
                {
                    string errorMessage = string.Format("unit data set missing field EVRITRA_KEY_SECURITY_LEVEL", Array.Empty<object>());
                    BaseTest.Logger.LogMessage(LogGroup, currentTestName, errorMessage, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    //No write back error code, QMSL error code is not in CFC lookup table
                    parametricdata.ErrorMessage = errorMessage;
                    return returnStatus;
                }

                //step3: upload data to business
                returnStatus = UpLoadEvritraKeyData(ref parametricdata);
 
            }
            catch (Exception e)
            {
                // Any exception in the steps above, including an out-of-range Substring on a short
                // reply, ends here; the message goes to ErrorMessage and the status becomes
                // UnhandledExceptionError.
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, string.Format("Exception raised", Array.Empty<object>()), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returnStatus = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Disconnecting the diag port ...
                DisconnectDiagPort(diagPort);

                //log exiting this funtion.
                BaseTest.Logger.LogMessage(LogGroup, currentTestName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Returns the status from the last step reached, or UnhandledExceptionError after an
            // exception; early returns inside try still run the finally block first.
            return returnStatus;
        }

    }
}
