/*
 * Reads the phone's country-code property over ADB and compares it, case-sensitively, with the
 * COUNTRY_CODE value from the unit's download set. The expected value is fetched and recorded as a
 * component version first. The inherited Execute is then called with Command already set, and its
 * CommandResponse is taken as the phone value. The outcome goes both to the return code and to
 * parametricdata.ResultReading, which holds a PreConditionEnum number on a match or a mismatch. An
 * exception inside the test steps becomes the generic exception code, with its message in
 * parametricdata.ErrorMessage.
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
    [Test(Code = "LENDETCC", Name = "DETERMINE_EVRITRA_COUNTRY_CODE_ADB", Group = "", CqaGroup = "", Description = "Determine EVRITRA Country Code using adb command")]
    [DownloadSet(CategoryName = "COUNTRY_CODE",
                    CategoryMissingErrorCode = ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE)]
    public class DetermineCountryCodeADB : ADBSHELL
    {
        private string LogGroup => loggroup;
        /// <summary>
        /// Set in a field initializer, which runs inside the constructor, so GetCurrentMethod
        /// returns the constructor and DeclaringType.Name gives the class name,
        /// "DetermineCountryCodeADB", used as the log group.
        /// </summary>
        string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #region Pre-Condition Enum
        /// <summary>
        /// Numbers written to parametricdata.ResultReading: this class stores 5 on a match and 7 on
        /// a mismatch, and never writes 0 or 3 itself.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            CountryCodeMatch = 5,
            CountryCodeNOMatch = 7
        }
        #endregion

        #region Test Output Properties
        /// <summary>
        /// Output property holding the raw phone value; it is reset to empty at the start of each
        /// run, so a run that stops early exposes no stale code.
        /// </summary>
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

            countryCode = string.Empty;  // initial value

            // Must be assigned before base.Execute, because CommandResponse is read as the phone
            // value once that call returns.
            Command = "shell getprop ro.evritra.easyimage.code";  //get the property from the phone

            try
            {
                //require exact match only for this test, don't allow contain
                returnCode = (int)MivoriaTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, COUNTRYCODE_DATA_CATEGORY, countryReq,
                                                                      ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                      ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnCOUNTRYCODE,
                                                                      ref parametricdata, out bvalue);
                // A failed download-set lookup returns its own code before any ADB command is
                // sent; the finally block still logs the exit and countryCode stays empty.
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

                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                Logger.LogMessage(LogGroup, logGroupAppend2, string.Format("CountryCode version from phone is {0}", countryCode),
                                  TraceEventType.Information, AddTimeToLogMessage);

                // Ordinal comparison is exact and case-sensitive, and nothing is trimmed here: an
                // expected "AB" against a phone value of "ab" or "AB " counts as a mismatch.
                if (!countryCode.Equals(bvalue, StringComparison.Ordinal))
                {
                    // A mismatch is recorded twice, as ResultReading 7 and as the
                    // CountryCodeMismatch return code; on this path the message is only logged,
                    // not written to ErrorMessage.
                    parametricdata.ResultReading = (int)PreConditionEnum.CountryCodeNOMatch;

                    string errorMessage = string.Format("business system countrycode value <{0}> does not match phone value <{1}>", bvalue, countryCode);
                    Logger.LogMessage(LogGroup, logGroupAppend2, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)ElvoVioErrorCodes.CountryCodeMismatch;
                }
                else
                {
                    // A match stores ResultReading 5 and sets the success code again.
                    parametricdata.ResultReading = (int)PreConditionEnum.CountryCodeMatch;
                    returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;
                }
            }


            catch (Exception exceptionObject)
            {
                Logger.LogMessage(LogGroup, logGroupAppend2, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string err_msg = string.Format("Exception Message {0}, Stack Trace {1}", exceptionObject.Message, exceptionObject.StackTrace);
                Logger.LogMessage(LogGroup, logGroupAppend2, err_msg, TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message goes to ErrorMessage; the stack trace reaches the log
                // alone.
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
