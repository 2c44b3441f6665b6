/*
 * Checks that a fastboot getvar value read from the device appears in a comma-separated list of
 * allowed values stored for a download-set category. Execute first looks up the VERSION column of
 * the category named by DownloadSetCategoryName through CfcTestUtilities.GetDownloadSetData. If
 * that lookup fails, it returns before the device is queried. Otherwise it runs a
 * FastBootGetvarApi test for GetVarName with the same port and parametricdata, records the phone's
 * value as a component version, and compares whole list entries by wrapping both strings in
 * commas.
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
    [Test(Code = "VGETVA", Name = "VERIFY_GET_VAR_FASTBOOT", Group = "VERSION", CqaGroup = "Cfc Verification",
        Description = "generic verify getvar values")]
    public class VerifyGetVarFastbootFromDownloadSet : BaseTest
    {
        #region Parameters
        private String LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "", Description = "name of the getvar variable to query for")]
        public String GetVarName
        {
            get;
            set;
        }

        [TestParameter(DefaultValue = "", Description = "download set record containing the value(s) to verify")]
        public String DownloadSetCategoryName
        {
            get;
            set;
        }
        /// <summary>
        /// When false, an empty getvar response returns FastbootGetVarReturnEmptyValue. When true,
        /// the empty value goes on to the list comparison.
        /// </summary>
        [TestParameter(DefaultValue = "false",
            Description = "detemines if empty value is valid for getvar response")]
        public bool GetVarResponseEmptyValueValid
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
        /// Returns TEST_PASS only when the download-set lookup, the getvar read and the list check
        /// all pass.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, CurrentMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int testResult = (int)CfcNexTestErrorCodes.TEST_PASS;
            string category = "CATEGORY";
            string categoryName = DownloadSetCategoryName;
            string columnName = "VERSION";
            string versionFromOptools = string.Empty;

            try
            {
                // Returns early with the lookup's own code; versionFromOptools is used only after
                // that lookup has passed.
                testResult = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, categoryName, columnName, 
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                    ref parametricdata, out versionFromOptools);
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    return testResult;
                }

                //fastboot getvar <GetVarName> command
                //use the FastBootGetvarApi test
                FastBootGetvarApi getVarApi = new FastBootGetvarApi();
                // GetvarElement is assigned after UpdateFrom, so this test's GetVarName is the
                // name that gets queried.
                getVarApi.UpdateFrom(this);
                getVarApi.GetvarElement = GetVarName;
                // parametricdata is passed by ref, so the ErrorMessage, ResultReading and
                // variable-reading flag written by the inner test land in this test's data.
                testResult = getVarApi.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (testResult != (int)CfcNexTestErrorCodes.TEST_PASS)
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("fastboot {0} read failed with return code {1}", GetVarName, testResult), 
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Replaces the inner error message with the enum name of the inner return
                    // code.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
                    return testResult;
                }
                // Recorded before the empty check, so an empty reading is still stored even when
                // the test then fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, categoryName, getVarApi.GetvarResponse);
                if ((!GetVarResponseEmptyValueValid) && 
                    String.IsNullOrEmpty(getVarApi.GetvarResponse))
                {
                    Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("{0} read is empty", GetVarName),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    return (int)CfcNexTestErrorCodes.FastbootGetVarReturnEmptyValue;
                }

                // Wrapping both sides in commas makes Contains match whole entries only. The list
                // "1A,1B" becomes ",1A,1B," and the phone value "1B" becomes ",1B,", which
                // matches. The phone value "1" becomes ",1," and does not match. An allowed empty
                // response becomes ",," and matches only an empty list or one with an empty entry,
                // such as "1A,,1B".
                versionFromOptools = "," + versionFromOptools + ",";
                string checksumVersionPhone = "," + getVarApi.GetvarResponse + ",";
                Logger.LogMessage(LogGroup, CurrentMethodName, String.Format("{0} from phone is {1}, comparing with value {2}", GetVarName, checksumVersionPhone, versionFromOptools),
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                if (!versionFromOptools.Contains(checksumVersionPhone))
                {
                    string errMsg = string.Format("business system value <{0}> does not contain phone value <{1}>", versionFromOptools, checksumVersionPhone);
                    Logger.LogMessage(LogGroup, CurrentMethodName, errMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // On a mismatch, the message names both wrapped strings, and the code is set
                    // for the single return below.
                    testResult = (int)CfcNexTestErrorCodes.FastbootGetVarValueVerificationFailed;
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
