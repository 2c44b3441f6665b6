/*
 * Builds an adb "shell input tap X Y" command from the two coordinate parameters and hands it to
 * the inherited ADBSHELL Execute, returning that call's code unchanged. Entry and exit are logged
 * on every path. Any exception is logged with its stack trace, its message is copied into
 * parametricdata.ErrorMessage, and the method returns ProgrammingError.
 */
using System;
using System.Diagnostics;
using System.Management;
using CfcNexTest.DataAccess;
using testcommandsharp;
namespace CfcNexTest.Tests
{
    [Test(Code = "TAPADB", Name = "INPUT_TAP_ADB",
        Group = "ADB", CqaGroup = "ADB",
        Description = "Simulate screen touch via ADB")]
    public class InputTapAdb : ADBSHELL
    {
        /// <summary>
        /// Reflection in the initializer resolves to this class, so log entries are grouped under
        /// "InputTapAdb".
        /// </summary>
        private readonly string loggroup =
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// The coordinate strings are not parsed or checked here; they are appended to the command
        /// exactly as given.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "X coordinate")]
        public string XCoordinate { get; set; }

        [TestParameter(DefaultValue = "", Description = "Y coordinate")]
        public string YCoordinate { get; set; }

        public override int Execute(string testname,
            int portNumber,
            testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string currentmethod =
                System.Reflection.MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, currentmethod,
                "enter...",
                TraceEventType.Information, AddTimeToLogMessage);

            int returncode = 0;

            // Command is reset on each run before the coordinates are appended, so repeated runs
            // do not stack up old coordinates.
            Command = "shell input tap ";
            try
            {
                // For example, X "540" and Y "1200" give "shell input tap 540 1200".
                Command = Command + XCoordinate + " " + YCoordinate;
                returncode = base.Execute(testname, portNumber,
                    testcommandsharp, ref parametricdata);

                return returncode;
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, currentmethod,
                    String.Format("Exception raised"),
                    TraceEventType.Error, AddTimeToLogMessage);

                string msg = String.Format(
                    "Exception Message {0}, Stack Trace {1}", e.Message,
                    e.StackTrace);
                Logger.LogMessage(LogGroup, currentmethod,
                    msg,
                    TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = e.Message;
                return (int) CfcNexTestErrorCodes.ProgrammingError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentmethod,
                    "exit...",
                    TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// The two codes a result may carry under the PreCondition attribute are 0 and TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = (int) CfcNexTestErrorCodes.TestSkipped
        }
    }
}
