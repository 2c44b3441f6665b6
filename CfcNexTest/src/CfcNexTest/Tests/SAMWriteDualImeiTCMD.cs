using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// test will write the two IMEI values to the phone.
    /// </summary>
    [Test(Code = "SWRDIMEI",
        Name = "SAM_WRITE_DUAL_IMEI_TCMD",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Write dual IMEI using tcmd to send AT command")]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class SamWriteDualImeiTCMD : AtCommandTCMD
    {       
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "SAT+WRIMEI=1", Description = "string at command data")]
        public string DualImeiAtCommandData { get; set; }
                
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
            const string unitDataSetFieldName2 = "IMEI2";
            var imei1UnitDataSetVal = string.Empty;
            var imei2UnitDataSetVal = string.Empty;

            try
            {
                // Both IMEI values are read and validated before any write, so a bad IMEI2 never
                // leaves the phone with only IMEI1 written.
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, unitDataSetFieldName,
                     CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                     out imei1UnitDataSetVal);

                if (retVal != 0)
                    return retVal;

                if (!(CfcTestUtilities.ValidateLength(imei1UnitDataSetVal, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) && CfcTestUtilities.IsDecimal(imei1UnitDataSetVal)))
                {
                    var traceMessage = string.Format("value from business system for {0} is {1} is invalid", unitDataSetFieldName,
                        imei1UnitDataSetVal);
                    Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error,
                                      AddTimeToLogMessage);

                    parametricdata.ErrorMessage = traceMessage;

                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIinvalid;
                }

                Logger.LogMessage(LogGroup, currentMethodName, string.Format("value from business system for {0} is {1}", unitDataSetFieldName, imei1UnitDataSetVal),
                    TraceEventType.Information, AddTimeToLogMessage);

                retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, unitDataSetFieldName2,
                     CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                     out imei2UnitDataSetVal);

                if (retVal != 0)
                    return retVal;

                if (!(CfcTestUtilities.ValidateLength(imei2UnitDataSetVal, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) && CfcTestUtilities.IsDecimal(imei2UnitDataSetVal)))
                {
                    var traceMessage = string.Format("value from business system for {0} is {1} is invalid", unitDataSetFieldName2,
                        imei2UnitDataSetVal);
                    Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error,
                                      AddTimeToLogMessage);

                    parametricdata.ErrorMessage = traceMessage;

                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIinvalid;
                }

                Logger.LogMessage(LogGroup, currentMethodName, string.Format("value from business system for {0} is {1}", unitDataSetFieldName2, imei2UnitDataSetVal),
                    TraceEventType.Information, AddTimeToLogMessage);

                // The first write uses the recipe prefix; the second slot command is fixed and
                // does not follow the recipe.
                AtCommand = DualImeiAtCommandData + "," + imei1UnitDataSetVal;

                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                AtCommand = "SAT+WRIMEI=2," + imei2UnitDataSetVal;

                // If this second write fails, IMEI1 is already on the phone and USER_DEFINED2 is
                // left unchanged.
                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                // USER_DEFINED2 is set only after both writes succeed.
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
