/*
 * Runs the inherited network-interface wait from WaitForNetworkInterfaceArrival and turns its
 * result into a true/false reading. Any code from the base other than NoErrorValue is logged and
 * replaced with NoErrorValue, and ResultReading carries the outcome as 5 instead of 4. Only an
 * exception gives a failing return code, so a missing interface lets the sequence continue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;

using PnPDeviceManagement;
using testcommandsharp;


namespace CfcNexTest.Tests
{
    [Test(Code = "WHNETAR", Name = "WHETHER_NETWORK_INTERFACE_ARRIVAL", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "Wait for to device to enumerate network interface and set flag for other test")]
    public class WhetherNetworkInterfaceArrival : WaitForNetworkInterfaceArrival
    {
        /// <summary>
        /// The two zero/skip codes match the other tests, and the values 4 and 5 are written into
        /// ResultReading to report the wait outcome.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            //These are the results for the actual test
            //The response to a passed test condition
            //If the connect was successful
            True = 4,
            //The response to a failed test condition
            //If the connect was not successful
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

            // Always replaced by the base call or the catch before it is returned.
            int retvalue = 0;

            try
            {
                // The whole wait, including its timing, happens in the base, and this override
                // only maps the result.
                retvalue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retvalue == (int)CfcNexTestErrorCodes.NoErrorValue)
                {
                    parametricdata.ResultReading = (int)PreConditionEnum.True;
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, "Network interface not arrive in time", TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = (int)PreConditionEnum.False;
                    // Overwriting the base error code makes a timeout indistinguishable from
                    // success by return value alone, so the reading of 5 is the only trace of it.
                    retvalue = (int)CfcNexTestErrorCodes.NoErrorValue;
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, $"Exception raised", TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = $"Exception Message {ex.Message}, Stack Trace {ex.StackTrace}";
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                // Unlike a plain timeout, an exception from the base wait does fail this step.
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
