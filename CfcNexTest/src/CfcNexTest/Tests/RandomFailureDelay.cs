/*
 * Waits for a configurable number of milliseconds, but fails at random. On each call a draw made
 * before the sleep decides whether the run returns GeneralFailure instead of Success. An exception
 * from the sleep is logged and reported as UnknownError.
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
    public class RandomFailureDelay : BaseTest
    {
        /// <summary>
        /// The initializer runs in this class's constructor, so the log group is
        /// "RandomFailureDelay".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }

        /// <summary>
        /// Passed straight to Thread.Sleep. -1 blocks indefinitely, and other negative values throw
        /// ArgumentOutOfRangeException, which Execute reports as UnknownError.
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

            int result = (int)CfcNexTestErrorCodes.Success;

            Random random = new Random();

            // Next(100) returns 0 to 99, and the 50 values 0 to 49 mean failure, so about one call
            // in two fails. For example, a draw of 49 fails and a draw of 50 succeeds.
            if (random.Next(100) < 50)
            {
                result = (int)CfcNexTestErrorCodes.GeneralFailure;
            }
            try
            {
                // The sleep runs whatever the draw, so a failing run still takes the full delay.
                System.Threading.Thread.Sleep(DelayTimeInMilliseconds);
                // GeneralFailure is returned with no log entry and no ErrorMessage; only an
                // exception from the sleep writes those.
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
