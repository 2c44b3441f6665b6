/*
 * Checks that the two IMEIs read from the device match the IMEI and IMEI2 values held in the unit
 * data set. Execute fetches and validates both data-set values first, so a missing or malformed
 * record fails before anything is sent. It then sends two fixed hex commands in turn through the
 * AtCommandTCMDMTK base. For each reply, the first IMEI_COMPARE_LENGTH characters must equal the
 * matching data-set value, and the reply must not be a default IMEI. Each step returns its error
 * code at once, so the second slot is read only when the first passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using testcommandsharp;
using CfcNexTest.DataAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// VerifyDualImeiTCMD_MTK
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [Test(Code = "VDIMEIM", Name = "VERIFY_DUAL_IMEI_TCMD_MTK", Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI", Description = "Verify dual IMEI using tcmd to send AT command")]
    public class VerifyDualImeiTCMDMTK : AtCommandTCMDMTK
    {
        /// <summary>
        /// This runs in this class's constructor, so the name is VerifyDualImeiTCMDMTK. The private
        /// LogGroup below hides the inherited one, but only inside this class.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            ImeiAlreadyProgrammed = 4,
            ImeiGotProgrammed = 5
        }
        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct  parametricdata)
        {
            string mname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, mname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int rc = (int)CfcNexTestErrorCodes.Ok;
            string imeiFieldName = "IMEI";
            string imei2FieldName = "IMEI2";
            string imei = string.Empty;
            string imei2 = string.Empty;
            try
            {
                // get data field value from data set
                rc = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                    imeiFieldName, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                    out imei);
                // Both fields pass UnitDataSetIMEIFieldMissing as the missing-field code, so the
                // code alone does not tell which field was absent.
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                // The value must pass both ValidateLength against the two IMEI constants and
                // IsDecimal. Either failure returns UnitDataSetIMEIFormatInvalid, with the
                // offending value in ErrorMessage.
                if (!CfcTestUtilities.ValidateLength(imei,
                    CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(imei))
                {
                    string message = string.Format("value from business system for {0} is {1} is invalid", imeiFieldName, imei);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIFormatInvalid;
                }
                else
                {
                    Logger.LogMessage(LogGroup, mname, string.Format("value from business system for {0} is {1}",
                        imeiFieldName, imei), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }

                // get data field value from data set
                rc = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                    imei2FieldName, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                    out imei2);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                // IMEI2 gets the same checks and the same error code as IMEI, so only the message
                // text names the failing field.
                if (!CfcTestUtilities.ValidateLength(imei2,
                    CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(imei2))
                {
                    string message = string.Format("value from business system for {0} is {1} is invalid", imei2FieldName, imei2);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIFormatInvalid;
                }
                else
                {
                    Logger.LogMessage(LogGroup, mname, string.Format("value from business system for {0} is {1}",
                        imei2FieldName, imei2), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                }

                // this s built for MTK at command AT+CGSN
                AtCommand = "075443415453454E442C302C41542B4347534E";
                // AtCommand is set just above because the base reads it on each call, and a non-Ok
                // result is passed back unchanged.
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                string imeiValue = this.AtCommandResponse;
                // Equals here is an ordinal, case-sensitive compare of the two prefixes, so a
                // reply that starts with any other text fails. If either string is shorter than
                // IMEI_COMPARE_LENGTH, Substring throws and the catch returns
                // xGenTestErrorNoRetest instead of xUnitImeiCompareFailed. A matching prefix still
                // fails when IsDefaultImei accepts the reply.
                if (imeiValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(
                    imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) &&
                    !(CfcTestUtilities.IsDefaultImei(imeiValue)))
                {
                    rc = (int)CfcNexTestErrorCodes.Ok;
                }
                else
                {
                    // The message covers both failure causes, the prefix mismatch and the default
                    // value, because a single branch handles both.
                    string message = string.Format("business system IMEI1 value {0} does not match phone value {1} or imei1 is default value", imei, imeiValue);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.xUnitImeiCompareFailed;
                    parametricdata.ErrorMessage = message;
                    return rc;
                }

                // this s built for MTK at command AT+CGSN,1
                AtCommand = "075443415453454E442C312C2041542B4347534E";
                // This call replaces AtCommandResponse, so the first reply was copied into
                // imeiValue before it.
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                string imei2Value = this.AtCommandResponse;
                // Applies the same prefix and default checks as slot one, compared against the
                // validated IMEI2 value.
                if (imei2Value.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(
                    imei2.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) &&
                    !(CfcTestUtilities.IsDefaultImei(imei2Value)))
                {
                    rc = (int)CfcNexTestErrorCodes.Ok;
                }
                else
                {
                    string message = string.Format("business system IMEI2 value {0} does not match phone value {1} or imei2 is default value", imei2, imei2Value);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.xUnitImeiCompareFailed;
                    parametricdata.ErrorMessage = message;
                    return rc;
                }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, mname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any exception from either step, including a short-string Substring, ends here
                // with xGenTestErrorNoRetest and the exception text as ErrorMessage.
                rc = (int)CfcNexTestErrorCodes.xGenTestErrorNoRetest;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return rc;
        }
    }
}
