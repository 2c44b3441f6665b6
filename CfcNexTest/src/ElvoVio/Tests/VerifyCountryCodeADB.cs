/*
 * Checks that the phone's country-code property, read over ADB, equals the COUNTRY_CODE value from
 * the unit's download set exactly. The expected value is fetched first and added to the component
 * versions. The inherited Execute is then called with Command set, and its CommandResponse becomes
 * countryCode. A mismatch is reported through the CountryCodeMismatch return code, with both
 * values in ErrorMessage; ResultReading is not written by this class. Exceptions inside the steps
 * are caught and mapped to the generic exception code.
 */
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ElvoVio.Tests
{
    [Test(Code = "LENVERCC", Name = "VERIFY_EVRITRA_COUNTRY_CODE_ADB", Group = "", CqaGroup = "", Description = "Verify EVRITRA Country Code using adb command")]
    [DownloadSet(CategoryName = "COUNTRY_CODE",
                    CategoryMissingErrorCode = ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE)]
    public class VerifyCountryCodeADB : ADBSHELL
    {
        private string LogGroup => loggroup;
        /// <summary>
        /// The field initializer runs in the constructor, so the name resolves to this class,
        /// "VerifyCountryCodeADB", which is used as the log group.
        /// </summary>
        string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #region Pre-Condition Enum
        /// <summary>
        /// Only 0 and 3 are declared, and this class writes neither of them to ResultReading.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        #endregion

        #region Test Output Properties
        public string countryCode { get; set; }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logGroupAppend2 = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logGroupAppend2, "enter...",
                              TraceEventType.Information, AddTimeToLogMessage);
            int returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;
            string category = "CATEGORY";
            string COUNTRYCODE_DATA_CATEGORY = "COUNTRY_CODE";
            string countryReq = "VERSION";
            string bvalue = string.Empty;

            // Cleared on each run so that a run which stops early exposes an empty code instead of
            // the previous unit's.
            countryCode = string.Empty;  // initial value

            // Set before base.Execute; once that call returns, CommandResponse is read as the
            // phone value.
            Command = "shell getprop ro.evritra.easyimage.code";  //get the property from the phone

            try
            {
                //require exact match only for this test, don't allow contain
                returnCode = (int)MivoriaTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, COUNTRYCODE_DATA_CATEGORY, countryReq,
                                                                      ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                      ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE,
                                                                      ref parametricdata, out bvalue);
                // A missing or failed download-set lookup returns its own code before the phone is
                // queried; the finally block still logs the exit.
                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                //add to list of component versions
                MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, category, bvalue);

                returnCode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                countryCode = this.CommandResponse;

                Logger.LogMessage(LogGroup, logGroupAppend2, string.Format("CountryCode version from phone is {0}", countryCode),
                                  TraceEventType.Information, AddTimeToLogMessage);

                // Ordinal comparison is case-sensitive and nothing is trimmed: an expected "AB"
                // against a phone value of "ab" fails.
                if (!countryCode.Equals(bvalue, StringComparison.Ordinal))
                {
                    string errorMessage = string.Format("business system countrycode value <{0}> does not match phone value <{1}>", bvalue, countryCode);
                    Logger.LogMessage(LogGroup, logGroupAppend2, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)ElvoVioErrorCodes.CountryCodeMismatch;
                    // Both the business value and the phone value go into ErrorMessage, so the
                    // report shows what differed.
                    parametricdata.ErrorMessage = errorMessage;
                }
                else
                {
                    returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;
                }
            }


            catch (Exception exceptionObject)
            {
                Logger.LogMessage(LogGroup, logGroupAppend2, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string err_msg = string.Format("Exception Message {0}, Stack Trace {1}", exceptionObject.Message, exceptionObject.StackTrace);
                Logger.LogMessage(LogGroup, logGroupAppend2, err_msg, TraceEventType.Error, AddTimeToLogMessage);
                // An exception from the lookup, the shell step or the comparison ends here, and
                // only its message is stored.
                parametricdata.ErrorMessage = exceptionObject.Message;
                returnCode = (int)ElvoVioErrorCodes.DefaultSwvsrexceptionCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logGroupAppend2, "exit...",
                                  TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
    }
}
