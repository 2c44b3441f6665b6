/*
 * Runs the inherited modem-interface wait from SamWaitForModemInterfaceArrival and records its
 * outcome as a reading instead of a pass or fail. ResultReading becomes 4 when the base returns
 * NoErrorValue and 5 otherwise. The returned code is NoErrorValue in both cases, so only an
 * exception produces a failing code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;

using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "WHMOAR", Name = "WHETHER_MODEM_INTERFACE_ARRIVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to enumerate modem interface and set flag for other test")]
    public class WhetherModemInterfaceArrival : SamWaitForModemInterfaceArrival
    {
        /// <summary>
        /// TestPassed and TestSkipped repeat the codes used by the other tests, while True and
        /// False are the two readings this test writes into ResultReading.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            //These are the results for the actual test
            //The response to a passed test condition
            True = 4,
            //The response to a failed test condition
            False = 5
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

            // Always overwritten by the base call or the catch before it is returned.
            int retvalue = 0;

            try
            {
                // Any exception escaping the base wait is handled by the catch below rather than
                // passed to the caller.
                retvalue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retvalue == (int)CfcNexTestErrorCodes.NoErrorValue)
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.True;
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, "modem interface not arrive in time", TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = (int)PreConditionEnum.False;
                    // The base error code is dropped after logging, so a late or missing interface
                    // does not fail this step. Callers must read ResultReading to tell the two
                    // cases apart.
                    retvalue = (int)CfcNexTestErrorCodes.NoErrorValue;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, $"Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                // Exceptions are the only case where this test returns a non-zero code.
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
