using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads back the IMEI values from a phone to make sure they are what we expect.
    /// </summary>
    [Test(Code = "SVFDIMEI",
        Name = "SAM_VERIFY_DUAL_IMEI_TCMD",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify  Dual IMEI using tcmd to send AT command")]
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class SamVerifyDualImeiTCMD : AtCommandTCMD
    {
        private readonly string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return this.loggroup; } }

        [TestParameter(DefaultValue = "SAT+RDIMEI=1", Description = "string at command data")]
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
        public override int Execute(String testname, int portNumber,
            testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retVal = 0;
            const string unitDataSetFieldName = "IMEI";
            var unitDataSetVal = string.Empty;
            const string unitDataSetFieldName2 = "IMEI2";
            var unitDataSetVal2 = string.Empty;

            try
            {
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

                // Both records are validated before the phone is read, so a bad IMEI2 fails before
                // any read.
                retVal = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, unitDataSetFieldName2,
                                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                                    out unitDataSetVal2);

                if (retVal != 0)
                    return retVal;

                if (!(CfcTestUtilities.ValidateLength(unitDataSetVal2, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) && CfcTestUtilities.IsDecimal(unitDataSetVal2)))
                {
                    var traceMessage = string.Format("value from business system for {0} is {1} is invalid", unitDataSetFieldName2,
                        unitDataSetVal2);
                    Logger.LogMessage(LogGroup, currentMethodName, traceMessage, TraceEventType.Error,
                                      AddTimeToLogMessage);

                    parametricdata.ErrorMessage = traceMessage;

                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIinvalid;
                }

                Logger.LogMessage(LogGroup, currentMethodName, string.Format("value from business system for {0} is {1}", unitDataSetFieldName2, unitDataSetVal2),
                    TraceEventType.Information, AddTimeToLogMessage);

                // Read the phone value for the leader
                AtCommand = DualImeiAtCommandData;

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

                // Read the phone value for the follower
                AtCommand = "SAT+RDIMEI=2";

                retVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retVal != 0)
                    return retVal;

                // add to trim to make sure we aren't reading more than expected
                var phoneImeiValue2 = AtCommandResponse.Substring(AtCommandResponse.IndexOf("RDIMEI:") + 7, 14);

                // Compare the value in the phone to the value from the unitdataset
                if (phoneImeiValue2.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(unitDataSetVal2.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(phoneImeiValue2))
                {
                    retVal = 0; // we match, life is good
                }
                else
                {
                    var traceMessage = string.Format("business system IMEI2 value {0} does not match phone value {1} or imei2 is default value", unitDataSetVal2, phoneImeiValue2);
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
