/*
 * Checks that the bootloader version read from the device in fastboot mode equals the VERSION
 * value stored for the BOOT_FLASH_FILE download-set category. Execute reads the stored value with
 * CfcTestUtilities.GetDownloadSetData, optionally strips its dots, and records it as the
 * BOOT_VERSION component version. It then runs a FastBootGetvarApi test for
 * GetvarMBMVersionElement and compares the two whole strings ordinally, ignoring case. The phone's
 * value is left in MBMVersion for callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using System.Reflection;


namespace CfcNexTest.Tests
{
    /// <summary>
    /// The DownloadSet attribute names the same category and missing-category code that Execute
    /// passes to GetDownloadSetData.
    /// </summary>
    [Test(Code = "VMBVER", Name = "VERIFY_MBM_VERSION_FASTBOOT", Group = "VERSION", CqaGroup = "Cfc Verification",
        Description = "verifies the mbm version")]
    [DownloadSet(CategoryName = "BOOT_FLASH_FILE",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE)]
    public class VerifyMBMVersionFastboot : BaseTest
    {
        #region Parameters
        private String LogGroup { get { return loggroup; } }
        [TestParameter(DefaultValue = "false",
            Description = "ignores . if present in business system value for value comparison")]
        public bool IgnoreDotFromBusinessSystemValue
        {
            get;
            set;
        }
        [TestParameter(DefaultValue = "version-bootloader", Description = "getvar element containing the bootloader version")]
        public string GetvarMBMVersionElement
        {
            get;
            set;
        }
        #endregion

        #region Return Results params

        /// <summary>
        /// Cleared at the start of Execute and set once the getvar read passes, so it holds the
        /// phone value even when the comparison then fails.
        /// </summary>
        public String MBMVersion
        {
            get;
            set;
        }

        #endregion
        #region private members

        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        #endregion

        #region public members

        #endregion
        #region accessors


        #endregion

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }


        /// <summary>
        /// Returns TEST_PASS only when both strings are equal apart from letter case.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
            string category = "CATEGORY";
            string categoryName = "BOOT_FLASH_FILE";
            string columnName = "VERSION";
            string sbVersionFromOptools = string.Empty;
            MBMVersion = string.Empty;

            try
            {
                // If the lookup fails, its code is returned before the device is queried.
                testResult = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, categoryName, columnName, 
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                    ref parametricdata, out sbVersionFromOptools);
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    return testResult;
                }

                // Contains here is the LINQ overload on the string's characters. With the flag
                // set, "1.02.3" becomes "1023" before it is recorded and compared; the phone value
                // is never altered.
                if (IgnoreDotFromBusinessSystemValue && sbVersionFromOptools.Contains('.'))
                {
                    sbVersionFromOptools = sbVersionFromOptools.Replace(".", "");
                }
                // Recorded before the device is read, so the stored value is kept even when the
                // read or the comparison fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "BOOT_VERSION", sbVersionFromOptools);

                //fastboot getvar version-bootloader command
                //use the FastBootGetvarApi test
                FastBootGetvarApi getVarApi = new FastBootGetvarApi();
                getVarApi.UpdateFrom(this);
                // Set after UpdateFrom, so the configured getvar name is the one queried.
                getVarApi.GetvarElement = this.GetvarMBMVersionElement;
                // parametricdata is shared by ref, so fields the inner test writes carry over into
                // this test's data.
                testResult = getVarApi.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("fastboot MBM version read failed with return code {0}", testResult), 
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }
                MBMVersion = getVarApi.GetvarResponse;
                // An empty reply always fails here, because this test has no flag to allow an
                // empty value.
                if (String.IsNullOrEmpty(MBMVersion))
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("MBM version read is empty"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    return (int)CfcNexTestErrorCodes.FastbootGetVarReturnEmptyValue;
                }

                Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("version from phone is {0}", MBMVersion), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // The whole strings are compared, with no list splitting: "ab12" matches "AB12",
                // but "AB12X" does not.
                if (!MBMVersion.Equals(sbVersionFromOptools, StringComparison.OrdinalIgnoreCase))
                {
                    string errMsg = string.Format("business system firmware value <{0}> does not match phone value <{1}>", sbVersionFromOptools, MBMVersion);
                    Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    testResult = (int)CfcNexTestErrorCodes.FastbootVersionComponentVerificationFailed;
                    parametricdata.ErrorMessage = errMsg;
                }
                else
                {
                    testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
                }
                return testResult;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string errMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                testResult = (int)CfcNexTestErrorCodes.CfcExceptionOccured;
                return testResult;
            }
            finally
            {
                Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
