/*
 * Programs a unit's WLAN address by sending one test command on the network interface of the given
 * port. Execute reads the WLAN field from the current unit data set and requires exactly 12 hex
 * characters. It then builds the command from the opcode and a payload prefix plus the address,
 * and maps any failed return to ProgramWLANFail. Unlike the FTM variant, it reads nothing back, so
 * Pass means only that the command's Execute returned Pass. Failure code names or exception
 * messages go to parametricdata.ErrorMessage.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    using PnPDeviceManagement;
    using Pritatro.DraleBex.Conversions;
    
    /// <summary>
    /// Writes the single WLAN address from the business system into the unit with a 0C1F test
    /// command.
    /// </summary>
    [Test(Code = "PWLNP2", Name = "PROGRAM_WLAN", Group = "WLAN", CqaGroup = "WLAN",
        Description = "program wlan address")]
    [UnitDataSet(FieldName = "WLAN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing)]
    public class ProgramWLANAddressP2K : BaseTest
    {
        /// <summary>
        /// Class name read by reflection, used as the log group for every message from this test.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Precondition states published by this test are passed (0) and skipped (3).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Returns Pass only after a successful write; this test does not read the value back.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentmethodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentmethodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retcode = (int)CfcNexTestErrorCodes.Pass;
            string wlanUnitDataSetColumn = "WLAN";
            string wlanphonedata = string.Empty;

            // A fresh command object is created on each call and built once below, so its state
            // does not carry over between runs.
            testcommandclass tc = new testcommandclass();

            try
            {
                // A missing field or empty value returns the data set error code before anything
                // is sent to the unit.
                retcode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, wlanUnitDataSetColumn, CfcNexTestErrorCodes.UnitDataSetWLANFieldMissing, ref parametricdata, out wlanphonedata);
                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retcode;
                }

                Logger.LogMessage(LogGroup, currentmethodname, string.Format("value from business system for {0} is {1}", wlanUnitDataSetColumn, wlanphonedata), TraceEventType.Information, AddTimeToLogMessage);

                // validate WLAN
                if (!CfcTestUtilities.ValidateLength(wlanphonedata, 12, 12) || !CfcTestUtilities.IsHex(wlanphonedata))
                {
                    // Anything but exactly 12 hex characters is rejected before a command is sent;
                    // the raw value goes into both the log and ErrorMessage.
                    string sLog = string.Format("value from business system for {0} is {1} is invalid", wlanUnitDataSetColumn, wlanphonedata);
                    Logger.LogMessage(LogGroup, currentmethodname, sLog, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = sLog;
                    return (int)CfcNexTestErrorCodes.RemoteEnableInvalidDataUnitData;
                }

                // Payload is "0004" followed by the 12 hex characters, e.g. "0004" +
                // "0011223344AA".
                tc.Build("0C1F", "0004" + wlanphonedata);
                // Sent on the network interface of portNumber with this test's write and read
                // timeouts; the returned code is compared with Pass.
                retcode = tc.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (retcode != (int)CfcNexTestErrorCodes.Pass)
                {
                    // The transport code is logged here because it is replaced by ProgramWLANFail
                    // in the result.
                    Logger.LogMessage(LogGroup, currentmethodname, string.Format("test command  failed with return code {0}", retcode), TraceEventType.Error, AddTimeToLogMessage);
                    // Returns at once; the code name, not the transport code, becomes
                    // ErrorMessage.
                    retcode = (int)CfcNexTestErrorCodes.ProgramWLANFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                    return retcode;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // A TestCommandException raised anywhere in the try block is reported as
                // ProgramWLANFail, the same code as a failed command return.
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
                // Any other exception is reported as InternalError, with its message copied to
                // ErrorMessage.
                retcode = (int)CfcNexTestErrorCodes.InternalError;
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so each enter
                // message has a matching exit.
                Logger.LogMessage(LogGroup, currentmethodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Reached on success or after a caught exception; on success it still holds the Pass
            // returned by the command.
            return retcode;
        }
    }
}
