/*
 * Programs a subsidy lock onto a phone from a command file named in a flashing XML package, then
 * records the generated passcode. Execute resolves and copies the package XML, reads the
 * subsidy_lock_config name and MD5 attributes, and checks the command file's hash through the
 * shared, cached ComputeMd5Hash. It then fills SALT and HCK placeholders with a random salt and a
 * PBKDF2 value derived from a random passcode requested with length 8. Each edited line is
 * hex-encoded by StrToHex and sent through the base class Execute with a "07" prefix. Only after
 * every command succeeds does UpLoadThePassCode store the passcode and the result reading become
 * UnitIsLocked.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Mail;
using System.Collections.Generic;
using System.Diagnostics;
using CfcNexTest;
using CfcNexTest.Data;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// sends a series of subsidy lock commands from a file
    /// </summary>
    [Test(Code = "PSLCMTK", Name = "PROGRAM_SUBSIDY_NVM_NXT_TCMD_MTK", Group = "MODEM", CqaGroup = "Power Up", Description = "sends a series of subsidy lock commands from a file")]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    public class ProgramSubsidyNvmFileUsingNexTestGenLockcodeTCMDMTK : AtCommandTCMDMTK
    {
        /// <summary>
        /// Evaluated in a field initializer, so the current method is this class's constructor and
        /// the group is this class's name, even when an instance of a derived type is created.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        /// <summary>
        /// Values written as floats into parametricdata.ResultReading by Execute: 6 after the
        /// command file is found to be non-empty or empty, 7 once the passcode upload succeeds, 4
        /// when the XML names no command file.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            FileMissing = 4,
            FilePresent = 5,
            UnitIsNotLocked = 6,
            UnitIsLocked = 7
        }
        /// <summary>
        /// When true, a missing or empty name or MD5 attribute in the XML fails the test with
        /// SubsidyLockFileMissing. When false, a missing name yields the FileMissing reading and a
        /// missing MD5 skips the hash check.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "is subsidy file mandatory in xml package")]
        public bool IsSubsdiyNVMFileMandatory { get; set; }
        /// <summary>
        /// Read in UpLoadThePassCode only on the data-manager, non-local path. When true, the order
        /// info is flagged for encryption and the encrypted value collected back replaces the
        /// stored clear lock code.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether gps should store passcodes encrypted")]
        public bool EncryptSubsidyLockCode { get; set; }
        /// <summary>
        /// Has effect only together with EncryptSubsidyLockCode. On its own, SAVE_CLEAR_SUBSIDY
        /// stays "NO".
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether gps should store passcodes in clear")]
        public bool SaveSubsidyLockCodeClear { get; set; }
        /// <summary>
        /// Copied into ENCRYPT_SUBSIDY_VERSION only when EncryptSubsidyLockCode is true. Otherwise
        /// that key is set to "0.0".
        /// </summary>
        [TestParameter(DefaultValue = "1.0", Description = "what encryption algo to use")]
        public string EncryptSubsidyLockCodeAlgo { get; set; }


        /// <summary>
        /// Supplies the port number passed to UpdateTestProgress when the copy helper reports a
        /// message.
        /// </summary>
        private int PortNumber
        {
            get;
            set;
        }

        // This method that will be called when the helper dll raises an event
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // Do something with contents, which will be the content of whatever the
            // helper dll sends over.  
            if (this.UpdateTestProgress != null)
            {
                // The null check means copy progress messages are dropped when nothing subscribes
                // to UpdateTestProgress.
                this.UpdateTestProgress(this.PortNumber, message);
            }
        }

        // storage for already computed md5 hashes to save cycles
        static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();
        // computes the md5 hash of the contents, caching the result
        public static string ComputeMd5Hash(string contents)
        {
            // The cache is static, so it is shared by every instance and thread and keyed by the
            // full file text. The lock guards only the lookup and the insert, not the hashing.
            lock (_genericlock)
            {
                if (computedmd5hash.ContainsKey(contents))
                {
                    return computedmd5hash[contents];
                }
            }

            MD5 md5 = System.Security.Cryptography.MD5.Create();
            // Encoding.Default is the system's default code page, so the hash covers the text
            // re-encoded that way rather than the file's raw bytes.
            byte[] inputBytes = Encoding.Default.GetBytes(contents);
            // BitConverter gives "AB-12-..." style output. Removing the dashes leaves 32 uppercase
            // hex characters for the 16-byte digest, which Execute compares case-insensitively.
            string stringhash = BitConverter.ToString(md5.ComputeHash(inputBytes)).Replace("-", "");
            // Two threads may hash the same contents at once because the lock is released while
            // hashing. The second ContainsKey check keeps the duplicate Add from running, and any
            // exception from the Add is swallowed so the computed hash is still returned.
            try
            {
                lock (_genericlock)
                {
                    if (!computedmd5hash.ContainsKey(contents))
                    {
                        computedmd5hash.Add(contents, stringhash);
                    }
                }
            }
            catch (Exception)
            { }
            return stringhash;
        }
        // static instance to be used as lock in above lock to compute hash
        private static readonly object _genericlock = new object();

        /// <summary>
        /// notifies the parametric manager the value of the subsidy lock code uploaded to the device
        /// </summary>
        /// <param name="lockcode"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        private int UpLoadThePassCode(string lockcode, ref  ParametricDataStruct parametricdata)
        {
            // Stays Success unless a step below assigns a failure. Early returns carry DataManager
            // errors, with the reason copied into parametricdata.ErrorMessage.
            int ret = (int)CfcNexTestErrorCodes.Success;
            string mymethod = MethodBase.GetCurrentMethod().Name;
            // The unit data field that receives the lock code on every path, and that is later
            // overwritten with the encrypted value when encryption is on.
            string key = "SUBSIDY_LOCK_GSM_NWSCP";
            BaseTest.Logger.LogMessage(LogGroup, mymethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Three paths follow. A local data connector stores the code only in the unit data.
            // Any other connector distributes it and reads it back for comparison. With no
            // DataManager, the legacy update calls below are used.
            if (this.DataManager != null)
            {
                // local connection: keep the lockcode in the unit data without uploading it to the business system
                if (this.StationSetup != null && CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL)
                {
                    // On the local path nothing is distributed, so no read-back comparison happens
                    // and the method returns whatever SetUnitDataSetData reported.
                    BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("skipping uploading of nwscp to business system"), TraceEventType.Information, AddTimeToLogMessage);
                    ret = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, key, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    CfcTestUtilities.StoreTemplateDataGnpo(this.CurrentPhoneUnitData, this.CurrentPhoneIdentifiers, "LOCK", lockcode);
                }
                else // upload to the business system and collect it back for comparison
                {
                    // upload the subsidy lock code value to the nwscp
                    ret = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, key, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    // PASS_FAIL is set to "U" together with the station fields so the distribute
                    // call below carries them along with the lock code.
                    ret = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "PASS_FAIL", "U", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
                    ret = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
                    // HOST uses the station argument when it has text and falls back to the
                    // machine's DNS host name when it is null or empty. STATION_ID above takes the
                    // argument as it is.
                    ret = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);

                    // make sure the subsidy encryption keys exist, defaulting to not encrypt
                    if (!this.CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_PASSCODE"))
                    {
                        this.CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_PASSCODE", "NO");
                    }
                    if (!this.CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("ENCRYPT_SUBSIDY_VERSION"))
                    {
                        this.CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("ENCRYPT_SUBSIDY_VERSION", "NO");
                    }
                    if (!this.CurrentPhoneUnitData.OrderInfo.KeyValueList.ContainsKey("SAVE_CLEAR_SUBSIDY"))
                    {
                        this.CurrentPhoneUnitData.OrderInfo.KeyValueList.Add("SAVE_CLEAR_SUBSIDY", "NO");
                    }

                    // allow ng to use the encryption capability in the subsidylock xml
                    this.CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "NO";
                    // With encryption off, the version key ends as "0.0", not "NO". For example,
                    // Encrypt=false gives PASSCODE "NO", VERSION "0.0", SAVE_CLEAR "NO".
                    // Encrypt=true with the default algo gives "YES", "1.0" and then SAVE_CLEAR
                    // depends on SaveSubsidyLockCodeClear.
                    this.CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = "0.0";
                    this.CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "NO";
                    if (this.EncryptSubsidyLockCode)
                    {
                        this.CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_PASSCODE"] = "YES";
                        this.CurrentPhoneUnitData.OrderInfo.KeyValueList["ENCRYPT_SUBSIDY_VERSION"] = this.EncryptSubsidyLockCodeAlgo;
                        if (this.SaveSubsidyLockCodeClear)
                        {
                            this.CurrentPhoneUnitData.OrderInfo.KeyValueList["SAVE_CLEAR_SUBSIDY"] = "YES";
                        }
                    }

                    // when connected as local, don't distribute the nwscp to the business system otherwise it will be stored
                    // when the history tables at the end of the phone session and it will give invalid results

                    // update nwscp key value list with the subsidy key values
                    string failReason = string.Empty;
                    // The unit data, including the order info flags just set, is pushed out here.
                    // A failure stops before any read-back and reports
                    // DataManagerDistributeFailed.
                    if (!this.DataManager.DistributeParametricData(this.CurrentPhoneUnitData, false, out failReason))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("distribute nwscp failed for reason : {0}", failReason), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.DataManagerDistributeFailed;
                        parametricdata.ErrorMessage = failReason;
                        return ret;
                    }

                    // collect nwscp values and assert subsidy lock code was picked up by nwscp collect
                    CfcKeyValueList nwscpidentifiers = new CfcKeyValueList();
                    // The collect query is keyed by protocol and order number from the order info
                    // plus the four unit identifiers gathered below. The status codes of those
                    // reads are not checked, so an identifier that was not found goes in as
                    // whatever the out value holds.
                    nwscpidentifiers.KeyValueList.Add("PROTOCOL", this.CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
                    nwscpidentifiers.KeyValueList.Add("ORDER_NUMBER", this.CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
                    string imei = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                    string meid = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
                    string trackid = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackid);
                    string msn = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
                    nwscpidentifiers.KeyValueList.Add("IMEI", imei);
                    nwscpidentifiers.KeyValueList.Add("MEID", meid);
                    nwscpidentifiers.KeyValueList.Add("TRACK_ID", trackid);
                    nwscpidentifiers.KeyValueList.Add("MSN", msn);

                    CfcKeyValueList nwscpdatasets = this.DataManager.CollectNwscpValidationData(nwscpidentifiers, out failReason);
                    // A null result or a result lacking the lock code key both fail with
                    // DataManagerCollectNwscpFailed, using the reason reported by the collect
                    // call.
                    if (nwscpdatasets == null || !nwscpdatasets.KeyValueList.Keys.Contains("SUBSIDY_LOCK_GSM_NWSCP"))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("collect nwscp failed for reason : {0}", failReason), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.DataManagerCollectNwscpFailed;
                        parametricdata.ErrorMessage = failReason;
                        return ret;
                    }
                    string nwscpsubsidy = nwscpdatasets.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP"];
                    // The read-back value must equal the lock code exactly, with a case-sensitive
                    // ordinal comparison. An empty value also counts as a mismatch.
                    if (string.IsNullOrEmpty(nwscpsubsidy) || !nwscpsubsidy.Equals(lockcode))
                    {
                        failReason = "collect nwscp value does not match phone value";
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, failReason, TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.DataManagerSubsidyNwscpMismatch;
                        parametricdata.ErrorMessage = failReason;
                        return ret;
                    }
                    
                    // when true, nwscpdatasets.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP_ENCRYPT"] holds the encrypted value that ref needs
                    if (this.EncryptSubsidyLockCode)
                    {
                        // Runs only after the clear value has matched. The stored field is then
                        // replaced by the encrypted form returned by the collect, so later steps
                        // see the encrypted code.
                        string nwscpsubsidyencrypted = nwscpdatasets.KeyValueList["SUBSIDY_LOCK_GSM_NWSCP_ENCRYPT"];
                        ret = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, key, nwscpsubsidyencrypted, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);
                    }
                }
            }
            else
            {
                // old model, no data manager
                BaseTest.Logger.LogMessage(LogGroup, mymethod, "Uploading SUBSIDY_LOCK_GSM_NWSCP to UPD server", TraceEventType.Information, AddTimeToLogMessage);
                // Legacy path: the lock code is stored in the unit data first, and then sent out
                // through one of two update calls, chosen by the PCB_PROGRAMMING field.
                ret = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, key, lockcode, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing, ref parametricdata);

                string imei;
                CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                
                string trackid;
                CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackid);

                //check and see if this is a pcba run in which case the pcba end point needs to be used for performance reasons
                string pcba = string.Empty;
                // The status of this read is not checked. If the field is missing, pcba keeps
                // whatever the call leaves in it, and the comparison below then takes the other
                // branch.
                CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "PCB_PROGRAMMING", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out pcba);

                // The match is exact and case-sensitive, so only the lowercase string "yes"
                // selects the PCBA update. "YES" or "Yes" take the general update instead.
                if (pcba == "yes")
                {
                    EllaNo.CyvaTec.PcbaSuccessUpdate(imei, "IMEI", "I", lockcode, string.Empty, string.Empty);
                }
                else
                {
                    // The general update always carries IMEI and lock code, sends location and
                    // temperature as empty strings, and adds track id only when it has
                    // non-whitespace text.
                    SortedList<IMoto.UpdDataType, string> TCMDData = new SortedList<IMoto.UpdDataType, string>();
                    TCMDData[IMoto.UpdDataType.Imei] = imei;
                    TCMDData[IMoto.UpdDataType.LockCode] = lockcode;
                    TCMDData[IMoto.UpdDataType.Location] = string.Empty;
                    TCMDData[IMoto.UpdDataType.Temperature] = string.Empty;
                    if (trackid != null && trackid.Trim() != string.Empty)
                    {
                        TCMDData[IMoto.UpdDataType.TrackId] = trackid;
                    }

                    EllaNo.CyvaTec.UpdUpdate(imei, TCMDData);
                }
            }

            BaseTest.Logger.LogMessage(LogGroup, mymethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return ret;
        }

        /// <summary>
        /// upload a series of AT commands to the phone and then set the lock for next time
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref  ParametricDataStruct parametricdata)
        {
            // Execute runs through the whole method inside try/finally, so the exit log line is
            // written on every early return too. Any exception maps to GenericException with its
            // message as the error message.
            string mymethod = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, mymethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = (int)CfcNexTestErrorCodes.Success;
            string flashfilekey = "FLASHFILE_NAME";
            string flashfile = string.Empty;
            string passcode = string.Empty;
            string randomgeneratorfailure = string.Empty;
            // Passed to the random generator as the requested passcode length. The same passcode
            // is both hashed into HCK lines and uploaded afterward.
            int passcodelength = 8;
            string salt = string.Empty;
            List<string> atcommandlist = new List<string>();
            PBKDF2.Pbkdf2 keyderivation = new PBKDF2.Pbkdf2();
            // A fresh 16-byte salt is drawn on every call, even when no command file turns out to
            // be needed. byteToHexStr turns it into 32 hex digits, lowercased here; for example,
            // bytes 0x0A,0xFF give "0aff".
            byte[] salts = new byte[16];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            rng.GetBytes(salts);
            salt = byteToHexStr(salts).ToLower();
            SubsidyLockRandomGenerator random = SubsidyLockRandomGenerator.CreateSubsidyLockRandomGenerator();
            try
            {
                // pick up the flash file name from the declared order info data                 
                ret = (int)CfcTestUtilities.GetOrderInfoData(this.CurrentPhoneUnitData, flashfilekey, false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashfile);
                if (ret != (int)CfcNexTestErrorCodes.Success)
                {
                    return ret;
                }

                // get the flash file path file if specified
                string flashfilepath = string.Empty;
                // FLASHFILE_PATH is optional. When present, it is joined to the name with a
                // backslash, for example "\\srv\pkg" and "a.xml" give "\\srv\pkg\a.xml". When
                // absent or empty, the bare name is used.
                this.CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out flashfilepath);
                string flashfilename = flashfile;
                if (!string.IsNullOrEmpty(flashfilepath))
                {
                    flashfilename = flashfilepath + "\\" + flashfile;
                }
                
                // copy the xml file containing the subsidy commands
                string localflashfile = string.Empty;
                string localflashfilelogurl = string.Empty;
                string libpackagespath = string.Empty;

                // The helper reports the local copy's path through localflashfile. A failed copy
                // or a path that does not exist both trigger the fallback to flashfile.xml in the
                // same local folder.
                if (!CopyFileHelper.CopyFileFrom(flashfilename, 
                                                 BaseTest.Logger, 
                                                 new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), 
                                                 out localflashfile, 
                                                 out localflashfilelogurl) ||
                    !File.Exists(localflashfile))
                {
                    string message = string.Format("XML file {0} does not exist, checking default filename {1}", localflashfile, "flashfile.xml");
                    BaseTest.Logger.LogMessage(LogGroup, mymethod, message, TraceEventType.Error, AddTimeToLogMessage);
                    // Length minus (Length minus lastIndex) equals the index of the last
                    // backslash, so this keeps only the folder. For example, "C:\pkg\a.xml" has
                    // its last backslash at index 6 and becomes "C:\pkg", to which
                    // "\flashfile.xml" is appended.
                    localflashfile = localflashfile.Substring(0, localflashfile.Length - (localflashfile.Length - localflashfile.LastIndexOf("\\")));
                    localflashfile += "\\flashfile.xml";
                    if( !File.Exists(localflashfile))
                    {
                        ret = (int)CfcNexTestErrorCodes.SubsidyLockXmlFileMissing;
                        message = string.Format("Flash file {0} does not exist", localflashfile);
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return ret;
                    }
                }

                // The folder of whichever XML was finally used. The command file named in the XML
                // is read relative to this folder.
                libpackagespath = localflashfile.Substring(0, localflashfile.Length - (localflashfile.Length - localflashfile.LastIndexOf("\\")));

                // load the xml file into a standard xml structure
                XDocument xdoc = XDocument.Load(localflashfile);

                // pick up attributes with the subsidylock subsidypath and filename and md5
                IEnumerable nwsmslockfiles = (IEnumerable)(xdoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@name"));
                // Both queries return attribute sequences. Only the first subsidy_lock_config
                // element's attributes are used, through FirstOrDefault below.
                IEnumerable nwsmslockfilenwsmd5hash = (IEnumerable)(xdoc.XPathEvaluate("/flashing/header/subsidy_lock_config/@MD5"));
                XAttribute nwsmslockfile = nwsmslockfiles.Cast<XAttribute>().FirstOrDefault();
                // A missing or empty name attribute fails here only when the file is mandatory.
                // Otherwise execution falls through, and the later name check sends it to the
                // FileMissing branch.
                if (nwsmslockfile == null || string.IsNullOrEmpty(nwsmslockfile.Value))
                {
                    if (this.IsSubsdiyNVMFileMandatory)
                    {
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@name", localflashfile), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.SubsidyLockFileMissing;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        return ret;
                    }
                }
                XAttribute nwsmslockfilenwsmd5hashxmlnode = nwsmslockfilenwsmd5hash.Cast<XAttribute>().FirstOrDefault();
                // A missing or empty MD5 attribute with a non-mandatory file simply skips the hash
                // comparison below.
                if (nwsmslockfilenwsmd5hashxmlnode == null || string.IsNullOrEmpty(nwsmslockfilenwsmd5hashxmlnode.Value))
                {
                    if (this.IsSubsdiyNVMFileMandatory)
                    {
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("Fastboot file {0} is missing attribute version at path /flashing/header/subsidylocknvmfile/@MD5", localflashfile), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.SubsidyLockFileMissing;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        return ret;
                    }
                }

                // compute the md5 hash and compare to the one stored in the xml file
                if (nwsmslockfilenwsmd5hashxmlnode != null && !string.IsNullOrEmpty(nwsmslockfilenwsmd5hashxmlnode.Value))
                {
                    // The command file's text is hashed through the cached helper, so the same
                    // contents seen again reuse the stored hash. Both sides are lowercased before
                    // comparing, since the helper returns uppercase hex.
                    string filecontent = File.ReadAllText(libpackagespath + "\\" + nwsmslockfile.Value);
                    string filemd5hash = 
                    ComputeMd5Hash(filecontent);
                    if (!filemd5hash.ToLower().Equals(nwsmslockfilenwsmd5hashxmlnode.Value.ToLower()))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("Fastboot MD5 {0} does not match calculated MD5 {1}", nwsmslockfilenwsmd5hashxmlnode.Value.ToLower(), filemd5hash.ToLower()), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.SubsidyLockMD5HashMismatch;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        return ret;
                    }
                }

                // check the file exists, upload all the commands to the phone for the subsidy lock file extracted from the xml file                
                if (nwsmslockfile != null && !string.IsNullOrEmpty(nwsmslockfile.Value))
                {
                    //file added in mlc
                    CfcTestUtilities.AddComponentVersion(this.CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", nwsmslockfile.Value);

                    // The file is read line by line, and each line becomes one command. A file
                    // with zero lines means no lock is wanted.
                    string[] motcomlocksconversioncommands = File.ReadAllLines(libpackagespath + "\\" + nwsmslockfile.Value);
                    if (motcomlocksconversioncommands == null || motcomlocksconversioncommands.Count() == 0)
                    {
                        // this file is empty because there is no subsidy lock, this is an expected code
                        ret = UpLoadThePassCode("00000000", ref parametricdata);
                        if (ret != (int)CfcNexTestErrorCodes.Success)
                        {
                            return ret;
                        }
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("SubsidyNvm file {0} is empty, no subsidy lock required", libpackagespath + "\\" + nwsmslockfile.Value), TraceEventType.Information, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.Success;
                        parametricdata.ResultReading = (float)PreConditionEnum.UnitIsNotLocked;
                        CfcTestUtilities.AddComponentVersion(this.CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "empty file"); 
                        return ret;
                    }
                    else
                    {
                        // Set before any command is sent, so if a command or the upload fails
                        // later, the reading stays UnitIsNotLocked rather than UnitIsLocked.
                        parametricdata.ResultReading = (float)PreConditionEnum.UnitIsNotLocked;
                    }

                    // pick up a random passcode
                    passcode = random.NextKey(passcodelength, out randomgeneratorfailure);
                    // Any non-empty failure text from the generator aborts before any line is
                    // edited or sent, with the text used as the error message.
                    if (!string.IsNullOrEmpty(randomgeneratorfailure))
                    {
                        BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("SubsidyLockRandomGenerator returned error {0}", randomgeneratorfailure), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.SubsidyLockRandomGeneratorFailed;
                        parametricdata.ErrorMessage = randomgeneratorfailure;
                        return ret;
                    }

                    // substitute the placeholders for the generated value before submitting it to the device for programming
                    string xmlnodevaluetocompute = string.Empty;
                    long xmlnodevaluetocomputesaltvalue = 0;
                    // The lines are processed in file order. A SALT line must come before HCK
                    // lines, because the HCK value is computed only once a nonzero number has been
                    // read from a SALT line. HCK lines seen earlier get an empty replacement.
                    foreach (string line in motcomlocksconversioncommands)
                    {
                        string commandoreditedvalue = string.Empty;
                        if (line.IndexOf("<SALT>") >= 0)
                        {
                            // The placeholder receives the lowercase hex text of the salt, while
                            // the derivation below uses the raw salt bytes.
                            commandoreditedvalue = line.Replace("<SALT>", salt);
                            string[] xmlnodevaluedecompose = line.Split(',');
                            // The number is taken from the unedited line: its last comma-separated
                            // field with double quotes trimmed. For example, a last field of
                            // "\"1000\"" gives 1000, which becomes the final Pbkdf2HMAC argument.
                            // A non-numeric field throws and lands in the catch as
                            // GenericException.
                            xmlnodevaluetocomputesaltvalue = Convert.ToInt64(xmlnodevaluedecompose[xmlnodevaluedecompose.Length - 1].Trim(new char[] { '"' }));
                        }
                        else if (line.IndexOf("<HCK>") >= 0)
                        {
                            // Computed at most once per run and reused for every later HCK line,
                            // so all of them carry the same lowercase value.
                            if (string.IsNullOrEmpty(xmlnodevaluetocompute) && xmlnodevaluetocomputesaltvalue != 0)
                            {
                                xmlnodevaluetocompute = keyderivation.Pbkdf2HMAC("SHA256",
                                                                                      passcode,
                                                                                      salts,
                                                                                      xmlnodevaluetocomputesaltvalue).ToLower();
                            }
                            commandoreditedvalue = line.Replace("<HCK>", xmlnodevaluetocompute);
                        }
                        else
                        {
                            commandoreditedvalue = line;
                        }
                        // Every line, edited or not, is hex-encoded before sending. For example,
                        // "AT" becomes "4154" ('A'=65=0x41, 'T'=84=0x54).
                        atcommandlist.Add(StrToHex(commandoreditedvalue));
                    }

                    // Commands are sent one at a time through the base class using the AtCommand
                    // property. The first failing command returns its status, and the passcode is
                    // then not uploaded.
                    foreach (string cmd in atcommandlist)
                    {
                        this.AtCommand = string.Empty;
                        this.AtCommand = "07" + cmd;
                        ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                        if (ret != (int)CfcNexTestErrorCodes.Success)
                        {
                            return ret;
                        }
                    }

                    // The passcode is recorded only after all commands have been accepted. A
                    // failed upload returns its status and leaves the reading at UnitIsNotLocked.
                    ret = UpLoadThePassCode(passcode, ref parametricdata);
                    if (ret != (int)CfcNexTestErrorCodes.Success)
                    {
                        return ret;
                    }

                    parametricdata.ResultReading = (float)PreConditionEnum.UnitIsLocked; 
                }
                else
                {
                    //file not in at this time (not mandatory, only used for original subsidy)
                    CfcTestUtilities.AddComponentVersion(this.CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML", "not defined"); 
                    // Reached only when the name attribute is absent or empty and the file is not
                    // mandatory. The test still returns Success, with a FileMissing reading.
                    parametricdata.ResultReading = (float)PreConditionEnum.FileMissing;
                }
            }
            catch (Exception exception)
            {
                BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strmessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, mymethod, strmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                // The original status is replaced, so any exception, including one during XML
                // loading or file reading, reports GenericException. The exception message becomes
                // the error message.
                ret = (int)CfcNexTestErrorCodes.GenericException;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, mymethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }


        public string StrToHex(string input)
        {
            // Each char is written with "{0:X}", which does not pad. Values 0x10 to 0xFF give two
            // digits, lower values give one, and higher values give more. The output length is
            // therefore two per char only for chars in the 0x10 to 0xFF range.
            StringBuilder sb = new StringBuilder();
            char[] charValues = input.ToCharArray();
            foreach (char c in charValues)
            {
                int value = Convert.ToInt32(c);
                sb.Append(String.Format("{0:X}", value));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each byte is written with "X2", always two uppercase digits, so the result is twice the
        /// array length. A null array returns an empty string.
        /// </summary>
        public string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }

            return returnStr;
        }

    }
}
