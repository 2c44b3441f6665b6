/*
 * Verifies the phone's carrier country code against the business system. The expected value is
 * taken from the VERSION field of the download-set row whose CATEGORY is COUNTRY_CODE_VERIFY, and
 * it is recorded as a component version. Then "shell getprop ro.carrier" runs through the
 * inherited ADBSHELL Execute and CommandResponse is compared with the expected value. A failed
 * lookup or adb call returns its own code. A mismatch returns
 * CommercialBasebandBuildConfigurationVersionFailure with a message, and an exception returns
 * ProgrammingError.
 */
using System;
using System.Diagnostics;
using System.Management;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "KIAVERCC", Name = "VERIFY_KIA_COUNTRY_CODE_ADB",
        Group = "", CqaGroup = "",
        Description = "Verify KIA Country Code using adb command")]
    [DownloadSet(CategoryName = "COUNTRY_CODE_VERIFY",
            CategoryMissingErrorCode =
                CfcNexTestErrorCodes.
                    DownloadSetIsMissingCategoryColumnCOUNTRYCODE)]
    public class VerifyKiaCountryCodeADB : ADBSHELL
    {
        private readonly string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Reset at the start of each run, then set to the phone's response so callers can read the
        /// last value seen.
        /// </summary>
        public string countryCode { get; set; }

        public override int Execute(string testname,
            int portNumber,
            testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string currentmethod =
                System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentmethod,
                "enter...",
                TraceEventType.Information, AddTimeToLogMessage);

            int returncode = 0;
            string CATEGORY_NAME = "CATEGORY";
            string CATEGORY_VALUE = "COUNTRY_CODE_VERIFY";
            string FIELD_VERSION_NAME = "VERSION";
            string phoneExpectedVersion = string.Empty;
            countryCode = string.Empty;
            // Set before the try on every run, so the base call always runs this one getprop
            // query.
            Command = "shell getprop ro.carrier";

            try
            {
                returncode = (int) CfcTestUtilities.GetDownloadSetData(
                    CurrentPhoneUnitData,
                    CATEGORY_NAME,
                    CATEGORY_VALUE,
                    FIELD_VERSION_NAME,
                    CfcNexTestErrorCodes.
                        DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.
                        DownloadSetIsMissingCategoryColumnCOUNTRYCODE,
                    ref parametricdata,
                    out phoneExpectedVersion);
                
                // Any nonzero lookup code is returned at once, before anything is recorded or sent
                // to the phone.
                if (returncode != 0)
                {
                    return returncode;
                }

                /* get the value for adding to download status xml in this case
                  name of the category and value as downloadset */
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData,
                    CATEGORY_NAME,
                    phoneExpectedVersion);

                /* execute the current test to read from the device*/
                returncode = base.Execute(testname, portNumber,
                    testcommandsharp, ref parametricdata);
                if (returncode != 0)
                {
                    
                    return returncode;
                }

                // The response is used as is, with no trimming, so any extra whitespace in it
                // takes part in the comparison.
                countryCode = CommandResponse;
                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format(
                        "CountryCode version from phone is {0}",
                        countryCode),
                    TraceEventType.Information, AddTimeToLogMessage);

                // The comparison is ordinal, so it is case- and character-exact. For example,
                // expected "US" against a response of "us" fails.
                if (!countryCode.Equals(phoneExpectedVersion,
                    StringComparison.Ordinal))
                {
                    string msg = String.Format(
                        "business system countrycode value <{0}> does not match phone value <{1}>",
                        phoneExpectedVersion, countryCode);
                    Logger.LogMessage(LogGroup, currentmethod,
                        msg,
                        TraceEventType.Error, AddTimeToLogMessage);
                    // A mismatch reports this error code and puts both values in
                    // parametricdata.ErrorMessage.
                    returncode = (int) CfcNexTestErrorCodes
                        .CommercialBasebandBuildConfigurationVersionFailure;
                    parametricdata.ErrorMessage = msg;
                }
                else
                {
                    returncode = 0;
                }
               
                return returncode;
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format("Exception raised"),
                    TraceEventType.Error, AddTimeToLogMessage);

                string msg = String.Format(
                    "Exception Message {0}, Stack Trace {1}", e.Message,
                    e.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                return (int) CfcNexTestErrorCodes.ProgrammingError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethod,
                    "exit...",
                    TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// The two codes listed under the PreCondition attribute are 0 and TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = (int) CfcNexTestErrorCodes.TestSkipped
        }
    }
}
