/*
 * Checks that a UTAG value read from the device equals the unit-dataset field named by
 * ValuestoValidate, which is TRACK_ID by default. Execute fetches the field with
 * GetUnitDataSetData, logs it, runs base.Execute to fill CommandResponse, and compares exactly,
 * case included. A match returns 0 with the response as TestTextValue. A difference returns
 * UnitDataSetTrackIdFieldDoesNotMatchPhoneValue, with the message in ErrorMessage. A
 * TestCommandException maps to GetUnitDataSetDataFailed, and other exceptions to
 * GeneralExceptionErrorCode. Nonzero codes from the lookup or the base step pass through
 * unchanged.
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
    /// Verify the unit dataset values through fastboot UTAG method
    /// </summary>
    ///
    
    [Test(
        Code = "VRUUTA",
        Name = "VERIFY_VALUES_FROM_UNITDATASET_THROUGH_FASTBOOT_UTAG",
        Group = "",
        CqaGroup = "",
        Description = "Verify unit dataset info using fastboot UTAG"
        )]
    [UnitDataSet(FieldName = "MSN", IsValueRequired = false)]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
                   
    public class VerifyValuesFromUnitDataSetFastboot : FastbootReadUTAG

    {
        /// <summary>
        /// The static initializer runs in the static constructor, so the log group is this class
        /// name, "VerifyValuesFromUnitDataSetFastboot".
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
        [TestParameter(DefaultValue = "TRACK_ID", Description = "identifiers to validate")]
        public string ValuestoValidate { get; set; }
       
        /// <summary>
        /// Main entry point for test execution
        /// </summary>
        /// <returns> 0 if test passes, negative number if test fails</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Every path through the try block or a catch overwrites this starting value.
            int iRetVal = (int)CfcNexTestErrorCodes.UnknownError;
            string fieldName = ValuestoValidate;
            string businessSystemValue = string.Empty;

            try
            {
                // The field name comes from ValuestoValidate, and UnitDataSetTrackIdFieldMissing
                // is the missing-field code given to the lookup. A nonzero result returns before
                // the device is read.
                iRetVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                                                                    fieldName,
                                                                    CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing,
                                                                    ref parametricdata,
                                                                    out businessSystemValue);
                if (iRetVal != 0)
                    return iRetVal;


                BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("value from business system for {0} is {1}",fieldName, businessSystemValue), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                
                // The base step fills CommandResponse. A nonzero return code is passed on;
                // otherwise it is replaced by the comparison result below.
                iRetVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (iRetVal != 0)
                    return iRetVal;

                // String.Equals here is ordinal and case-sensitive, unlike the order-info check:
                // "ab12" does not match "AB12". A null CommandResponse throws and ends in the
                // general catch.
                if(CommandResponse.Equals(businessSystemValue))
                {
                    iRetVal = 0;
                    parametricdata.TestTextValue = CommandResponse;
                }
                else
                {
                    string errormsg = string.Format("business system {0} value {1} does not match phone value {2}", fieldName, businessSystemValue, CommandResponse);
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // A mismatch reports this code whichever field ValuestoValidate names; the
                    // field name appears only in the message.
                    iRetVal = (int)CfcNexTestErrorCodes.UnitDataSetTrackIdFieldDoesNotMatchPhoneValue;
                    parametricdata.ErrorMessage = errormsg;
                }
            }
            catch (testcommandsharp.TestCommandException tex)
            {
                parametricdata.ErrorMessage = tex.Message;
                // Listed before the general catch, as C# requires; test command failures during
                // the read report GetUnitDataSetDataFailed.
                iRetVal = (int)CfcNexTestErrorCodes.GetUnitDataSetDataFailed;
                string errormsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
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

            // Reached after the comparison or a catch; the early returns above skip it, but
            // finally still logs the exit for them.
            return iRetVal;
        }
    }
}
