/*
 * Checks that a file on the phone has the SHA1 listed in a flash XML file. Execute finds the flash
 * XML from order info, copies it to a local path and falls back to flashfile.xml in the same
 * folder if needed. It then reads the name and SHA1 attributes of the first regulatory_config
 * element. RetrieveFileHashValue asks the phone for the hash of elabelLocation with two 0x8A
 * commands. Execute compares the two hashes without regard to case. Each failure returns its own
 * error code and sets parametricdata.ErrorMessage.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using CfcNexTest.DataAccess;

using Conversion = Pritatro.DraleBex.Conversions.Conversion;

using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verify that the file SHA1 on the given path matches that provided in the flashfile XML.
    /// 
    /// preqrequisite is that FSAC version 15 or greater is on the phone
    /// 
    /// return:0) TestPassed:-7739664) fsac approach failed,-7739381)SHA1 mismatch,-7739380)cannot find name attribute in flashfile,-7739841)missing flash file,-7739999)generic excpt
    /// </summary>
    [Test(Code = "VPELS1", Name = "VERIFY_PHONE_ELABEL_SHA1", Group = "CONTENT", CqaGroup = "Phone Content", Description = "verifies the SHA1 of the phone elabel file from the flash xml file")]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    public class VerifyPhoneElabelSHA1 : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// TestPassed takes the implicit value 0, and TestSkipped is pinned to 3.
            /// </summary>
            TestPassed,
            TestSkipped = 3
        }

        /// <summary>
        /// Reflection runs during field initialisation, so every log entry is grouped under the
        /// declaring type's name, VerifyPhoneElabelSHA1.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
        
        /// <summary>
        /// File location on phone to write file to
        /// </summary>
        [TestParameter(DefaultValue = "/persist/factory/regulatory/regulatory_info.png", Description = "File location on phone to write file to")]
        public string elabelLocation { get; set; }

        /// <summary>
        /// Set at the start of Execute so the progress callback below can tag its messages with the
        /// port under test.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Passed to CopyFileHelper.CopyFileFrom as its message callback. It forwards text to
        /// UpdateTestProgress only when a handler is attached, so a missing handler does not throw.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
                UpdateTestProgress(PortNumber, message);
        }

        /// <summary>
        /// Returns 0 and sets hashvalue to the 40-hex-digit hash only if both phone requests
        /// succeed and the response names exactly fullphonefile. Every other failure returns
        /// RegulatoryFileNameRequestFailed, or Exception for non-command exceptions, and leaves
        /// hashvalue empty.
        /// </summary>
        private int RetrieveFileHashValue(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, string fullphonefile, out string hashvalue)
        {
            hashvalue = string.Empty;
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, false);
            int errorCode = 0;
            // Both requests run on this one instance, so each GetTestCommandDataStringHex call
            // reads the response of the most recent Execute.
            testcommandclass testcommand = new testcommandclass();
            string data = string.Empty;
            try
            {
                // The request is a 0x00 byte, then the path as ASCII hex, then a 0x00 terminator.
                // For example, "/a" becomes "00" + "2F61" + "00" = "002F6100".
                data = "00" + Conversion.AsciiStringToHexString(fullphonefile) + "00";
                testcommand.Build("008A", data);
                errorCode = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (errorCode != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("Search request for file, {0}, failed with return code {1}", fullphonefile, errorCode), TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.RegulatoryFileNameRequestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                // The first 8 hex digits are a 4-byte big-endian file count. A response shorter
                // than 8 digits makes Substring throw, which reaches the generic catch and returns
                // Exception rather than RegulatoryFileNameRequestFailed.
                int countFiles = int.Parse(testcommand.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                // Only exactly one match is accepted. Zero means the file is missing, and more
                // than one would make the hash entry ambiguous.
                if (countFiles != 1)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("did not find the correct number of files: {0}", countFiles), TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.RegulatoryFileNameRequestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                // The second request reads the hash entry for the file matched by the first
                // request. It must therefore come after the count check.
                testcommand.Build("008A", "0100000001");
                errorCode = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (errorCode != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("request of hash values failed with return code {0}", errorCode), TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.RegulatoryFileNameRequestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                int numfilterfiles = int.Parse(testcommand.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);

                // The response holds an 8-hex-digit count, then 40 hex digits (20 bytes, the
                // length of a SHA-1 digest), then the file name in ASCII hex starting at offset
                // 48.
                hashvalue = testcommand.GetTestCommandDataStringHex().Substring(8, 40);
                var elabel = Conversion.HexStringToAsciiString(testcommand.GetTestCommandDataStringHex().Substring(48));
                // Trailing NUL padding is trimmed from the returned name before the comparison.
                // The name must equal the requested path, ignoring case, so a hash for a different
                // file is never accepted.
                if (numfilterfiles != 1 || !elabel.Trim('\0').Equals(fullphonefile, StringComparison.OrdinalIgnoreCase))
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("request contained incorrect count or file: {0}, {1}", numfilterfiles, elabel), TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.RegulatoryFileNameRequestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                Logger.LogMessage(LogGroup, methodname, string.Format("for filename: {0}, hash value received is: {1}", elabel.Trim('\0'), hashvalue), TraceEventType.Error, false);
                return errorCode;
            }
            catch (TestCommandException tcexception)
            {
                // Command-level exceptions are mapped to the same code as protocol failures, so
                // Execute sees a single failure code for the whole FSAC exchange.
                parametricdata.ErrorMessage = tcexception.Message;
                errorCode = (int)CfcNexTestErrorCodes.RegulatoryFileNameRequestFailed;

                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcexception.ErrorCode, tcexception.Message, tcexception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, false);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, false);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, false);
                parametricdata.ErrorMessage = exception.Message;
                errorCode = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, false);
            }
            return errorCode;
        }

        private static Dictionary<string, string> computedsha1hash = new Dictionary<string, string>();
        private static readonly object _genericlock = new object();

        /// <summary>
        /// Order matters here: the flash XML must be found and parsed before the phone is asked for
        /// a hash. Any exception not handled in the helper lands in the catch below and returns
        /// Exception.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, false);
            PortNumber = portNumber;
            int errorCode = 0;
            string expectedFlashFile = string.Empty;
            string elabelfilename = string.Empty;
            try
            {
                //verify xml contains flash file name, fail if it doesn't, don't mutate value
                string xmlFlashFilePath = string.Empty;
                string flashFileName = string.Empty;
                // FLASHFILE_NAME is required. If it is absent, GetOrderInfoData returns a non-PASS
                // code, which ends the test before any file access.
                errorCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "FLASHFILE_NAME", false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata, out flashFileName);
                if (errorCode != (int)CfcNexTestErrorCodes.PASS)
                    return errorCode;
                //verify xml contains flash file path, not-fail if it doesn't because the flash file may reside in the current directory
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out xmlFlashFilePath);
                //build from the name and path if available
                expectedFlashFile = flashFileName;
                // FLASHFILE_PATH is optional. Without it, the bare name is passed to
                // CopyFileHelper, for example "flash.xml". With it, the two are joined by a
                // backslash, for example "\\srv\builds" + "\" + "flash.xml".
                if (!string.IsNullOrEmpty(xmlFlashFilePath))
                {
                    expectedFlashFile = xmlFlashFilePath + @"\" + flashFileName;
                }

                //verify flashfile.xml exists locally or on the path provided by the CDG XML tags "FlashFilePath" and "FlashFileName"
                string localfilelocation = string.Empty;
                string translatedpath = string.Empty;

                // The fallback below runs when the copy fails or the copied file cannot be found
                // locally.
                if (!CopyFileHelper.CopyFileFrom(expectedFlashFile, Logger, DisplyMessageFromCopyFileHelper, out localfilelocation, out translatedpath) || !File.Exists(localfilelocation))
                {
                    string message = string.Format("XML file {0} does not exist, checking default filename {1}", localfilelocation, "flashfile.xml");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    // The length arithmetic reduces to Substring(0, LastIndexOf("\")), which keeps
                    // the folder of the attempted file. For example, "C:\tmp\build.xml" has its
                    // last backslash at index 6, giving "C:\tmp\flashfile.xml". A path with no
                    // backslash makes Substring throw, and Execute then returns Exception.
                    localfilelocation = localfilelocation.Substring(0, (localfilelocation.Length - (localfilelocation.Length - localfilelocation.LastIndexOf(@"\")))) + @"\" + "flashfile.xml";
                    if (!File.Exists(localfilelocation))
                    {
                        errorCode = (int)CfcNexTestErrorCodes.FlashFileNameNotExistErrorCode;
                        message = string.Format("Flash file {0} does not exist", localfilelocation);
                        Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return errorCode;
                    }
                }

                localfilelocation.Substring(0, localfilelocation.LastIndexOf(@"\"));

                // open flash XML file
                XDocument doc = XDocument.Load(localfilelocation);
                // get the SHA 1 of the phone file located at the provided path
                string elabelSHA1 = string.Empty;
                elabelfilename = string.Empty;
                // Only the first regulatory_config element in document order is used, because of
                // the break below. Later elements with that name are ignored.
                foreach (XElement element in doc.Descendants("regulatory_config"))
                {
                    if (element.Name.ToString().Equals("regulatory_config", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The null-conditional operator turns a missing attribute into null, and
                        // the check below treats null the same as an empty value.
                        elabelfilename = element.Attribute("name")?.Value;
                        elabelSHA1 = element.Attribute("SHA1")?.Value;
                        break;
                    }
                }
                // Both attributes must be present and non-empty. The name is only checked for
                // presence here, and the phone query uses elabelLocation.
                if (String.IsNullOrEmpty(elabelfilename) || String.IsNullOrEmpty(elabelSHA1))
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("cannot find \"regulatory_label\" xml item in flashfile XML"), TraceEventType.Error, AddTimeToLogMessage);
                    errorCode = (int)CfcNexTestErrorCodes.RegulatoryNameSHA1NotFound;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                // request the phone file hash value via the FSAC routine
                string phonefilehashvalue = String.Empty;
                // A non-PASS result from the helper is returned unchanged, so the error code and
                // ErrorMessage set in the helper reach the caller.
                errorCode = RetrieveFileHashValue(testname, portNumber, testcommandsharp, ref parametricdata, elabelLocation, out phonefilehashvalue);
                if (errorCode != (int)CfcNexTestErrorCodes.PASS) 
                    return errorCode;

                // compare and assess status
                if (!phonefilehashvalue.Equals(elabelSHA1, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The comparison ignores case, so "AB12…" from the phone matches "ab12…" from
                    // the XML. Both values are lowercased only for the log message.
                    Logger.LogMessage(LogGroup, methodname, string.Format("read phone file SHA1 {0} does not match expected SHA1 {1}", phonefilehashvalue.ToLower(), elabelSHA1.ToLower()), TraceEventType.Error, AddTimeToLogMessage);
                    errorCode = (int)CfcNexTestErrorCodes.ElabelSHA1Mismatch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }
                return errorCode;
            }
            catch (Exception exception)
            {
                // Parsing errors from XDocument.Load and exceptions from CopyFileHelper or
                // Substring all end here with the generic Exception code.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, false);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, false);
                parametricdata.ErrorMessage = exception.Message;
                errorCode = (int)CfcNexTestErrorCodes.Exception;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, false);
            }
            return errorCode;
        }
    }
}
