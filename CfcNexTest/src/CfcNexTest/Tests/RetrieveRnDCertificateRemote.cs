/*
 * Requests an R&D certificate for the processor and flash IDs named in the download set and saves
 * the returned bytes to a file. Execute parses both IDs and a fixed key ID from hex text, then
 * packs them into one generic datablock with an IMC_RND_CRT payload. CollectDataBlock exchanges
 * that block using a fixed IMEI literal and the RSD_LOG_ID challenge. On success, a fixed slice of
 * the hex response is decoded and written under a name built from the processor ID.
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
        Code = "RNDRCT",
        Name = "RETRIEVE_RND_CERTIFICATE_REMOTE",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Collect the R&D certificate")]
    [DownloadSet(
        CategoryName = "HWID_BB",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn)]
    [DownloadSet(
        CategoryName = "HWID_FC",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn)]
    public class RetrieveRnDCertificateRemote : Medfield
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Collect the R&amp;D certificate and write it to a file
        /// </summary>
        /// <param name="testname">test object object</param>
        /// <param name="portNumber">port number</param>
        /// <param name="testcommandsharp">testcommandsharp object</param>
        /// <param name="parametricdata">parametric data</param>
        /// <returns>Error Code</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,
                ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int errorCode = (int)CfcNexTestErrorCodes.UnknownError;

            // This 40-character hex literal is parsed into the 20 bytes stored as
            // CustomerSecure_SkeyHash.
            string keyIdString = "14399BA7132956F73D3D87792DCF9E16C15C58C0";
            try
            {
                string imei = string.Empty;
                // The IMEI sent with the request is this literal rather than a unit data set
                // value.
                imei = "352519050085193";
                string processorID = string.Empty;
                string flashID = string.Empty;
                byte[] processorIDBytes = new byte[16];
                byte[] flashIDBytes = new byte[16];
                string logString = string.Empty;
                string ResponseString = string.Empty;
                string challenge = string.Empty;
                byte[] keyIdBytes = new byte[20];

                // Both IDs come from the VERSION column of their download-set rows. Either lookup
                // failure returns the helper's code immediately.
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "HWID_BB",
                   "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out processorID);
                if (errorCode != (int)CfcNexTestErrorCodes.NoError)
                {
                    return errorCode;
                }
                errorCode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "HWID_FC",
                   "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                   CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnSD_TFR_CARD, ref parametricdata, out flashID);
                if (errorCode != (int)CfcNexTestErrorCodes.NoError)
                {
                    return errorCode;
                }
                // convert the values to the correct data form

                processorID = processorID.Replace(" ", "");
                // After spaces are removed, each ID needs at least 32 hex characters, parsed in
                // pairs into 16 bytes; for example, "0A 1B ..." gives 0x0A, 0x1B. The arrays start
                // zeroed, so += acts as plain assignment. Shorter or non-hex text throws and ends
                // as GenericShouldNotFail.
                for (int i = 0; i < 16; i++)
                {
                    processorIDBytes[i] += Convert.ToByte(processorID.Substring(i * 2, 2), 16);
                }
                flashID = flashID.Replace(" ", "");
                for (int i = 0; i < 16; i++)
                {
                    flashIDBytes[i] += Convert.ToByte(flashID.Substring(i * 2, 2), 16);
                }

                // The key ID is parsed the same way, with 40 characters giving 20 bytes.
                for (int i = 0; i < 20; i++)
                {
                    keyIdBytes[i] += Convert.ToByte(keyIdString.Substring(i * 2, 2), 16);
                }

                // The payload is built from the same two arrays that also fill ProcessorID and
                // FlashID below.
                IMC_RND_CRT ticketData = new IMC_RND_CRT(processorIDBytes, flashIDBytes);
                                
                INTEL_GENERIC_DATABLOCK[] gd;
                gd = new INTEL_GENERIC_DATABLOCK[1];
                gd[0] = new INTEL_GENERIC_DATABLOCK(Marshal.SizeOf(typeof(IMC_RND_CRT)));
                // The block is typed 030C and sized from the marshalled IMC_RND_CRT.
                gd[0].DataBlock_Type = Conversion.HexStringToByteArray("030C");
                gd[0].ProcessorID = processorIDBytes;
                gd[0].FlashID = flashIDBytes;
                gd[0].CustomerSecure_SkeyHash = keyIdBytes;
                gd[0].IMC_BlockData = ticketData.Serialize();

                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                    "RSD_LOG_ID",
                    CfcNexTestErrorCodes.UnitDataSetMissing,
                    ref parametricdata, out challenge);
                
                ResponseString = string.Empty;
                errorCode = CollectDataBlock(gd, imei, ref ResponseString, challenge);

                // A nonzero code from CollectDataBlock is returned as is, and no file is written.
                if (errorCode == 0)
                {
                    // This takes 688 hex characters (344 bytes) starting 468 characters (234
                    // bytes) into the response and decodes them to bytes.
                    byte[] response_bytes = Conversion.HexStringToByteArray(ResponseString.Substring(468, 688));
                    // The file name embeds processorID with its spaces already removed. An
                    // existing file is overwritten, and a missing folder throws into the generic
                    // handler.
                    File.WriteAllBytes(string.Format(@"c:\Temp\{0}_IMC_RND_CERT.bin", processorID), response_bytes);
                }
            }
            catch (testcommandsharp.TestCommandException tcex)
            {
                // Command-layer exceptions map to TestCommandError, with their command error code
                // logged.
                parametricdata.ErrorMessage = tcex.Message;
                errorCode = (int)CfcNexTestErrorCodes.TestCommandError;
                string logString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including hex parsing and range errors, maps to
                // GenericShouldNotFail.
                string logString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (int)CfcNexTestErrorCodes.GenericShouldNotFail;
            }
            finally
            {
                // This runs after the early returns too, so exit is logged on every path.
                BaseTest.Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
