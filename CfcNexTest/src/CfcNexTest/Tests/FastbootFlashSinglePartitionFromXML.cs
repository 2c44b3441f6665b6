/*
 * Flashes one partition named in a flash XML file. It reads the XML's location from order info
 * when MainFlashFile is true, or from the download-set row tagged DownloadSetTag otherwise, and
 * copies it locally with CopyFileHelper. If that copy is missing, flashfile.xml in the same local
 * folder is tried instead. The first flash step for Partition gives the image file, taken from the
 * XML's folder, and its MD5, and a FastBootFlashSingleFileApi is configured with them and run. Its
 * result is returned; earlier failures return their own codes and exceptions become
 * ExceptionRaised.
 */
using CfcNexTest.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "FBFSPX", Name = "FASTBOOT_FLASH_SINGLE_PARTITION_FROM_XML_FILE",
         Group = "FLASH",
         CqaGroup = "flash",
         Description = "flashes a single partition from an xml file that is already loaded"
         )]
    [OrderInfo(TagName = "FLASHFILE_PATH", IsValueRequired = false, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFilePathFieldMissing)]
    [OrderInfo(TagName = "FLASHFILE_NAME", IsValueRequired = false, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing)]
    public class FastbootFlashSinglePartitionFromXML : BaseTest
    {
        /// <summary>
        /// Set during construction, so the reflected declaring type is this class and the log group
        /// is its name.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            FileMissing = 4,
            FilePresent = 5
        }


        [TestParameter(DefaultValue = "", Description = "partition to flash from xml file")]
        public string Partition { get; set; }

        [TestParameter(DefaultValue = "true", Description = "use main flash file or one specified in the download set")]
        public bool MainFlashFile { get; set; }

        [TestParameter(DefaultValue = "", Description = "tag in download set to find flash file")]
        public string DownloadSetTag { get; set; }

        private static readonly object _genericlock = new object();
        private int PortNumber { get; set; }
        /// <summary>
        /// Passed to CopyFileHelper as its message delegate; forwards each message to
        /// UpdateTestProgress with PortNumber, and does nothing when no handler is attached.
        /// </summary>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            if (UpdateTestProgress != null)
            {
                UpdateTestProgress(PortNumber, message);
            }
        }
        /// <summary>
        /// Succeeds only if the single-file flash helper returns 0; the finally block logs exit on
        /// every return path, including the early ones inside the try.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodNameForLogging = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodNameForLogging, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int errorcode = 0;
            FastBootFlashSingleFileApi flashtest = new FastBootFlashSingleFileApi();
            string FlashFileName = string.Empty;
            try
            {
                string FlashFilePath = string.Empty;
                string defaultXMLfilename = string.Empty;
                if (MainFlashFile)
                {
                    // Any nonzero code from the FLASHFILE_NAME lookup stops the test before a file
                    // is copied.
                    errorcode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "FLASHFILE_NAME", false, CfcNexTestErrorCodes.OrderInfoFlashFileNameFieldMissing,
                        ref parametricdata, out FlashFileName);
                    if (errorcode != 0)
                    {
                        return errorcode;
                    }
                    // Only the out value is used: if FLASHFILE_PATH is absent, FlashFilePath
                    // becomes null and the next check falls back to the file name alone.
                    if (CurrentPhoneUnitData.OrderInfo.KeyValueList.TryGetValue("FLASHFILE_PATH", out FlashFilePath))
                    {
                        // do nothing
                    }
                    defaultXMLfilename = FlashFileName;
                    if (!string.IsNullOrEmpty(FlashFilePath))
                    {
                        // Example: FLASHFILE_PATH E:\images and FLASHFILE_NAME flash.xml yield
                        // E:\images\flash.xml.
                        defaultXMLfilename = FlashFilePath + @"\" + FlashFileName;
                    }

                }
                else
                {
                    if (!string.IsNullOrEmpty(DownloadSetTag))
                    {
                        // Path and name come from the same download-set row, the one whose
                        // CATEGORY matches DownloadSetTag, read in that order, and the first
                        // nonzero code ends the test.
                        errorcode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetTag, "FILE_PATH", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                            ref parametricdata, out FlashFilePath);
                        if (errorcode != 0)
                        {
                            return errorcode;
                        }
                        errorcode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", DownloadSetTag, "FILE_NAME", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                            ref parametricdata, out FlashFileName);
                        if (errorcode != 0)
                        {
                            return errorcode;
                        }
                        defaultXMLfilename = FlashFileName;
                        if (!string.IsNullOrEmpty(FlashFilePath))
                        {
                            defaultXMLfilename = FlashFilePath + @"\" + FlashFileName;
                        }
                    }
                    else
                    {
                        // A download-set source was chosen but no tag names the row, so the test
                        // fails without copying anything.
                        return (int)CfcNexTestErrorCodes.InternalErrorDownloadSetTagEmptyWhenRequired;
                    }

                }
                string localfilename = string.Empty;
                string localfoldername = string.Empty;
                string platform = string.Empty;
                // localfilename receives the local copy's path, and the fallback is taken if the
                // copy fails or if the reported file does not exist.
                if (!CopyFileHelper.CopyFileFrom(defaultXMLfilename, Logger, new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper), out localfilename, out platform)
                    || !File.Exists(localfilename))
                {
                    string verb = string.Format("XML file {0} does not exist, checking default filename {1}", localfilename, "flashfile.xml");
                    Logger.LogMessage(LogGroup, methodNameForLogging, verb, TraceEventType.Error, AddTimeToLogMessage);
                    // Equivalent to cutting the string at its last backslash. For D:\x\f.xml the
                    // last backslash is at index 4, leaving D:\x and then D:\x\flashfile.xml. With
                    // no backslash the index is -1, Substring throws, and the result is
                    // ExceptionRaised.
                    localfilename = localfilename.Substring(0, localfilename.Length - (localfilename.Length - localfilename.LastIndexOf(@"\")));
                    localfilename += @"\flashfile.xml";
                    if (!File.Exists(localfilename))
                    {
                        errorcode = (int)CfcNexTestErrorCodes.FlashFileNotFound;
                        verb = string.Format("Flash file {0} does not exist", localfilename);
                        Logger.LogMessage(LogGroup, methodNameForLogging, verb, TraceEventType.Error, AddTimeToLogMessage);
                        // The stored message names the fallback path, the last one tried.
                        parametricdata.ErrorMessage = verb;
                        return errorcode;
                    }
                }

                // The image named in the XML is looked up in this folder, next to the XML file
                // itself.
                localfoldername = localfilename.Substring(0, localfilename.LastIndexOf(@"\"));
                // Step elements are taken from any depth of the document, in document order.
                IEnumerable<XElement> commands = XDocument.Load(localfilename).Descendants("step");
                string md5content = string.Empty;
                string filecontent = string.Empty;
                foreach (var command in commands)
                {
                    // Matching is case-insensitive on both operation and partition, and the loop
                    // stops at the first match. A step without operation, or a flash step without
                    // partition, met before the match raises an exception that ends as
                    // ExceptionRaised.
                    if (command.Attribute("operation").Value.Equals("flash", StringComparison.InvariantCultureIgnoreCase)
                        && command.Attribute("partition").Value.Equals(Partition, StringComparison.InvariantCultureIgnoreCase))
                    {
                        filecontent = command.Attribute("filename").Value;
                        md5content = command.Attribute("MD5").Value;
                        break;
                    }
                }

                // Covers both the case where no step matched and a matching step with empty
                // filename or MD5 text; no flash is attempted in either case.
                if (string.IsNullOrEmpty(filecontent) || string.IsNullOrEmpty(md5content))
                {
                    Logger.LogMessage(LogGroup, methodNameForLogging,
                        string.Format("cannot find partition \"{0}\" to flash in xml file", Partition), TraceEventType.Error, AddTimeToLogMessage);
                    errorcode = (int)CfcNexTestErrorCodes.CouldNotFindPartitionToFlashInFlashFile;
                    // The error message here is the enum member's name.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorcode);
                    return errorcode;
                }

                // The helper gets this test, then the MD5 and the image path beside the XML, plus
                // the partition, and its code becomes this test's result.
                flashtest.UpdateFrom(this);
                flashtest.MD5 = md5content;
                flashtest.localfilename = localfoldername + @"\" + filecontent;
                flashtest.partition = Partition;
                errorcode = flashtest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }

            catch (Exception err)
            {
                Logger.LogMessage(LogGroup, methodNameForLogging, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", err.Message, err.StackTrace);
                Logger.LogMessage(LogGroup, methodNameForLogging, msg, TraceEventType.Error, AddTimeToLogMessage);
                // The message alone is recorded in parametric data; the stack trace only reaches
                // the log.
                parametricdata.ErrorMessage = err.Message;
                errorcode = (int)CfcNexTestErrorCodes.ExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodNameForLogging, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return errorcode;
        }
    }
}
