/*
 * Pauses the test sequence for a configurable number of milliseconds and reports success. The only
 * failure path is an exception from the sleep, which is logged, copied into ErrorMessage and
 * reported as UnknownError.
 */
using PnPDeviceManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

/* IDELAY */

namespace CfcNexTest.Tests
{
    [Test(Code = "IDELAY", Name = "WAIT_FOR_1_SECOND", Group = "WAIT", CqaGroup = "Programming Issue", Description = "Set delay time")]
    public class Delay : BaseTest
    {
        /// <summary>
        /// Field initializers run inside this class's constructor, so GetCurrentMethod there
        /// returns that constructor and DeclaringType yields "Delay" as the log group.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        /// <summary>
        /// Passed straight to Thread.Sleep. A value of 0 only yields the time slice and -1 blocks
        /// indefinitely. Other negative values throw ArgumentOutOfRangeException, which Execute
        /// maps to UnknownError.
        /// </summary>
        [TestParameter(DefaultValue = "1000", Description = "delay time in milliseconds")]
        public int DelayTimeInMilliseconds { get; set; }

        /*! Execute SetDelayTest
         @param testname       = workstation's name
         @param portNumber     = porrt number assigned
         @param testcommandsharp = device interafce
         @param parametricdata = data that will be written to the database
         @return 
         - CfcNexTestErrorCodes return code */
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Success is preset because the sleep has no outcome of its own; only the catch block
            // changes it.
            int result = (int)CfcNexTestErrorCodes.Success;

            try
            {
                System.Threading.Thread.Sleep(DelayTimeInMilliseconds);
                // Returning inside try still runs the finally block, so the "exit..." line is
                // logged on every path.
                return result;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("delay test failed, Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }
}
