/*
 * Programs four WLAN MAC addresses into the radio with raw FTM commands sent on the product's FTM
 * interface. The WLAN, WLAN2, WLAN3 and WLAN4 unit data fields are read and checked first. Four
 * commands then run in a fixed order: request FTM mode, write the four addresses, store them, and
 * request offline mode. The first failing step stops the test, returning that step's device return
 * code with a matching message in the parametric data. Each step pre-loads retcode with its own
 * error code, so a TestCommandException thrown during that step is reported under that step.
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
    
    [Test(Code = "PGMWLN", Name = "PROGRAM_FTM_MULTI_WLAN", Group = "WLAN", CqaGroup = "WLAN",
         Description = "Programs the multiple wlan addresses into the radio")]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN3", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    [UnitDataSet(FieldName = "WLAN4", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    public class ProgramMultiWlan : BaseTest
    {
        /// <summary>
        /// The initialiser runs in the constructor, so this resolves to "ProgramMultiWlan".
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

            // An exception thrown while this is still Pass, that is during the unit data reads or
            // validation, is later reported as ProgramptWLANFail.
            int retcode = (int)CfcNexTestErrorCodes.Pass;
            string errormessage = string.Empty;

            QualcommRawCommand qusrawcommand = new QualcommRawCommand();

            string wlan1 = string.Empty;
            string wlan2 = string.Empty;
            string wlan3 = string.Empty;
            string wlan4 = string.Empty;

            try
            {
                // Each read ends the test on the first read that does not return Pass. With WLAN
                // present and WLAN2 missing, that read's code is returned and WLAN3 and WLAN4 are
                // never read.
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "WLAN", CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlan1);
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    // Returning inside try still runs the finally block, so the exit message is
                    // logged on every early return.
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
                // Every address must be exactly 12 hexadecimal characters, six bytes each, so the
                // four together add 48 characters to the write command. One bad value rejects all
                // four, and nothing is sent to the radio.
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
              
                // Request FTM Mode
                retcode = (int)CfcNexTestErrorCodes.StartWLANFtmModeFail;
                string Cmd_RequestFTMMode = "4B0B160000000A00000002000100";
                retcode = qusrawcommand.Execute(Cmd_RequestFTMMode, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // Any return other than NV_DONE_S is passed back unchanged as the test result, so
                // the caller sees the device's FTM return code rather than StartWLANFtmModeFail.
                if (retcode != (int)CfcTestUtilities.Ftm.NV_DONE_S)
                {
	                errormessage = string.Format("unable to start WLAN radio in FTM mode with FTM command return code {0}", retcode);
                    Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormessage;
                    return retcode;
                }

                // Write Multi WLAN - 4 Values
                retcode = (int)CfcNexTestErrorCodes.WriteMultiWLANFail;
                // The validated addresses follow the fixed prefix in the order WLAN, WLAN2, WLAN3,
                // WLAN4. Swapping the operands changes the order in which they are written.
                string Cmd_WRITE_MULTI_WLAN = "4B0B160000002E00000002000300213024000000000004000000" + wlan1 + wlan2 + wlan3 + wlan4;
                retcode = qusrawcommand.Execute(Cmd_WRITE_MULTI_WLAN, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                string resp_write_multi_wlan = qusrawcommand.ResponseData;
                if (retcode != (int)CfcTestUtilities.Ftm.NV_DONE_S)
                {
					errormessage = string.Format("Failed to write WLAN MAC addresses with FTM command return code {0}", retcode);
                    Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormessage;
                    return retcode;
                }

                // Store WLAN Address - 4 addresses 
                retcode = (int)CfcNexTestErrorCodes.StoreWLANFail;
                // Sent only after the write returns NV_DONE_S, so a failed write never reaches the
                // store step.
                string Cmd_STORE_WLAN_ADDRS = "4B0B160000000E0000000200030022300C000000000000000000";
                retcode = qusrawcommand.Execute(Cmd_STORE_WLAN_ADDRS, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retcode != (int)CfcTestUtilities.Ftm.NV_DONE_S)
                {
                    errormessage = string.Format("Failed to store WLAN MAC addresses with FTM command return code {0}", retcode);
                    Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormessage;
                    return retcode;
                }

                // Request Offline Mode
                retcode = (int)CfcNexTestErrorCodes.StopWLANFtmModeFail;
                string Cmd_REQUEST_OFFLINE_MODE = "4B0B160000000A00000002000200";
                retcode = qusrawcommand.Execute(Cmd_REQUEST_OFFLINE_MODE, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retcode != (int)CfcTestUtilities.Ftm.NV_DONE_S)
                {
                    errormessage = string.Format("Failed to stop WLAN module with FTM command return code {0}", retcode);
                    Logger.LogMessage(LogGroup, currentmethodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errormessage;
                    return retcode;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // The exception is not rethrown. retcode keeps the pre-set step code, or becomes
                // ProgramptWLANFail if no step had started.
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
                // Any other exception is reported as InternalError whatever step was running,
                // overwriting the pre-set step code.
                retcode = (int)CfcNexTestErrorCodes.InternalError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // On success this is the NV_DONE_S value left by the offline request, not a value
            // reset to Pass.
            return retcode;
        }
    }
}
