/*
 * Programs a subsidy lock into a phone from an XML flash package. Execute copies the package
 * locally, falling back to flashfile.xml in the same folder, then reads the subsidy_lock_config
 * name and MD5 attributes and checks the named NVM file's MD5 through a shared hash cache guarded
 * by a lock. A non-empty NVM file supplies an LC_LENGTH value, _slrg.NextKey produces a lock code
 * of that length, and the SamsungIO object turns the file and code into a payload that the base
 * AT-command test sends as SAT+LOCKWRITE. Only after the phone accepts that write does
 * UpLoadThePassCode store the code in the unit data and, unless the data connector is LOCAL,
 * distribute it, read it back by order and unit identifiers, and compare it. The outcome is
 * reported through the returned error code and through parametricdata.ResultReading, which holds a
 * PreConditionEnum value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;

using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Security.Cryptography;
using CfcNexTest.Data;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Execute reads FLASHFILE_NAME through GetOrderInfoData and returns that call's error code if
    /// it fails. FLASHFILE_PATH is read with TryGetValue and may be absent, in which case the name
    /// alone is used as the package path.
    /// </summary>
    [Test(Code = "SAMPSLC", Group = "MODEM", Name = "SAMSUNG_PROGRAM_SUBSIDY_NVM_NXT_TCMD", CqaGroup = "Power Up",
          Description = "sends a series of subsidy lock commands from a file"),
     OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing),
     OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    public class SamProgramSubsidyNvmFileUsingNexTestGenLockcodeTCMD : AtCommandTCMD
    {
        /// <summary>
        /// Filled by reflection with this class's name when each instance is created, and used as
        /// the log group for every message this class writes.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// When true, a package whose subsidy_lock_config lacks a non-empty name or MD5 attribute
        /// fails Execute. When false, a missing MD5 just skips the hash check, and a missing name
        /// ends the test with FileMissing.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "is subsidy file mandatory in xml package")]
        public bool IsSubsdiyNVMFileMandatory { get; set; }

        /// <summary>
        /// Sets the order-info flags sent with the distributed data to YES and to the chosen
        /// algorithm. After a successful read-back, the stored lock code becomes the _ENCRYPT value
        /// returned by the collection.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether gps should store passcodes encrypted")]
        public bool EncryptSubsidyLockCode { get; set; }

        /// <summary>
        /// Read only inside the EncryptSubsidyLockCode branch, so SAVE_CLEAR_SUBSIDY becomes YES
        /// only when both this and EncryptSubsidyLockCode are true.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether gps should store passcodes in clear")]
        public bool SaveSubsidyLockCodeClear { get; set; }

        /// <summary>
        /// Written to ENCRYPT_SUBSIDY_VERSION when encrypting. The list overload of
        /// UpLoadThePassCode also puts it into the collection filter as TESTBAY_ID.
        /// </summary>
        [TestParameter(DefaultValue = "1.0", Description = "what encryption algo to use")]
        public string EncryptSubsidyLockCodeAlgo { get; set; }

        /// <summary>
        /// Port under which DisplyMessageFromCopyFileHelper reports progress; Execute itself works
        /// with its own portNumber argument.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Static, so every instance in the process shares this cache of MD5 strings keyed by full
        /// file text; all reads and writes go through _genericlock.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();

        private static readonly object _genericlock = new object();


        /// <summary>
        /// Callback handed to CopyFileHelper.CopyFileFrom. It forwards each copy message to
        /// UpdateTestProgress and does nothing when no handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(String message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        /// <summary>
        /// Returns the MD5 of contents as 32 uppercase hex characters: BitConverter gives pairs
        /// like "9E-10-..." and the dashes are removed, so Execute compares it case-insensitively.
        /// The hash covers the text encoded with Encoding.Default, so it equals a hash of the raw
        /// file only when that encoding reproduces the file's bytes, as it does for plain ASCII
        /// text.
        /// </summary>
        public static string ComputeMd5Hash(string contents)
        {
            // The cache is keyed by the whole file contents, so the same subsidy file reused
            // across phones is hashed once per process. The read is taken under the same lock as
            // the add, so it cannot overlap a write to the static Dictionary.
            lock (_genericlock)
            {
                if (computedmd5hash.ContainsKey(contents))
                {
                    return computedmd5hash[contents];
                }
            }
            // Hashing runs outside the lock, so two threads that miss the cache at the same time
            // may both hash the same text. The second thread's add is skipped by the recheck
            // below.
            MD5 md5Hasher = MD5.Create();
            byte[] data = Encoding.Default.GetBytes(contents);
            string hash = BitConverter.ToString(md5Hasher.ComputeHash(data)).Replace("-", "");

            // Any exception from the cache update is swallowed, so the caller still gets the
            // computed hash when caching fails.
            try
            {
                lock (_genericlock)
                {
                    // Rechecked under the lock because another thread may have added the same key
                    // since the first check, and Dictionary.Add throws on a duplicate key.
                    if (!computedmd5hash.ContainsKey(contents))
                    {
                        computedmd5hash.Add(contents, hash);
                    }
                }
            }
            catch (Exception)
            {

            }
            return hash;
        }

        /// <summary>
        /// Records lockcode for the current unit and, unless the connector is LOCAL, distributes
        /// it, collects it back and checks that the returned NWSCP equals lockcode. On a
        /// distribution, collection or mismatch failure it returns a Torlalio error code and sets
        /// parametricdata.ErrorMessage. When DataManager is null it does nothing and returns 0.
        /// </summary>
        private int UpLoadThePassCode(String lockcode, ref ParametricDataStruct parametricdata)
        {
            int errorCode = 0;
            string methodname = MethodBase.GetCurrentMethod().Name;
            string lockKey = "SUBSIDY_LOCK_GSM_NWSCP";

            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            if (DataManager != null)
            {
                // With a LOCAL connector the code is kept only in the unit data set and the
                // template data, and no distribution or read-back check takes place. The method
                // then returns the result of the field write.
                if (StationSetup != null && CfcNexTest.DataAccess.CfcDataConnector.CreateDataConnector().DistributeType == CfcNexTest.DataAccess.CfcDataConnector.DataConnectorType.LOCAL)
                {
                    // skip distributing subsidy lock code, just store in unitcfc table
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("skipping uploading of nwscp to business system"), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, lockKey, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

                    CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcode);
                }
                else
                {
                    // In this branch errorCode is reassigned by each SetUnitDataSetData call, so
                    // only the HOST write's result remains unless a later step returns early. HOST
                    // falls back to the machine's DNS host name when SystemStation is empty.
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, lockKey, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "U", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", String.IsNullOrEmpty(CommandLineArguments.SystemStation) ? Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);

                    // Each flag is added if absent so the indexer assignments below always find an
                    // existing entry. All three are then reset to the non-encrypted defaults on
                    // every call, so values left from an earlier unit do not carry over.
                    if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_PASSCODE"))
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_PASSCODE", "NO");
                    }
                    if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_VERSION"))
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_VERSION", "NO");
                    }
                    if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SAVE_CLEAR_SUBSIDY"))
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("SAVE_CLEAR_SUBSIDY", "NO");
                    }
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "NO";
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = "0.0";
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "NO";
                    // Example: EncryptSubsidyLockCode true, EncryptSubsidyLockCodeAlgo "1.0" and
                    // SaveSubsidyLockCodeClear false give ENCRYPT_SUBSIDY_PASSCODE=YES,
                    // ENCRYPT_SUBSIDY_VERSION=1.0 and SAVE_CLEAR_SUBSIDY=NO.
                    if (EncryptSubsidyLockCode)
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "YES";
                        CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = EncryptSubsidyLockCodeAlgo;
                        if (SaveSubsidyLockCodeClear)
                        {
                            CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "YES";
                        }
                    }
                    String errorString = String.Empty;
                    // The flags must be set before this call, since they are part of the
                    // CurrentPhoneUnitData passed here.
                    if (!DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out errorString))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("distribute nwscp failed for reason : {0}", errorString), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.TorlalioTestSamsungProgramSubsidyCollectNwscpFailed;
                        parametricdata.ErrorMessage = errorString;
                        return errorCode;
                    }
                    //collect it and validate
                    CfcKeyValueList filter = new CfcKeyValueList();
                    // PROTOCOL and ORDER_NUMBER are read with the indexer, so both must already be
                    // in the order info. The return codes of the four identifier reads that follow
                    // are not checked, and each value goes into the filter as read.
                    filter.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
                    filter.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
                    string imei = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                    string meid = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
                    string track_id = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);
                    string msn = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
                    filter.KeyValueList.Add("IMEI", imei);
                    filter.KeyValueList.Add("MEID", meid);
                    filter.KeyValueList.Add("TRACK_ID", track_id);
                    filter.KeyValueList.Add("MSN", msn);


                    // A null result, or one without SUBSIDY_LOCK_GSM_NWSCP, counts as a collection
                    // failure. errorString then carries the reason given by
                    // CollectNwscpValidationData.
                    CfcKeyValueList collected = DataManager.CollectNwscpValidationData(filter, out errorString);
                    if (collected == null || !collected.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP"))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("collect nwscp failed for reason : {0}", errorString), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.TorlalioTestCollectNwscpFailed;
                        parametricdata.ErrorMessage = errorString;
                        return errorCode;
                    }

                    string collectedlockcode = collected.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
                    // The comparison is ordinal and case-sensitive, so a collected "abcd" does not
                    // match a phone code "ABCD".
                    if (String.IsNullOrEmpty(collectedlockcode) || !collectedlockcode.Equals(lockcode))
                    {
                        errorString = String.Format("collect nwscp value {0} does not match phone value {1}", collectedlockcode, lockcode);
                        BaseTest.Logger.LogMessage(LogGroup, methodname, errorString, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.TorlalioTestSamsungProgramSubsidyCollectNwscpMismatch;
                        parametricdata.ErrorMessage = errorString;
                        return errorCode;
                    }

                    // Replaces the clear code stored earlier under lockKey with the encrypted
                    // value from the read-back, so the unit data ends up holding the encrypted
                    // form.
                    if (EncryptSubsidyLockCode)
                    {
                        string encryptedlockcode = collected.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP_ENCRYPT"];
                        errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, lockKey, encryptedlockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    }
                }
            }
            BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            return errorCode;
        }

        /// <summary>
        /// List form of the upload: element 0 is the NWSCP and element 1, if present, the SSCP;
        /// further elements are not stored. An empty list makes ElementAt(0) throw
        /// ArgumentOutOfRangeException. Apart from the second code and the TESTBAY_ID filter entry,
        /// it follows the same store, distribute, collect and compare steps as the single-code
        /// overload.
        /// </summary>
        private int UpLoadThePassCode(List<String> lockcodes, ref ParametricDataStruct parametricdata)
        {
            int errorCode = 0;
            string methodname = MethodBase.GetCurrentMethod().Name;
            string lockKey = "SUBSIDY_LOCK_GSM_NWSCP";
            string sscpKey = "SUBSIDY_LOCK_GSM_SSCP";

            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            if (DataManager != null)
            {
                if (StationSetup != null && CfcNexTest.DataAccess.CfcDataConnector.CreateDataConnector().DistributeType == CfcNexTest.DataAccess.CfcDataConnector.DataConnectorType.LOCAL)
                {
                    // skip distributing subsidy lock code, just store in unitcfc table
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("skipping uploading of nwscp to business system"), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, lockKey, lockcodes.ElementAt(0), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    // With only one code, the SSCP field is still written, as an empty string.
                    if (lockcodes.Count > 1)
                        errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, sscpKey, lockcodes.ElementAt(1), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    else
                        errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, sscpKey, string.Empty, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

                    // The template gets either the single code or two codes joined by one space;
                    // for example, ["1234", "5678"] gives "1234 5678". With three or more codes,
                    // no template data is stored.
                    if (lockcodes.Count == 1)
                        CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcodes.ElementAt(0));
                    else if (lockcodes.Count == 2)
                        CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", lockcodes.ElementAt(0) + " " + lockcodes.ElementAt(1));
                }
                else
                {
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, lockKey, lockcodes.ElementAt(0), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    if (lockcodes.Count > 1)
                        errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, sscpKey, lockcodes.ElementAt(1), CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    else
                        errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, sscpKey, string.Empty, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "U", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
                    errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", String.IsNullOrEmpty(CommandLineArguments.SystemStation) ? Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);

                    if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_PASSCODE"))
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_PASSCODE", "NO");
                    }
                    if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_VERSION"))
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_VERSION", "NO");
                    }
                    if (!CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SAVE_CLEAR_SUBSIDY"))
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("SAVE_CLEAR_SUBSIDY", "NO");
                    }
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "NO";
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = "0.0";
                    CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "NO";
                    if (EncryptSubsidyLockCode)
                    {
                        CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "YES";
                        CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = EncryptSubsidyLockCodeAlgo;
                        if (SaveSubsidyLockCodeClear)
                        {
                            CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "YES";
                        }
                    }
                    String errorString = String.Empty;
                    if (!DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out errorString))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("distribute nwscp failed for reason : {0}", errorString), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.TorlalioTestSamsungProgramSubsidyCollectNwscpFailed;
                        parametricdata.ErrorMessage = errorString;
                        return errorCode;
                    }
                    //collect it and validate
                    CfcKeyValueList filter = new CfcKeyValueList();
                    filter.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
                    filter.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
                    string imei = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                    string meid = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
                    string track_id = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out track_id);
                    string msn = String.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
                    filter.KeyValueList.Add("IMEI", imei);
                    filter.KeyValueList.Add("MEID", meid);
                    filter.KeyValueList.Add("TRACK_ID", track_id);
                    filter.KeyValueList.Add("MSN", msn);
                    // Only this overload adds TESTBAY_ID, holding the algorithm string, to the
                    // filter when encrypting.
                    if (EncryptSubsidyLockCode)
                    {
                        filter.KeyValueList.Add("TESTBAY_ID", EncryptSubsidyLockCodeAlgo);
                    }

                    CfcKeyValueList collected = DataManager.CollectNwscpValidationData(filter, out errorString);
                    // Both keys must be present in the collected data even when only one code was
                    // given. The SSCP value itself is compared only when there are two or more
                    // codes.
                    if (collected == null || !collected.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP") || !collected.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_SSCP"))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("collect nwscp/sscp failed for reason : {0}", errorString), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.TorlalioTestCollectNwscpFailed;
                        parametricdata.ErrorMessage = errorString;
                        return errorCode;
                    }

                    string collectedlockcode = collected.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
                    if (String.IsNullOrEmpty(collectedlockcode) || !collectedlockcode.Equals(lockcodes.ElementAt(0)))
                    {
                        errorString = String.Format("collect nwscp value {0} does not match phone value {1}", collectedlockcode, lockcodes.ElementAt(0));
                        BaseTest.Logger.LogMessage(LogGroup, methodname, errorString, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.TorlalioTestSubsidyCollectNwscpMismatch;
                        parametricdata.ErrorMessage = errorString;
                        return errorCode;
                    }
                    if (lockcodes.Count > 1)
                    {
                        string collectsscp = collected.KeyValueList["SUBSIDY_LOCK_GSM_SSCP"];
                        if (String.IsNullOrEmpty(collectsscp) || !collectsscp.Equals(lockcodes.ElementAt(1)))
                        {
                            errorString = String.Format("collect nwscp value {0} does not match phone value {1}", collectsscp, lockcodes.ElementAt(1));
                            BaseTest.Logger.LogMessage(LogGroup, methodname, errorString, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            errorCode = (int)CfcNexTestErrorCodes.TorlalioTestSamsungProgramSubsidyCollectSscpMismatch;
                            parametricdata.ErrorMessage = errorString;
                            return errorCode;
                        }
                    }
                    // Both stored fields are replaced with their _ENCRYPT counterparts, including
                    // the SSCP field when only one code was given.
                    if (EncryptSubsidyLockCode)
                    {
                        string encryptedlockcode = collected.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP_ENCRYPT"];
                        string encryptedssedcode = collected.KeyValueList["SUBSIDY_LOCK_GSM_SSCP_ENCRYPT"];

                        errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, lockKey, encryptedlockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                        errorCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, sscpKey, encryptedssedcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    }
                }
            }
            BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            return errorCode;
        }

        /// <summary>
        /// Values written to parametricdata.ResultReading by Execute. FileMissing is set when the
        /// package names no NVM file, and UnitIsNotLocked for an empty file or from the point a
        /// non-empty file is found. UnitIsLocked is set only after a successful write and upload;
        /// TestPassed, TestSkipped and FilePresent are not assigned anywhere in this class.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            FileMissing = 4,
            FilePresent = 5,
            UnitIsNotLocked = 6,
            UnitIsLocked = 7,
        }


        /// <summary>
        /// Runs the whole lock flow for one unit on portNumber and returns 0 or a
        /// CfcNexTestErrorCodes value, with parametricdata.ErrorMessage set on most failures. Any
        /// exception inside the try, such as a non-numeric LC_LENGTH or an unreadable XML file,
        /// becomes TorlalioTestSubsidyUnknownException.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {

            string methodname = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int errorCode = 0;
            string orderInfoFlashFileNameKey = "FLASHFILE_NAME";
            string flashFileName = string.Empty;
            string localSubsidyNvmFile = string.Empty;
            String lockCode = String.Empty;
            string keyword = String.Empty;
            // -1 marks that no LC_LENGTH line has been found yet; it is checked after NextKey is
            // called.
            int noOfChars = -1;
            SamsungIOApi.SamsungIO _ttt = new SamsungIOApi.SamsungIO();
            SubsidyLockRandomGenerator _slrg = SubsidyLockRandomGenerator.CreateSubsidyLockRandomGenerator();
            try
            {
                errorCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoFlashFileNameKey, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashFileName);
                if (errorCode != 0)
                {
                    return errorCode;
                }

                string orderInfoFashFilePath = String.Empty;
                // When FLASHFILE_PATH is absent or empty, the name alone is used. For example,
                // path "D:\pkgs" and name "a.xml" give "D:\pkgs\a.xml".
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out orderInfoFashFilePath);
                string xmlpackageFileName = flashFileName;
                if (!string.IsNullOrEmpty(orderInfoFashFilePath))
                {
                    xmlpackageFileName = orderInfoFashFilePath + "\\" + flashFileName;
                }
                string destinationPath = string.Empty;
                string sessionDataFolder = string.Empty;


                // Falls back to flashfile.xml in the folder of destinationPath when the copy fails
                // or its result is not on disk. The test fails with TorlalioTestFlashFileMissing
                // only if that file is missing too.
                if (!CopyFileHelper.CopyFileFrom(xmlpackageFileName, BaseTest.Logger, DisplyMessageFromCopyFileHelper, out destinationPath, out sessionDataFolder) || !File.Exists(destinationPath))
                {
                    string message = String.Format("XML file {0} does not exist, checking default filename {1}", destinationPath, "flashfile.xml");
                    BaseTest.Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // The length expression reduces to LastIndexOf("\\"), so this keeps everything
                    // before the last backslash: "C:\s\pkg.xml" becomes "C:\s". A path without a
                    // backslash, including an empty one, gives -1, and Substring throws into the
                    // catch below.
                    destinationPath = destinationPath.Substring(0, destinationPath.Length - (destinationPath.Length - destinationPath.LastIndexOf("\\")));
                    destinationPath += "\\flashfile.xml";
                    if (!File.Exists(destinationPath))
                    {
                        errorCode = ((int)CfcNexTestErrorCodes.TorlalioTestFlashFileMissing);
                        message = String.Format("Flash file {0} does not exist", destinationPath);
                        BaseTest.Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return errorCode;
                    }
                }

                // Recomputed from the XML actually found, so the NVM file is looked up beside the
                // package that was loaded, including the flashfile.xml fallback.
                sessionDataFolder = destinationPath.Substring(0, destinationPath.Length - (destinationPath.Length - destinationPath.LastIndexOf("\\")));

                XDocument xdoc = XDocument.Load(destinationPath);
                // XPathEvaluate returns the matching attributes as a sequence. Only the first
                // subsidy_lock_config name and MD5 are used, and a missing attribute makes
                // FirstOrDefault return null.
                IEnumerable xmllocalfile = (IEnumerable)((IEnumerable)xdoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@name"));
                IEnumerable xmlmd5hash = (IEnumerable)((IEnumerable)xdoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@MD5"));

                XAttribute xattrlocalfile = xmllocalfile.Cast<XAttribute>().FirstOrDefault();
                // When the name is missing and the file is optional, execution continues; the name
                // is tested again where the code chooses between programming and FileMissing.
                if (xattrlocalfile == null || String.IsNullOrEmpty(xattrlocalfile.Value))
                {
                    if (IsSubsdiyNVMFileMandatory)
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@name", destinationPath), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = ((int)CfcNexTestErrorCodes.TorlalioTestSubsidyNvmMandatoryAttributeVersionmissing);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                        return errorCode;
                    }
                }
                XAttribute xattrmd5hash = xmlmd5hash.Cast<XAttribute>().FirstOrDefault();
                if (xattrmd5hash == null || String.IsNullOrEmpty(xattrmd5hash.Value))
                {
                    if (IsSubsdiyNVMFileMandatory)
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@MD5", destinationPath), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = ((int)CfcNexTestErrorCodes.TorlalioTestSubsidyNvmMandatoryAttributeVersionmissing);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                        return errorCode;
                    }
                }

                // The MD5 check runs whenever an MD5 attribute is present, mandatory or not. It
                // reads the file given by the name attribute, so an MD5 without a name leaves
                // xattrlocalfile null here and the exception path is taken.
                if (xattrmd5hash != null && !String.IsNullOrEmpty(xattrmd5hash.Value))
                {
                    string calculatedMd5Hash = ComputeMd5Hash(File.ReadAllText(sessionDataFolder + "\\" + xattrlocalfile.Value));
                    // Both sides are lowercased, so the uppercase digest from ComputeMd5Hash
                    // matches a lowercase one in the XML.
                    if (!calculatedMd5Hash.ToLower().Equals(xattrmd5hash.Value.ToLower()))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Fastboot MD5 {0} does not match calculated MD5 {1}", xattrmd5hash.Value.ToLower(), calculatedMd5Hash.ToLower()), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = ((int)CfcNexTestErrorCodes.TorlalioTestFlashFileMD5Mismatch);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                        return errorCode;
                    }
                }

                if (xattrlocalfile != null && !String.IsNullOrEmpty(xattrlocalfile.Value))
                {
                    //record surefile version
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", xattrlocalfile.Value);
                    localSubsidyNvmFile = sessionDataFolder + "\\" + xattrlocalfile.Value;
                    String[] localSurefileLines = File.ReadAllLines(localSubsidyNvmFile);
                    // An NVM file with no lines means no lock. The fixed code is uploaded,
                    // ResultReading becomes UnitIsNotLocked, the version is recorded as "empty
                    // file", and nothing is written to the phone; a failed upload returns its
                    // error first.
                    if (localSurefileLines == null || localSurefileLines.Count() == 0)
                    {
                        errorCode = UpLoadThePassCode("00000000", ref parametricdata);
                        if (errorCode != 0)
                        {
                            return errorCode;
                        }
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("SubsidyNvm file {0} is empty, no subsidy lock required", sessionDataFolder + "\\" + xattrlocalfile.Value), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        errorCode = 0;
                        parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;
                        CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "empty file");
                        return errorCode;
                    }
                    else
                    {
                        // Set before the lock attempt so any failure from here on reports the unit
                        // as not locked.
                        parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;
                    }

                    // Only the first line containing LC_LENGTH is used. Substring(10) skips the
                    // nine keyword letters and one separator, so the keyword must start the line:
                    // "LC_LENGTH 8" gives 8. Text that is not an integer makes int.Parse throw
                    // into the catch.
                    foreach (String line in localSurefileLines)
                    {
                        if (line.IndexOf("LC_LENGTH") >= 0)
                        {
                            noOfChars = int.Parse(line.Substring(10).Trim());
                            break;
                        }
                    }
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("lock code length from {0} is {1}", localSubsidyNvmFile, noOfChars), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    // NextKey reports a problem through a non-empty keyword out value, which
                    // becomes the error message. A file without LC_LENGTH still reaches NextKey
                    // with -1 and then fails this check with
                    // TorlalioTestSubsidyNvmFileLengthUnknown.
                    lockCode = _slrg.NextKey(noOfChars, out keyword);
                    if (!String.IsNullOrEmpty(keyword) || noOfChars == -1)
                    {
                        BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("SubsidyLockRandomGenerator returned error {0} or lock code length from {1} is empty", keyword, localSubsidyNvmFile), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        errorCode = ((int)CfcNexTestErrorCodes.TorlalioTestSubsidyNvmFileLengthUnknown);
                        parametricdata.ErrorMessage = keyword;
                        return errorCode;
                    }

                    // numOfConvertedBytes starts at the 512-byte buffer size. After
                    // getSimLockInfo, its value is used as the number of bytes turned into command
                    // text.
                    Byte[] convertedBytes = new Byte[512];
                    int numOfConvertedBytes = 512;
                    // createSamsungIO must come before getSimLockInfo on the same port; the
                    // finally block calls destroySamsungIO for that port.
                    _ttt.createSamsungIO(portNumber, null);
                    // Passing ref convertedBytes[0] gives the library a reference to the start of
                    // the array to fill. A nonzero return code fails the test before any AT
                    // command is sent.
                    int returnCode = _ttt.getSimLockInfo(portNumber, localSubsidyNvmFile, lockCode, noOfChars, ref convertedBytes[0], ref numOfConvertedBytes);
                    String convertedString = convertToASCIIString(convertedBytes, numOfConvertedBytes);
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("function getSimLockInfo from Samsung tool return {0}, sim lock info:{1}", returnCode, convertedString), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    if (returnCode != 0)
                    {
                        errorCode = ((int)CfcNexTestErrorCodes.TorlalioTestSubsidyUnknownException);
                        parametricdata.ErrorMessage = String.Format("getSimLockInfo returned {0}", returnCode);
                        return errorCode;
                    }
                    // AtCommand must be set before base.Execute, which sends it to the phone. The
                    // payload follows the equals sign, so converted text "XYZ" gives
                    // "SAT+LOCKWRITE=XYZ".
                    AtCommand = String.Format("SAT+LOCKWRITE={0}", convertedString);

                    errorCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                    // The code is uploaded only after the phone accepted the write. A nonzero
                    // result from base.Execute is returned unchanged, with ResultReading still
                    // UnitIsNotLocked.
                    if (errorCode == 0)
                    {
                        errorCode = UpLoadThePassCode(lockCode, ref parametricdata);
                        if (errorCode != 0)
                        {
                            return errorCode;
                        }
                        parametricdata.ResultReading = (int)PreConditionEnum.UnitIsLocked;
                    }

                }
                else
                {
                    //record surefile version
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "not defined");
                    // When no NVM file is named in the package, the test returns errorCode 0 and
                    // reports FileMissing.
                    parametricdata.ResultReading = (int)PreConditionEnum.FileMissing;
                }
                return errorCode;
            }
            catch (Exception ex)
            {
                // Any exception in the try sets the unknown-exception code and uses ex.Message as
                // the error; the stack trace goes only to the log. The method then returns after
                // the finally block.
                BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string message = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                errorCode = ((int)CfcNexTestErrorCodes.TorlalioTestSubsidyUnknownException);
            }
            finally
            {
                // Runs on every exit, including early returns made before createSamsungIO was
                // called.
                _ttt.destroySamsungIO(portNumber);
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return errorCode;
        }

        /// <summary>
        /// convert byte array into string, one character per byte.
        /// </summary>
        /// <param name="array">array of bytes</param>
        /// <param name="numofbyte">number of bytes to convert</param>
        /// <returns>string built from this array</returns>
        public String convertToASCIIString(Byte[] array, int numofbyte)
        {
            // Each byte 0-255 becomes the character with that code point, so bytes above 127
            // become Latin-1 range characters rather than ASCII. For example, 0x41, 0x42 with
            // numofbyte 2 give "AB". Bytes past numofbyte are ignored, and a numofbyte larger than
            // the array throws IndexOutOfRangeException.
            string str = String.Empty;
            for (int i = 0; i < numofbyte; i++)
            {
                Byte c = array[i];
                str += Char.ConvertFromUtf32((int)c);
            }

            return str;
        }
    }
}
