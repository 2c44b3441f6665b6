using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using PnPDeviceManagement;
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
    /// <constant name="FGVUFS--127, Test Skipped">TESTSKIPPED</constant>
    /// <constant name="FGVUFS-999">TESTPASS</constant>
    /// </remarks>
    [Test(
     Code = "FGVUFS",
     Name = "FASTBOOT_GETVAR_CHECK_MIN_UFS",
     Group = "UTAG",
     CqaGroup = "Factory Verification",
     Description = "checks getvar ufs firmware version")]
    [DownloadSet(CategoryName = "UFS_FIRMWARE_IMAGE", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE)]
    public class FastbootCheckMinimumUfsFirmwareVersion : FastBootReadUsingGetVar
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        public bool MeetsMinimumUfsFirmwareVersion { get; set; }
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
        /// <constant name="FGVUFS--222, Businesss System COMMENT field is not valid or phone getvar ufs data is not valid">DownloadSetVersion</constant>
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

            // Starting from GetVarDataInvalid means any path that leaves without assigning a
            // result reports invalid data.
            int resultValue = (int)CfcNexTestErrorCodes.GetVarDataInvalid;
            int index = -1;
            int endIndex = -1;
            const string CATEGORY = "CATEGORY";
            const string UFS_FIRMWARE_IMAGE = "UFS_FIRMWARE_IMAGE";
            const string VERSION = "VERSION";
            const string COMMENT = "COMMENT";
            string ufsFirmwareImgComment = string.Empty;
            string ufsFirmwareImgVersion = string.Empty;
            string ufsPhoneFirmwareVersion = string.Empty;
            MeetsMinimumUfsFirmwareVersion = false;

            try
            {
                resultValue = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, CATEGORY, UFS_FIRMWARE_IMAGE, VERSION, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnUFS_FIRMWARE_IMAGE, ref parametricData, out ufsFirmwareImgVersion);
                if (resultValue != (int)CfcNexTestErrorCodes.Sucess)
                {
                    return resultValue;
                }

                // The minimum version must begin with "FV=", since the phone version is cut from
                // its own "FV=" onward and the two strings are compared as text.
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

                // The COMMENT field holds the storage vendor text that is looked for inside the
                // phone's ufs value.
                if (string.IsNullOrEmpty(ufsFirmwareImgComment))
                {
                    string errorMessage = string.Format("UFS_FIRMWARE_IMAGE COMMENT field {0} is not valid", ufsFirmwareImgComment);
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

                // Overwrites any configured field name; this test always reads the "ufs" variable.
                this.GetVarField = "ufs";

                resultValue = base.Execute(testName, portNumber, testCommandSharp, ref parametricData);

                if (resultValue == (int)CfcNexTestErrorCodes.Sucess)
                {
                    if (string.IsNullOrEmpty(GetVarData))
                    {
                        GetVarData = string.Empty;
                        string message = string.Format("GetVar ufs is not valid");
                        parametricData.ErrorMessage = message;
                        BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        resultValue = (int)CfcNexTestErrorCodes.GetVarDataInvalid;
                        return resultValue;
                    }

                    // get index of ufs field value from PD
                    index = GetVarData.ToUpper().IndexOf(ufsFirmwareImgComment.ToUpper());

                    // get index of vendor version value from PD
                    endIndex = GetVarData.ToUpper().IndexOf("FV=");

                    if (endIndex != -1)
                    {
                        // Everything from "FV=" to the end of the phone value is used, so any text
                        // after the version takes part in the comparison.
                        ufsPhoneFirmwareVersion = GetVarData.ToUpper().Substring(endIndex);
                    }

                    // If "FV=" is absent the phone version stays empty and sorts below any
                    // minimum, which is reported as less than.
                    if (index != -1)
                    {
                        // Culture-aware string comparison, not numeric: "FV=9" sorts above
                        // "FV=10", so the versions must have equal digit counts for the result to
                        // be correct.
                        if (ufsPhoneFirmwareVersion.CompareTo(ufsFirmwareImgVersion) >= 0)
                        {
                            parametricData.ResultReading = (int)PreConditionEnum.GreaterThanOrEqual;
                            string message = string.Format("phone ufs firmware version {0} is greater than or equal to minimum firmware version {1}", ufsPhoneFirmwareVersion, ufsFirmwareImgVersion);
                            BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                            this.MeetsMinimumUfsFirmwareVersion = true;
                        }
                        else
                        {
                            parametricData.ResultReading = (int)PreConditionEnum.LessThan;
                            string message = string.Format("phone ufs firmware version {0} is less than minimum firmware version {1}", ufsPhoneFirmwareVersion, ufsFirmwareImgVersion);
                            BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                            this.MeetsMinimumUfsFirmwareVersion = false;
                        }
                    }
                    else
                    {
                        // A phone from a different vendor is not held to this minimum and is
                        // reported as meeting it.
                        string message = string.Format("phone getvar ufs data {0} does not contain business system vendor {1}", GetVarData.ToUpper(), ufsFirmwareImgComment);
                        BaseTest.Logger.LogMessage(LogGroup, methodName, message, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        parametricData.ResultReading = (int)PreConditionEnum.GreaterThanOrEqual;
                        this.MeetsMinimumUfsFirmwareVersion = true;
                    }

                    // Only the outcome is recorded here; the pass or fail decision is left to the
                    // sequence or to a derived verify test.
                    parametricData.TestTextValue = GetVarData;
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
        /// Pre conditions for test <code>FastbootCheckMinimumUfsFirmwareVersion</code>
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <constant name="0">N/A</constant>
            TestPassed = 0,
            /// <constant name="3">Skip</constant>
            TestSkipped = 3,
            /// <constant name="4">Less than minimum</constant>
            LessThan = 4,
            /// <constant name="5">Greater than or equal to minimum</constant>
            GreaterThanOrEqual = 5
        }
    }
}
