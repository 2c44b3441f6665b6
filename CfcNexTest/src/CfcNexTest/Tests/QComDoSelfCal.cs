/*
 * Sends the DoSelfCal command over the FTM interface and passes the test whenever the command
 * completes without throwing.
 */
using CfcNexTest.DataAccess;
using QualcommCommands;
using PnPDeviceManagement;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using System.Collections.Generic;

namespace CfcNexTest.Tests
{
    [Test(Code = "SLFCAL", Name = "QCOM_DO_SELF_CAL",
        Group = "MODEM", CqaGroup = "Factory Verification",
        Description = "Initiates Qcom Self Calibrate Routine")]
    public class QComDoSelfCal : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,

            TestSkipped = 3
        }

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Set in a field initializer, where the current method is the constructor, so it holds the
        /// class name for log grouping.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string LogMethod = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, LogMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnValue = 0;

            DoSelfCal doSelfCal = new DoSelfCal();

            try
            {
                // The value returned by Execute is discarded, so only an exception can turn the
                // result of 0 into a failure.
                doSelfCal.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                return returnValue;
            }
            catch (TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;

                // A failing test command yields QcomDoSelfCalFailed, while any other exception
                // yields the generic exception code.
                returnValue = (int)CfcNexTestErrorCodes.QcomDoSelfCalFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, LogMethod, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);

                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                returnValue = (int)CfcNexTestErrorCodes.GenericCfcNexTestExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, LogMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnValue;
        }
    }
}
