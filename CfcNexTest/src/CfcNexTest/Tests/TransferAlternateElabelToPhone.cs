/*
 * Copies a regulatory e-label image named in a flash-file XML package onto the phone and confirms
 * the copy by hash. Execute finds the package XML from order info, falling back to flashfile.xml
 * beside it, and takes the first regulatory_config element's file name and SHA1. It checks the
 * local file against that SHA1 through the static, process-wide ComputeSha1Hash cache, then writes
 * the bytes to elabelLocation with FSACWriteFile. RetrieveFileHashValue then asks the phone for
 * the written file's hash with two 008A commands, and Execute compares that hash with the XML
 * value.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test metadata: both FLASHFILE_PATH and FLASHFILE_NAME are declared as order-info tags with
    /// required values and their own missing-tag error codes, while Execute only demands
    /// FLASHFILE_NAME and treats an absent path as a bare file name.
    /// </summary>
    [Test(Code = "TAELTP",
    Name = "TRANSFER_ALTERNATE_ELABEL_TO_PHONE",
    Group = "CONTENT",
    CqaGroup = "Phone Content",
    Description = "takes the elabel file from the flash xml file and transfers it into the phone and verifies the sha1 after it is transfered")]

    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]

    public class TransferAlternateElabelToPhone : BaseTest
    {
        /// <summary>
        /// Reflection gives this class's own name, so every log line this test writes is grouped
        /// under it.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return (loggroup);
            }
        }

        /// <summary>
        /// Set at the start of Execute; the copy-progress callback reads it, so it must hold the
        /// current port before CopyFileHelper runs.
        /// </summary>
        private int PortNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Values written to parametricdata.ResultReading: elabel_written after a verified write
        /// and elabel_skipped when the package's label file is empty.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            elabel_written = 4,
            elabel_skipped = 5,
        }

        /// <summary>
        /// Handed to CopyFileHelper.CopyFileFrom as its message callback; it forwards progress text
        /// to UpdateTestProgress tagged with PortNumber and does nothing when no handler is
        /// attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (null != UpdateTestProgress)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        #region Modify Property Values
        /// <summary>
        /// Get or sets the file location on the phone.
        /// </summary>
        [TestParameter(DefaultValue = @"/persist/factory/regulatory/regulatory_info.png", Description = "File location on phone to write file to")]
        public string elabelLocation { get; set; }

        #endregion
        /// <summary>
        /// Static cache from file path to uppercase hex SHA1, shared by all instances and ports for
        /// the life of the process; once a path is cached its file is not read again, so a later
        /// change to that file is not seen.
        /// </summary>
        private static Dictionary<string, string> computedsha1hash = new Dictionary<string, string>();
        /// <summary>
        /// Guards additions to computedsha1hash.
        /// </summary>
        private static readonly object _genericlock = new object();

        /// <summary>
        /// Returns a file's SHA1 as 40 uppercase hex digits without separators, using and filling
        /// the static cache.
        /// </summary>
        public static string ComputeSha1Hash(string filepath)
        {
            // Cache lookup done outside the lock; a hit skips reading and hashing the file.
            if (computedsha1hash.ContainsKey(filepath))
            {
                return (computedsha1hash[filepath]);
            }
            SHA1 sha = SHA1.Create();
            byte[] filecontents = File.ReadAllBytes(filepath);
            // BitConverter produces dash-separated uppercase pairs, so bytes 0xAB and 0x01 give
            // "AB-01", and removing the dashes leaves "AB01".
            string sha1hash = BitConverter.ToString(sha.ComputeHash(filecontents)).Replace(@"-", string.Empty);
            try
            {
                // Another caller may have stored the same path since the first check, so the key
                // is checked again inside the lock before Add, which throws on a duplicate key.
                lock (_genericlock)
                {
                    if (!computedsha1hash.ContainsKey(filepath))
                    {
                        computedsha1hash.Add(filepath, sha1hash);
                    }
                }
            }
            catch (Exception) { }
            // The computed hash is returned even if storing it in the cache failed.
            return (sha1hash);
        }

        /// <summary>
        /// Asks the phone for one file's hash in two 008A exchanges. The first sends the path and
        /// requires a count of exactly 1. The second fetches a reply laid out as an 8-hex-digit
        /// count, a 40-hex-digit SHA1 and then the NUL-padded file name. Failed commands, a wrong
        /// count or a wrong name are all reported as CommandTimedOut.
        /// </summary>
        private int RetrieveFileHashValue(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, string fullphonefile, out string hashvalue)
        {
            hashvalue = string.Empty;
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", System.Diagnostics.TraceEventType.Information, false);

            int errorCode = 0;
            // One command object carries both requests; the second Build replaces the first
            // request's data before the second Execute.
            testcommandsharp.testcommandclass tstCmd = new testcommandsharp.testcommandclass();
            string dataString = string.Empty;
            string storedHashString = string.Empty;
            try
            {
                //build data
                dataString = "00" + Conversion.AsciiStringToHexString(fullphonefile) + "00";
                // The search payload is a 00 byte, then the path's hex form from
                // Conversion.AsciiStringToHexString, then a closing 00 byte.
                tstCmd.Build(@"008A", dataString);
                errorCode = tstCmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (errorCode != 0)
                {
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("Search request for file, {0}, failed with return code {1}", fullphonefile, errorCode), System.Diagnostics.TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.CommandTimedOut;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                //we only want to find one file so 4 byte count should be 0x0000 0001
                int count = int.Parse(tstCmd.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                // The first 8 hex digits of the reply are a 4-byte count parsed as hexadecimal, so
                // "00000001" gives 1; no match and several matches both fail here. A reply shorter
                // than 8 digits makes Substring throw, which ends in the general catch.
                if (1 != count)
                {
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("did not find the correct number of files: {0}", count),
                            System.Diagnostics.TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.CommandTimedOut;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                // get hash
                tstCmd.Build(@"008A", "0100000001");
                // The second request sends a fixed payload instead of a path, and its reply
                // carries the hash record.
                errorCode = tstCmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (errorCode != 0)
                {
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("request of hash values failed with return code {0}", errorCode), System.Diagnostics.TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.CommandTimedOut;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                count = int.Parse(tstCmd.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                // Hex digits 8 to 47 hold the 20-byte SHA1, and everything from digit 48 onward is
                // the file name.
                hashvalue = tstCmd.GetTestCommandDataStringHex().Substring(8, 40);
                string filename = Conversion.HexStringToAsciiString(tstCmd.GetTestCommandDataStringHex().Substring(48));
                // The name is compared after trimming NUL padding and ignoring case, so a record
                // for another file is rejected even when the count is 1.
                if (1 != count || !filename.Trim('\0').Equals(fullphonefile, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("request contained incorrect count or file: {0}, {1}", count, filename),
                            System.Diagnostics.TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.CommandTimedOut;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                Logger.LogMessage(LogGroup, logMethodName, string.Format("for filename: {0}, hash value received is: {1}", filename.Trim('\0'), hashvalue),
                        System.Diagnostics.TraceEventType.Error, false);
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                // Command-layer exceptions also map to CommandTimedOut, but here ErrorMessage
                // carries the exception text rather than the enum name.
                parametricdata.ErrorMessage = tEx.Message;
                errorCode = (int)CfcNexTestErrorCodes.CommandTimedOut;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tEx.ErrorCode, tEx.Message, tEx.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, false);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a reply too short for the Substring calls, becomes
                // GeneralUnknownException.
                Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, false);
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (int)CfcNexTestErrorCodes.GeneralUnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logMethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
            }
            // Holds 0 after a successful read, or the code set in a catch block.
            return (errorCode);
        }

        /// <summary>
        /// Executes the test and returns 0 if the test passes or an error code.
        /// </summary>
        ///  <param name="portNumber">the portnumber associated with the phone</param>
        /// <param name="testcommandsharp">the test command</param>
        /// <param name="parametricdata">the default parametricdata - this object is updated for failures</param>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", System.Diagnostics.TraceEventType.Information, false);

            // Stored first so the progress callback used during the file copy reports against this
            // port.
            PortNumber = portNumber;

            int errorCode = 0;
            string tempContent = string.Empty;
            string basfile = string.Empty;
            string fullphonefile = string.Empty;

            //create and reload values
            FSACTransferFileToPhone transfer = new FSACTransferFileToPhone();
            transfer.UpdateFrom(this);

            try
            {
                string basPath = string.Empty;
                string flashFileName = string.Empty;

                // FLASHFILE_NAME is mandatory; a missing tag or value returns GetOrderInfoData's
                // code before any file or phone work.
                errorCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "FLASHFILE_NAME", false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out basfile);
                if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                {
                    return (errorCode);
                }

                // FLASHFILE_PATH is optional; when it is absent, basPath is null and the
                // IsNullOrEmpty check below keeps the bare file name.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out basPath);

                // determine whole file path
                flashFileName = basfile;
                // Joined with a backslash, so "pkg" and "a.xml" give "pkg\a.xml".
                if (!string.IsNullOrEmpty(basPath))
                {
                    flashFileName = basPath + @"\" + basfile;
                }
                string basFile = string.Empty;
                string workingDir = string.Empty;
                string tempDirPath = string.Empty;

                // CopyFileFrom supplies the local copy's path in basFile. If the copy fails or
                // that path does not exist, the code retries with flashfile.xml in the same
                // directory; otherwise it keeps the copied file and takes its directory.
                if (!CopyFileHelper.CopyFileFrom(flashFileName, Logger, DisplyMessageFromCopyFileHelper, out basFile, out workingDir) || !File.Exists(basFile))
                {
                    string msg = string.Format("XML file {0} does not exist, checking default filename {1}", basFile, "flashfile.xml");
                    Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    // trim off file name from path
                    tempDirPath = basFile.Substring(0, basFile.Length - (basFile.Length - basFile.LastIndexOf(@"\")));

                    // tempDirPath is basFile up to its last backslash, because Length - (Length -
                    // i) is just i; "d\x.xml" gives "d" and so "d\flashfile.xml". If basFile has
                    // no backslash, for example when it is empty, LastIndexOf gives -1, Substring
                    // throws and the outer catch returns GeneralUnknownException.
                    basFile = tempDirPath + @"\flashfile.xml";
                    if (!File.Exists(basFile))
                    {
                        errorCode = (int)CfcNexTestErrorCodes.FlashFileIsMissing;
                        msg = string.Format("Flash file {0} does not exist", basFile);
                        Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        return (errorCode);
                    }
                }
                else
                {
                    // trim off file name from path
                    tempDirPath = basFile.Substring(0, basFile.LastIndexOf(@"\"));
                }

                string tsrPath = basFile.Substring(0, basFile.LastIndexOf(@"\"));

                // The XML comes from basFile, which is either the copied package file or the
                // flashfile.xml fallback; the label file is looked up in tempDirPath beside it.
                var document = System.Xml.Linq.XDocument.Load(basFile);

                string hash = string.Empty;
                string file = string.Empty;

                // Only the first regulatory_config element at any depth is used. A missing name or
                // SHA1 attribute makes .Value throw, which lands in the outer catch.
                foreach (System.Xml.Linq.XElement tempElem in document.Descendants("regulatory_config"))
                {
                    if (tempElem.Name.ToString().Equals("regulatory_config", StringComparison.InvariantCultureIgnoreCase))
                    {
                        file = tempElem.Attribute("name").Value;
                        hash = tempElem.Attribute("SHA1").Value;
                        break;
                    }
                }

                // No such element, or an empty name or SHA1 value, leaves file or hash empty and
                // fails with ElabelXmlTagIsMissingFromFlashFile.
                if (string.IsNullOrEmpty(file) || string.IsNullOrEmpty(hash))
                {
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("cannot find \"regulatory_label\" xml item in flashfile XML"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    errorCode = (int)CfcNexTestErrorCodes.ElabelXmlTagIsMissingFromFlashFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                // check to determine if file exists
                if (File.Exists(tempDirPath + @"\" + file))
                {
                    var efi = new FileInfo(tempDirPath + @"\" + file);
                    // A zero-length label file passes with nothing written to the phone. The
                    // reading becomes elabel_skipped and ELABEL_SHA1 is recorded as "empty file";
                    // existence is checked first, so a missing file still fails.
                    if (0 == efi.Length)
                    {
                        Logger.LogMessage(LogGroup, logMethodName, string.Format("elabel file {0} is empty, no elabel override needed", file), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.Passed;
                        parametricdata.ResultReading = (int)PreConditionEnum.elabel_skipped;
                        CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "ELABEL_FILENAME", file);
                        CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "ELABEL_SHA1", "empty file");
                        return (errorCode);
                    }

                    // check to see if sha1 hash matches elabel xml value
                    string tempsha1 = ComputeSha1Hash(tempDirPath + @"\" + file);
                    // Both hashes are lowercased, so the XML SHA1 may be in either case; a
                    // mismatch stops the test before anything is written to the phone.
                    if (!tempsha1.ToLower().Equals(hash.ToLower()))
                    {
                        Logger.LogMessage(LogGroup, logMethodName, string.Format("file SHA1 {0} does not match calculated SHA1 {1}", hash.ToLower(), tempsha1.ToLower()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        errorCode = (int)CfcNexTestErrorCodes.ElabelFileHashMismatch;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                        return errorCode;
                    }
                }
                else
                {
                    // A label named in the XML but absent from the package directory fails with
                    // ElabelFileIsMissingFromFlashFile.
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("file {0} does not exist in flashfile package", tempDirPath + @"\" + file), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    errorCode = (int)CfcNexTestErrorCodes.ElabelFileIsMissingFromFlashFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                // The file name and expected SHA1 are recorded before the write, so they are
                // stored even if the write or the read-back fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "ELABEL_FILENAME", file);
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "ELABEL_SHA1", hash);

                //read all of the bytes in the file
                byte[] contents = File.ReadAllBytes(string.Format(@"{0}\{1}", tempDirPath, file));

                // FSACWriteFile gets the destination path and the file bytes as a hex string. It
                // runs with the same port, command object and parametricdata, so its failure code
                // and message are passed straight back.
                FSACWriteFile elabelwriter = new FSACWriteFile();
                //convert the byte data to a string 
                elabelwriter.filepath = elabelLocation;
                elabelwriter.filecontent = Conversion.AsciiBytesToHexString(contents, contents.Length);

                errorCode = elabelwriter.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                {
                    return (errorCode);
                }

                string returnedSHA1 = string.Empty;
                // The hash query uses elabelLocation as the path, so the phone must report back
                // exactly that name, ignoring case, or RetrieveFileHashValue rejects the record.
                errorCode = RetrieveFileHashValue(testname, portNumber, testcommandsharp, ref parametricdata, elabelLocation, out returnedSHA1);
                if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                {
                    return (errorCode);
                }

                // The phone's hash is compared with the XML value ignoring case; since the local
                // file already matched that value, a mismatch means the phone's copy differs from
                // the package file.
                if (!returnedSHA1.Equals(hash, StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("read phone file SHA1 {0} does not match expected SHA1 {1}", returnedSHA1.ToLower(), hash.ToLower()), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    errorCode = (int)CfcNexTestErrorCodes.ElabelPhoneFileHashMismatch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                // Only a label that was written and verified gets this reading.
                parametricdata.ResultReading = (int)PreConditionEnum.elabel_written;
            }
            catch (Exception ex)
            {
                // Anything unexpected, such as unreadable XML or a file read error, becomes
                // GeneralUnknownException, with the exception text as ErrorMessage.
                Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, false);
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (int)CfcNexTestErrorCodes.GeneralUnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logMethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
            }
            // On success this holds the code from RetrieveFileHashValue, and ResultReading has
            // been set to elabel_written.
            return (errorCode);
        }
    }
}
