/*
 * Sends an AT command through the SamAtCommand base and then inspects the reply. The inherited
 * fields are reset and TRACK_ID is loaded into sn, as in SamSwitchModemToFastboot. A zero from
 * base.Execute alone does not pass. ResponseAtCommand must also contain "OK" after its first
 * character, or the request and reply are logged, copied into parametricdata.ErrorMessage, and
 * UnknownError is returned.
 */
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "SSMDTONET", Name = "SAM_SWITCH_MODEM_TO_NETWORK", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Switch modem to network")]
    public class SamSwitchModemToNetwork : SamAtCommand
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string LogGroup
        {
            get { return loggroup; }
        }

        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int retvalue = (int)CfcNexTestErrorCodes.UnknownError;
            string strSerialNo = String.Empty;

            // initiate SN before test
            respBuffSize = 1024;
            // The request, response and sn are inherited and kept between runs, so they are
            // cleared before this run fills them.
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                // The caller supplies the missing-field error code, and any failing lookup returns
                // before the device is contacted.
                retvalue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID",
                    CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata,
                    out strSerialNo);

                if (retvalue != (int)CfcNexTestErrorCodes.NoErrorValue)
                {
                    return retvalue;
                }

                // Must precede base.Execute, whose signature takes no identifier, so the inherited
                // sn is how the identifier is supplied.
                sn = strSerialNo;

                RequestAtCommand = string.Format("SAT+SWITCHUSB");
                // A non-zero code from the exchange is returned unchanged, and the response check
                // below runs only after a clean exchange.
                retvalue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retvalue != (int)CfcNexTestErrorCodes.NoErrorValue)
                {
                    return retvalue;
                }

                // IndexOf returns -1 when "OK" is absent and 0 when the reply starts with it, and
                // only index 1 or later passes. For example, "\r\nOK" gives 2 and passes, while a
                // bare "OK" gives 0 and fails.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                    retvalue = (int)CfcNexTestErrorCodes.NoErrorValue;
                else
                {
                    // The message names both the request and the actual reply, so the log shows
                    // what came back.
                    string strErrorMessage = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    Logger.LogMessage(LogGroup, methodName, strErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strErrorMessage;
                    retvalue = (int)CfcNexTestErrorCodes.UnknownError;
                    return retvalue;
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Exceptions from the lookup, the exchange or the response check all end here as
                // UnknownErrorCode.
                retvalue = (int)CfcNexTestErrorCodes.UnknownErrorCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retvalue;
        }
    }
}
