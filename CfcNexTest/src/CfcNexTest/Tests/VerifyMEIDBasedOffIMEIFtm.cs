/*
 * Checks a unit's MEID by reading the IMEI NV location through the inherited FTM read and matching
 * the leading characters of the result against the MEID from the business system's data set. The
 * business value is fetched and checked against the MEID length constants and for digits only.
 * Execute then runs the base read with IMEI cleared and compares MEID_COMPARE_LENGTH characters.
 * It ends in Pass, MeidIsNotDefault for a default phone value, or GenericError for a plain
 * mismatch.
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
    /// Compares the value read from the IMEI location with the business system MEID.
    /// </summary>
    [Test(Code = "VMEIME",
          Name = "VERIFY_MEID_BASED_OFF_IMEI_FTM",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "Cfc Verification",
          Description = "Verify MEID based off IMEI using FTM command")]
    [UnitDataSet(FieldName = "MEID")]
    public class VerifyMEIDBasedOffIMEIFtm : ReadIMEIFtmBase
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Follows the same control flow as the IMEI check, but the business field is MEID,
        /// validation uses the MEID length constants, and failures map to MEID-specific codes.
        /// </summary>
        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            // Set on every call before the first log line, so this run's messages are grouped
            // under this class name.
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Only a starting value; each path below replaces it or returns its own code.
            int retValue = (int)CfcNexTestErrorCodes.FuncFail;

            const string FIELDNAME = CfcTestUtilities.MEID;
            var formattedErrorString = string.Empty;
            var businessMeidValue = string.Empty;
            try
            {
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, FIELDNAME,
                                                                    CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing,
                                                                    ref parametricdata,
                                                                    out businessMeidValue);
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    // Any non-Pass result from the lookup is returned unchanged, before the device
                    // is read.
                    return retValue;
                }

                // Validated against the MEID lengths; the Substring below needs at least
                // MEID_COMPARE_LENGTH characters in both strings.
                if (!CfcTestUtilities.ValidateLength(businessMeidValue, CfcNexTestConstants.MEID_LENGTH,
                                                     CfcNexTestConstants.MEID_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(businessMeidValue))
                {
                    formattedErrorString = string.Format("value from business system for {0} is {1} is invalid", FIELDNAME,
                                                         businessMeidValue);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = formattedErrorString;
                    // A bad business MEID is reported as InvalidCfcOrMeid, and no device command
                    // has been sent yet.
                    return (int)CfcNexTestErrorCodes.InvalidCfcOrMeid;
                }

                Logger.LogMessage(LogGroup, MethodName,
                                  string.Format("value from business system for {0} is {1}", FIELDNAME, businessMeidValue),
                                  TraceEventType.Information, AddTimeToLogMessage);

                // The MEID is read from the IMEI NV location, the same one the IMEI tests use.
                IMEINvLocationInHex = SetProductAttributes.IMEINvLocationInHex;
                IMEI = string.Empty;
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // A failed read returns the base code directly, so IMEI is never compared.
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retValue;
                }

                // The IMEI holds the read digits plus a recomputed check digit; only
                // MEID_COMPARE_LENGTH leading digits are compared, and a default value always
                // fails.
                if(IMEI.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(businessMeidValue.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)) && !CfcTestUtilities.IsDefaultImei(IMEI))
                {
                    retValue = (int)CfcNexTestErrorCodes.Pass;
                }
                else if (CfcTestUtilities.IsDefaultImei(IMEI))
                {
                    // The first test already requires a non-default value, so a default phone
                    // value always ends here, even when its leading digits equal the business
                    // MEID, and is reported as MeidIsNotDefault.
                    formattedErrorString = string.Format("phone value {0} is default value(00000001123456,00000000000000)", IMEI);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.MeidIsNotDefault;
                    parametricdata.ErrorMessage = formattedErrorString;
                }
                else
                {
                    formattedErrorString = string.Format("phone value {0} does not match value from business system for {1} {2}", IMEI, FIELDNAME, businessMeidValue);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    // A plain digit mismatch gets GenericError, a different code from the
                    // default-value case above.
                    retValue = (int)CfcNexTestErrorCodes.GenericError;
                    parametricdata.ErrorMessage = formattedErrorString;
                }
            }
            catch (Exception exception)
            {
                // Catches exceptions from the lookup, the base read, or Substring when the phone
                // value is shorter than MEID_COMPARE_LENGTH, and maps them to GenericException.
                formattedErrorString = string.Format("Exception Message {0}, Stack Trace {1}",
                                                         exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message is stored; the stack trace appears only in the log.
                parametricdata.ErrorMessage = exception.Message;

                retValue = (int)CfcNexTestErrorCodes.GenericException;
            }
            finally
            {
                // Also runs on the early returns in the try block, so the exit line is logged on
                // every path.
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }
}
