/*
 * Retrieves a certificate block for the phone and saves it both to a local file and to the unit's
 * template data. Execute follows the same path as the IMEI datablock step. It fetches and
 * validates the IMEI, reads hardware identifiers, and wraps an IMC_RND_CRT record built from the
 * HWID_BB and HWID_FC bytes in a one-element generic datablock. CollectDataBlock returns a string
 * from which a fixed slice is decoded into bytes; no ProgramDatablock call follows. Each failing
 * stage returns its code at once, and the file write must succeed before the template data is
 * stored.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using CfcNexTest.DataAccess;
    using Pritatro.DraleBex.Conversions;
    using static System.Runtime.InteropServices.Marshal;

    /// <summary>
    /// This test collects the R&amp;D certificate.
    /// </summary>
    [Test(Code = "RNDCRT", Name = "RETRIEVE_RND_CERTIFICATE",
        Group = TCCConstants.GROUP_UNIT_IDENTIFIERS,
        CqaGroup = CqaGroups.IMEI,
        Description = "Collect the R&D certificate")
    ]
    public class RetrieveRnDCertificate : Medfield
    {
        /// <summary>
        /// Runs in the static constructor, so DeclaringType is this class and the log group is
        /// "RetrieveRnDCertificate".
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

                // The IMEI is still required although the record below does not contain it: it is
                // passed to CollectDataBlock and names the output file.
                functionReturnValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, imeiFieldName, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imeiValue);
                if (functionReturnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    return functionReturnValue;
                }

                // The IMEI must be exactly IMEI_LENGTH decimal characters before the phone is
                // contacted.
                if (!CfcTestUtilities.ValidateLength(imeiValue, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_LENGTH) ||
                    !CfcTestUtilities.IsDecimal(imeiValue))
                {
                    errorMsg = string.Format(CultureInfo.CurrentCulture, "value from business system for {0} is {1} is invalid", imeiFieldName, imeiValue);
                    BaseTest.Logger.LogMessage(LogGroup, stepname, errorMsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMsg;
                    return (int)CfcNexTestErrorCodes.IMEIValueInvalid;
                }

                Medfield.MEDFIELD_HW_INFO hardwareInfo = new Medfield.MEDFIELD_HW_INFO();
                functionReturnValue = GetHardwareInfo(testname, portNumber, testcommandsharp, ref parametricdata, ref hardwareInfo);
                if (functionReturnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    return functionReturnValue;
                }

                // Unlike the IMEI record, this one is built from the two hardware IDs only.
                Medfield.IMC_RND_CRT imcRndCrt = new Medfield.IMC_RND_CRT(hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_BB),
                                                                          hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_FC));

                Medfield.INTEL_GENERIC_DATABLOCK[] uiDatablockInput = new Medfield.INTEL_GENERIC_DATABLOCK[1];
                // Sized with Marshal.SizeOf of IMC_RND_CRT, the unmanaged size of that struct.
                uiDatablockInput[0] = new Medfield.INTEL_GENERIC_DATABLOCK(SizeOf(typeof(Medfield.IMC_RND_CRT)));
                uiDatablockInput[0].DataBlock_Type = Pritatro.DraleBex.Conversions.Conversion.HexStringToByteArray("030C");
                uiDatablockInput[0].ProcessorID = hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_BB);
                uiDatablockInput[0].FlashID = hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_FC);
                uiDatablockInput[0].CustomerSecure_SkeyHash = hardwareInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HASH_SPUK);
                uiDatablockInput[0].IMC_BlockData = imcRndCrt.Serialize();

                string rsdLogId = string.Empty;
                string datablockData = string.Empty;
                // Its return code is not checked, so a missing RSD_LOG_ID does not end the step.
                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "RSD_LOG_ID", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out rsdLogId);
                // A code other than Passed skips the decode, file and store steps and becomes the
                // result.
                functionReturnValue = CollectDataBlock(uiDatablockInput, imeiValue, ref datablockData, rsdLogId);

                if (functionReturnValue == (int)CfcNexTestErrorCodes.Passed)
                {
                    // Takes 688 characters from index 468, so datablockData must hold at least
                    // 1156 characters; a shorter string makes Substring throw, and the general
                    // catch returns PhoneCommunicationFailed.
                    byte[] rndCertificate = Pritatro.DraleBex.Conversions.Conversion.HexStringToByteArray(datablockData.Substring(468, 688));
                    // WriteAllBytes creates or overwrites the file, so a second run for the same
                    // IMEI replaces the first; if c:\Temp does not exist the write throws, the
                    // catch below reports PhoneCommunicationFailed and the store is skipped.
                    File.WriteAllBytes($@"c:\Temp\{imeiValue}_IMC_RND_CERT.bin", rndCertificate);
                    // Runs only after the file write succeeds; functionReturnValue keeps the
                    // Passed code from CollectDataBlock, since nothing here reassigns it.
                    CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "IMC_RND_CERT", rndCertificate);
                }
            }
            catch (testcommandsharp.TestCommandException te) {
                parametricdata.ErrorMessage = te.Message;
                // Test-command errors are reported with the same ProgramImeiDataBlockFailed code
                // as the IMEI datablock step.
                functionReturnValue = (int)CfcNexTestErrorCodes.ProgramImeiDataBlockFailed;
                string logMessage = string.Format(CultureInfo.CurrentCulture, "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", te.ErrorCode, te.Message, te.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, stepname, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string logMessage = string.Format(CultureInfo.CurrentCulture, "Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, stepname, logMessage, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Other exceptions, including file-system errors from the write above, are
                // reported as communication failures.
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
