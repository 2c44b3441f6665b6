using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Checks to see that the IMEI read from the phone matches the value in the phones unit data set.
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [Test(Code = "SVFSIMEI",
        Name = "SAM_VERIFY_SINGLE_IMEI_TCMD",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify single IMEI using tcmd to send AT command")]
    public class SamVerifySingleImeiTCMD : AtCommandTCMD
    {        
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "SAT+RDIMEI=1", Description = "string at command data")]
        public string SingleImeiAtCommandData { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            ImeiAlreadyProgrammed = 4,
            ImeiGotProgrammed = 5
        }

        ///<summary>
        /// This is the main test method which is re-written.
        /// As we are overriding the base class method.
        /// The return type is int.
        ///</summary>        
        public override int Execute(String testname, int portNumber,
            testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retVal = 0;
            const string unitDataSetFieldName = "IMEI";
            var unitDataSetVal = string.Empty;

            try
            {
                // The stored IMEI is checked before the phone is read, so a bad record fails
                // without a phone command.
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                    out unitDataSetVal);

                if (retVal != 0)
                    return retVal;

                if (!(CfcTestUtilities.ValidateLength(unitDataSetVal, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) && CfcTestUtilities.IsDecimal(unitDataSetVal)))
                {
                    var traceMessage = string.Format("value from business system for {0} is {1} is invalid", unitDataSetFieldName,
                        unitDataSetVal);
                    Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error,
                                      AddTimeToLogMessage);

                    parametricdata.ErrorMessage = traceMessage;

                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIinvalid;
                }

                Logger.LogMessage(LogGroup, currentMethodName, string.Format("value from business system for {0} is {1}", unitDataSetFieldName, unitDataSetVal),
                    TraceEventType.Information, AddTimeToLogMessage);

                AtCommand = SingleImeiAtCommandData;

                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                // add to trim to make sure we aren't reading more than expected
                var phoneImeiValue = AtCommandResponse.Substring(AtCommandResponse.IndexOf("RDIMEI:") + 7, 14);

                // Compare the value in the phone to the value from the unitdataset
                if (phoneImeiValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(unitDataSetVal.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(phoneImeiValue))
                {
                    retVal = 0; // we match, life is good
                }
                else
                {
                    var traceMessage = string.Format("business system IMEI1 value {0} does not match phone value {1} or imei1 is default value", unitDataSetVal, phoneImeiValue);
                    Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.ImeiMisMatchError;
                    parametricdata.ErrorMessage = traceMessage;
                    return retVal;
                }
                
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogGroup, currentMethodName, string.Format("Exception raised"), TraceEventType.Error,
                                        AddTimeToLogMessage);

                var traceMessage = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);

                Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = exc.Message;

                retVal = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            
            return retVal;
        }

    }
}
