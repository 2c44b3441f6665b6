/*
 * Compares the phone's internal software version property, read over ADB, with the SWVERSION value
 * from the unit's order information, ignoring case. GetOrderInfoData supplies the expected value,
 * which is recorded as a component version under the SWVERSION category before the phone is
 * queried. The inherited Execute is then called with Command set, and its CommandResponse is both
 * compared and exposed through swVersion. A mismatch returns SwVersionMismatch with both values in
 * ErrorMessage; exceptions map to the generic exception code.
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
    [Test(Code = "LNVSWVFT", Name = "VERIFY_EVRITRA_SW_VERSION", Group = "VERSION", CqaGroup = "Mivoria Verification",
        Description = "verifies Evritra SW version using ADB")]
    [OrderInfo(TagName = "SWVERSION", IsValueRequired = true, TagOrValueMissingErrorCode=ElvoVioErrorCodes.OrderInfoSwVersionFieldMissing)]
    public class VerifySwVersionADB : ADBSHELL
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
        /// Not reset at the start of Execute, so if a run returns before the read, the property
        /// keeps the value it held before.
        /// </summary>
        public string swVersion { get; set; }
        #endregion

        public override Int32 Execute(string testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logGroupAppend = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logGroupAppend, "enter...",
                              TraceEventType.Information, AddTimeToLogMessage);
            Int32 returnCode = (int)ElvoVioErrorCodes.DefaultSuccessCode;
            string categorySw = "SWVERSION";
            string bvalue = string.Empty;
            string swReq = string.Empty;
            
            Command = "shell getprop ro.product.sw.internal.version";

            try
            {
                // The order-info lookup places the expected version in bvalue; if it returns a
                // non-success code, that code is returned as is, before any ADB command runs.
                returnCode = (int)MivoriaTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, categorySw, false, ElvoVioErrorCodes.OrderInfoSwVersionFieldMissing,
                     ref parametricdata, out bvalue);

               
                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                //add to list of component versions
                MivoriaTestUtilities.AddComponentVersion(CurrentPhoneUnitData, categorySw, bvalue);

                // Runs the command set above. It follows AddComponentVersion, so the expected
                // version is recorded even if this read fails.
                returnCode = (int)base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if(returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                // The phone value, also handed out through the swVersion output property.
                swReq = this.CommandResponse;
                swVersion = swReq;

                if (returnCode != (int)ElvoVioErrorCodes.DefaultSuccessCode)
                {
                    return returnCode;
                }

                Logger.LogMessage(LogGroup, logGroupAppend, string.Format("sw version from phone is {0}", swReq),
                                  TraceEventType.Information, AddTimeToLogMessage);

                // Case is ignored: an expected "ab-12" and a phone value of "AB-12" match, while
                // any other character difference fails.
                if (!swReq.Equals(bvalue, StringComparison.OrdinalIgnoreCase))
                {
                    string errorMessage = string.Format("business system firmware value <{0}> does not match phone value <{1}>", bvalue, swReq);

                    Logger.LogMessage(LogGroup, logGroupAppend, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    returnCode = (int)ElvoVioErrorCodes.SwVersionMismatch;
                    // ErrorMessage gets both values, so the report shows the expected and the
                    // actual version side by side.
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
                // Only the exception message reaches ErrorMessage; the stack trace is logged.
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
