/*
 * Checks that the IMEI read from the device matches the IMEI value held in the unit data set.
 * Execute fetches and validates that value first, so a missing or malformed record fails before
 * anything is sent. It then sends one fixed hex command through the AtCommandTCMDMTK base. The
 * reply's first IMEI_COMPARE_LENGTH characters must equal the data-set value's, and the reply must
 * not be a default IMEI. Each failure returns its own code at once, and an exception returns
 * xGenTestErrorNoRetest.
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
    /// VerifySingleImeiTCMD_MTK
    /// </summary>
    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [Test(Code = "VSIMEIM", Name = "VERIFY_SINGLE_IMEI_TCMD_MTK", Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI", Description = "Verify single IMEI using tcmd to send AT command")]
    public class VerifySingleImeiTCMDMTK : AtCommandTCMDMTK
    {
        /// <summary>
        /// This runs in this class's constructor, so the name is VerifySingleImeiTCMDMTK, and the
        /// private LogGroup below hides the inherited one within this class.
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
            string imei = string.Empty;

            try
            {
                // get data field value from data set
                rc = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                    imeiFieldName, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata,
                    out imei);
                // A missing IMEI field stops the test here, before any command is sent, with
                // UnitDataSetIMEIFieldMissing as the code passed in.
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

                // this s built for MTK at command AT+CGSN
                AtCommand = "075443415453454E442C302C41542B4347534E";
                // AtCommand is assigned just above because the base reads it on each call, and a
                // non-Ok result from the base is passed back unchanged.
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                // The whole ASCII reply is used, so the IMEI digits must come first in it for the
                // prefix compare below to match.
                string imeiValue = this.AtCommandResponse;
                // This is an ordinal, case-sensitive prefix compare, and it also requires that
                // IsDefaultImei rejects the reply, so a matching default value still fails. If
                // either string is shorter than IMEI_COMPARE_LENGTH, Substring throws and the
                // catch returns xGenTestErrorNoRetest.
                if (imeiValue.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).Equals(
                    imei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) &&
                    !(CfcTestUtilities.IsDefaultImei(imeiValue)))
                {
                    // Ok here reaches the caller through the final return after the finally block
                    // logs exit.
                    rc = (int)CfcNexTestErrorCodes.Ok;
                }
                else
                {
                    string message = string.Format("business system IMEI1 value {0} does not match phone value {1} or imei1 is default value", imei, imeiValue);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // A mismatch and a default value share xUnitImeiCompareFailed, so the message
                    // in ErrorMessage is what shows the two values.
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
                rc = (int)CfcNexTestErrorCodes.xGenTestErrorNoRetest;
            }
            finally
            {
                // Logs exit on every path, including the early returns inside the try block.
                Logger.LogMessage(LogGroup, mname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return rc;
        }
    }
}
