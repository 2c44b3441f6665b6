/*
 * Checks that the MEID read from the phone matches the unit's IMEI from the business system, the
 * value SamProgramIMEI1ToMeidAt writes from the first 14 IMEI digits. It reads TRACK_ID into sn,
 * fetches and validates IMEI, sends SAT+RDMEID in one SamAtCommand.Execute port session and
 * compares prefixes of the two values. Unlike the program step, it neither reads nor writes
 * USER_DEFINED2 and sets no ResultReading.
 */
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
    /// Verifies that the phone's MEID matches the unit's IMEI, as written by
    /// SamProgramIMEI1ToMeidAt.
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing)]
    [Test(Code = "SSVMEIDNV", Name = "SAM_VERIFY_MEID_BY_IMEI_AT", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Verify MEID using AT command")]
    public class SamVerifyMeidByImei1At : SamAtCommand
    {
        /// <summary>
        /// Only the pass (0) and skip (3) values. MeidAlreadyProgrammed and MeidGotProgrammed from
        /// the program test are not declared here.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Early returns pass on codes from GetUnitDataSetData or base.Execute. Otherwise it
        /// returns InvalidIMEI for a bad business value, MEIDMismatch for a wrong or default MEID,
        /// UnknownError when OK does not follow other text, or UnhandledExceptionError from the
        /// catch.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            //SamVerifyMeidByImei1 
            int ret = (int)CfcNexTestErrorCodes.UnknownError;
            // The expected MEID comes from the IMEI field, not from a separate MEID field.
            string fieldname = "IMEI";
            string valueFromBiz = string.Empty;
            string valueFromPhone = string.Empty;
            string serialnumber = string.Empty;

            // Reset because base.Execute reads these instance properties. The 1024-byte buffer
            // bounds the RDMEID reply.
            respBuffSize = 1024;
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                // Without a track id the test ends before any port is opened.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out serialnumber);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                sn = serialnumber;

                // A missing IMEI is reported with the IMEI missing-field code here, while the
                // program step reports it with the MEID one.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out valueFromBiz);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // These are the same length and digits-only checks as in the IMEI tests. The
                // business value is not tested for a default, but a default MEID on the phone is
                // rejected below.
                if (!CfcTestUtilities.ValidateLength(valueFromBiz, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(valueFromBiz))
                {
                    string err = string.Format("value from business system for {0} is {1} is invalid", fieldname, valueFromBiz);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("value from business system for {0} is {1}", fieldname, valueFromBiz), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // One exchange only. base.Execute adds the line terminator and closes the port
                // afterwards.
                RequestAtCommand = "SAT+RDMEID";
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // Needs text before "OK", so a bare "OK" reply counts as a failure.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    // Takes the 14 characters after the 7-character "RDMEID:" tag, which matches
                    // the 14 digits the program step writes.
                    valueFromPhone = ResponseAtCommand.Substring(ResponseAtCommand.IndexOf("RDMEID:") + 7, 14);
                    // Only the first MEID_COMPARE_LENGTH characters are compared, and a default
                    // MEID fails even when the prefix matches. A mismatch returns -7739950, not
                    // the IMEI mismatch code.
                    if (valueFromPhone.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(valueFromBiz.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultMEID(valueFromPhone))
                        ret = (int)CfcNexTestErrorCodes.NoError;
                    else
                    {
                        // The message labels the full business IMEI as the MEID value and prints
                        // it beside the 14 phone characters.
                        string err = string.Format("business system MEID value {0} does not match phone value {1} or meid is default value", valueFromBiz, valueFromPhone);
                        BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.MEIDMismatch;
                        parametricdata.ErrorMessage = err;
                        return ret;
                    }
                }
                else
                {
                    // An empty reply from base.Execute, which still returns NoError, lands here
                    // because IndexOf gives -1.
                    string err = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    ret = (int)CfcNexTestErrorCodes.UnknownError;
                    return ret;
                }

            }
            catch (Exception ex)
            {
                // A reply without the RDMEID tag, or too short for 14 characters after it, throws
                // into this catch.
                string err = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Logs exit on every path, including early returns.
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // Reached with NoError after a match, or with the exception code from the catch.
            return ret;

        }
    }
}
