/*
 * Checks that the IMEI read from the phone matches the IMEI held in the unit data set. Execute
 * fetches and validates the expected value first, so a missing or malformed value fails before any
 * phone command is sent. It then runs the inherited read and compares the two. A match needs equal
 * first IMEI_COMPARE_LENGTH characters and a phone IMEI that IsDefaultImei does not flag; anything
 * else is ImeiMismatch.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using global::CfcNexTest.DataAccess;
    using global::testcommandsharp;

    [Test(Code = "VIIDP2",
        Name = "VERIFY_IMEI_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify IMEI using P2K command")]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class VerifyIMEIP2K : ReadIMEIP2KBase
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
            string unitDataSetFieldName = "IMEI";
            string errorMessage = string.Empty;
            string unitDataIMEIValue = string.Empty;

            try
            {
                IMEISeemLocationInHex = SetProductAttributes.IMEISeemLocationInHex;
                IMEI = string.Empty;
                // UnitDataSetIMEIFieldMissing is the code handed to GetUnitDataSetData for a
                // missing field, and any result other than NoError is returned unchanged.
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                    ref parametricdata, out unitDataIMEIValue);
                if (retValue != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retValue;
                }
                // The expected value must pass both the length check against IMEI_LENGTH and
                // IMEI_CHECK_LENGTH and a decimal-digit check. Failing either returns
                // UnitDataSetIMEIValueInvalid without reading the phone.
                if (!CfcTestUtilities.ValidateLength(unitDataIMEIValue, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(unitDataIMEIValue))
                {
                    errorMessage = string.Format("value from business system for {0} is {1} is invalid", unitDataSetFieldName, unitDataIMEIValue);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIValueInvalid;
                }

                Logger.LogMessage(LogGroup, MethodName, string.Format("value from business system for {0} is {1}", unitDataSetFieldName, unitDataIMEIValue), TraceEventType.Information, AddTimeToLogMessage);

                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Read failures keep the base's code, such as ImeiNotFound, rather than becoming
                // ImeiMismatch.
                if (retValue != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retValue;
                }

                //Check if values match.
                if (this.IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(unitDataIMEIValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) &&
                    !CfcTestUtilities.IsDefaultImei(this.IMEI))
                {
                    // Reached when the first IMEI_COMPARE_LENGTH characters agree and the phone
                    // value is not flagged as default. A differing final digit in the
                    // business-system value is therefore never compared, and the phone's last
                    // digit was recomputed by the base read. An unprogrammed location, reported by
                    // the base as NoError with all zeros, fails whenever IsDefaultImei flags it.
                    retValue = (int)CfcNexTestErrorCodes.NoError; ;
                }
                else
                {
                    errorMessage = string.Format("business system {0} value {1} does not match phone value {2}", unitDataSetFieldName, unitDataIMEIValue, IMEI);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.ImeiMismatch;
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
