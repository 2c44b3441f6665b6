/*
 * Programs a phone's MSN from the business-system value in the unit data set, and writes it only
 * when the phone still holds a default MSN. Execute fetches and validates the stored MSN, then
 * uses a ReadMSNP2KBase instance to read the phone's current MSN at the product's seem location.
 * It compares the two by their first MSN_COMPARE_LENGTH characters. A match returns early with
 * MsnAlreadyProgrammed as the reading, and a different non-default MSN returns CannotWriteNewMsn.
 * Otherwise a STELEM command writes the MSN, and on success USER_DEFINED2 is set to
 * MSN_PROGRAMMED.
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
        Code = "PMSP2K",
        Name = "PROGRAM_MSN_P2K",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Program MSN using P2K command")]

    [UnitDataSet(FieldName = "MSN", IsValueRequired = true, 
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing)]

    public class ProgramMSNP2K : BaseTest
    {
        private static string LogGroup => loggroup;
        /// <summary>
        /// Inside a static field initializer GetCurrentMethod resolves to the static constructor,
        /// so DeclaringType.Name yields this class's name as the log group.
        /// </summary>
        private static readonly string loggroup = MethodInfo.GetCurrentMethod().DeclaringType!.Name;
       
        /// <summary>
        /// Hides the base enum with new and adds MsnAlreadyProgrammed, the code Execute stores in
        /// ResultReading when the phone already holds the expected MSN.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = (int)CfcNexTestErrorCodes.NoError,
            TestSkipped = 3,
            MsnAlreadyProgrammed = (int)CfcNexTestErrorCodes.MsnAlreadyProgrammed
        }

        public string MSN { get; set; }
        
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            var thisMethodName = MethodBase.GetCurrentMethod()!.Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            var result = (int)CfcNexTestErrorCodes.DefaultFailCode;
            var readMsnP2K = new ReadMSNP2KBase();
            var stelem = new STELEM();
            var unitDataSetFieldName = "MSN";
            var msnFromBaseSystem = string.Empty;
            var errMsg = string.Empty;
            // Cleared on every run, so a run that fails before the write step leaves no MSN from
            // an earlier run.
            MSN = string.Empty;

            try
            {
                // Copies the MSN field of the current unit into msnFromBaseSystem; any failure
                // code is returned unchanged, and the finally block still logs the exit.
                result = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msnFromBaseSystem);

                if (result != (int)CfcNexTestErrorCodes.NoError)
                {
                    return result;
                }

                if (!CfcTestUtilities.ValidateLength(msnFromBaseSystem, CfcNexTestConstants.MSN_LENGTH, CfcNexTestConstants.MSN_CHECK_LENGTH)
                    || !CfcTestUtilities.IsAlphaNumeric(msnFromBaseSystem))
                {
                    errMsg = $"value from business system for {unitDataSetFieldName} is {msnFromBaseSystem} is invalid";
                    Logger.LogMessage(LogGroup, thisMethodName, errMsg,
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return (int)CfcNexTestErrorCodes.UnitDataSetMSNFieldInvalid;
                }

                MSN = msnFromBaseSystem;

                Logger.LogMessage(LogGroup, thisMethodName, $"value from business system for {unitDataSetFieldName} is {MSN}",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                Logger.LogMessage(LogGroup, thisMethodName, $"using seem location {SetProductAttributes.MSNSeemLocationInHex}",
                    System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                readMsnP2K.UpdateFrom(this);
                // Assigned after UpdateFrom(this) so the reader uses the same SetProductAttributes
                // seem location that the write below targets.
                readMsnP2K.MSNSeemLocationInHex = SetProductAttributes.MSNSeemLocationInHex;

                result = readMsnP2K.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (result != (int)CfcNexTestErrorCodes.NoError)
                {
                    return result;
                }

                // Compares prefixes ignoring case; on a match nothing is written and result,
                // NoError at this point, is returned. A phone MSN shorter than MSN_COMPARE_LENGTH
                // makes Substring throw, which the general catch turns into TestRunTimeException.
                if (readMsnP2K.MSN.ToUpper().Substring(0, CfcNexTestConstants.MSN_COMPARE_LENGTH).Equals(msnFromBaseSystem.ToUpper().Substring(0, CfcNexTestConstants.MSN_COMPARE_LENGTH)))
                {
                    parametricdata.ResultReading = (double)CfcNexTestErrorCodes.MsnAlreadyProgrammed;
                    return result;
                }

                // The prefixes already differ ignoring case here, so this branch is taken whenever
                // the phone's MSN is not a default one; only a default MSN may be overwritten.
                if (!CfcTestUtilities.IsDefaultMsn(readMsnP2K.MSN) && !readMsnP2K.MSN.Substring(0, CfcNexTestConstants.MSN_COMPARE_LENGTH).Equals(msnFromBaseSystem.Substring(0, CfcNexTestConstants.MSN_COMPARE_LENGTH)))
                {
                    parametricdata.ResultReading = (double)CfcNexTestErrorCodes.CannotWriteNewMsn;
                    return (int)CfcNexTestErrorCodes.CannotWriteNewMsn;
                }

                // The payload is the seem location hex followed directly by the MSN's characters
                // converted to hex.
                stelem.Build($"{SetProductAttributes.MSNSeemLocationInHex}{Conversion.AsciiStringToHexString(MSN)}");
                result = stelem.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (result != (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, $"test command return fail code {result}",
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // Any failing write code is logged and then collapsed into
                    // SeemLocationReturnError.
                    result = (int)CfcNexTestErrorCodes.SeemLocationReturnError;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                }
                else
                {
                    // Runs only after a successful write, and its code becomes the test result, so
                    // a missing USER_DEFINED2 field fails the test even though the MSN was
                    // written.
                    result = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2",
                        "MSN_PROGRAMMED",
                        CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                    if (result != (int)CfcNexTestErrorCodes.NoError)
                    {
                        Logger.LogMessage(LogGroup, thisMethodName, $"SetUnitDataSetData return fail code {Enum.GetName(typeof(CfcNexTestErrorCodes), result)}",
                            System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                    }
                }
            }
            catch (TestCommandException ex)
            {
                // A TestCommandException from anywhere in the try is reported as
                // SeemLocationReturnError; this catch must precede the general one.
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.SeemLocationReturnError;
                var errMessage = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, errMessage,
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                var exMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, thisMethodName, exMessage,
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
