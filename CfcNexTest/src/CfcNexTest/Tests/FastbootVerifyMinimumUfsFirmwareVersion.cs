using System;
using System.Reflection;

using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// test to verify ufs firmware version via fastboot getvar
    /// </summary>
    ///
    /// <remarks>
    /// MetaData
    /// <constant name="FGVUFS-000">TESTSTART</constant>
    /// <constant name="FGVUFS-444, UFS Firmware version lower than minimum">MinUfsLowerThanMinRequired</constant>
    /// <constant name="FGVUFS-555, UFS Firmware >= minimum or PD does not have ufs in its firmware version or vendor does not match">MinUfsIsGreaterThanMinOrPhoneIsMissingUfsFieldOrVendorMisMatch</constant>
    /// <constant name="FGVUFS-111, Download Set is missing category column">DownloadSetIsMissingCategoryColumn</constant>
    /// <constant name="FGVUFS-112, Download Set is missing category column for ufs firmware image">DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE</constant>
    /// <constant name="FGVUFS--222, Businesss System COMMENT field is not valid">DownloadSetVersion</constant>
    /// <constant name="FGVUFS-333, Get Var Data invalid">GetVarDataInvalid</constant>
    /// <constant name="FGVUFS--127, Test Skipped">TESTSKIPPED</constant>
    /// <constant name="FGVUFS-999">TESTPASS</constant>
    /// </remarks>
    [Test(
     Code = "FGVUFS",
     Name = "FASTBOOT_VERIFY_MIN_UFS",
     Group = "UTAG",
     CqaGroup = "Factory Verification",
     Description = "checks getvar ufs firmware version")]
    [DownloadSet(CategoryName = "UFS_FIRMWARE_IMAGE", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE)]
    public class FastbootVerifyMinimumUfsFirmwareVersion : FastbootCheckMinimumUfsFirmwareVersion
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Verify getvar ufs firmware version is greater than or equal to minimum firmware version specified in download set file
        /// </summary>
        /// <param name="testName">Name of the test</param>
        /// <param name="portNumber">Pnp Port Number</param>
        /// <param name="testCommand">An object of Testtool API that allows interaction with tests</param>
        /// <param name="parametricData">parametric data structure updated by the test executives</param>
        /// <returns>A result structure populated with all the results of this test execution</returns>
        /// <remarks>
        /// Result initially defaults to testcommandsharp.testpass
        /// Result should be set to testcommandsharp.testfail if the test has failed.
        /// if retrying is desired, then the resolution_response should be set to retest otherwise
        /// it is up to the sequence to decide on what action to take.  The Sequence must be set to retry
        /// mode in the initial Start TestUtility before this test can be retried programatically.
        /// </remarks>
        ///

        /// <constant name="FGVUFS-444, UFS Firmware version lower than minimum">MinUfsLowerThanMinRequired</constant>
        /// <constant name="FGVUFS-555, UFS Firmware >= minimum or PD does not have ufs in its firmware version or vendor does not match">MinUfsIsGreaterThanMinOrPhoneIsMissingUfsFieldOrVendorMisMatch</constant>
        /// <constant name="FGVUFS-111, Download Set is missing category column">DownloadSetIsMissingCategoryColumn</constant>
        /// <constant name="FGVUFS-112, Download Set is missing category column for ufs firmware image">DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE</constant>
        /// <constant name="FGVUFS--222, Businesss System COMMENT field is not valid">DownloadSetVersion</constant>
        /// <constant name="FGVUFS-000">TESTSTART</constant>
        /// <constant name="FGVUFS-333, Get Var Data invalid">GetVarDataInvalid</constant>
        /// <constant name="FGVUFS--127, Test Skipped">TESTSKIPPED</constant>
        /// <constant name="FGVUFS-999">TESTPASS</constant>
        public override int Execute(string testName,
                                      int portNumber,
                                      testcommandclass testCommandSharp,
                                      ref CfcNexTest.DataAccess.ParametricDataStruct parametricData)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Any path that leaves without assigning a result reports invalid data.
            int resultValue = (int)CfcNexTestErrorCodes.GetVarDataInvalid;
            const string CATEGORY = "CATEGORY";
            const string UFS_FIRMWARE_IMAGE = "UFS_FIRMWARE_IMAGE";
            const string VERSION = "VERSION";
            const string COMMENT = "COMMENT";
            string ufsFirmwareImgComment = string.Empty;
            string ufsFirmwareImgVersion = string.Empty;

            try
            {
                // The VERSION and COMMENT fields are checked here before the base runs, so a bad
                // download set fails before the phone is contacted; the base checks them again.
                resultValue = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CATEGORY, UFS_FIRMWARE_IMAGE, VERSION, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE, ref parametricData, out ufsFirmwareImgVersion);
                if (resultValue != (int)CfcNexTestErrorCodes.Sucess)
                {
                    return resultValue;
                }

                if (string.IsNullOrEmpty(ufsFirmwareImgVersion) || !ufsFirmwareImgVersion.ToUpper().StartsWith("FV="))
                {
                    string errorMessage = string.Format("UFS_FIRMWARE_IMAGE VERSION field {0} is not valid", ufsFirmwareImgVersion);
                    parametricData.ErrorMessage = errorMessage;
                    BaseTest.Logger.LogMessage(LogGroup, methodName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    resultValue = (int)CfcNexTestErrorCodes.DownloadSetVersion;
                    return resultValue;
                }


                resultValue = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CATEGORY, UFS_FIRMWARE_IMAGE, COMMENT, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE, ref parametricData, out ufsFirmwareImgComment);
                if (resultValue != (int)CfcNexTestErrorCodes.Sucess)
                {
                    return resultValue;
                }

                if (string.IsNullOrEmpty(ufsFirmwareImgComment))
                {
                    string errorMessage = string.Format("UFS_FIRMWARE_IMAGE COMMENT field {0} is not valid", ufsFirmwareImgComment);
                    parametricData.ErrorMessage = errorMessage;
                    BaseTest.Logger.LogMessage(LogGroup, methodName, errorMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    resultValue = (int)CfcNexTestErrorCodes.DownloadSetVersion;
                    return resultValue;
                }

                // The base may itself return a download-set, read or data error, which is passed
                // straight through.
                resultValue = base.Execute(testName, portNumber, testCommandSharp, ref parametricData);

                if (resultValue != (int)CfcNexTestErrorCodes.Sucess)
                {
                    return resultValue;
                }

                // Turns the base's reading into a pass or fail; a vendor mismatch was already
                // reported as greater than or equal, so it passes here.
                if (parametricData.ResultReading != (int)FastbootCheckMinimumUfsFirmwareVersion.PreConditionEnum.GreaterThanOrEqual)
                {
                    string message = string.Format("GetVar field {0} : Phone value {1} is less than business system value {2}", base.GetVarField, GetVarData, ufsFirmwareImgVersion);
                    parametricData.ErrorMessage = message;
                    BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    resultValue = (int)CfcNexTestErrorCodes.MinUfsLowerThanMinRequired;
                    return resultValue;
                }

            }
            catch (TestCommandException tce)
            {
                parametricData.ErrorMessage = tce.Message;
                resultValue = (int)CfcNexTestErrorCodes.GetVarDataInvalid;
                string errormessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, errormessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricData.ErrorMessage = e.Message;
                resultValue = (int)CfcNexTestErrorCodes.UnexpectedError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return resultValue;
        }

        /// <summary>
        /// Pre conditions for test <code>FastbootVerifyMinimumUfsFirmwareVersion</code>
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <constant name="0">N/A</constant>
            TestPassed = 0,
            /// <constant name="3">Skip</constant>
            TestSkipped = 3
        }
    }
}
