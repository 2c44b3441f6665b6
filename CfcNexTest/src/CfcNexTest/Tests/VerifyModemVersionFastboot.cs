/*
 * Checks the baseband version reported in fastboot against a list of accepted endings and records
 * the result. A FastBootGetvarApi helper queries "version-baseband". The first space-separated
 * token of its response, with commas removed, is matched case-insensitively against each
 * comma-separated suffix in ExpectedVersions. A match gives Success, ResultReading Retail and
 * MODEM_STATUS GOOD; no match gives UnsupportedTypeOfModemVersion, Engg and BAD. There is no try
 * block, so exceptions propagate to the caller.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "VMDVFB",
        Name = "VERIFY_MODEM_VERSION_FASTBOOT",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Verify modem version in fastboot")]
    public class VerifyModemVersionFastboot : BaseTest
    {
        /// <summary>
        /// Logging group, resolved by reflection to this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Comma-separated endings, trimmed before matching; the default accepts a version ending
        /// in Z or R.
        /// </summary>
        [TestParameter(DefaultValue = "Z,R", Description = "Expected ending chars of the modem version")]
        public string ExpectedVersions
        {
            get;
            set;
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, TraceComment.ENTERING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            var ftmFastbootModemVersion = new FastBootGetvarApi();
            ftmFastbootModemVersion.UpdateFrom(this);
            ftmFastbootModemVersion.GetvarElement = "version-baseband";
            // If the helper fails, its own code is returned with ResultReading set to Fail. In
            // that case MODEM_STATUS is not written and the exit message is not logged.
            int retVal = ftmFastbootModemVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            if (retVal != (int)CfcNexTestErrorCodes.Success)
            {
                Logger.LogMessage(LogGroup, methodName, "Failed to read flex version from the phone in fastboot mode", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                parametricdata.ResultReading = (int)ModemResults.Fail;
                return retVal;
            }

            // Example: a response "ABC123Z, x" splits into "ABC123Z," and "x", giving versionRead
            // "ABC123Z". With fewer than two tokens, versionRead stays empty and only an empty
            // expected entry can match it.
            string[] strArr = ftmFastbootModemVersion.GetvarResponse.Trim().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            string versionRead = string.Empty;
            if (strArr.Length > 1)
            {
                versionRead = strArr[0].Replace(",", string.Empty);
            }

            Logger.LogMessage(LogGroup, methodName, string.Format("Flex version read from phone is {0}", versionRead), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            string[] arr = ExpectedVersions.Split(',');
            // retVal starts as the no-match code and becomes Success on the first matching ending.
            // An entry that is empty after trimming, as in "Z,", matches any version, because
            // EndsWith with an empty string is true.
            retVal = (int)CfcNexTestErrorCodes.UnsupportedTypeOfModemVersion;

            foreach (string str in arr)
            {
                if (versionRead.EndsWith(str.Trim(), StringComparison.CurrentCultureIgnoreCase))
                {
                    Logger.LogMessage(LogGroup, methodName, "Match found with " + str, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.Success;
                    break;
                }
            }

            // The column is added before the status is written. The codes returned by
            // SetUnitDataSetData are not checked, so the step's result depends only on the match.
            CurrentPhoneUnitData.UnitDataSet.AddColumn("MODEM_STATUS");
            if (retVal == (int)CfcNexTestErrorCodes.Success)
            {
                parametricdata.ResultReading = (int)ModemResults.Retail;
                CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "MODEM_STATUS", "GOOD", CfcNexTestErrorCodes.UnknownError, ref parametricdata);

            }
            else
            {
                parametricdata.ResultReading = (int)ModemResults.Engg;
                CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "MODEM_STATUS", "BAD", CfcNexTestErrorCodes.UnknownError, ref parametricdata);
            }

            Logger.LogMessage(LogGroup, methodName, TraceComment.EXITING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            return retVal;
        }

        /// <summary>
        /// Precondition outcomes: passed, failed or skipped.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum : int
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestFailed = (int)CfcNexTestErrorCodes.TestFail,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedBecauseOfPreCondition,
        }
    }
}
