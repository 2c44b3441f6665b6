/*
 * Reads the device Track Id through the inherited UTAG read step and publishes it to the shared
 * CurrentPhoneIdentifiers. Execute resets TrackId to an empty string and runs base.Execute. On a
 * zero result it takes CommandResponse as the Track Id and stores an upper-case copy as the step's
 * text value. Both a nonzero result and a TestCommandException become
 * CommonReadFieldFailedForTest. In finally, TrackId is written to PhoneTrackId, and also to
 * ScannedTrackId when that is still null or empty.
 */
#region usings

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;


using Pritatro.DraleBex.Conversions;


#endregion

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Test script to read Track Id using UTAG and compare it with the business system value. 
    /// </summary> 
    /// 
    [Test(
        Code = "RTIDP2",
        Name = "READ_TRACK_ID_UTAG",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "Read Track Id using P2K command"
        )]
    [UnitDataSet(FieldName = "TRACK_ID", IsValueRequired = false)]
    
    public class ReadTrackIdUTAG : FastbootReadUTAG
    {
        /// <summary>
        /// The static initializer runs in the static constructor, so DeclaringType yields this
        /// class and the log group is "ReadTrackIdUTAG".
        /// </summary>
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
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
        /// Output property for Track Id
        /// </summary>

        public string TrackId { get; set; }

        /// <summary>
        /// Main entry point for test execution
        /// </summary>
        /// <returns> 0 if test passes, negative number if test fails</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int iRetVal = (int)CfcNexTestErrorCodes.UnknownError;
            // Reset to an empty string, not null. A run whose base step fails therefore publishes
            // "" to PhoneTrackId, and also to ScannedTrackId when nothing was scanned.
            TrackId = string.Empty;
                        
            try
            {       
                // The base step performs the UTAG read and puts the value in CommandResponse; only
                // its return code matters here.
                iRetVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (iRetVal == 0 )
                {
                    TrackId = this.CommandResponse;
                    // Only the text value is upper-cased: a response of "ab12" is reported as
                    // "AB12", while TrackId and PhoneTrackId stay "ab12".
                    parametricdata.TestTextValue = TrackId.ToUpper();                    
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("Track ID is {0}", TrackId.ToString()), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                  
                }
                else
                {
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, string.Format("Reading of factory info failed with return code {0}", iRetVal), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // The base code is logged and replaced, and ErrorMessage receives the enum
                    // member's name, "CommonReadFieldFailedForTest".
                    iRetVal = (int)CfcNexTestErrorCodes.CommonReadFieldFailedForTest;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iRetVal);
                }
            }            
            catch (testcommandsharp.TestCommandException tex)
            {
                // This is the same code as a failed read, so the two cases differ only in
                // ErrorMessage: the exception text here, the enum name above. This catch must
                // precede the general one.
                iRetVal = (int)CfcNexTestErrorCodes.CommonReadFieldFailedForTest;
                parametricdata.ErrorMessage = tex.Message;
                string errormsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
           
            catch (Exception ex)
            {
                string errormsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                iRetVal = (int)CfcNexTestErrorCodes.GeneralExceptionErrorCode;
            }
            finally
            {
                // Runs on every exit. PhoneTrackId gets the value read, or "" when the base step
                // did not return 0.
                CurrentPhoneIdentifiers.PhoneTrackId = TrackId;
                // An existing scanned value is never overwritten; the device value fills
                // ScannedTrackId only when it is null or empty.
                if (String.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedTrackId))
                {
                    // old behavior, where we didn't always scan the track id
                    CurrentPhoneIdentifiers.ScannedTrackId = TrackId;
                }
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            // Possible results are 0, CommonReadFieldFailedForTest or GeneralExceptionErrorCode.
            return iRetVal;
        }      
    }
}
