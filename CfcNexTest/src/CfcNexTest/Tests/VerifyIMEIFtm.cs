/*
 * Checks that the primary IMEI a device reports through the inherited FTM read matches the IMEI
 * stored for the unit in the business system's data set. Execute first fetches and validates the
 * business value, then sets the NV location and clears IMEI before delegating to the base Execute,
 * which fills IMEI. The leading IMEI_COMPARE_LENGTH characters of both strings are then compared,
 * and a default phone value is rejected. Results are int codes, and failures detected in this
 * method also set parametricdata.ErrorMessage.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Compares the primary IMEI read over FTM with the business system value.
    /// </summary>
    [Test(Code = "VIMFTM",
          Name = "VERIFY_IMEI_FTM",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "Cfc Verification",
          Description = "Verify IMEI using FTM command")]
    [UnitDataSet(FieldName = "IMEI")]
    public class VerifyIMEIFtm : ReadIMEIFtmBase
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Returns early with whatever code the lookup, the validation or the base read produced,
        /// and otherwise ends with Pass or ReadIMEIFailed. The ref parametricdata is passed on to
        /// the helper and the base read, so their writes to it reach the caller.
        /// </summary>
        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            // LogGroup is set on every call, before the first log line, so all messages below are
            // grouped under this class's name.
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // FuncFail is only a starting value; each path below either overwrites retValue or
            // returns its own code.
            int retValue = (int)CfcNexTestErrorCodes.FuncFail;

            const string FIELDNAME = CfcTestUtilities.IMEI;
            var formattedErrorString = string.Empty;
            var businessImeiValue = string.Empty;
            try
            {
                // A missing field returns that helper's code before any device command is sent.
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, FIELDNAME,
                                                                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                                                                    ref parametricdata,
                                                                    out businessImeiValue);
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retValue;
                }

                // Same length and digits-only rule as the secondary check; it guards the Substring
                // calls further down.
                if (!CfcTestUtilities.ValidateLength(businessImeiValue, CfcNexTestConstants.IMEI_LENGTH,
                                                     CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(businessImeiValue))
                {
                    formattedErrorString = string.Format("value from business system for {0} is {1} is invalid", FIELDNAME,
                                                         businessImeiValue);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    // ErrorMessage receives the same text that was logged, so the caller can see
                    // why the business value was rejected.
                    parametricdata.ErrorMessage = formattedErrorString;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                Logger.LogMessage(LogGroup, MethodName,
                                  string.Format("value from business system for {0} is {1}", FIELDNAME, businessImeiValue),
                                  TraceEventType.Information, AddTimeToLogMessage);

                // The read location and a blank IMEI must be in place before calling the base
                // read.
                IMEINvLocationInHex = SetProductAttributes.IMEINvLocationInHex;
                IMEI = string.Empty;
                // An uninitialized NV item comes back as Pass with the default IMEI, which the
                // default test below then rejects.
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retValue;
                }

                // The check digit is excluded from the comparison because the base always
                // recomputes it.
                if(IMEI.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(businessImeiValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(IMEI))
                {
                    // Reached only when the leading digits match and the phone value is not a
                    // default one.
                    retValue = (int)CfcNexTestErrorCodes.Pass;
                }
                else
                {
                    formattedErrorString = string.Format("business system {0} value {1} does not match phone value {2} or imei is default value",
                                                         FIELDNAME, businessImeiValue, IMEI);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    // A mismatch and a default phone value share this code, and the message names
                    // both cases because this method does not tell them apart.
                    retValue = (int)CfcNexTestErrorCodes.ReadIMEIFailed;
                    parametricdata.ErrorMessage = formattedErrorString;
                }
            }
            catch (Exception exception)
            {
                // Any exception in the try block lands here, including one from the base read or
                // from Substring when the phone value is shorter than IMEI_COMPARE_LENGTH.
                formattedErrorString = string.Format("Exception Message {0}, Stack Trace {1}",
                                                         exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                // Only the message goes to parametricdata; the stack trace is kept in the log line
                // above.
                parametricdata.ErrorMessage = exception.Message;

                retValue = (int)CfcNexTestErrorCodes.GenericException;
            }
            finally
            {
                // Also runs for the early returns inside try, so the exit line is logged on every
                // path.
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }
}
