/*
 * Sends the SAT+VERIFYHOB AT command through the inherited SamAtCommand execution and passes when
 * the reply contains OK. Execute first resets the inherited request, response and serial-number
 * members. It then loads the unit's TRACK_ID into sn, sets the request, calls base.Execute and
 * judges ResponseAtCommand. Each failing step returns at once with its own code, and the finally
 * block only logs.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using CfcNexTest.DataAccess;
    using global::testcommandsharp;
    using Pritatro.AndroidInterface;

    [Test(Code = "SVRHOB",
        Name = "SAM_VERIFY_SAVE_HOB",
        Group = "HOB",
        CqaGroup = "Factory Verification",
        Description = "Verify save hob")]
    public class SamVerifySaveToHob : SamAtCommand
    {
        //**************************************************************************/
        //***********************  ENUM DEFINITIONS  *******************************/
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
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;


        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = (int)CfcNexTestErrorCodes.GenericError;
            string sSerialNumber = string.Empty;
            string errorMessage = string.Empty;

            // These inherited members are reset on every run, so a reused instance does not carry
            // an earlier request, reply or serial number into base.Execute.
            respBuffSize = 1024;
            RequestAtCommand = string.Empty;
            ResponseAtCommand = string.Empty;
            sn = string.Empty;


            try
            {
                //get TrackID
                retValue = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID",
                    CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out sSerialNumber);

                // A missing TRACK_ID stops the test before any command is sent, and the code from
                // GetUnitDataSetData is returned unchanged.
                if (retValue != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retValue;
                }

                sn = sSerialNumber;

                RequestAtCommand = string.Format("SAT+VERIFYHOB");

                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (retValue != (int)CfcNexTestErrorCodes.NoError)
                {
                    return retValue;
                }
                // OK must appear after the first character. A reply of "\r\nOK" gives index 2 and
                // passes. A reply starting with "OK" gives 0 and fails, as does a reply without
                // OK, which gives -1.
                if (ResponseAtCommand.IndexOf("OK") > 0)
                {
                    retValue = (int)CfcNexTestErrorCodes.NoError;
                    return retValue;
                }
                else
                {

                    errorMessage = string.Format("{0} failed, response is {1}", RequestAtCommand, ResponseAtCommand);
                    Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errorMessage;
                    // A reply without a qualifying OK is GenericError, with both the request and
                    // the reply in the message.
                    retValue = (int)CfcNexTestErrorCodes.GenericError;
                    return retValue;
                }

            }
            catch (Exception ex)
            {
                errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retValue = (int)CfcNexTestErrorCodes.UnexpectedExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retValue;
        }
    }
}
