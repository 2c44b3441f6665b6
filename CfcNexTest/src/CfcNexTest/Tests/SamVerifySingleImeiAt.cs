using System;
using System.Collections.Generic;
using System.Linq;
using CfcNexTest.Tests;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;
using testcommandsharp;
using CfcNexTest;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test that reads IMEI slot 1 from the phone over the modem port and compares it with the IMEI
    /// recorded for this unit in the business system.
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing)]
    [Test(Code = "SSVFSIMEI", Name = "SAM_VERIFY_SINGLE_IMEI_AT", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Verify  Single IMEI using AT command")]
    public class SamVerifySingleImeiAt : SamAtCommand
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Returns NoError on pass, a negative error code otherwise. On failure
        /// parametricdata.ErrorMessage carries the reason.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            //SamVerifySingleImei 
            int ret = (int)CfcNexTestErrorCodes.UnknownError;
            string fieldname = "IMEI";
            string valueFromBiz = string.Empty;
            string valueFromPhone = string.Empty;
            string serialnumber = string.Empty;

            // The base Execute keeps its request, response and serial number in instance
            // properties, so they are reset here before each run.
            respBuffSize = 1024;
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                // The track id is read first because the base Execute hands it to the port layer
                // through sn before any command is sent.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out serialnumber);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                sn = serialnumber;

                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out valueFromBiz);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // The business value must pass the length and digits-only checks before it is
                // used. The compare below takes a substring of it, which would throw on a value
                // that is too short.
                if (!CfcTestUtilities.ValidateLength(valueFromBiz, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(valueFromBiz))
                {
                    string err = string.Format("value from business system for {0} is {1} is invalid", fieldname, valueFromBiz);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("value from business system for {0} is {1}", fieldname, valueFromBiz), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                RequestAtCommand = "SAT+RDIMEI=1";
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // "OK" at index 0 counts as a failure. The check needs some text, normally the
                // RDIMEI line, to come before the OK.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    // Takes the 14 characters that follow "RDIMEI:" (7 characters long). If the
                    // tag is missing, IndexOf gives -1 and the start becomes 6. A response that is
                    // too short throws, and the catch turns that into -7739999.
                    valueFromPhone = ResponseAtCommand.Substring(ResponseAtCommand.IndexOf("RDIMEI:") + 7, 14);
                    // Only the first IMEI_COMPARE_LENGTH characters are compared, so any digits
                    // after that, such as a check digit, may differ. A default IMEI on the phone
                    // fails even when its prefix matches.
                    if (valueFromPhone.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(valueFromBiz.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(valueFromPhone))
                        ret = (int)CfcNexTestErrorCodes.NoError;
                    else
                    {
                        string err = string.Format("business system IMEI1 value {0} does not match phone value {1} or imei1 is default value", valueFromBiz, valueFromPhone);
                        BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.IMEIMismatch;
                        parametricdata.ErrorMessage = err;
                        return ret;
                    }
                }
                else
                {
                    string err = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    ret = (int)CfcNexTestErrorCodes.UnknownError;
                    return ret;
                }

            }
            catch (Exception ex)
            {
                string err = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // This is reached with NoError after a match, or with -7739999 after an exception.
            // Every other path returns early from inside the try.
            return ret;

        }
    }
}
