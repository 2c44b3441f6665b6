/*
 * Writes a fixed value to the unit's MSN storage through one device command. Once the device
 * accepts it, marks the unit's data set as having its MSN programmed. The command target is built
 * from the MSN location that SetProductAttributes holds for the current thread, so that value must
 * have been set earlier on the same thread. Every failure path returns an error code instead of
 * throwing, with the code's name or the exception text in parametricdata.ErrorMessage.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "PMSP2K", Name = "PROGRAM_DEFAULT_MSN_P2K", Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI", Description = "Program MSN using P2K command")]
    [UnitDataSet(FieldName = "MSN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing)]
    public class ProgramDefaultMSNP2K : BaseTest
    {
        /// <summary>
        /// A static field initializer runs inside the type's static constructor, so
        /// DeclaringType.Name yields this class name as the log group.
        /// </summary>
        static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        public string MSN { get; set; }

        /// <summary>
        /// MsnAlreadyProgrammed has no explicit value, so C# gives it the value one above
        /// TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            [PreConditionValue]
            TestPassed = Constants.SUCCESS,
            [PreConditionValue]
            TestSkipped = Constants.TEST_SKIPPED,
            [PreConditionValue]
            MsnAlreadyProgrammed
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int rc = (int)CfcNexTestErrorCodes.UnknownError;
            ReadMSNP2KBase cmdExecute = new ReadMSNP2KBase();
            STELEM programMsnSeem = new STELEM();
            string msnAttribName = "MSN";
            // Cleared at the start of each run so the property does not carry a value over from an
            // earlier run on this instance.
            MSN = string.Empty;
            try
            {
                Logger.LogMessage(LogGroup, methodname, $"default value for {msnAttribName} is {MSN}", TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, $"using seem location {SetProductAttributes.MSNSeemLocationInHex}", TraceEventType.Information, AddTimeToLogMessage);
                // The payload is the location text followed by a fixed hex string; a null location
                // concatenates as empty, leaving only the fixed part.
                programMsnSeem.Build(SetProductAttributes.MSNSeemLocationInHex + "30000000000000000000");
                // Any nonzero return counts as a failed write; the interface type is fixed to
                // NETWORK in this call.
                rc = programMsnSeem.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (rc != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, $"test command return fail code {rc}", TraceEventType.Error, AddTimeToLogMessage);
                    // The device's own code is logged above, then replaced by
                    // UnitPhoneMSNNotProgrammed, whose enum name becomes the error message.
                    rc = (int)CfcNexTestErrorCodes.UnitPhoneMSNNotProgrammed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);
                    return rc;
                }
                // Runs only after the device accepted the write, so USER_DEFINED2 becomes
                // MSN_PROGRAMMED only for units that were written; a missing field yields
                // UserDefined2FieldMissing.
                rc = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2", "MSN_PROGRAMMED", CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodname, $"SetUnitDataSetData return fail code {Enum.GetName(typeof(CfcNexTestErrorCodes), rc)}", TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rc);
                    return rc;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command exceptions map to the same code as a rejected write, while any other
                // exception maps to UnknownError below.
                rc = (int)CfcNexTestErrorCodes.UnitPhoneMSNNotProgrammed;
                string message = $"TestCommandException ErrorCode {ex.ErrorCode}, Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string message = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                rc = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // On the success path rc still holds Success from the data set update.
            return rc;
        }
    }
}
