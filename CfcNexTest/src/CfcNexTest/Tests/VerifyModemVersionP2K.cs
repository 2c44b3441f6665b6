/*
 * Reads the flex version in TCMD mode through ReadFlexVersionP2K and accepts it when it ends with
 * one of the comma-separated suffixes in ExpectedVersions, compared case-insensitively. The
 * outcome sets ResultReading to Retail or Engg and writes a MODEM_STATUS column of GOOD or BAD. A
 * failed read returns the helper's code with ResultReading set to Fail.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "VMDVPK",
        Name = "VERIFY_MODEM_VERSION_P2K",
        Group = "VERSION",
        CqaGroup = "Cfc Verification",
        Description = "Verify modem version")]
    public class VerifyModemVersionP2K : BaseTest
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
        /// Comma-separated endings, trimmed before matching; the default accepts Z or R.
        /// </summary>
        [TestParameter(DefaultValue = "Z,R", Description = "Expected ending chars of the modem version")]
        public string ExpectedVersions
        {
            get;
            set;
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, TraceComment.ENTERING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            var readFlexVersion = new ReadFlexVersionP2K();
            // The helper runs with no extra setup. Its failure code is returned unchanged, and the
            // exit message is then not logged.
            int retVal = readFlexVersion.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            if (retVal != (int)CfcNexTestErrorCodes.Success)
            {
                Logger.LogMessage(LogGroup, methodName, "Failed to read flex version from the phone in TCMD mode", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                parametricdata.ResultReading = (int)ModemResults.Fail;
                return retVal;
            }

            Logger.LogMessage(LogGroup, methodName, string.Format("Flex version read from phone is {0}", readFlexVersion.Version), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            string[] arr = ExpectedVersions.Split(',');
            // The whole Version string is matched as it is, without the splitting and comma
            // removal used for the fastboot response; for example, "XYZ1.2R" matches the default
            // through "R".
            string versionRead = readFlexVersion.Version;
            // Stays UnsupportedTypeOfModemVersion unless an ending matches; an entry that is empty
            // after trimming matches any version.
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

            // The column is added before the status is written; the codes from SetUnitDataSetData
            // are not checked.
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
