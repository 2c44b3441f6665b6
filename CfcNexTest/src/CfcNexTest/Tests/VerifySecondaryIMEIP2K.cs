/*
 * Checks the phone's secondary IMEI against the IMEI held in the unit's business data. The
 * expected value is fetched and validated before the phone is touched. The parent's secondary read
 * then runs, and the inherited IMEI is compared with the expected value on their leading
 * characters. Each stage returns early with its own code: the lookup's code when it does not pass,
 * InvalidIMEI for a malformed business value, the read's code when it is not Pass, and
 * ReadIMEIFailed for a mismatch or a default phone value.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VSIIDP",
          Name = "VERIFY_SECONDARY_IMEI_P2K",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "MEID/IMEI",
          Description = "Verify Secondary IMEI using P2K command")]
    [UnitDataSet(FieldName = "IMEI")]
    public class VerifySecondaryIMEIP2K : ReadSecondaryIMEIP2K
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// As in the parent, the static initializer resolves to this class, so the enter and exit
        /// lines here name it while the inner read logs under the parent's name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = (int)CfcNexTestErrorCodes.FuncFail;

            const string FIELDNAME = CfcTestUtilities.IMEI;
            var formattedErrorString = string.Empty;
            var businessImeiValue = string.Empty;
            try
            {
                // The missing-field code is passed in for the lookup to report; any non-Pass
                // result is returned before the phone is read.
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, FIELDNAME,
                                                                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                                                                    ref parametricdata,
                                                                    out businessImeiValue);
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retValue;
                }

                // The business value must pass the length check against IMEI_LENGTH and
                // IMEI_CHECK_LENGTH and must pass IsDecimal, otherwise InvalidIMEI is returned
                // without reading the phone.
                if (!CfcTestUtilities.ValidateLength(businessImeiValue, CfcNexTestConstants.IMEI_LENGTH,
                                                     CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(businessImeiValue))
                {
                    formattedErrorString = string.Format("value from business system for {0} is {1} is invalid", FIELDNAME,
                                                         businessImeiValue);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = formattedErrorString;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                Logger.LogMessage(LogGroup, MethodName,
                                  string.Format("value from business system for {0} is {1}", FIELDNAME, businessImeiValue),
                                  TraceEventType.Information, AddTimeToLogMessage);

                // Runs the parent's secondary read; a non-Pass code, including ReadFail or
                // GenericException from the parent's handlers, is returned unchanged.
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retValue;
                }

                // Only the first IMEI_COMPARE_LENGTH characters are compared, so characters beyond
                // them are ignored, and a default IMEI fails even when it matches. A string
                // shorter than that length makes Substring throw, which ends as GenericException.
                if (IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(businessImeiValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(IMEI))
                {
                    retValue = (int)CfcNexTestErrorCodes.Pass;
                }
                else
                {
                    formattedErrorString = string.Format("business system {0} value {1} does not match phone value {2}",
                                                         FIELDNAME, businessImeiValue, IMEI);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    // A mismatch and a default phone value share this code; the message names both
                    // values.
                    retValue = (int)CfcNexTestErrorCodes.ReadIMEIFailed;
                    parametricdata.ErrorMessage = formattedErrorString;
                }
            }
            catch (Exception exception)
            {
                formattedErrorString = string.Format("Exception Message {0}, Stack Trace {1}",
                                                         exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;

                retValue = (int)CfcNexTestErrorCodes.GenericException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }
}
