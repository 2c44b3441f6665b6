/*
 * Programs a unit's WLAN address through FTM NV access, then reads the same NV item back to verify
 * it. Execute takes the WLAN field from the current unit data set and requires exactly 12 hex
 * characters. It turns them into 6 bytes, writes them with NvItemWrite and reads them back with
 * NvItemRead. Each stage maps its failure to its own error code and puts the code name or
 * exception message in parametricdata.ErrorMessage. The finally block logs exit on every path,
 * including the early returns inside try.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    using Pritatro.DraleBex.Conversions;
    using PnPDeviceManagement;
    
    /// <summary>
    /// Writes the WLAN address to NV item 0x1246 and reads it back to confirm the unit holds the
    /// same value.
    /// </summary>
    [Test(Code = "PWLNFT", Name = "PROGRAM_WLAN_FTM", Group = "WLAN", CqaGroup = "WLAN",
        Description = "program wlan address using ftm")]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    public class ProgramWLANAddressFtm : BaseTest
    {
        /// <summary>
        /// Holds the declaring class name, read by reflection once per instance, so every log line
        /// from this test uses the group ProgramWLANAddressFtm.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Precondition states this test publishes are passed (0) and skipped (3); it sets no
        /// ResultReading of its own.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Fails with ProgramWLANFail on a write error, ReadWLANFail on a read error, and
        /// VerifyWLANMismatch when the value read back differs.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentmethodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentmethodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts at Pass and is overwritten by each stage, so the value returned at the end is
            // the code of the last stage that ran.
            int retcode = (int)CfcNexTestErrorCodes.Pass;
            string wlanUnitDataSetColumn = "WLAN";
            string wlanphonedata = string.Empty;

            // The write and read commands are created up front and each is used once; both address
            // the same NV item.
            NvItemWrite nvwrite = new NvItemWrite();
            NvItemRead nvread = new NvItemRead();

            try
            {
                // Copies the WLAN value into wlanphonedata; any non-Pass code, such as the
                // missing-field error, returns at once, and the finally block still logs exit.
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, wlanUnitDataSetColumn, CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlanphonedata);
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retcode;
                }

                Logger.LogMessage(LogGroup, currentmethodname, string.Format("value from business system for {0} is {1}", wlanUnitDataSetColumn, wlanphonedata), TraceEventType.Information, AddTimeToLogMessage);

                // validate WLAN
                if (!CfcTestUtilities.ValidateLength(wlanphonedata, 12, 12) || !CfcTestUtilities.IsHex(wlanphonedata))
                {
                    // A value that is not exactly 12 characters or not all hex is rejected before
                    // any NV access, e.g. "0011223344A" (11 characters) stops here.
                    string sLog = string.Format("value from business system for {0} is {1} is invalid", wlanUnitDataSetColumn, wlanphonedata);
                    Logger.LogMessage(LogGroup, currentmethodname, sLog, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = sLog;
                    return (int)CfcNexTestErrorCodes.RemoteEnableInvalidDataUnitData;
                }
                // NV item number parsed from hex, so 0x1246 = 4678; the read below must use the
                // same item.
                nvwrite.NvItem = UInt16.Parse("1246", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                // Twelve hex characters give six bytes, e.g. "0011223344AA" becomes 00 11 22 33 44
                // AA.
                nvwrite.ItemData = Conversion.HexStringToBytes(wlanphonedata);
                // Write success is compared with Pass, while the read below is compared with
                // NV_DONE_S.
                retcode = nvwrite.Execute();
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    Logger.LogMessage(LogGroup, currentmethodname, string.Format("test command  failed with return code {0}", retcode), TraceEventType.Error, AddTimeToLogMessage);
                    // The NV command's own code was logged just above; the result carries
                    // ProgramWLANFail instead, and the read is skipped.
                    retcode = (int)CfcNexTestErrorCodes.ProgramWLANFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                    return retcode;
                }

                nvread.NvItem = UInt16.Parse("1246", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                retcode = nvread.Execute();
                // Only NV_DONE_S counts as a successful read; any other status takes the else
                // branch.
                if (retcode == (int)CfcTestUtilities.Ftm.NV_DONE_S)
                {
                    // Bytes from the unit become a hex string, e.g. bytes 00 11 AA give "0011AA",
                    // for comparison with the input.
                    string valueread = Conversion.AsciiBytesToHexString(nvread.ItemData, nvread.ItemData.Count);
                    // Only the read value is upper-cased, so lower-case hex from the business
                    // system would report a mismatch even when the bytes agree.
                    if (!valueread.ToUpper().Equals(wlanphonedata))
                    {
                        Logger.LogMessage(LogGroup, currentmethodname, string.Format("WLAN mismatch, value from business system is {0}, phone value is {1}", wlanphonedata, valueread), TraceEventType.Error, AddTimeToLogMessage);
                        // A mismatch does not return early; it sets retcode and falls through to
                        // the final return.
                        retcode = (int)CfcNexTestErrorCodes.VerifyWLANMismatch;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, currentmethodname, string.Format("Reading of wlan from nv location 1246 failed with return code {0}", retcode), TraceEventType.Error, AddTimeToLogMessage);
                    // Any read status other than NV_DONE_S, even after a successful write, is
                    // reported as ReadWLANFail.
                    retcode = (int)CfcNexTestErrorCodes.ReadWLANFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                }
            }
            
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // A TestCommandException raised anywhere in the try block, whether from write or
                // read, is reported as ProgramWLANFail.
                retcode = (int)CfcNexTestErrorCodes.ProgramWLANFail;
                string errormessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, currentmethodname, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentmethodname, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception ends as InternalError, with its message kept in
                // ErrorMessage.
                retcode = (int)CfcNexTestErrorCodes.InternalError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached after the read check or a caught exception; it holds Pass only when write,
            // read and comparison all succeeded.
            return retcode;
        }
    }
}
