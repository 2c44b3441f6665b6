/*
 * Checks that the handset's cpu getvar reply is one of the comma-separated entries in the unit's
 * MSM_CHIPSET download set VERSION value. Execute reads the expected list first, then builds a
 * FastBootGetvarApi instance and copies this test's context into it with UpdateFrom. It runs that
 * helper against the same port and parametricdata, so the helper's error messages and readings
 * land in this test's result. The reply is recorded as a component version and stored in
 * MSMChipset before it is matched as a whole entry against the list.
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
    /// Passes when the getvar "cpu" reply is one of the comma-separated chipset entries held for
    /// the unit in the download set.
    /// </summary>
    [Test(Code = "VMSCPU", Name = "VERIFY_MSN_CHIPSET_FASTBOOT", Group = "VERSION", CqaGroup = "Cfc Verification",
        Description = "verifies the mbm version")]
    [DownloadSet(CategoryName = "MSM_CHIPSET",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE)]
    public class VerifyMSMChipsetFastboot : BaseTest
    {
        #region Parameters
        /// <summary>
        /// Returns the class name captured in loggroup, so log lines are grouped under
        /// VerifyMSMChipsetFastboot.
        /// </summary>
        private String LogGroup { get { return loggroup; } }

        #endregion

        #region Return Results params
        /// <summary>
        /// Holds the raw cpu reply from the helper; it stays empty when the read fails or throws
        /// before the assignment.
        /// </summary>
        public String MSMChipset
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

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
            string category = "CATEGORY";
            string categoryName = "MSM_CHIPSET";
            string columnName = "VERSION";
            // Receives the comma-separated chipset list from the download set, and is later
            // rewrapped in commas.
            string msmChipset = string.Empty;
            // Cleared first so that a failed run never leaves the previous reading in MSMChipset.
            MSMChipset = string.Empty;

            try
            {
                // The missing-category error code passed here is the BOOT_FLASH_FILE one, even
                // though the category read is MSM_CHIPSET.
                testResult = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, categoryName, columnName,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                    ref parametricdata, out msmChipset);
                // A missing download set entry fails here, before the phone is queried.
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    return testResult;
                }

                //fastboot getvar cpu command
                //use the FastBootGetvarApi test
                FastBootGetvarApi getVarApi = new FastBootGetvarApi();
                getVarApi.UpdateFrom(this);
                // The element is fixed to cpu, and this test exposes no parameter to change it.
                getVarApi.GetvarElement = "cpu";
                // Shares parametricdata with the helper, so after a getvar failure the helper's
                // native code remains as ResultReading.
                testResult = getVarApi.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("fastboot cpu read failed with return code {0}", testResult),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Replaces the helper's message with the name of the returned code, for
                    // example ErrorgettingEMMCFromPhoneError when the native getvar call failed.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }

                MSMChipset = getVarApi.GetvarResponse;
                // The phone value is recorded before the empty check, so an empty reading is still
                // stored.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "MSM_CHIPSET", MSMChipset);
                // The helper passes an empty reply through, so this check is what rejects it.
                if (String.IsNullOrEmpty(MSMChipset))
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("cpu read is empty"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    return (int)CfcNexTestErrorCodes.FastbootGetVarReturnEmptyValue;
                }

                // Wrapping both values in commas makes the test match whole list entries. For
                // example, ",A,B," contains ",B," but ",AB," does not; the match is
                // case-sensitive.
                msmChipset = "," + msmChipset + ",";
                // No trimming is done: a list stored as A, B becomes ,A, B, and a reply of B gives
                // ,B,, which is not found.
                string cpuPhone = "," + MSMChipset + ",";
                Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("cpu from phone is {0}, comparing with value {1}", cpuPhone, msmChipset),
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // The ordinal Contains also accepts a reply that itself holds a comma, so A,B
                // matches the list A,B,C across two entries.
                if (!msmChipset.Contains(cpuPhone))
                {
                    string errMsg = string.Format("business system firmware value <{0}> does not contain phone value <{1}>", msmChipset, cpuPhone);
                    Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Sets the message on failure so that the caller sees both values.
                    testResult = (int)CfcNexTestErrorCodes.FastbootMSMChipsetVerificationFailed;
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
                // Any exception raised in this method returns CfcExceptionOccured with its message
                // in ErrorMessage, and MSMChipset keeps whatever was assigned before the
                // exception.
                return testResult;
            }
            finally
            {
                // Runs on every path, including the early returns, so each enter log line has a
                // matching exit line.
                Logger.LogMessage(LogGroup, CurrentMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
