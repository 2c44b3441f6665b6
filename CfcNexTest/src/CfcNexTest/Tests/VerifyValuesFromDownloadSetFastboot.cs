/*
 * Compares a version read from the device through the inherited UTAG step with the VERSION value
 * from the business system's download set for the category in ValuestoValidate. Execute first gets
 * that version with GetDownloadSetData and records it as a component version. It then runs
 * base.Execute and compares CommandResponse with it, ignoring case. An empty device value returns
 * FirmwareVersionReadWasEmpty, a mismatch returns FirmwareVersionDidNotMatch, and a match returns
 * 0. Nonzero codes from the lookup or the base step are returned as they are. Because of this
 * order, the component version is recorded even when the device read later fails.
 */
#region usings

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;


using Pritatro.DraleBex.Conversions;

#endregion


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verify download set VERSION value through fastboot UTAG method
    /// </summary>   
    /// 
    [Test(
        Code = "VROADB",
        Name = "VERIFY_VALUES_FROM_DOWNLOADSET_THROUGH_FASTBOOT_UTAG",
        Group = "",
        CqaGroup = "",
        Description = "Verify order info using fastboot UTAG"
        )]    
    
    public class VerifyValuesFromDownloadSetFastboot : FastbootReadUTAG

    {
        /// <summary>
        /// The static initializer runs in the static constructor, so the log group is this class
        /// name, "VerifyValuesFromDownloadSetFastboot".
        /// </summary>
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
        /// <summary>
        /// Step property
        /// </summary>
        ///         
        [TestParameter(DefaultValue = "PERSONALIZED_FILE", Description = "identifiers to validate")]
        public string ValuestoValidate { get; set; }

        /// <summary>
        /// Main entry point for test execution
        /// </summary>
        /// <returns> 0 if test passes, negative number if test fails</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starts at 0 here. Every later path either overwrites it or returns directly.
            int iRetVal = 0;
            string fieldName = "CATEGORY";
            // These go to GetDownloadSetData as field name, category value and version field name.
            // With the default parameter, the category is "PERSONALIZED_FILE".
            string categoryValue = ValuestoValidate;
            string versionValue = "VERSION";
            string downloadSetSoftwareVersion = string.Empty;
            string responsesb = string.Empty;

            try
            {
                // Two missing-column error codes are handed to the lookup. A nonzero result ends
                // the step with that code before the device is read.
                iRetVal = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                                                                   fieldName,
                                                                   categoryValue,
                                                                   versionValue,
                                                                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                                                                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnBOOT_FLASH_FILE,
                                                                   ref parametricdata,
                                                                   out downloadSetSoftwareVersion);


                if (iRetVal != 0)
                    return iRetVal;

                // Runs before the device is read, so the business-system version is recorded for
                // ValuestoValidate even if the read or comparison then fails.
                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, ValuestoValidate, downloadSetSoftwareVersion);

                BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("value from business system for {0} is {1}", fieldName, downloadSetSoftwareVersion), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // The base step fills CommandResponse; its nonzero code is returned unchanged.
                iRetVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (iRetVal != 0)
                {
                    return iRetVal;
                }

                responsesb = CommandResponse;

                // A null or empty response returns FirmwareVersionReadWasEmpty without any
                // comparison.
                if (String.IsNullOrEmpty(responsesb))
                {
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("version read is empty"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    return (int)CfcNexTestErrorCodes.FirmwareVersionReadWasEmpty;
 
                }
                else
                {
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("version from phone is {0}", CommandResponse), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                    // The comparison is ordinal and ignores case: "v1.2a" matches "V1.2A", but a
                    // trailing space makes them differ.
                    if (!CommandResponse.Equals(downloadSetSoftwareVersion, StringComparison.OrdinalIgnoreCase))
                    {
                        string errormsg = string.Format("business system firmware value <{0}> does not match phone value <{1}>", downloadSetSoftwareVersion, CommandResponse);
                        BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                        parametricdata.ErrorMessage = errormsg;
                        return (int)CfcNexTestErrorCodes.FirmwareVersionDidNotMatch;
                    }
                    else
                    {
                        return 0;
                    }
                    
                }
             
            }
            catch (Exception ex)
            {
                string errormsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                iRetVal = (int)CfcNexTestErrorCodes.GeneralExceptionErrorCode;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Reached only after an exception; every other path returns inside try, and finally
            // still logs the exit.
            return iRetVal;
        }
    }
}
