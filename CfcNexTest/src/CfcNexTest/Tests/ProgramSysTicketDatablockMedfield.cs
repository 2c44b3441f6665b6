/*
 * Programs four system tickets into the device on the given port. Execute checks the IMEI and a
 * 16-digit lock code from the unit data set, reads hardware identifiers from the device, and
 * builds one generic datablock per ticket. Each block carries the lock code as its control key
 * along with the hardware identifiers. CollectDataBlock exchanges the blocks, the IMEI and the
 * RSD_LOG_ID challenge for one hex response. Each ticket is cut from that response at a fixed
 * stride and sent with ProgramDatablock in list order, stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Pritatro.DraleBex.Conversions;
using CfcNexTest.DataAccess;
using System.Runtime.InteropServices;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// ProgramDataBlock
    /// </summary>
    [Test(
        Code = "PRGSTK",
        Name = "PROGRAM_SYSTEM_TICKETS_MEDFIELD",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Program Intel's Test, Boot and Sec tickets")]
    [UnitDataSet(FieldName = "INTEL_SECURITY_LOCK_CODE", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIntelSecurityLockCodeMissing)]
    public class ProgramSysTicketDatablockMedfield : Medfield
    {
        /// <summary>
        /// The static initializer runs in the static constructor, so the log group is this class's
        /// name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Execute program a datablock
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
            // Keys 0 to 3 go to the IMC_SYS_TICK constructor, and values are the ticket constants
            // passed to ProgramDatablock. Position in the list ties each ticket to its slice of
            // the response.
            List<KeyValuePair<byte, int>> coding_bytes = new List<KeyValuePair<byte, int>>();
            coding_bytes.Add(new KeyValuePair<byte, int>(0, TICK_SYSTEM_VAL));
            coding_bytes.Add(new KeyValuePair<byte, int>(1, TICK_SYSTEM_TI));
            coding_bytes.Add(new KeyValuePair<byte, int>(2, TICK_SYSTEM_BC));
            coding_bytes.Add(new KeyValuePair<byte, int>(3, TICK_SYSTEM_SM));
            string imeiString = string.Empty;
            string lockCode = string.Empty;
            // ASCII turns each of the 16 lock-code digits into one byte, giving a 16-byte control
            // key.
            Encoding encoding = Encoding.ASCII;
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
                // A failed IMEI lookup returns its own code. A value that is not exactly
                // IMEI_LENGTH decimal digits is logged and rejected as
                // UnitDataSetIMEIValueIsInvalid.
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

                // Get INTEL_SECURITY_LOCK_CODE
                unitDataSetFieldName = "INTEL_SECURITY_LOCK_CODE";
                logString = string.Empty;
                errorCode = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    unitDataSetFieldName,
                    CfcNexTestErrorCodes.UnitDataSetIntelSecurityLockCodeMissing,
                    ref parametricdata,
                    out lockCode);
                // The lock code must be exactly 16 characters and all decimal digits. Unlike the
                // IMEI message above, the rejection message leaves the value itself out of the
                // log.
                if (CfcNexTestErrorCodes.NoError != (CfcNexTestErrorCodes)errorCode)
                    return errorCode;
                else if (false == CfcTestUtilities.ValidateLength(lockCode, 16, 16) || false == CfcTestUtilities.IsDecimal(lockCode))
                {
                    logString = string.Format("value from business system for {0} is invalid", unitDataSetFieldName);
                    BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logString;
                    return (int)CfcNexTestErrorCodes.UnitDataSetIntelSecurityLockCodeValueIsInvalid;
                }

                // get the CPUID and RMCID
                MEDFIELD_HW_INFO hwInfo = new MEDFIELD_HW_INFO();
                // GetHardwareInfo fills hwInfo, whose HWID_BB, HWID_FC and HASH_SPUK fields stamp
                // every block below. A nonzero code stops the test before any block is built.
                errorCode = this.GetHardwareInfo(testname, portNumber, testcommandsharp, ref parametricdata, ref hwInfo);
                if (errorCode != 0)
                    return errorCode;

                // program all four tickets
                INTEL_GENERIC_DATABLOCK[] gd = new INTEL_GENERIC_DATABLOCK[coding_bytes.Count];
                int gdIndex = 0;

                foreach (var codingByteItem in coding_bytes)
                {
                    IMC_SYS_TICK ticketData = new IMC_SYS_TICK(
                        codingByteItem.Key);
                    // Each block is sized from IMC_SYS_TICK and typed 0303.
                    gd[gdIndex] = new INTEL_GENERIC_DATABLOCK(Marshal.SizeOf(typeof(IMC_SYS_TICK)));
                    // Only these system-ticket blocks set Control_Key; the SIM-lock and
                    // certificate blocks in the other tests leave it as constructed.
                    gd[gdIndex].Control_Key = encoding.GetBytes(lockCode);
                    gd[gdIndex].DataBlock_Type = Conversion.HexStringToByteArray("0303");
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

                // All four blocks go out in one request, so every signed ticket comes back in one
                // hex string.
                errorCode = CollectDataBlock(gd, imeiString, ref response_data, challenge);

                if (errorCode == 0)
                {
                    for (int i = 0; i < coding_bytes.Count; i++)
                    {
                        // Positions are hex characters, two per byte. With S as the marshalled
                        // INTEL_GENERIC_DATABLOCK size, ticket i starts at byte 154 + (i + 1)(S +
                        // 256) - 256. For i = 3 that gives byte 922 + 4S, so the response must
                        // hold at least 128 bytes past that point. A shorter response throws and
                        // ends as GenericShouldNotFail.
                        int start = (154 + (i + 1) * (Marshal.SizeOf(typeof(INTEL_GENERIC_DATABLOCK)) + 128 + 128) - 256) * 2;
                        string ticketData = response_data.Substring(start, 256);
                        // Send the command
                        errorCode = ProgramDatablock(testname, portNumber, testcommandsharp, ref parametricdata, coding_bytes[i].Value.ToString(), ticketData);
                        // The first failing ticket ends the loop, and its code becomes the result;
                        // later tickets are not sent.
                        if (errorCode != (int)CfcNexTestErrorCodes.NoError)
                        {
                            break;
                        }
                    }
                }
            }
            catch (testcommandsharp.TestCommandException tcex)
            {
                // Command-layer exceptions become TestCommandError, with the command's own error
                // code kept in the log.
                parametricdata.ErrorMessage = tcex.Message;
                errorCode = (int)CfcNexTestErrorCodes.TestCommandError;
                string logString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its stack trace and reported as
                // GenericShouldNotFail.
                string logString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                errorCode = (int)CfcNexTestErrorCodes.GenericShouldNotFail;
            }
            finally
            {
                // This also runs after the early returns above, so exit is always logged.
                BaseTest.Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return errorCode;
        }
    }
}
