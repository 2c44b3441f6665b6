/*
 * Programs four WLAN MAC addresses into the radio with a single write command. It reads and checks
 * the WLAN, WLAN2, WLAN3 and WLAN4 unit data fields the same way as ProgramMultiWlan. It then
 * appends them to a fixed payload and sends it through a testcommandclass instance over the
 * NETWORK interface type rather than the FTM interface. This test sends no separate FTM mode,
 * store or offline requests, so the write's return code alone decides the result.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    using PnPDeviceManagement;
    
    [Test(Code = "PMWLNQ", Name = "PROGRAM_MULTI_WLAN_APQ8084", Group = "WLAN", CqaGroup = "WLAN",
        Description = "Programs the multiple wlan addresses into the radio")]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN3", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN4", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    public class ProgramMultiWlanAPQ8084 : BaseTest
    {
        /// <summary>
        /// Resolves to "ProgramMultiWlanAPQ8084" because the initialiser runs in this class's
        /// constructor.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentmethodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentmethodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.Pass;
            string errormessage = string.Empty;

            QualcommRawCommand qusrawcommand = new QualcommRawCommand();
            // A fresh instance, separate from the testcommandsharp parameter; this one builds and
            // sends the write command.
            testcommandclass tc = new testcommandclass();

            string wlan1 = string.Empty;
            string wlan2 = string.Empty;
            string wlan3 = string.Empty;
            string wlan4 = string.Empty;

            try
            {
                // Each read stops the test at the first field whose read does not return Pass and
                // returns that code; the finally block still logs the exit.
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan1);
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retcode;
                }
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN2", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan2);
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retcode;
                }
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN3", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan3);
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retcode;
                }
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN4", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan4);
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retcode;
                }
                // Each value must be exactly 12 hex characters. A single bad value rejects all
                // four with RemoteEnableInvalidDataUnitData before anything is sent.
                if (!CfcTestUtilities.ValidateLength(wlan1, 12, 12) || !CfcTestUtilities.IsHex(wlan1)
                    || !CfcTestUtilities.ValidateLength(wlan2, 12, 12) || !CfcTestUtilities.IsHex(wlan2)
                    || !CfcTestUtilities.ValidateLength(wlan3, 12, 12) || !CfcTestUtilities.IsHex(wlan3)
                    || !CfcTestUtilities.ValidateLength(wlan4, 12, 12) || !CfcTestUtilities.IsHex(wlan4))
                {
                    errormessage = string.Format("invalid wlan from business system {0} {1} {2} {3}", wlan1, wlan2, wlan3, wlan4);
                    Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormessage;
                    return (int)CfcNexTestErrorCodes.RemoteEnableInvalidDataUnitData;
                }

                // Write Multi WLAN - 4 Values
                retcode = (int)CfcNexTestErrorCodes.WriteMultiWLANFail;
                // The 48 address characters, WLAN first and WLAN4 last, follow the fixed payload
                // prefix unchanged.
                string Cmd_WRITE_MULTI_WLAN = "4B0B160001005900000001000000000005000000010039009AB30000000000000803000000030000C6000000010394061D00000004071D00000000000108040604" + wlan1 + wlan2 + wlan3 + wlan4;
                // The payload goes to Build with "05" prepended and "0FF0" as the first argument.
                // Execute then sends it to portNumber on the NETWORK interface type with the
                // class's write and read timeouts.
                tc.Build("0FF0", "05" + Cmd_WRITE_MULTI_WLAN);
                retcode = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // Execute's return code is compared with the FTM NV_DONE_S value, and any other
                // code is returned unchanged as the test result.
                if (retcode != (int)CfcTestUtilities.Ftm.NV_DONE_S)
                {
                    errormessage = string.Format("Failed to write WLAN MAC addresses with FTM command return code {0}", retcode);
                    Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormessage;
                    return retcode;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Only when no step had set its own code, as during the unit data reads, does the
                // exception become ProgramptWLANFail.
                if (retcode == (int)CfcNexTestErrorCodes.Pass)
                {
                    retcode = (int)CfcNexTestErrorCodes.ProgramptWLANFail;
                }
                errormessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, currentmethodname, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentmethodname, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception other than TestCommandException ends as InternalError, replacing
                // WriteMultiWLANFail even when the write was in progress.
                retcode = (int)CfcNexTestErrorCodes.InternalError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // On success this is the NV_DONE_S value left by the write, not a value reset to Pass.
            return retcode;
        }
    }
}
