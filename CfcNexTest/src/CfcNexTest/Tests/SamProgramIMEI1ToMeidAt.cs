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
    /// Writes the first 14 digits of the unit's IMEI into the phone's MEID. On success it marks
    /// USER_DEFINED2 as MEID_PROGRAMMED.
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing)]
    [Test(Code = "SSPMEIDNV", Name = "SAM_RPOGRAM_IMEI1_TO_MEID_AT", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Write IMEI1 to MEID using AT command")]
    public class SamProgramIMEI1ToMeidAt : SamAtCommand
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            MeidAlreadyProgrammed = 4,
            MeidGotProgrammed = 5,
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            //SamProgramIMEI1ToMeidAt 
            int ret = (int)CfcNexTestErrorCodes.UnknownError;
            string fieldname = "IMEI";
            string valueFromBiz = string.Empty;
            string trackid = string.Empty;

            respBuffSize = 1024;
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackid);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                sn = trackid;

                // A missing IMEI field here is reported with the MEID missing-field error code,
                // not the IMEI one.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out valueFromBiz);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // Validation guarantees at least enough characters for the Substring(0, 14) below,
                // provided IMEI_LENGTH covers 14 digits. Otherwise the Substring throws and the
                // test returns -7739999.
                if (!CfcTestUtilities.ValidateLength(valueFromBiz, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(valueFromBiz))
                {
                    string err = string.Format("value from business system for {0} is {1} is invalid", fieldname, valueFromBiz);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("value from business system for {0} is {1}", fieldname, valueFromBiz), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                RequestAtCommand = string.Format("SAT+WRMEID={0}", valueFromBiz.Substring(0, 14));
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // Only a response with "OK" after some other text counts as written. Nothing is
                // read back, so that check is left to the MEID verify test.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                    ret = (int)CfcNexTestErrorCodes.NoError;
                else
                {
                    string err = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    ret = (int)CfcNexTestErrorCodes.UnknownError;
                    return ret;
                }

                // The return value of SetUnitDataSetData is ignored, so a failed flag update does
                // not fail the test.
                CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2", "MEID_PROGRAMMED", CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                // ResultReading reports MeidGotProgrammed (5) so that later steps can use it as a
                // precondition value.
                parametricdata.ResultReading = (double)PreConditionEnum.MeidGotProgrammed;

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
            return ret;

        }
    }
}
