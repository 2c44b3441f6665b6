/*
 * Runs the UFS part check with size limits taken from the unit's download set instead of fixed
 * test parameters. Execute finds the entry whose CATEGORY matches
 * MemoryPartSizeDownloadSetCategory. It reads that entry's VERSION column as the lower limit in KB
 * and its COMMENT column as the upper limit. It then configures a VerifyUFSPart from this test,
 * assigns both limits, and returns that test's result unchanged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [DownloadSet(CategoryName = "MEMORY_PART_SIZE", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    [Test(
        Code = "VUFSDS",
        Name = "VERIFY_UFS_PART",
        Group = "MSD",
        CqaGroup = "Memory Parts",
        Description = "verifies the UFS part size and vendor")]
    
    public class VerifyUFSPartFromDownloadSet : BaseTest
    {
        private string LogGroup => Loggroup;
        private static readonly string Loggroup = MethodInfo.GetCurrentMethod().DeclaringType!.Name;

        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.NoError,
            TestSkipped = 3,
        }

        /// <summary>
        /// Matched against the CATEGORY column; the default equals the category named in the
        /// DownloadSet attribute.
        /// </summary>
        [TestParameter(
            DefaultValue = "MEMORY_PART_SIZE",
            Description = "identifiers to validate")]
        public string MemoryPartSizeDownloadSetCategory { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            var thisMethodName = MethodBase.GetCurrentMethod()!.Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            var result = CfcNexTestErrorCodes.NoError;
            var downloadSetCategoryColumnName = "CATEGORY";
            var downloadSetCategory = MemoryPartSizeDownloadSetCategory;
            var downloadSetVersonColumnName = "VERSION";
            var downloadSetCommentColumnName = "COMMENT";
            var lowerLimit = string.Empty;
            var upperLimit = string.Empty;
            var verifyUfsPart = new VerifyUFSPart();
            var tc = new testcommandclass();
            
            try
            {
                // Lower limit from the VERSION column; any failure code, such as a missing
                // category column, is returned before the second lookup runs.
                result = (CfcNexTestErrorCodes)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, downloadSetCategoryColumnName,
                    downloadSetCategory, downloadSetVersonColumnName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                    ref parametricdata, out lowerLimit);

                if (result != CfcNexTestErrorCodes.NoError)
                {
                    return (int)result;
                }

                // Upper limit from the COMMENT column of the same category.
                result = (CfcNexTestErrorCodes)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, downloadSetCategoryColumnName,
                    downloadSetCategory, downloadSetCommentColumnName, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                    ref parametricdata, out upperLimit);

                if (result != CfcNexTestErrorCodes.NoError)
                {
                    return (int)result;
                }

                // The limits are assigned after UpdateFrom(this), so they are the last values set
                // before Execute.
                verifyUfsPart.UpdateFrom(this);
                // Expects plain integer text such as 7549747; non-numeric or out-of-range text
                // throws, and the catch returns TestRunTimeException without running
                // VerifyUFSPart.
                verifyUfsPart.UfsSizeLowerLimit = int.Parse(lowerLimit);
                verifyUfsPart.UfsSizeUpperLimit = int.Parse(upperLimit);
                // VerifyUFSPart catches its own exceptions, so its code, including a size-limit
                // failure, becomes this test's result.
                return verifyUfsPart.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, "Exception raised",
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var exMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMessage,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = CfcNexTestErrorCodes.TestRunTimeException;
                return (int)result;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
