/*
 * Deletes each file the device reports under a configurable storage path, but only when the unit's
 * download set says the storage card is expected and was not preloaded. Execute reads the
 * SD_TFR_CARD entry and then the MMC_PRELOAD entry to choose between skipping, failing on an
 * illegal value, or continuing. RetrieveFileAndDirectoryList then issues search command 008A and
 * pages through the results one record at a time to collect file names. Each name is passed in
 * turn to a single FSACDeleteFile instance, and the first failed delete ends the test with its
 * code. Error text reaches the caller through parametricdata, and both methods log entry and exit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;
using System.Reflection;
using System.Windows.Forms;

using CfcNexTest;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using Pritatro.DraleBex.Conversions;

namespace CfcNexTest.Tests
{
    [Test(Code = "FFSHRD", Name = "ERASE_MSD_USING_FSAC", Group = "MSD", CqaGroup = "MMC card", Description = "erases the MSD card using FSAC")]

    [DownloadSet(CategoryName = "SD_TFR_CARD", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD)]
    [DownloadSet(CategoryName = "MMC_PRELOAD", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnMMC_PRELOAD)]

    public class EraseMSDUsingFSAC : BaseTest
    {
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Set in the instance constructor, whose declaring type is this class, so log lines are
        /// grouped under EraseMSDUsingFSAC.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Search pattern sent to the device as ASCII bytes; the default ends in a wildcard, and
        /// the names the device returns for it are the ones deleted.
        /// </summary>
        [TestParameter(DefaultValue = @"/storage/sdcard1/*", Description = "sd card directory on device")]
        public string SDCardDirectory { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }


        /// <summary>
        /// Returns RETURN_CODE_SUCCESS with the collected names in sdcardfiles, including when the
        /// search reports zero files; sdcarddirectories is created empty and left that way. Both
        /// out lists are assigned first, so they hold valid lists on every return path, the
        /// exception handlers included.
        /// </summary>
        private int RetrieveFileAndDirectoryList(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata,
           out List<string> sdcardfiles, out List<string> sdcarddirectories)
        {
            sdcardfiles = new List<string>(); sdcarddirectories = new List<string>();
            sdcardfiles.Clear();
            sdcarddirectories.Clear();

            string functionname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, false);
            int returncode = (int)NexTestReturnCodes.RETURN_CODE_SUCCESS;

            testcommandsharp.testcommandclass testcmd = new testcommandsharp.testcommandclass();

            string dirpath = string.Empty;

            int numberoffilesfound = 0, numberofrecordsreceived = 0, totalfilesfound = 0;

            try
            {
                // searches folder/file information and returns the hash for each file
                dirpath = ("00" + Conversion.AsciiStringToHexString(SDCardDirectory) + "00");
                // The payload is a 00 byte, then the ASCII bytes of the path, then a trailing 00
                // byte; for a path of /a that gives the bytes 00 2F 61 00.
                testcmd.Build("008A", dirpath);

                returncode = testcmd.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("Search request for file, {0}, failed with return code {1}", SDCardDirectory, returncode),
                        System.Diagnostics.TraceEventType.Error, false);
                    returncode = (int)CfcNexTestErrorCodes.FailedToRetrieveNumberOfFilesFoundInSearch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.FailedToRetrieveNumberOfFilesFoundInSearch);
                    return returncode;
                }

                // The first 8 hex digits (4 bytes) of the reply hold the match count, read most
                // significant digit first as a signed int. So 00000003 gives 3, while a value with
                // the high bit set, such as FFFFFFFF, gives -1 and is rejected below.
                numberoffilesfound = int.Parse(testcmd.GetTestCommandDataStringHex().Substring(0, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);

                // Finding no matches is not an error: the method returns success with empty lists,
                // and Execute then has nothing to delete.
                if (numberoffilesfound == 0)
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("did not find any files, returning"), System.Diagnostics.TraceEventType.Error, false);
                    return returncode;
                }
                else if (numberoffilesfound < 0)
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("did not find the correct number of files: {0}", numberoffilesfound), System.Diagnostics.TraceEventType.Error, false);
                    returncode = (int)CfcNexTestErrorCodes.FailedToRetrieveNumberOfFilesFoundInSearch;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.FailedToRetrieveNumberOfFilesFoundInSearch);
                    return returncode;
                }

                //request a file or directory and step through to get all the records.
                do
                {
                    // The payload is the same on every pass and carries no record index, so each
                    // call relies on the device to return the next record of the search started
                    // above.
                    testcmd.Build("008A", "0100000001");

                    returncode = testcmd.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, functionname, string.Format("request of hash values failed with return code {0}", returncode),
                            System.Diagnostics.TraceEventType.Error, false);
                        returncode = (int)CfcNexTestErrorCodes.FailedToRetrieveNumberOfFilesFoundInSearch;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.FailedToRetrieveNumberOfFilesFoundInSearch);
                        return returncode;
                    }

                    // Reply layout: 8 hex digits of record count, 40 hex digits (20 bytes) of
                    // hash, then the file name as hex ASCII padded with NUL characters that
                    // Trim((char)0) removes. Only a count of exactly 1 is consumed, and the hash
                    // is logged but not kept.
                    numberofrecordsreceived = int.Parse(testcmd.GetTestCommandDataStringHex().Substring(0, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                    if (numberofrecordsreceived == 1)
                    {
                        // The loop ends when a reply reports any count other than 1, or when the
                        // announced total is reached. For example, with 3 announced, three
                        // single-record replies bring totalfilesfound to 3 and stop the loop. A
                        // reply of 0 after two records leaves two names and still returns success.
                        totalfilesfound = totalfilesfound + numberofrecordsreceived;
                        string hashvalue = testcmd.GetTestCommandDataStringHex().Substring(8, 40);
                        string filename = Conversion.HexStringToAsciiString(testcmd.GetTestCommandDataStringHex().Substring(48));
                        Logger.LogMessage(LogGroup, functionname, string.Format("for filename: {0}, hash value received is: {1}", filename.Trim((char)0), hashvalue), System.Diagnostics.TraceEventType.Error, false);
                        sdcardfiles.Add(filename.Trim((char)0));
                    }

                } while ((numberofrecordsreceived == 1) && totalfilesfound < numberoffilesfound);
            }
            catch (testcommandsharp.TestCommandException tce)
            {
                // A command-layer exception ends the search as a retrieval failure. Names gathered
                // before it stay in sdcardfiles, but Execute ignores them because the return code
                // is not success.
                parametricdata.ErrorMessage = tce.Message;
                returncode = (int)CfcNexTestErrorCodes.FailedToRetrieveNumberOfFilesFoundInSearch;
                string logStr = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functionname, logStr, System.Diagnostics.TraceEventType.Error, false);
            }
            catch (Exception e)
            {
                // Any other exception is reported as SoftwareBugRaisedException, with its message
                // copied into parametricdata.
                Logger.LogMessage(LogGroup, functionname, string.Format("Exception raised"),
                    System.Diagnostics.TraceEventType.Error, false);
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, functionname, errorMessage, System.Diagnostics.TraceEventType.Error, false);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int)CfcNexTestErrorCodes.SoftwareBugRaisedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, false);
            }
            return returncode;
        }

        /// <summary>
        /// Returns RETURN_CODE_SUCCESS in two cases: when every listed file is deleted, and when
        /// the download set calls for a skip. A skip is marked by setting ResultReading to
        /// SKIPPING_TEST.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)NexTestReturnCodes.RETURN_CODE_SUCCESS;

            testcommandsharp.testcommandclass testcmd = new testcommandsharp.testcommandclass();

            string category = "CATEGORY";
            string categoryname = "SD_TFR_CARD";
            string panelname = "VERSION";
            string testdatatype = string.Empty;

            try
            {
                // Reads the VERSION column of the CATEGORY=SD_TFR_CARD row. A non-success result,
                // such as the missing-column codes passed here, is returned unchanged without
                // further logging in this method.
                returncode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, categoryname, panelname,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD,
                    ref parametricdata, out testdatatype);

                if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                {
                    return returncode;
                }

                // ToUpper makes the checks case-insensitive, so yes, Yes and YES match alike.
                // Decision table: SD_TFR_CARD YES with MMC_PRELOAD NO continues to deletion.
                // SD_TFR_CARD YES with MMC_PRELOAD YES, or SD_TFR_CARD NO, skips with success. Any
                // other value in either field fails with that field's illegal-value code.
                if (testdatatype.ToUpper().Equals("YES"))
                {
                    // if SD_TFR_CARD is YES, that business domain expects MSD to be present, then need to check the preload information

                    Logger.LogMessage(LogGroup, functionname, string.Format("business system expects MSD to be present"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    // The second lookup keeps the CATEGORY column but reads the COMMENT column of
                    // the MMC_PRELOAD row, overwriting testdatatype.
                    categoryname = "MMC_PRELOAD";
                    panelname = "COMMENT";
                    returncode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, categoryname, panelname,
                        CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnMMC_PRELOAD,
                        ref parametricdata, out testdatatype);
                    if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                    {
                        // if category SD_TFR_CARD, exists and is set to YES, but MMC_PRELOAD does not exit, fail the test
                        return returncode;
                    }

                    if (testdatatype.ToUpper().Equals("YES"))
                    {
                        Logger.LogMessage(LogGroup, functionname, string.Format("MMC_PRELOAD is set to yes, skipping test"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        parametricdata.ResultReading = SKIPPING_TEST;
                        return (int)NexTestReturnCodes.RETURN_CODE_SUCCESS;
                    }

                    // Reached only when MMC_PRELOAD is not YES, so every value other than NO fails
                    // here and NO falls through to the file search.
                    if (!testdatatype.ToUpper().Equals("NO"))
                    {
                        // MMC_PRELOAD category expected to have YES or NO values, anything else is invalid

                        Logger.LogMessage(LogGroup, functionname, string.Format("Download_Set row where CATEGORY=MMC_PRELOAD has invalid value {0} in VERSION field",
                            testdatatype), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                        returncode = (int)CfcNexTestErrorCodes.DownloadSetItemhasIllegalValueInMMC_PRELOAD;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                        return returncode;
                    }

                }
                else
                {
                    // special case where wants to skip this test
                    if (testdatatype.ToUpper().Equals("NO"))
                    {
                        parametricdata.ResultReading = SKIPPING_TEST;
                        return (int)NexTestReturnCodes.RETURN_CODE_SUCCESS;
                    }

                    // if category SD_TFR_CARD, exists, but it's value is not set to YES, fail

                    Logger.LogMessage(LogGroup, functionname, string.Format("Download_Set row where CATEGORY=SD_TRF_CARD has invalid value {0} in VERSION field",
                        testdatatype), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    // Any SD_TFR_CARD value other than YES or NO, including an empty one, ends
                    // here with the illegal-value code name as the error message.
                    returncode = (int)CfcNexTestErrorCodes.DownloadSetItemhasIllegalValueInSD_TFR_CARD;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;

                }

                List<string> sdcardfiles, sdcarddirectories;

                // Passes the caller's command object, not the local testcmd. When retrieval fails,
                // it has already written the error message into parametricdata.
                returncode = RetrieveFileAndDirectoryList(testname, portNumber, testcommandsharp, ref parametricdata, out sdcardfiles, out sdcarddirectories);
                if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                    return returncode;

                // One delete object is reused for all files: its filepath is replaced before each
                // call, and it runs with the same port, command object and parametricdata.
                FSACDeleteFile fsacdeletefile = new FSACDeleteFile();

                foreach (string file in sdcardfiles)
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("deleting {0}", file),
                        System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    fsacdeletefile.filepath = file;
                    // The first failed delete stops the loop and returns its code; files deleted
                    // before it stay deleted. An empty list returns success without any delete
                    // call.
                    returncode = fsacdeletefile.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                    if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                        return returncode;

                }
            }
            catch (testcommandsharp.TestCommandException tce)
            {
                // Command-layer exceptions that reach this method, from the lookups, the search or
                // a delete, are reported as FormattingMsdDeviceFailed.
                parametricdata.ErrorMessage = tce.Message;
                returncode = (int)CfcNexTestErrorCodes.FormattingMsdDeviceFailed;
                string logStr = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functionname, logStr, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("Exception raised"),
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, functionname, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int)CfcNexTestErrorCodes.SoftwareBugRaisedException;
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try block.
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }
    }
}
