using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// test will send the string to the phone to write the single IMEI value.
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true,
                 FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [Test(Code = "SWRSIMEI",
           Name = "SAM_WRITE_SINGLE_IMEI_TCMD",
           Group = "UNITIDENTIFIERS",
           CqaGroup = "MEID/IMEI",
           Description = "Write Single IMEI using tcmd to send AT command")]
    public class SamWriteSingleImeiTCMD : AtCommandTCMD
    {
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "SAT+WRIMEI=1", Description = "string at command data")]
        public string SingleImeiAtCommandData{ get; set; }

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
        public override int Execute(String testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retVal = 0;
            const string unitDataSetFieldName = "IMEI";
            var unitDataSetVal = string.Empty;

            try
            {
                // A missing IMEI field returns its error code before anything is sent to the
                // phone.
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                    out unitDataSetVal);

                if (retVal != 0)
                    return retVal;

                // The value must pass the length check and be all digits; otherwise no write is
                // attempted.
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

                // The command is the recipe prefix plus a comma and the IMEI, for example
                // "SAT+WRIMEI=1," followed by the business-system value.
                AtCommand = SingleImeiAtCommandData + "," + unitDataSetVal;

                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                // USER_DEFINED2 is marked IMEI_PROGRAMMED only after the phone accepted the write.
                CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "USER_DEFINED2", "IMEI_PROGRAMMED",
                                            CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                parametricdata.ResultReading = (int)PreConditionEnum.ImeiGotProgrammed;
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
