using System;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// verifies if service provider subsidy lock is required
    /// </summary>
    [Test(Code = "ISSPLK", Name = "IS_SERVICE_PROVIDER_SUBSIDY_LOCK_REQUIRED", Group = "SUBSIDY_LOCK", Description = "verifies if service provider subsidy lock is required")]
    [OrderInfo(TagName = "DEVELOPER_EDITION", IsValueRequired = true,
 TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing)]
    public class IsServiceProviderSubsidyLockRequired : IsSubsidyLockRequired
    {
        /// <summary>
        /// precondition that can come back
        /// </summary>

        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// all has gone good
            /// </summary>
            TestPassed,

            /// <summary>
            /// test was skipped
            /// </summary>

            TestSkipped = 3,
            /// <summary>
            /// unit must be subsidy locked
            /// </summary>
            SubsidyLockRequired = 5,
            /// <summary>
            /// unit does not need to be subsidy locked
            /// </summary>
            SubsidyLockNotRequired = 6
        }


        //the name of the function that is being logged, usefull for debugging purposes
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Evaluated once per instance; DeclaringType is this class, so log entries are grouped
        /// under its name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Tests to see if the unit requires service provider subsidy locking, 
        /// turns off subsidy lock for developer edition phones, since they will not have FSG lock activated
        /// </summary>
        /// <param name="testname">name of the test, can be empty string</param>
        /// <param name="portNumber">port number being used</param>
        /// <param name="testcommandsharp">reference to libtestcommandsharp dll used to TestCommand plus devices</param>
        /// <param name="parametricdata">ParametricDataStruct returned</param>
        /// <returns>error code</returns>
        public override int Execute(string testname, int portNumber, 
            testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            // Set first so the reading is flagged as variable even when the order lookup fails.
            parametricdata.TestHasVariableResultReading = true;

            //get the dataset data
            string developerEdition = string.Empty;
            // DEVELOPER_EDITION must be present in the order data; without it the base class is
            // never run.
            int returnStatus = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "DEVELOPER_EDITION", true,
                CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing, ref parametricdata, out developerEdition);
            if (returnStatus != (int)CfcNexTestErrorCodes.TestOkStatus)
            {
                return returnStatus;
            }

            // Set just before base.Execute, the only call shown to follow it; it replaces any
            // earlier seemLocation value.
            seemLocation = "7420";

            //always let the base class execute and determine required state first
            returnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            if (returnStatus == (int)CfcNexTestErrorCodes.TestOkStatus)
            {
                // Case-insensitive match on "yes"; any other value leaves the base decision
                // unchanged.
                if (!string.IsNullOrEmpty(developerEdition) && developerEdition.ToLower().Equals("yes"))
                {
                    Logger.LogMessage(LogGroup, functionName, "DEVELOPER_EDITION tag set to \"yes\", setting subsidy lock required to \"false\"",
                        TraceEventType.Information, AddTimeToLogMessage);
                    // Clears the shared flag, so later steps also treat the unit as not requiring
                    // a lock.
                    CurrentPhoneIdentifiers.IsSubsidyLockRequired = false;
                }

                // Readings 5 and 6 match those of the network lock required test.
                if (CurrentPhoneIdentifiers.IsSubsidyLockRequired)
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.SubsidyLockRequired;
                }
                else
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.SubsidyLockNotRequired;
                }
            }

            return returnStatus;
        }
    }
}
