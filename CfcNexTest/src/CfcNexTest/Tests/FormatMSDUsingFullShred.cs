/*
 * Wipes the device's mass storage with one long-running format command, gated by the same
 * download-set rules used when erasing file by file. Execute reads the SD_TFR_CARD VERSION entry
 * and, when it is YES, the MMC_PRELOAD COMMENT entry. A NO on the first entry or a YES on the
 * second skips the test with success. Any value other than YES or NO fails with an illegal-value
 * code. Only SD_TFR_CARD YES with MMC_PRELOAD NO reaches the format command, and that command's
 * return code alone decides the result; its reply data is not examined.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using CfcNexTest;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using Pritatro.DraleBex.Conversions;

namespace CfcNexTest.Tests
{
    [Test(Code = "FFSHRD", Name = "FORMAT_MSD_FULL_SHRED", Group = "MSD", CqaGroup = "MMC card", Description = "format msd device using full shred technique")]

    [DownloadSet(CategoryName = "SD_TFR_CARD", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD)]
    [DownloadSet(CategoryName = "MMC_PRELOAD", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnMMC_PRELOAD)]

    public class FormatMSDUsingFullShred : BaseTest
    {
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// Set in the instance constructor, whose declaring type is this class, so log lines are
        /// grouped under FormatMSDUsingFullShred.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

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
                // A failed lookup is returned with the code GetDownloadSetData produced, and
                // nothing further is logged here.
                returncode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, categoryname, panelname,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD,
                    ref parametricdata, out testdatatype);

                if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                {
                    return returncode;
                }

                // ToUpper makes the YES and NO checks case-insensitive, so a stored value of yes
                // counts as YES.
                if (testdatatype.ToUpper().Equals("YES"))
                {
                    // if SD_TFR_CARD is YES, that business domain expects MSD to be present, then need to check the preload information

                    Logger.LogMessage(LogGroup, functionname, string.Format("business system expects MSD to be present"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                    categoryname = "MMC_PRELOAD";
                    panelname = "COMMENT";
                    // Keeps the CATEGORY column but switches to the MMC_PRELOAD row and its
                    // COMMENT column; testdatatype now holds that value instead.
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
                        // A skip returns success and differs from a completed format only in
                        // ResultReading being set to SKIPPING_TEST.
                        parametricdata.ResultReading = SKIPPING_TEST;
                        return (int)NexTestReturnCodes.RETURN_CODE_SUCCESS;
                    }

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
                        // SD_TFR_CARD set to NO skips without reading MMC_PRELOAD at all.
                        parametricdata.ResultReading = SKIPPING_TEST;
                        return (int)NexTestReturnCodes.RETURN_CODE_SUCCESS;
                    }

                    // if category SD_TFR_CARD, exists, but it's value is not set to YES, fail

                    Logger.LogMessage(LogGroup, functionname, string.Format("Download_Set row where CATEGORY=SD_TRF_CARD has invalid value {0} in VERSION field",
                        testdatatype), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                    returncode = (int)CfcNexTestErrorCodes.DownloadSetItemhasIllegalValueInSD_TFR_CARD;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;

                }

                // Command 0C1B with payload 001000000001 is the format request; MemoCheckStatus
                // uses the same command code with other payloads to read eMMC status.
                testcmd.Build("0C1B", "001000000001");

                // Write and read timeouts are fixed at 120000 ms (two minutes) instead of the base
                // class values, leaving the long format time to finish before the reply is read.
                returncode = testcmd.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, 120000, 120000);

                if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("formatting of msd device using full shred failed with test command return code {0}",
                        returncode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Any non-success code from the command is replaced with
                    // FormattingMsdDeviceFailed, and that name becomes the error message; the raw
                    // code appears only in the log.
                    returncode = (int)CfcNexTestErrorCodes.FormattingMsdDeviceFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.FormattingMsdDeviceFailed);
                    return returncode;
                }
            }
            catch (testcommandsharp.TestCommandException tce)
            {
                // Command-layer exceptions are reported as the same format failure, with the
                // exception text as the error message.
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
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }
    }
}
