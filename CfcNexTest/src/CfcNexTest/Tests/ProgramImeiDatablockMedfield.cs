/*
 * Programs the IMEI datablock on the phone from the IMEI held in the unit's data set. Execute
 * fetches and checks the IMEI and reads hardware identifiers through the base class's
 * GetHardwareInfo. It packs the IMEI and two of those identifiers into an IMC_IMEI_CRT record,
 * wrapped in a one-element generic datablock. CollectDataBlock turns that input, the IMEI and the
 * RSD_LOG_ID value into a string, and a fixed slice of it goes to the phone through
 * ProgramDatablock. Each stage that fails returns its code at once, so later stages run only after
 * earlier ones pass.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using CfcNexTest.DataAccess;
    using Pritatro.DraleBex.Conversions;
    using testcommandsharp;
    using static System.Runtime.InteropServices.Marshal;

    /// <summary>
    /// This test programs the IMEI datablock.
    /// </summary>
    [Test(Code = "PRGIMM", Name = "PROGRAM_IMEI_DB_MEDFIELD",
        Group = TCCConstants.GROUP_UNIT_IDENTIFIERS,
        CqaGroup = CqaGroups.IMEI,
        Description = "Program the Intel's IMEI datablock")
    ]
    [UnitDataSet(FieldName = "IMEI",
                IsValueRequired = true,
                FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class ProgramImeiDatablockMedfield : Medfield
    {
        /// <summary>
        /// Runs in the static constructor, so DeclaringType is this class and the log group is
        /// "ProgramImeiDatablockMedfield".
        /// </summary>
        private static string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Access to test's log group
        /// </summary>
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #region Step methods

        /// <summary>
        /// To execute the test initialization in step method
        /// </summary>
        /// <param name="testname">Test Name</param>
        /// <param name="portNumber">COM port number used for test</param>
        /// <param name="testcommandsharp">Testcommandsharp object provides the testcommand infrastructure for sending commands to the phone.</param>
        /// <param name="parametricdata">Data holder for test result</param>
        /// <returns>Return the test execution result, 0 means success and non-zero means failure</returns>
        public override System.Int32 Execute(string testname,
                                             System.Int32 portNumber,
                                             testcommandsharp.testcommandclass testcommandsharp,
                                             ref ParametricDataStruct parametricdata)
        {
            /////////////////
            // Get test name
            /////////////////
            System.String stepname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, stepname, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int functionReturnValue = (int)CfcNexTestErrorCodes.Unassigned;

            try
            {
                string imeiFieldName = "IMEI";
                string errorMsg = string.Empty;
                string imeiValue = string.Empty;

                // A missing IMEI field or value ends the step with the code GetUnitDataSetData
                // returns.
                functionReturnValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, imeiFieldName, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imeiValue);
                if (functionReturnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    return functionReturnValue;
                }

                // Minimum and maximum length are the same, so the IMEI must be exactly IMEI_LENGTH
                // characters and all decimal; both checks run before the phone is contacted.
                if (!CfcTestUtilities.ValidateLength(imeiValue, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(imeiValue))
                {
                    errorMsg = string.Format(CultureInfo.CurrentCulture, "value from business system for {0} is {1} is invalid", imeiFieldName, imeiValue);
                    BaseTest.Logger.LogMessage(LogGroup, stepname, errorMsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMsg;
                    return (int)CfcNexTestErrorCodes.IMEIValueInvalid;
                }

                Medfield.MEDFIELD_HW_INFO hardwareInfo = new Medfield.MEDFIELD_HW_INFO();
                // Hardware info is read only after the IMEI is accepted; a failure code from it is
                // returned as is.
                functionReturnValue = GetHardwareInfo(testname, portNumber, testcommandsharp, ref parametricdata, ref hardwareInfo);
                if (functionReturnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    return functionReturnValue;
                }

                // The record takes the IMEI with the HWID_BB and HWID_FC bytes, the same two
                // values set below as ProcessorID and FlashID.
                Medfield.IMC_IMEI_CRT imcImeiCrt = new Medfield.IMC_IMEI_CRT(imeiValue,
                    hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_BB),
                    hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_FC));

                Medfield.INTEL_GENERIC_DATABLOCK[] uiDatablockInput = new Medfield.INTEL_GENERIC_DATABLOCK[1];
                // The constructor gets Marshal.SizeOf of IMC_IMEI_CRT, the unmanaged size of that
                // struct.
                uiDatablockInput[0] = new Medfield.INTEL_GENERIC_DATABLOCK(SizeOf(typeof(Medfield.IMC_IMEI_CRT)));
                uiDatablockInput[0].DataBlock_Type = Pritatro.DraleBex.Conversions.Conversion.HexStringToByteArray("030A");
                uiDatablockInput[0].ProcessorID = hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_BB);
                uiDatablockInput[0].FlashID = hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_FC);
                // The key hash field is filled from HASH_SPUK, the third value taken from the
                // hardware info.
                uiDatablockInput[0].CustomerSecure_SkeyHash = hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HASH_SPUK);
                uiDatablockInput[0].IMC_BlockData = imcImeiCrt.Serialize();

                string rsdLogId = string.Empty;
                string datablockData = string.Empty;
                // The return code of this lookup is not checked, so a missing RSD_LOG_ID does not
                // stop the step; rsdLogId goes on as the lookup left it.
                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "RSD_LOG_ID", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out rsdLogId);
                // CollectDataBlock fills datablockData through the ref parameter; any code other
                // than Passed skips programming and becomes the result.
                functionReturnValue = CollectDataBlock(uiDatablockInput, imeiValue, ref datablockData, rsdLogId);

                if (functionReturnValue == (int)CfcNexTestErrorCodes.Passed)
                {
                    // Takes 680 characters from index 468, so the collected string must hold at
                    // least 1148 characters; a shorter one makes Substring throw
                    // ArgumentOutOfRangeException, which the general catch reports as
                    // PhoneCommunicationFailed.
                    string ImeiDataBlk = datablockData.Substring(468, 680);
                    // The slice is written under IMEI_DATA_MID in string form, and
                    // ProgramDatablock's code is the final result.
                    functionReturnValue = ProgramDatablock(testname, portNumber, testcommandsharp, ref parametricdata, IMEI_DATA_MID.ToString(), ImeiDataBlk);
                }
            }
            catch (testcommandsharp.TestCommandException te)
            {
                parametricdata.ErrorMessage = te.Message;
                // Test-command errors in this step are reported as ProgramImeiDataBlockFailed
                // rather than the generic test-command code.
                functionReturnValue = (int)CfcNexTestErrorCodes.ProgramImeiDataBlockFailed;
                string logMessage = string.Format(CultureInfo.CurrentCulture, "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, stepname, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string logMessage = string.Format(CultureInfo.CurrentCulture, "Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, stepname, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Other exceptions, such as an out-of-range Substring, are reported as
                // communication failures with their message kept in the result data.
                functionReturnValue = (int)CfcNexTestErrorCodes.PhoneCommunicationFailed;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, stepname, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return functionReturnValue;
        }
        #endregion
    }
}
