/*
 * Programs five SIM-lock tickets and then the SLF file contents into the device on the given port.
 * Execute validates the IMEI from the unit data set, loads the SLF file named by the download set,
 * reads hardware identifiers from the device, and builds one generic datablock per ticket stamped
 * with those identifiers. CollectDataBlock turns the blocks, the IMEI and the RSD_LOG_ID challenge
 * into a hex response string, and each ticket is cut from that string and sent with
 * ProgramDatablock. Only when all five succeed is the SLF file put through the same
 * collect-and-program round trip as a single block.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Pritatro.DraleBex.Conversions;
using CfcNexTest.DataAccess;
using System.Net.Sockets;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
namespace CfcNexTest.Tests
{
    [Test(
        Code = "PRGSLM",
        Name = "PROGRAM_SUBSIDY_LOCK_MEDFIELD",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Program Intel's subsidy lock tickets")]
    [DownloadSet(
        CategoryName = "SLF_FILE",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn)]
    public class ProgramSubsidyLockTicketDatablockMedfield : Medfield
    {
        /// <summary>
        /// A static initializer runs in the type's static constructor, so DeclaringType is this
        /// class and its name becomes the log group.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Program the subsidy lock tickets and the SLF file data of the device attached to the port
        /// </summary>
        /// <param name="testname">test object object</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommandsharp object</param>
        /// <param name="parametricdata">parametric data</param>
        /// <returns>Error Code</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,
              ref ParametricDataStruct parametricdata)
        {
            // The port is stored in the inherited _MyPort field before any step that can return
            // early.
            _MyPort = portNumber;

            string MethodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int errorCode = (int)CfcNexTestErrorCodes.UnknownError;
            // Each pair couples the byte passed to the IMC_SL_TICK constructor with the ticket
            // constant later passed to ProgramDatablock. The list order decides which response
            // slice goes with which ticket, so reordering or inserting entries shifts that match.
            List<KeyValuePair<byte, int>> coding_bytes = new List<KeyValuePair<byte, int>>();
            coding_bytes.Add(new KeyValuePair<byte, int>(16, TICK_SIMLOCK_NO));
            coding_bytes.Add(new KeyValuePair<byte, int>(17, TICK_SIMLOCK_NS));
            coding_bytes.Add(new KeyValuePair<byte, int>(18, TICK_SIMLOCK_SP));
            coding_bytes.Add(new KeyValuePair<byte, int>(19, TICK_SIMLOCK_CP));
            coding_bytes.Add(new KeyValuePair<byte, int>(20, TICK_SIMLOCK_SM));
            string imeiString = string.Empty;
            try
            {
                // Check the input values
                // Get the DUT IMEI from Unit Dataset
                string unitDataSetFieldName = "IMEI";
                string logString = string.Empty;
                errorCode = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                    ref parametricdata,
                    out imeiString);
                // The IMEI must be exactly IMEI_LENGTH characters long, because the same value is
                // given as both minimum and maximum, and it must be all decimal digits. Otherwise
                // the value is logged and UnitDataSetIMEIValueIsInvalid is returned.
                if (errorCode != (int)CfcNexTestErrorCodes.NoError)
                    return errorCode;
                else if (false == (CfcTestUtilities.ValidateLength(imeiString, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_LENGTH)
                   && CfcTestUtilities.IsDecimal(imeiString)))
                {
                    logString = string.Format("value from business system for {0} is {1} is invalid", unitDataSetFieldName, imeiString);
                    BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logString;
                    return (int)CfcNexTestErrorCodes.UnitDataSetIMEIValueIsInvalid;
                }

                string localFilePath = string.Empty;
                // GetHardwareInfo below fills hwInfo. Its HWID_BB, HWID_FC and HASH_SPUK fields
                // supply ProcessorID, FlashID and CustomerSecure_SkeyHash for every block built
                // later, including the SLF block.
                MEDFIELD_HW_INFO hwInfo = new MEDFIELD_HW_INFO();

                // Get the SLF file
                errorCode = this.GetLocalFilePath("SLF_FILE", ref localFilePath);
                // Any nonzero code from the SLF_FILE path lookup is returned unchanged. The file
                // is then read whole into memory, because its length sizes both the final block
                // and the final response slice. A missing or unreadable file throws and ends in
                // the generic handler.
                if (errorCode != 0)
                    return errorCode;

                // Read the SLF file
                byte[] slf_file_data = File.ReadAllBytes(localFilePath);

                // get the CPUID and RMCID
                errorCode = this.GetHardwareInfo(testname, portNumber, testcommandsharp, ref parametricdata, ref hwInfo);
                if (errorCode != 0)
                    return errorCode;

                // program all 5 tickets
                INTEL_GENERIC_DATABLOCK[] gd = new INTEL_GENERIC_DATABLOCK[coding_bytes.Count];
                int gdIndex = 0;

                foreach (var codingByteItem in coding_bytes)
                {
                    IMC_SL_TICK ticketData = new IMC_SL_TICK(
                        codingByteItem.Key);
                    // Each block is sized from the marshalled size of IMC_SL_TICK and typed 0305,
                    // which the type note further down lists as SIMLOCK.
                    gd[gdIndex] = new INTEL_GENERIC_DATABLOCK(Marshal.SizeOf(typeof(IMC_SL_TICK)));
                    gd[gdIndex].DataBlock_Type = Conversion.HexStringToByteArray("0305");
                    gd[gdIndex].ProcessorID = hwInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_BB);
                    gd[gdIndex].FlashID = hwInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_FC);
                    gd[gdIndex].CustomerSecure_SkeyHash = hwInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HASH_SPUK);
                    gd[gdIndex].IMC_BlockData = ticketData.Serialize();
                    gdIndex++;
                }

                string challenge;                
                string response_data = String.Empty;
                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                    "RSD_LOG_ID",
                    CfcNexTestErrorCodes.UnitDataSetMissing,
                    ref parametricdata, out challenge);

                // All five blocks go out in one request, so a single response string holds every
                // ticket.
                errorCode = CollectDataBlock(gd, imeiString, ref response_data, challenge);

                if (errorCode == 0)
                {
                    for (int i = 0; i < coding_bytes.Count; i++)
                    {
                        // Offsets count hex characters, two per byte. With S as the marshalled
                        // size of INTEL_GENERIC_DATABLOCK, ticket i starts at byte 154 + (i + 1)(S
                        // + 256) - 256. Ticket 0 therefore sits at byte 154 + S, and each later
                        // ticket is S + 256 bytes further on. Each slice is 256 characters, which
                        // is 128 bytes.
                        int start = (154 + (i + 1) * (Marshal.SizeOf(typeof(INTEL_GENERIC_DATABLOCK)) + 128 + 128) - 256) * 2;
                        string ticketData = response_data.Substring(start, 256);
                        // Send the command
                        errorCode = ProgramDatablock(testname, portNumber, testcommandsharp, ref parametricdata, coding_bytes[i].Value.ToString(), ticketData);
                        // The first failure stops the loop and leaves its code in errorCode. The
                        // remaining tickets are not sent, and the SLF stage below is skipped
                        // because it needs errorCode to be 0.
                        if (errorCode != (int)CfcNexTestErrorCodes.NoError)
                        {
                            break;
                        }
                    }
                }

                if (errorCode == 0)
                {
                    // The old array is replaced by a single block whose payload size equals the
                    // SLF file length.
                    gd = new INTEL_GENERIC_DATABLOCK[1];
                    gd[0] = new INTEL_GENERIC_DATABLOCK(slf_file_data.Length);
                    //0303 (SYS) 0305 (SIMLOCK) 0309 (SL_Large_Value_Data)
                    gd[0].DataBlock_Type = Conversion.HexStringToByteArray("0309");
                    gd[0].ProcessorID = hwInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_BB);
                    gd[0].FlashID = hwInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HWID_FC);
                    gd[0].CustomerSecure_SkeyHash = hwInfo.GetFieldBytes(MEDFIELD_HW_INFO.HW_INFO_FIELD.HASH_SPUK);
                    gd[0].IMC_BlockData = slf_file_data;

                    // The challenge is read again from the unit data set for this second request.
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                        "RSD_LOG_ID",
                        CfcNexTestErrorCodes.UnitDataSetMissing,
                        ref parametricdata, out challenge);

                    response_data = String.Empty;
                    errorCode = CollectDataBlock(gd, imeiString, ref response_data, challenge);

                    if (errorCode == 0)
                    {
                        // The programmed data starts 468 hex characters (234 bytes) into the
                        // response and spans 256 bytes plus the file length. For example, a
                        // 1000-byte file gives (256 + 1000) * 2 = 2512 characters. The slice is
                        // sent under the SIMLOCK_DATA_STD constant.
                        string ticketData = response_data.Substring(468, (256 + slf_file_data.Length) * 2);
                        errorCode = ProgramDatablock(testname, portNumber, testcommandsharp, ref parametricdata, SIMLOCK_DATA_STD.ToString(), ticketData);
                    }
                }                
            }
            catch (testcommandsharp.TestCommandException tcex)
            {
                // Command-layer exceptions map to TestCommandError and keep their command error
                // code in the log. This handler must stay ahead of the general Exception handler,
                // or that one would catch them first.
                parametricdata.ErrorMessage = tcex.Message;
                errorCode = (int)CfcNexTestErrorCodes.TestCommandError;
                string logString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Everything else maps to GenericShouldNotFail, including file errors and a
                // response too short for a Substring range.
                string logString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (int)CfcNexTestErrorCodes.GenericShouldNotFail;
            }
            finally
            {
                // This runs on the early returns too, so every call logs exit.
                BaseTest.Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
