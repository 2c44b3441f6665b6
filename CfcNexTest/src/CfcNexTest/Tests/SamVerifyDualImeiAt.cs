/*
 * Verifies both IMEI slots of a dual-IMEI phone against the unit's IMEI and IMEI2 values from the
 * business system. It reads TRACK_ID into sn, fetches and validates both business values, then
 * runs two separate SamAtCommand.Execute exchanges, SAT+RDIMEI=1 and then SAT+RDIMEI=2, each
 * opening and closing the port on its own. The local valueFromBiz is reused for every expected
 * value, so the properties NewSerialNumber and IMEI2 park IMEI1 and IMEI2 between steps, and the
 * order of the swaps matters. The first failure returns at once, and NoError comes back only after
 * both slots match and neither phone value is a default IMEI.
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
    /// Dual IMEI test. Slot 1 is checked against IMEI and slot 2 against IMEI2. IMEI2 reuses the
    /// IMEI missing-field error code.
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing)]
    [Test(Code = "SSVFIMEI", Name = "SAM_VERIFY_DUAL_IMEI_AT", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Verify  Dual IMEI using AT command")]
    public class SamVerifyDualImeiAt : SamAtCommand
    {
        /// <summary>
        /// Holds the validated IMEI1 from the business system while valueFromBiz is reused for
        /// IMEI2.
        /// </summary>
        public string NewSerialNumber { get; set; }
        /// <summary>
        /// Holds the validated IMEI2 while valueFromBiz carries IMEI1 for the slot 1 check, and it
        /// is copied back into valueFromBiz before slot 2. Like NewSerialNumber, it keeps its value
        /// on the instance after Execute returns.
        /// </summary>
        public string IMEI2 { get; set; }

        /// <summary>
        /// Only the pass (0) and skip (3) values are declared here, the same pair as the other
        /// verify tests, without the MEID values of the program test.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Early returns pass on the code from GetUnitDataSetData or base.Execute unchanged.
        /// Otherwise the result is InvalidIMEI for a bad business value, IMEIMismatch for a wrong
        /// or default phone value, UnknownError when the reply has no OK after other text, or
        /// UnhandledExceptionError from the catch.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Starts as UnknownError, but every path assigns ret or returns before the final
            // return is reached.
            int ret = (int)CfcNexTestErrorCodes.UnknownError;
            string fieldname = "IMEI";
            string valueFromBiz = string.Empty;
            string valueFromPhone1 = string.Empty;
            string valueFromPhone2 = string.Empty;
            string trackid = string.Empty;
            // These properties belong to the instance and are read by base.Execute, so they are
            // reset at the start of each run, and the 1024-byte buffer bounds each RDIMEI reply.
            respBuffSize = 1024;
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                // A missing track id ends the test before any port is opened, since sn must hold
                // it before base.Execute runs.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackid);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                sn = trackid;

                // The value lands in valueFromBiz, which is checked next and then saved in
                // NewSerialNumber.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out valueFromBiz);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // IMEI1 gets no default-value check here, but IMEI2 does below. A default IMEI1 on
                // the phone is still rejected after it is read back.
                if (!CfcTestUtilities.ValidateLength(valueFromBiz, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(valueFromBiz))
                {
                    string err = string.Format("value from business system for {0} is {1} is invalid", fieldname, valueFromBiz);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("value from business system for {0} is {1}", fieldname, valueFromBiz), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // This must be saved before valueFromBiz is overwritten by the IMEI2 lookup.
                NewSerialNumber = valueFromBiz;

                // Switching fieldname makes the lookup, the validation error and the log line
                // below all name IMEI2.
                fieldname = "IMEI2";
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out valueFromBiz);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // Unlike IMEI1, the business IMEI2 is also rejected with InvalidIMEI when
                // IsDefaultImei accepts it.
                if (!CfcTestUtilities.ValidateLength(valueFromBiz, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(valueFromBiz) || CfcTestUtilities.IsDefaultImei(valueFromBiz))
                {
                    string err = string.Format("value from business system for {0} is {1} is invalid", fieldname, valueFromBiz);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, string.Format("value from business system for {0} is {1}", fieldname, valueFromBiz), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // Puts IMEI1 back into valueFromBiz, because the first command reads slot 1 and
                // must be compared with IMEI1, not IMEI2.
                IMEI2 = valueFromBiz;
                valueFromBiz = NewSerialNumber;

                // base.Execute appends the line terminator, so the request text carries none.
                RequestAtCommand = "SAT+RDIMEI=1";
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // The "OK" check needs text before OK in the response. A bare "OK" at index 0 is
                // treated as a failed command.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    // Takes 14 characters after the 7-character "RDIMEI:" tag. A response that is
                    // missing the tag or is too short throws into the catch, which returns
                    // -7739999.
                    valueFromPhone1 = ResponseAtCommand.Substring(ResponseAtCommand.IndexOf("RDIMEI:") + 7, 14);
                    // Worked trace: for a reply of a carriage return and line feed, then RDIMEI:,
                    // fourteen digits, another line break and OK, IndexOf finds the tag at 2, so
                    // the digits are read from index 9. Only the first IMEI_COMPARE_LENGTH
                    // characters of that value and of IMEI1 are compared.
                    if (valueFromPhone1.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(valueFromBiz.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(valueFromPhone1))
                        ret = (int)CfcNexTestErrorCodes.NoError;
                    else
                    {
                        // The message shows the full business and phone values, not only the
                        // compared prefixes.
                        string err = string.Format("business system IMEI1 value {0} does not match phone value {1} or imei1 is default value", valueFromBiz, valueFromPhone1);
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

                // Slot 2 is only queried after slot 1 passes. The first mismatch ends the test.
                RequestAtCommand = "SAT+RDIMEI=2";
                // Cleared so that no leftover text from the slot 1 reply can be parsed if the
                // second exchange fails.
                ResponseAtCommand = string.Empty;
                // Switches the expected value to IMEI2 for the slot 2 compare and error message.
                valueFromBiz = IMEI2;
                // This is a fresh port session: base.Execute creates, opens, closes and destroys
                // the port again, with the same sn.
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if ((int)CfcNexTestErrorCodes.NoError != ret)
                {
                    return ret;
                }

                // Same rule as for slot 1: OK must appear after some other text, so an empty reply
                // from a failed read also lands in the else branch.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    valueFromPhone2 = ResponseAtCommand.Substring(ResponseAtCommand.IndexOf("RDIMEI:") + 7, 14);
                    // valueFromBiz now holds IMEI2, so this compares slot 2 against the second
                    // business value with the same prefix length and default-value rule.
                    if (valueFromPhone2.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(valueFromBiz.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(valueFromPhone2))
                        ret = (int)CfcNexTestErrorCodes.NoError;
                    else
                    {
                        string err = string.Format("business system IMEI2 value {0} does not match phone value {1} or imei2 is default value", valueFromBiz, valueFromPhone2);
                        BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.IMEIMismatch;
                        parametricdata.ErrorMessage = err;
                        return ret;
                    }
                }
                else
                {
                    // The error message reports the slot 2 request and its reply, since
                    // RequestAtCommand was switched before the second exchange.
                    string err = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = err;
                    ret = (int)CfcNexTestErrorCodes.UnknownError;
                    return ret;
                }

            }
            catch (Exception ex)
            {
                // Reply parsing throws into this catch when the RDIMEI tag or the 14 digits are
                // missing. The log gets the stack trace, while ErrorMessage gets only the
                // exception text.
                string err = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, err, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Logs exit on every path, including the early returns from inside the try.
                BaseTest.Logger.LogMessage(BaseTest.LogGroup, methodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // Reached only with NoError after slot 2 matches, or with the exception code set in
            // the catch.
            return ret;

        }
    }
}
