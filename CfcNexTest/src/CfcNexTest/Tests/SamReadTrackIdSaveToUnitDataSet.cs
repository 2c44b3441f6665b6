/*
 * Reads a track ID from the phone with an AT command and stores it in the unit data set's TRACK_ID
 * field. Execute copies the TrackIDAtCommandData parameter into the inherited AtCommand, runs the
 * base AT command test, cuts the ID out of AtCommandResponse and saves it with SetUnitDataSetData.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System.Linq;
using testcommandsharp;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "SRTIDSU", Name = "SAM_READ_TRACKID_SAVE_TO_UDS", Group = "AT", CqaGroup = "AT COMMAND", Description = "read track id by AT command saving to UnitDataSet")]
    [UnitDataSet(FieldName = "TRACK_ID", FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, IsValueRequired = true)]
    public class SamReadTrackIdSaveToUnitDataSet : AtCommandTCMD
    {
        // Dedicated Log Class and Group - Don't Remove them!

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// The reply parsing below expects the ID to follow the first colon of the response.
        /// </summary>
        [TestParameter(DefaultValue = "SAT+READNV=0,21,10", Description = "string at command data")]
        public string TrackIDAtCommandData { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string testMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, testMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int tcErrorValue = (int)CfcNexTestErrorCodes.UnspecifiedError;
            try
            {
                // AtCommand is set before the base Execute is called, and the reply is read
                // afterwards from AtCommandResponse; a failure code from the base is returned
                // unchanged.
                AtCommand = TrackIDAtCommandData;
                tcErrorValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (tcErrorValue != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, testMethodName, "Failed to read trackId from phone. Error: " + tcErrorValue.ToString(),
                        TraceEventType.Error, AddTimeToLogMessage);
                    return tcErrorValue;
                }

                // Takes the 10 characters after the first colon; for example, "+X:1234567890"
                // gives 1234567890. With no colon, IndexOf returns -1, so the first 10 characters
                // are taken. Fewer than 10 remaining characters throw and end as UnspecifiedError.
                string trackID = AtCommandResponse.Substring(AtCommandResponse.IndexOf(":") + 1, 10);
                Logger.LogMessage(LogGroup, testMethodName,"TrackId read from phone is " + trackID, TraceEventType.Information, AddTimeToLogMessage);


                tcErrorValue = (int)CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "TRACK_ID", trackID,
                    CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata);
                // A save failure is logged but does not return early; its code becomes the
                // method's result through the final return.
                if (tcErrorValue != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, testMethodName, "Failed to save trackId to UnitDataSet",
                        TraceEventType.Error, AddTimeToLogMessage);
                    
                }
                else
                {
                    Logger.LogMessage(LogGroup, testMethodName, "TrackId is saved to UnitDataSet", 
                        TraceEventType.Information, AddTimeToLogMessage);
                }

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, testMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string Message = string.Format("Exception Message {0}, Stack Trace {1}",
                                               ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, testMethodName, Message, TraceEventType.Error, AddTimeToLogMessage);
                // Any exception, including a Substring failure on a short reply, is reported as
                // UnspecifiedError with its message in ErrorMessage.
                parametricdata.ErrorMessage = ex.Message;
                tcErrorValue = (int)CfcNexTestErrorCodes.UnspecifiedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, testMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return tcErrorValue;
        }
        
    }
}
