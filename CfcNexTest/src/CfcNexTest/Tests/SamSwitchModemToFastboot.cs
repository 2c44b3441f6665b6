/*
 * Sends one AT command through the SamAtCommand base after loading the unit's TRACK_ID into the
 * inherited sn field. The inherited request, response and buffer fields are reset first. The
 * identifier then comes from CurrentPhoneUnitData, and base.Execute performs the exchange. Its
 * return code is the result, since ResponseAtCommand is not examined here.
 */
using System;
using System.Diagnostics;

namespace CfcNexTest.Tests
{
    [Test(Code = "SSMDTOFB", Name = "SAM_SWITCH_MODEM_TO_FASTBOOT", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Switch modem to fastboot")]
    public class SamSwitchModemToFastboot : SamAtCommand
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

            // Replaced by the unit-data lookup result before any return, so this initial value is
            // only seen if that call throws.
            int retvalue = (int)CfcNexTestErrorCodes.UnknownError;
            string strSerialNo = String.Empty;

            // initiate SN before test
            respBuffSize = 1024;
            // These inherited fields carry the request into base.Execute and are kept on the
            // instance. Resetting them stops an earlier run's command, response or sn from
            // reaching this one.
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                // The error code to report when TRACK_ID is missing is passed in. Any result other
                // than NoErrorValue returns at once, without sending the command.
                retvalue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID",
                    CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata,
                    out strSerialNo);

                if (retvalue != (int)CfcNexTestErrorCodes.NoErrorValue)
                {
                    return retvalue;
                }

                // base.Execute receives no command or identifier arguments of its own, so sn and
                // RequestAtCommand must both be assigned before it is called.
                sn = strSerialNo;

                // string.Format with no arguments returns the text unchanged.
                RequestAtCommand = string.Format("SAT+REBOOT=4");
                retvalue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retvalue != (int)CfcNexTestErrorCodes.NoErrorValue)
                {
                    return retvalue;
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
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
