/*
 * Checks that the MSN read from the phone matches the MSN stored for the unit in the business
 * system. As a ReadMSNP2KBase subclass, Execute sets the inherited seem location from
 * SetProductAttributes and fetches and validates the stored MSN. It then calls base.Execute to
 * read the phone and reads the result back through the inherited MSN property. The test passes
 * only when the first MSN_COMPARE_LENGTH characters match exactly and the phone's MSN is not a
 * default one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(
        Code = "VMSNP2",
        Name = "VERIFY_MSN_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify MSN using P2K command")]
    [UnitDataSet(FieldName = "MSN", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing)]
    public class VerifyMSNP2K : ReadMSNP2KBase
    {
        private static string LogGroup => loggroup;
        /// <summary>
        /// new hides the inherited field so this class logs under its own name; in a static
        /// initializer GetCurrentMethod resolves to this class's static constructor.
        /// </summary>
        private new static readonly string loggroup = MethodInfo.GetCurrentMethod().DeclaringType!.Name;
       
        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.NoError,
            TestSkipped = 3
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref DataAccess.ParametricDataStruct parametricdata)
        {
            var thisMethodName = MethodBase.GetCurrentMethod()!.Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            var result = (int)CfcNexTestErrorCodes.DefaultFailCode;
            var unitDataSetFieldName = "MSN";
            var errMsg = string.Empty;
            var phoneMsn = string.Empty;

            try
            {
                // Assigned before base.Execute, in the same way ProgramMSNP2K configures its
                // reader before reading.
                MSNSeemLocationInHex = SetProductAttributes.MSNSeemLocationInHex;

                result = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata,
                    out phoneMsn);

                if (result != (int)CfcNexTestErrorCodes.NoError)
                {
                    return result;
                }

                // Invalid stored values are rejected before any device command is sent.
                if (!CfcTestUtilities.ValidateLength(phoneMsn, CfcNexTestConstants.MSN_LENGTH, CfcNexTestConstants.MSN_CHECK_LENGTH)
                    || !CfcTestUtilities.IsAlphaNumeric(phoneMsn))
                {
                    errMsg = $"value from business system for {unitDataSetFieldName} is {phoneMsn} is invalid";
                    Logger.LogMessage(LogGroup, thisMethodName, errMsg,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return (int)CfcNexTestErrorCodes.UnitDataSetMSNFieldInvalid;
                }

                Logger.LogMessage(LogGroup, thisMethodName, $"value from business system for {unitDataSetFieldName} is {phoneMsn}",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // On NoError the inherited MSN holds the phone's value; a failure code from the
                // read is returned unchanged.
                result = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (result != (int)CfcNexTestErrorCodes.NoError)
                {
                    return result;
                }

                // This comparison is case-sensitive, unlike ProgramMSNP2K's first check. A default
                // MSN fails even if its prefix equals the stored value. A phone MSN shorter than
                // MSN_COMPARE_LENGTH throws and ends as TestRunTimeException.
                if (MSN.Substring(0, CfcNexTestConstants.MSN_COMPARE_LENGTH)
                        .Equals(phoneMsn.Substring(0, CfcNexTestConstants.MSN_COMPARE_LENGTH))
                    && !CfcTestUtilities.IsDefaultMsn(MSN))
                {
                    result = (int)CfcNexTestErrorCodes.NoError;
                }
                else
                {
                    errMsg = $"business system {unitDataSetFieldName} value {phoneMsn} does not match phone value {MSN}";
                    Logger.LogMessage(LogGroup, thisMethodName, errMsg,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Any mismatch reports UnitDataSetMSNFieldVerifyFail, with both values in the
                    // error message.
                    result = (int)CfcNexTestErrorCodes.UnitDataSetMSNFieldVerifyFail;
                    parametricdata.ErrorMessage = errMsg;
                }
            }
            catch (Exception ex)
            {
                errMsg = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, errMsg,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.TestRunTimeException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }
}
