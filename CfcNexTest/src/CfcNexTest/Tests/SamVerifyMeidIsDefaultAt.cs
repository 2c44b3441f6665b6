/*
 * Reads the phone's MEID with an AT command and passes only when the value read is a default one.
 * Execute first loads the unit's TRACK_ID into sn, then sets RequestAtCommand and delegates to the
 * SamAtCommand base Execute, reading the reply back from ResponseAtCommand. The reply must contain
 * OK after its first character, and the 14 characters following the RDMEID: tag are checked with
 * CfcTestUtilities.IsDefaultImei. Each failure sets a code and an error message in the parametric
 * data.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// SamVerifyMeidIsDefaultAt class.
    /// </summary>
    [UnitDataSet(FieldName = "TRACK_ID")]
    [Test(Code = "SVMEIDDF",
        Name = "SAM_VERIFY_MEID_IS_DEFAULT_AT",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "MEID/IMEI",
        Description = "Verify MEID is default using AT command")]
    public class SamVerifyMeidIsDefaultAt : SamAtCommand
    {
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status = (int)IDiagErrors.ErrorGeneral;

            string carrierName = string.Empty;
            string trackId;
            // The shared request, response and serial number fields are reset on every run so
            // nothing from an earlier command is reused, and the response buffer size is set
            // before the base call.
            respBuffSize = 1024;
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;

            try
            {
                status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID",
                                                             CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing,
                                                             ref parametricdata, out trackId);
                // Any failure from the TRACK_ID lookup is returned unchanged, before any command
                // is sent.
                if (status != (int)IDiagErrors.Success)
                {
                    return status;
                }
                else
                {
                    sn = trackId;
                }

                // read the MEID using AT command
                RequestAtCommand = "SAT+RDMEID";
                status = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status != (int)IDiagErrors.Success)
                {
                    return status;
                }

                // IndexOf returns -1 when OK is absent and 0 when the reply starts with it; both
                // cases take the error branch below.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    //+RDMEID: 00000001123456,XT  OK
                    carrierName = ResponseAtCommand.Substring(ResponseAtCommand.IndexOf("RDMEID:") + 7, 14);
                    if (CfcTestUtilities.IsDefaultImei(carrierName))
                    {
                        // This value falls through to the final return after the finally block
                        // logs the exit.
                        status = (int)IDiagErrors.Success;
                    }
                    else
                    {
                        string msg = string.Format("phone value {0} is not default value(00000001123456,00000000000000)", carrierName);
                        Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.MeidIsNotDefault;
                        parametricdata.ErrorMessage = msg;
                        return status;
                    }
                }
                else
                {
                    // Both the request and the raw reply go into the message so a failed or
                    // unexpected answer can be seen in the results.
                    string msg = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    status = (int)IDiagErrors.ErrorGeneral;
                    return status;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception, including one raised while parsing the reply, ends as
                // FatalErrorException with the exception's message.
                status = (int)CfcNexTestErrorCodes.FatalErrorException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return status;
        }

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
