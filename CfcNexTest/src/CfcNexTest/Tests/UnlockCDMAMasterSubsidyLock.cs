using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Unlocks the CDMA master subsidy lock: the SUBSIDY_LOCK_CDMA_PASSWORD of the unit is sent as the service
    /// programming code (diag SPC, 0x41, six ASCII digits) on the FTM interface; the phone answers 1 when it accepts it.
    /// </summary>
    public class UnlockCDMAMasterSubsidyLock : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)CfcNexTestErrorCodes.MasterSubsidyProgramFTMCommandError;
            try
            {
                string masterLock;
                status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "SUBSIDY_LOCK_CDMA_PASSWORD", CfcNexTestErrorCodes.UnitDataSetMasterSubsidyLockFieldMissing, ref parametricdata, out masterLock);
                if (status != 0)
                {
                    return status;
                }
                if (masterLock == null || masterLock.Length != 6)
                {
                    status = (int)CfcNexTestErrorCodes.InvalidMasterSubsidyLock;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }
                QualcommRawCommand spc = new QualcommRawCommand();
                status = spc.Execute("41" + masterLock.AsciiStringToHexString(), portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("SPC command failed with return code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.MasterSubsidyProgramFTMCommandError;
                }
                else if (spc.ResponseData == null || !spc.ResponseData.StartsWith("01", StringComparison.Ordinal))
                {
                    Logger.LogMessage(LogGroup, methodName, "the phone refused the master subsidy lock", TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.InvalidMasterSubsidyLock;
                }
                if (status != 0)
                {
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                status = (int)CfcNexTestErrorCodes.MasterSubsidyProgramFTMCommandError;
                Logger.LogMessage(LogGroup, methodName, string.Format("TestCommandException ErrorCode {0}, Message {1}", tce.ErrorCode, tce.Message), TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.MasterSubsidyProgramFTMCommandError;
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), TraceEventType.Error, AddTimeToLogMessage);
            }
            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return status;
        }
    }
}
