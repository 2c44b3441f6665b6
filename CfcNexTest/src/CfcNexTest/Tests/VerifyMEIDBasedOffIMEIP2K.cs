/*
 * Checks the IMEI read from the phone against the MEID value held in the unit data set by
 * comparing their first MEID_COMPARE_LENGTH characters. Execute validates the MEID value first,
 * then sets the location and runs the inherited read, so nothing is sent to the phone when the
 * value is missing or malformed. After a successful read there are three outcomes. A prefix match
 * with a non-default IMEI passes. A default IMEI is DefaultImeiReturned whatever the prefix. Any
 * other mismatch is GenericError.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using global::CfcNexTest.DataAccess;
    using global::testcommandsharp;

    [Test(Code = "VMIP2K",
        Name = "VERIFY_MEID_BASED_OFF_IMEI_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "Cfc Verification",
        Description = "Verify MEID based off IMEI using P2K command")]
    [UnitDataSet(FieldName = "MEID")]
    public class VerifyMEIDBasedOffIMEIP2K : ReadIMEIP2KBase
    {
        //**************************************************************************/
        //***********************  ENUM DEFINITIONS  *******************************/
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private static string LogGroup
        {
            get { return loggroup; }
        }
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retValue = (int)CfcNexTestErrorCodes.GenericError;
            string unitDataSetFieldName = "MEID";
            string errorMessage = string.Empty;
            string MEIDBasedOffIMEI = string.Empty;
            try
            {

                // A missing MEID field or value ends the test with the GetUnitDataSetData result
                // before any other step.
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing,
                    ref parametricdata, out MEIDBasedOffIMEI);
                if (retValue != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retValue;
                }
                // The MEID must pass the length check against MEID_LENGTH and MEID_CHECK_LENGTH
                // and contain only decimal digits; otherwise UnitDataSetMEIDValueInvalid is
                // returned.
                if (!CfcTestUtilities.ValidateLength(MEIDBasedOffIMEI, CfcNexTestConstants.MEID_LENGTH, CfcNexTestConstants.MEID_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(MEIDBasedOffIMEI))
                {
                    errorMessage = string.Format("value from business system for {0} is {1} is invalid", unitDataSetFieldName, MEIDBasedOffIMEI);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return (int)CfcNexTestErrorCodes.UnitDataSetMEIDValueInvalid;
                }
                Logger.LogMessage(LogGroup, MethodName, string.Format("value from business system for {0} is {1}", unitDataSetFieldName, MEIDBasedOffIMEI), TraceEventType.Information, AddTimeToLogMessage);
                // The location is set only after validation passes and just before the read, which
                // also clears IMEI when it starts.
                IMEISeemLocationInHex = SetProductAttributes.IMEISeemLocationInHex;
                IMEI = string.Empty;
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retValue;
                }

                //Check if values match.
                if (this.IMEI.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(MEIDBasedOffIMEI.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) &&
                    !CfcTestUtilities.IsDefaultImei(this.IMEI))
                {
                    // Reached when the first MEID_COMPARE_LENGTH characters of both values agree
                    // and IMEI is not default. Both Substring calls need at least that many
                    // characters, and a shorter string throws ArgumentOutOfRangeException, which
                    // is caught below as UnexpectedExceptionError.
                    retValue = (int)CfcNexTestErrorCodes.NoError; ;
                }
                else if (CfcTestUtilities.IsDefaultImei(this.IMEI))
                {
                    // Tested after the match check, so a default IMEI gets DefaultImeiReturned
                    // even when its prefix matches the MEID value.
                    errorMessage = string.Format("phone value {0} is default value(00000001123456,00000000000000)", IMEI);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.DefaultImeiReturned;
                    parametricdata.ErrorMessage = errorMessage;
                }
                else
                {
                    errorMessage = string.Format("phone value {0} does not match value from business system for {1} {2}", IMEI, unitDataSetFieldName, MEIDBasedOffIMEI);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    // A plain mismatch is reported as GenericError, not as ImeiMismatch as in the
                    // IMEI comparison.
                    retValue = (int)CfcNexTestErrorCodes.GenericError;
                    parametricdata.ErrorMessage = errorMessage;
                }
            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }



    }
}
