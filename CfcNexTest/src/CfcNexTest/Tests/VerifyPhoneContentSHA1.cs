/*
 * Checks files already on the phone against a manifest XML named in the download set's
 * PHONE_CONTENT row. Execute reads the row's COMMENT, FILE_PATH, FILE_NAME and VERSION columns and
 * skips the test when COMMENT is "no". Otherwise it copies the manifest locally and requires the
 * manifest's PART_NUMBER to match VERSION. It then walks the children of FILES in order, asking
 * the phone for each PATH's SHA1 through RetrieveFileHashValue and comparing it with HASH. The
 * walk stops at the first failure.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test metadata: the DownloadSet attribute ties this test to the PHONE_CONTENT category whose
    /// columns Execute reads, with its own error code when that category is missing.
    /// </summary>
    [Test(Code = "VFPCTS",
    Name = "VERIFY_PHONE_CONTENT_SHA1",
    Group = "CONTENT",
    CqaGroup = "Preload Content",
    Description = "verifies content on the device against a xml file containing paths and SHA1 hashes for the files")]

    [DownloadSet(CategoryName = "PHONE_CONTENT", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnPHONE_CONTENT)]

    public class VerifyPhoneContentSHA1 : BaseTest
    {
        /// <summary>
        /// Reflection gives this class's own name, which every log message from this test uses as
        /// its group.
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
        /// Holds the port of the current Execute call for the copy-progress callback.
        /// </summary>
        private int PortNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Precondition values; on a skip Execute sets ResultReading to TEST_SKIPPED, not to a
        /// member of this enum.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Passed to CopyFileHelper.CopyFileFrom as its message callback; forwards text to
        /// UpdateTestProgress with PortNumber and skips the call when no handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (null != UpdateTestProgress)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }

        ///<summary>
        /// Searches the phone for the content file and reads back its SHA1 hash value.
        /// </summary>
        private int RetrieveFileHashValue(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, string fullphonefile, out string hashvalue)
        {
            // Empty until the second reply is parsed, so callers must check the return code before
            // using it.
            hashvalue = string.Empty;
            string logMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", System.Diagnostics.TraceEventType.Information, false);

            int errorCode = 0;
            // A new command object is made for each call, and both requests reuse it; each Build
            // replaces the previous request.
            testcommandsharp.testcommandclass tstCmd = new testcommandsharp.testcommandclass();
            string dataString = string.Empty;
            string storedHashString = string.Empty;
            try
            {
                //build data
                dataString = "00" + Conversion.AsciiStringToHexString(fullphonefile) + "00";
                // The search payload wraps the path's hex form between a leading 00 byte and a
                // trailing 00 terminator.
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
                // The reply opens with a 4-byte count written as 8 hex digits; any value but 1,
                // including 0 for no match, fails the lookup.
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
                // A second 008A request with a fixed payload returns the hash record for the file
                // just found.
                errorCode = tstCmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (errorCode != 0)
                {
                    Logger.LogMessage(LogGroup, logMethodName, string.Format("request of hash values failed with return code {0}", errorCode), System.Diagnostics.TraceEventType.Error, false);
                    errorCode = (int)CfcNexTestErrorCodes.CommandTimedOut;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorCode);
                    return errorCode;
                }

                // Record layout: hex digits 0 to 7 hold the count, 8 to 47 the 40-digit SHA1, and
                // 48 onward the file name in hex, possibly NUL-padded.
                count = int.Parse(tstCmd.GetTestCommandDataStringHex().Substring(0, 8), System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
                hashvalue = tstCmd.GetTestCommandDataStringHex().Substring(8, 40);
                string filename = Conversion.HexStringToAsciiString(tstCmd.GetTestCommandDataStringHex().Substring(48));
                // After NULs are trimmed, the returned name must equal the requested path ignoring
                // case, so a record for another file is rejected.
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
                // Command exceptions map to CommandTimedOut, the same code as a failed or
                // mismatched reply, but keep the exception message.
                parametricdata.ErrorMessage = tEx.Message;
                errorCode = (int)CfcNexTestErrorCodes.CommandTimedOut;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tEx.ErrorCode, tEx.Message, tEx.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, false);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, false);
                parametricdata.ErrorMessage = ex.Message;
                // Other exceptions, for example a reply shorter than 48 hex digits, end as
                // GeneralUnknownException.
                errorCode = (int)CfcNexTestErrorCodes.GeneralUnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logMethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
            }
            // Holds 0 when the hash was read and the name matched.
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

            // Must be set before CopyFileFrom runs, since its progress callback reads it.
            PortNumber = portNumber;

            int errorCode = 0;

            string comment = string.Empty;
            string version = string.Empty;
            string baspath = string.Empty;
            string basfile = string.Empty;

            try
            {
                // Each GetDownloadSetData call reads one column of the PHONE_CONTENT row and
                // returns early with its own error code when the category or column is missing.
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "PHONE_CONTENT", "COMMENT", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnPHONE_CONTENT, ref parametricdata, out comment);
                if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                {
                    return (errorCode);
                }
                // A COMMENT of "no", in any case, skips the whole check: ResultReading marks the
                // skip while errorCode still holds the passing code from the lookup above.
                if (!string.IsNullOrEmpty(comment) && comment.ToLowerInvariant().Equals("no"))
                {
                    parametricdata.ResultReading = TEST_SKIPPED;
                    return (errorCode);
                }

                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "PHONE_CONTENT", "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnPHONE_CONTENT, ref parametricdata, out baspath);
                if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                {
                    return (errorCode);
                }
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "PHONE_CONTENT", "FILE_NAME", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnPHONE_CONTENT, ref parametricdata, out basfile);
                if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                {
                    return (errorCode);
                }

                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "PHONE_CONTENT", "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnPHONE_CONTENT, ref parametricdata, out version);
                if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                {
                    return (errorCode);
                }

                // determine whole file path
                string tempfullfilename = basfile;
                // FILE_PATH may be empty, in which case FILE_NAME is used alone; otherwise the two
                // are joined with a backslash.
                if (!string.IsNullOrEmpty(baspath))
                {
                    tempfullfilename = baspath + @"\" + basfile;
                }
                string fullorglocalfile = string.Empty;
                string tempDirPath = string.Empty;

                // A failed copy and a missing local copy both end with PreloadContentIsMissing
                // before any phone command is sent.
                if (!CopyFileHelper.CopyFileFrom(tempfullfilename, Logger, DisplyMessageFromCopyFileHelper, out fullorglocalfile, out tempDirPath) || !System.IO.File.Exists(fullorglocalfile))
                {
                    errorCode = (int)CfcNexTestErrorCodes.PreloadContentIsMissing;
                    string msg = string.Format("Preload Content file {0} does not exist", fullorglocalfile);
                    Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    return (errorCode);
                }

                XmlNode root = null;
                XmlNode currentfile = null;
                // XmlDocument.Load throws on malformed XML, and the outer catch turns that into
                // GeneralUnknownException.
                XmlDocument doc = new XmlDocument();
                doc.Load(fullorglocalfile);
                root = doc.DocumentElement;
                //confirm file is same version as the product version
                if (null != root && root.HasChildNodes)
                {
                    // The root needs a PART_NUMBER child with a VALUE attribute; if either is
                    // absent, the dereference throws and the general catch reports it.
                    string tempver = root.SelectSingleNode("PART_NUMBER").Attributes.GetNamedItem("VALUE").Value;
                    // Compared after uppercasing, so "ab12" in the manifest matches "AB12" in the
                    // order.
                    if (!tempver.ToUpperInvariant().Equals(version.ToUpperInvariant()))
                    {
                        errorCode = (int)CfcNexTestErrorCodes.PreloadContentIsWrongVersion;
                        string msg = string.Format("File version {0} does not match order version {1}", tempver, version);
                        Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        return (errorCode);
                    }
                    // Only the first child of FILES is taken here, and the loop walks its
                    // siblings. A missing root or a root without children leaves currentfile null,
                    // while a missing FILES node throws.
                    currentfile = root.SelectSingleNode("FILES").FirstChild;
                }

                string tempPath = string.Empty;
                string tempHash = string.Empty;
                string tempHashValue = string.Empty;
                //foreach file to be checked, get hash on phone and compare
                do
                {
                    // Because the loop is do-while, its body runs once even when currentfile is
                    // null, so an empty manifest or FILES list fails with
                    // PreloadContentXmlIsMalformed instead of passing.
                    if (null != currentfile)
                    {
                        tempPath = currentfile.Attributes.GetNamedItem("PATH").Value;
                        tempHash = currentfile.Attributes.GetNamedItem("HASH").Value;
                        // send command to get hash value of phone item
                        errorCode = RetrieveFileHashValue(testname, portNumber, testcommandsharp, ref parametricdata, tempPath, out tempHashValue);
                        // The first file whose hash cannot be read stops the test with that call's
                        // error code, and later files are not checked.
                        if (errorCode != (int)CfcNexTestErrorCodes.Passed)
                        {
                            return (errorCode);
                        }
                        else
                        {
                            // Both hashes are uppercased, so a lowercase HASH attribute still
                            // matches the phone's hex digits.
                            if (!(tempHashValue.ToUpper()).Equals(tempHash.ToUpper()))
                            {
                                errorCode = (int)CfcNexTestErrorCodes.PreloadContentHashMismatch;
                                string msg = string.Format("Phone hash value {0} does not match xml value {1} for file {2}", tempHashValue, tempHash, tempPath);
                                Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                                parametricdata.ErrorMessage = msg;
                                return (errorCode);
                            }
                        }
                    }
                    else
                    {
                        errorCode = (int)CfcNexTestErrorCodes.PreloadContentXmlIsMalformed;
                        string msg = string.Format("XML is malformed");
                        Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = msg;
                        return (errorCode);
                    }
                    // Each sibling visited must also carry PATH and HASH attributes; without them
                    // GetNamedItem yields null, the .Value access throws and the general catch
                    // reports it.
                    currentfile = currentfile.NextSibling;
                }
                while (null != currentfile);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, logMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logMethodName, msg, System.Diagnostics.TraceEventType.Error, false);
                parametricdata.ErrorMessage = ex.Message;
                // Unexpected failures, such as unreadable XML or a missing PART_NUMBER or FILES
                // node, become GeneralUnknownException with the exception text as ErrorMessage.
                errorCode = (int)CfcNexTestErrorCodes.GeneralUnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logMethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
            }
            // On success this holds the code from the last RetrieveFileHashValue call, reached
            // only after every listed file matched.
            return (errorCode);
        }
    }
}
