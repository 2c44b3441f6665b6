/*
 * Reads the phone's incremental build version over ADB and compares it, ignoring case, with the
 * FSG_VERSION value from the unit's download set. The expected value is fetched and recorded as a
 * component version before the phone is queried. The inherited Execute is then called with Command
 * set, and its CommandResponse becomes swVersion. A mismatch returns SwVersionMismatch with both
 * values in ErrorMessage, and an exception in the steps becomes the generic exception code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;
using Microsoft.VisualBasic;

namespace ElvoVio.Tests
{
    [Test(Code = "LNVSWVCT", Name = "VERIFY_EVRITRA_SW_VERSION_CUSTOMER", Group = "VERSION", CqaGroup = "Mivoria Verification",
            Description = "verifies Evritra Customer sw version using ADB")]
    [DownloadSet(CategoryName = "FSG_VERSION",
                 CategoryMissingErrorCode = ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnFSG_VERSION)]
    public class VerifyCTSwVersionADB : ADBSHELL
    {
        #region Pre-Condition Enum
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
        #endregion

        #region Test Output Properties
        /// <summary>
        /// Output property holding the phone value; it is emptied at the start of each run, so an
        /// early failure exposes no stale version.
        /// </summary>
        public string swVersion { get; set; }
        #endregion

        public override Int32 Execute(string testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logGroupAppend = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logGroupAppend, "enter...",
                              TraceEventType.Information, AddTimeToLogMessage);
            Int32 returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;
            string category = "CATEGORY";
            string FSG_VERSION_DATA_CATEGORY = "FSG_VERSION";
            string swReq = "VERSION";
            string bvalue = string.Empty;

            swVersion = string.Empty; // initial value
            
            // Assigned before base.Execute, because CommandResponse is read as the phone value
            // after that call.
            Command = "shell getprop ro.build.version.incremental";

            try
            {
                //exact match only for this test
                returnCode = (int)MivoriaTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, FSG_VERSION_DATA_CATEGORY, swReq, ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumn,
                 ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumnFSG_VERSION, ref parametricdata, out bvalue);
                // A failed lookup returns its download-set error code directly, before any ADB
                // command is sent.
                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                //add to list of component versions
                MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, category, bvalue);

                // Runs after the expected version has been added to the component list, so that
                // entry exists even when this read fails.
                returnCode = (int)base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                swVersion = this.CommandResponse;

                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                Logger.LogMessage(LogGroup, logGroupAppend, string.Format("sw version from phone is {0}", swVersion),
                                  TraceEventType.Information, AddTimeToLogMessage);

                // OrdinalIgnoreCase treats an expected "ab12c" and a phone value of "AB12C" as a
                // match. Any other character difference, spaces included, is a mismatch.
                if (!swVersion.Equals(bvalue, StringComparison.OrdinalIgnoreCase))
                {
                    string errorMessage = string.Format("business system firmware value <{0}> does not match phone value <{1}>", bvalue, swVersion);

                    Logger.LogMessage(LogGroup, logGroupAppend, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)ElvoVioErrorCodes.SwVersionMismatch;
                    // Unlike the exception path, ErrorMessage here carries both the expected value
                    // and the phone value.
                    parametricdata.ErrorMessage = errorMessage;
                }
                else
                {
                    returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;
                }
            }
            catch (Exception exceptionObject)
            {
                Logger.LogMessage(LogGroup, logGroupAppend, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string err_msg = string.Format("Exception Message {0}, Stack Trace {1}", exceptionObject.Message, exceptionObject.StackTrace);
                Logger.LogMessage(LogGroup, logGroupAppend, err_msg, TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message is stored; the stack trace goes to the log.
                parametricdata.ErrorMessage = exceptionObject.Message;
                returnCode = (int)ElvoVioErrorCodes.DefaultSwvsrexceptionCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logGroupAppend, "exit...",
                                  TraceEventType.Information, AddTimeToLogMessage);
            }
            return returnCode;
        }
    }
}
