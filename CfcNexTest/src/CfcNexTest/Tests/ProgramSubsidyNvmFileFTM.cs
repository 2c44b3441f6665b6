/*
 * Programs subsidy lock commands into a device from a file named inside a flashing XML package.
 * Execute finds the XML through order info and copies it locally with CopyFileHelper, falling back
 * to flashfile.xml in the same folder. It then reads the name and MD5 attributes of
 * /flashing/header/subsidy_lock_config. When an MD5 is given, ComputeMd5Hash must match it before
 * any command is sent; that method caches digests by file text in a static dictionary shared
 * across instances under one lock. Each nonblank line of the subsidy file then goes to one reused
 * SendRawFTMCommand, and the first failure ends the run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "PSUNVM", Name = "PROGRAM_SUBSIDY_NVM_FILE", Group = "MODEM", CqaGroup = "Power Up",
        Description = "sends a series of subsidy lock commands from a file")]
    public class ProgramSubsidyNvmFileFTM : BaseTest
    {
        /// <summary>
        /// This runs in the field initializer, so the current method is the constructor and
        /// DeclaringType.Name gives the class name, which is the log group for every message.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        [TestParameter(DefaultValue = "true", Description = "is subsidy file mandatory in xml package")]
        public bool IsSubsdiyNVMFileMandatory { get; set; }

        /// <summary>
        /// These values feed parametricdata.ResultReading. TestPassed is 0 and TestSkipped is 3.
        /// FileMissing and FilePresent follow on as 4 and 5, and Execute reports one of them
        /// depending on whether the XML names a subsidy file.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = TestPassed + 3,
            FileMissing,
            FilePresent
        }

        /// <summary>
        /// Maps file text to its uppercase hex MD5, so the same contents are hashed once per
        /// process. It is shared by every instance and guarded by _genericlock.
        /// </summary>
        private static Dictionary<string, string> computedmd5hash = new Dictionary<string, string>();
        private static readonly Object _genericlock = new Object();

        private int PortNumber { get; set; }

        /// <summary>
        /// copy file to ui delegate
        /// </summary>
        /// <param name="message"></param>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // Forwards copy progress to the UI tagged with PortNumber; the null-conditional call
            // does nothing when no listener is attached.
            UpdateTestProgress?.Invoke(PortNumber, message);
        }

        /// <summary>
        /// Returns a 32-character uppercase hex MD5 of the text encoded with Encoding.Default,
        /// reusing the cached value when the same text was seen before.
        /// </summary>
        public static string ComputeMd5Hash(string contents)
        {
            // The check and the read here are locked, like the add below.
            lock (_genericlock)
            {
                if (computedmd5hash.ContainsKey(contents))
                    return computedmd5hash[contents];
            }

            // Hashing runs outside the lock, so two threads given the same text may both compute
            // it; the recheck under the lock keeps the second one from adding a duplicate key.
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.Default.GetBytes(contents);
            // BitConverter writes bytes as hyphen-separated pairs, e.g. 0A and FF become 0A-FF,
            // and removing the hyphens gives 0AFF.
            var computedmd5hashstring = BitConverter.ToString(md5.ComputeHash(inputBytes)).Replace("-", "");

            // A failure while caching is ignored, so the computed digest is still returned.
            try
            {
                lock (_genericlock)
                {
                    if (!computedmd5hash.ContainsKey(contents))
                    {
                        computedmd5hash.Add(contents, computedmd5hashstring);
                    }
                }
            }
            catch (Exception)
            {
            }

            return computedmd5hashstring;
        }

        /// <summary>
        /// Returns SUCCESS or a CfcNexTestErrorCodes value. It sets parametricdata.ErrorMessage on
        /// the failures it reports itself, and sets ResultReading to FilePresent or FileMissing
        /// once the XML is read; any exception becomes UNKNOWN_EXCEPTION.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = SUCCESS;
            string flashFileName = "FLASHFILE_NAME";
            string flashFilenameFromOrderInfo = string.Empty;
            string flashFilenameFromOrderInfoNoPath = string.Empty;
            SendRawFTMCommand sendRawFTMCommand = new SendRawFTMCommand();
            try
            {
                //get the fastboot file location
                status = (int) CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, flashFileName, false,
                    CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing, ref parametricdata,
                    out flashFilenameFromOrderInfoNoPath);
                // Any non-success status from the order info lookup is returned unchanged, before
                // anything is copied.
                if (status != SUCCESS)
                {
                    return status;
                }

                //check for flashpath
                string flashpath = string.Empty;
                // FLASHFILE_PATH is optional: TryGetValue leaves flashpath null when the key is
                // absent, and IsNullOrEmpty treats that like an empty value.
                CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH",
                    out flashpath);
                flashFilenameFromOrderInfo = flashFilenameFromOrderInfoNoPath;
                if (!string.IsNullOrEmpty(flashpath))
                {
                    // Joins folder and name with a backslash, e.g. dir and flash.xml give
                    // dir\flash.xml; without a path the bare name is passed to the copy.
                    flashFilenameFromOrderInfo = flashpath + "\\" + flashFilenameFromOrderInfoNoPath;
                }

                //copy files
                string copiedFilePath = string.Empty;
                string copiedFileInfo = string.Empty;

                // The fallback runs both when the copy reports failure and when it reports success
                // but the copied file is not on disk.
                if (!CopyFileHelper.CopyFileFrom(flashFilenameFromOrderInfo, Logger, DisplyMessageFromCopyFileHelper,
                    out copiedFilePath, out copiedFileInfo) || !File.Exists(copiedFilePath))
                {
                    //subsidy file not present in package - could just be file name instead of file path
                    //try default name
                    var message = $"XML file {copiedFilePath} does not exist, checking default filename {"flashfile.xml"}";
                    Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);

                    // Length - Length + LastIndexOf reduces to LastIndexOf, so this keeps
                    // everything before the last backslash (the folder), and flashfile.xml is
                    // tried there.
                    copiedFilePath =
                        copiedFilePath.Substring(0, copiedFilePath.Length - copiedFilePath.Length + copiedFilePath.LastIndexOf("\\"));
                    copiedFilePath += "\\flashfile.xml";
                    if (!File.Exists(copiedFilePath))
                    {
                        status = (int) CfcNexTestErrorCodes.INPUT_FLASH_FILE_MISSING;
                        message = $"Flash file {copiedFilePath} does not exist";
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = message;
                        return status;
                    }
                }

                // This is the folder of the XML actually loaded; the subsidy file named in the XML
                // is resolved relative to it, both for hashing and for reading commands.
                var xmlroot = copiedFilePath.Substring(0, copiedFilePath.Length - copiedFilePath.Length + copiedFilePath.LastIndexOf("\\"));
                var xmldocument = XDocument.Load(copiedFilePath);

                // For an attribute path XPathEvaluate returns a sequence of XAttribute. The
                // sequence is empty when the element or attribute is absent, so FirstOrDefault
                // below gives null.
                IEnumerable nsubsidylocknvmfilename =
                    (IEnumerable) xmldocument.XPathEvaluate("/flashing/header/subsidy_lock_config/@name");

                IEnumerable nsubsidylocknvmfilemd5 =
                    (IEnumerable) xmldocument.XPathEvaluate("/flashing/header/subsidy_lock_config/@MD5");

                var sudsidylocknvmfilename =
                    nsubsidylocknvmfilename.Cast<XAttribute>().FirstOrDefault();
                // A missing or empty name fails only when IsSubsdiyNVMFileMandatory is true.
                // Otherwise execution falls through, and the missing name is handled as
                // FileMissing further down.
                if (sudsidylocknvmfilename == null || string.IsNullOrEmpty(sudsidylocknvmfilename.Value))
                {
                    if (IsSubsdiyNVMFileMandatory)
                    {
                        Logger.LogMessage(LogGroup, methodName,
                            $"Fastboot file {copiedFilePath} is missing attribute version at path /flashing/header/subsidylocknvmfile/@name",
                            TraceEventType.Error, AddTimeToLogMessage);
                        status = (int) CfcNexTestErrorCodes
                            .FASTBOOT_XML_FILE_IS_MISSING_KEY_OR_VERSION;
                        parametricdata.ErrorMessage =
                            CfcNexTestErrorCodes.FASTBOOT_XML_FILE_IS_MISSING_KEY_OR_VERSION.ToString();
                        return status;
                    }
                }


                var sudsidylocknvmmd5 =
                    nsubsidylocknvmfilemd5.Cast<XAttribute>().FirstOrDefault();
                // The MD5 attribute is checked the same way and with the same error code, so a
                // mandatory package needs both attributes.
                if (sudsidylocknvmmd5 == null || string.IsNullOrEmpty(sudsidylocknvmmd5.Value))
                {
                    if (IsSubsdiyNVMFileMandatory)
                    {
                        Logger.LogMessage(LogGroup, methodName,
                            $"Fastboot file {copiedFilePath} is missing attribute version at path /flashing/header/subsidylocknvmfile/@MD5",
                            TraceEventType.Error, AddTimeToLogMessage);
                        status = (int) CfcNexTestErrorCodes
                            .FASTBOOT_XML_FILE_IS_MISSING_KEY_OR_VERSION;
                        parametricdata.ErrorMessage =
                            CfcNexTestErrorCodes.FASTBOOT_XML_FILE_IS_MISSING_KEY_OR_VERSION.ToString();
                        return status;
                    }
                }

                // The integrity check runs only when an MD5 is given. ComputeMd5Hash returns
                // uppercase hex, so both sides are lowercased before comparing, e.g. 0AFF matches
                // 0aff.
                if (sudsidylocknvmmd5 != null && !string.IsNullOrEmpty(sudsidylocknvmmd5.Value))
                {
                    var subsidylockmd5 =
                        ComputeMd5Hash(File.ReadAllText(xmlroot + "\\" + sudsidylocknvmfilename.Value));

                    if (!subsidylockmd5.ToLower().Equals(sudsidylocknvmmd5.Value.ToLower()))
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format(
                            "Fastboot MD5 {0} does not match calculated MD5 {1}",
                            sudsidylocknvmmd5.Value.ToLower(), subsidylockmd5.ToLower()), TraceEventType.Error,
                            AddTimeToLogMessage);
                        // A mismatch stops the test before any command reaches the device.
                        status = (int) CfcNexTestErrorCodes.FASTBOOT_MD5_MISMATCH_WITH_CALCULATED_MD5;
                        parametricdata.ErrorMessage = CfcNexTestErrorCodes.FASTBOOT_MD5_MISMATCH_WITH_CALCULATED_MD5.ToString();
                        return status;
                    }
                }

                // subsidy_lock_config may or may not be available in the xml file
                if (sudsidylocknvmfilename != null && !string.IsNullOrEmpty(sudsidylocknvmfilename.Value))
                {
                    // Records which subsidy file the XML named, as the SUBSIDY_NVM_FROM_XML
                    // component version.
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML",
                        sudsidylocknvmfilename.Value);
                    string subsidyfilepath = xmlroot + "\\" + sudsidylocknvmfilename.Value;
                    var commandsInFile = File.ReadAllLines(subsidyfilepath);
                    // ReadAllLines on a zero-byte file gives an empty array, which fails as
                    // SUBSIDY_NVM_FILE_EMPTY. A file of only blank lines passes this check and
                    // sends nothing.
                    if (commandsInFile == null || commandsInFile.Count() == 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, $"SubsidyNvm file {subsidyfilepath} is empty",
                            TraceEventType.Error,
                            AddTimeToLogMessage);
                        status = (int) CfcNexTestErrorCodes.SUBSIDY_NVM_FILE_EMPTY;
                        parametricdata.ErrorMessage = CfcNexTestErrorCodes.SUBSIDY_NVM_FILE_EMPTY.ToString();
                        return status;
                    }
                    else
                    {
                        // Set to 5 before any command runs, so the value is already in place if a
                        // later command fails.
                        parametricdata.ResultReading = (int) PreConditionEnum.FilePresent;
                        foreach (string subsidyFTMCommand in commandsInFile)
                        {
                            if (!string.IsNullOrEmpty(subsidyFTMCommand))
                            {
                                // Each line is command[,response]. "cmd,resp" sets both; "cmd"
                                // alone or "cmd," leaves the expected response empty; any text
                                // after a second comma is ignored.
                                var commandDetails = subsidyFTMCommand.Split(new[] { ',' });
                                sendRawFTMCommand.RawFTMCommand = commandDetails[0];
                                sendRawFTMCommand.RawFTMResponse = commandDetails.Length >= 2 &&
                                                                   !string.IsNullOrEmpty(commandDetails[1])
                                    ? commandDetails[1]
                                    : string.Empty;
                                // The same SendRawFTMCommand instance is reused for every line and
                                // receives this run's port, command object and parametric data by
                                // reference. Both of its properties are set afresh for each line.
                                status = sendRawFTMCommand.Execute(testname, portNumber, testcommandsharp,
                                    ref parametricdata);
                                // The first failing command ends the run, and lines before it have
                                // already been sent. Its own code is logged and then replaced by
                                // FTMCOMMANDFILE_AND_EXECUTION_FAIL.
                                if (status != SUCCESS)
                                {
                                    Logger.LogMessage(LogGroup, methodName,
                                        $"ftm command returned fail code {status}",
                                        TraceEventType.Error, AddTimeToLogMessage);
                                    status = (int) CfcNexTestErrorCodes.FTMCOMMANDFILE_AND_EXECUTION_FAIL;
                                    parametricdata.ErrorMessage = CfcNexTestErrorCodes.FTMCOMMANDFILE_AND_EXECUTION_FAIL.ToString();
                                    return status;
                                }
                            }
                        }
                    }
                }
                else
                {
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "SUBSIDY_NVM_FROM_XML",
                        "not defined");
                    // No subsidy file is named and none is mandatory: status stays SUCCESS, the
                    // component version reads "not defined" and ResultReading is 4.
                    parametricdata.ResultReading = (int) PreConditionEnum.FileMissing;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an unreadable XML, a malformed path or a missing subsidy
                // file, is logged with its stack trace and reported as UNKNOWN_EXCEPTION.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error,
                    AddTimeToLogMessage);
                var message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = (int) CfcNexTestErrorCodes.UNKNOWN_EXCEPTION;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
