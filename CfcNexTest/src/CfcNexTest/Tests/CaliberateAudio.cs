/*
 * Runs the phone's audio calibration through the testcommandsharp AUDIO command and turns the
 * outcome into a CfcNexTest error code. Execute sets up an AUDIO object for calibration, builds
 * its command sequence and sends it. It then logs the temperature and DC resistance reported for
 * device zero. Exceptions are caught and recorded in the parametric data's error message instead
 * of reaching the caller.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    ///<summary>
    ///<hr />
    ///<p class = "title">Details:</p>
    ///This unit caliberate phone audio by testcommandsharp library.
    ///</summary>
    [Test(
        Code = "CALAUD",
        Name = "CALIBERATE_AUDIO",
        Group = "AUDIO",
        Description = "caliberate audio"
    )]
    public class CaliberateAudio : BaseTest
    {
        /// <summary>
        /// Enum <see cref="PreConditionEnum"/> for <see cref="PreCondition"/>
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum
        {
            /// <summary>
            /// <see cref="TestStatus.Passed"/>
            /// </summary>
            TestPassed = (int)TestStatus.Passed,

            /// <summary>
            /// <see cref="TestStatus.Skipped"/>
            /// </summary>
            TestSkipped = (int)TestStatus.Skipped
        }

        // Test Data

        /// <summary>
        /// Getter to LogGroup
        /// </summary>
        private string LogGroup => loggroup;
        /// <summary>
        /// Evaluated during construction, where the current method is the constructor, so
        /// DeclaringType yields this class and the log group is "CaliberateAudio".
        /// </summary>
        private readonly string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Always "Execute"; it labels the enter, exit and error log entries.
            string functionname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, @"enter...", System.Diagnostics.TraceEventType.Information);
            int testresult = (int)CfcNexTestErrorCodes.Success;
            // Created before the try block, so an exception thrown by the AUDIO constructor is not
            // turned into an error code and reaches the caller.
            AUDIO test = new AUDIO(AUDIO.Action.Calibrate);

            try
            {
                // using testcommand dll
                test.AudioCalibrationAction = AUDIO.CalibrationActionType.CalibrateAudio;

                // build the test command sequence for audio calibration
                test.Build();

                // send the test commandand get phone response
                test.Execute();

                // The two readings are only logged here. Neither is compared to a limit or written
                // to parametricdata, so a completed Execute yields Success whatever their values.
                Logger.LogMessage(LogGroup, functionname, $@"AutoCalTemperature is {test.AudioCalibrationTemperatureDeviceZero} and DcResistance is {test.AudioCalibrationDcResistanceDeviceZero}", System.Diagnostics.TraceEventType.Information);
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // A test command failure maps to CaliberateAudioFailed, distinct from the
                // UnknownException code used for any other exception below.
                testresult = (int)CfcNexTestErrorCodes.CaliberateAudioFailed;

                string szLog = $@"TestCommandException ErrorCode {e.ErrorCode}, Message {e.Message}, Stack Trace {e.StackTrace}";
                Logger.LogMessage(LogGroup, functionname, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, functionname, $@"Exception raised", System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                string szLog = $@"Exception Message {e.Message}, Stack Trace {e.StackTrace}";
                Logger.LogMessage(LogGroup, functionname, szLog, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                testresult = (int)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                // log this function
                Logger.LogMessage(LogGroup, functionname, @"exit...", System.Diagnostics.TraceEventType.Information);
            }

            // Success unless one of the catch blocks replaced it; the finally block has already
            // logged the exit.
            return testresult;
        }
    }
}
