/*
 * Checks that both IMEI slots on the phone still hold a default value, as IsDefaultImei judges it.
 * It reads only TRACK_ID into sn, then sends SAT+RDIMEI=1 and, if slot 1 is default, SAT+RDIMEI=2,
 * each through its own SamAtCommand.Execute port session. A slot whose value IsDefaultImei rejects
 * returns -7739545 at once, and NoError comes back only when both slots are default.
 */
using System;
using System.Collections.Generic;
using CfcNexTest.Tests;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;
using testcommandsharp;
using CfcNexTest;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Passes only when both IMEI slots still hold a default value. It needs no IMEI from the
    /// business system, only the track id for the port layer.
    /// </summary>
    [UnitDataSet(FieldName = "TRACK_ID")]
    [Test(Code = "SVFIMEID", Name = "SAM_VERIFY_DUAL_IMEI_DEFAULT_AT", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Verify dual IMEI is default using AT command")]
    public class SamVerifyDualImeiDefaultAt : SamAtCommand
    {
        /// <summary>
        /// Declares only the pass (0) and skip (3) values.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Unlike the verify tests, nothing from the business system is compared, so no IMEI field
        /// is read or validated, and a failed TRACK_ID lookup is the only data error.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int ret = (int)CfcNexTestErrorCodes.UnknownError;
            // These hold the 14 characters parsed from each slot's reply, used in the default
            // check and in the error message.
            string imei1ValueFromPhone = string.Empty;
            string imei2ValueFromPhone = string.Empty;
            string serialnumber = string.Empty;

            // Reset because base.Execute reads these instance properties. sn is filled from
            // TRACK_ID before the first exchange.
            respBuffSize = 1024;
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                // The track id goes into serialnumber and then sn. Without it the port is never
                // opened.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out serialnumber);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                sn = serialnumber;

                RequestAtCommand = "SAT+RDIMEI=1";
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // The "OK" check needs text before OK in the response. A bare "OK" at index 0 is a
                // failure.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    // Takes the 14 characters after the 7-character "RDIMEI:" tag. A short or
                    // tagless reply throws and returns -7739999.
                    imei1ValueFromPhone = ResponseAtCommand.Substring(ResponseAtCommand.IndexOf("RDIMEI:") + 7, 14);
                    // What counts as default is decided by IsDefaultImei. The text in the error
                    // message below is only a display string.
                    if (CfcTestUtilities.IsDefaultImei(imei1ValueFromPhone))
                        ret = (int)CfcNexTestErrorCodes.NoError;
                    else
                    {
                        string err = string.Format("phone value {0} is not default value(00000001123456,00000000000000)", imei1ValueFromPhone);
                        BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        // The not-default failure returns this literal code rather than a named
                        // CfcNexTestErrorCodes value.
                        ret = -7739545;
                        parametricdata.ErrorMessage = err;
                        return ret;
                    }
                }
                else
                {
                    // An empty reply, which base.Execute can return with NoError, also reaches
                    // this branch because IndexOf gives -1.
                    string err = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    ret = (int)CfcNexTestErrorCodes.UnknownError;
                    return ret;
                }

                // Slot 2 is queried only after slot 1 is confirmed default.
                RequestAtCommand = "SAT+RDIMEI=2";
                // Cleared so that no leftover text from the slot 1 reply can be parsed if the
                // second exchange fails.
                ResponseAtCommand = string.Empty;
                // Second port session, created and destroyed by base.Execute like the first.
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // Same reply rules as slot 1: OK must follow other text.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    imei2ValueFromPhone = ResponseAtCommand.Substring(ResponseAtCommand.IndexOf("RDIMEI:") + 7, 14);
                    // Slot 2 must be default as well. A value here that IsDefaultImei rejects
                    // fails the test even though slot 1 passed.
                    if (CfcTestUtilities.IsDefaultImei(imei2ValueFromPhone))
                        ret = (int)CfcNexTestErrorCodes.NoError;
                    else
                    {
                        string err = string.Format("phone value {0} is not default value(00000001123456,00000000000000)", imei2ValueFromPhone);
                        BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        ret = -7739545;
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
                // Parsing throws into this catch when a reply lacks the tag or is shorter than the
                // tag offset plus 14 characters.
                string err = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Logs exit on every path, including the early returns.
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // Reached with NoError only after both slots are default, or with the exception code
            // from the catch.
            return ret;

        }
    }
}
