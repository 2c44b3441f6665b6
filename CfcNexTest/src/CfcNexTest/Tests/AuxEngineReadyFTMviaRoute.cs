/*
 * Checks aux engine readiness with the same retry scheme as the FTM variant. Here the command is
 * wrapped by testcommandclass with "0FF0" as the first Build argument, is sent over the network
 * interface, and needs an exact reply. Execute retries FTMRouteCommand with a 3 s pause until it
 * returns 0 or TimeoutTimeInMilliseconds has passed since the start. Each failed attempt
 * overwrites parametricdata.ErrorMessage, and the last attempt decides the result.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "AUXRTE",
    Name = "AUX_ENGINE_READY_FTM_VIA_ROUTE",
    Group = "ROUTE",
    Description = "verifies if the aux engine is ready")]
    public class AuxEngineReadyFTMviaRoute : CfcNexTest.Tests.BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region Properties

        /// <summary>
        /// This initializer runs in the constructor, so the field holds
        /// "AuxEngineReadyFTMviaRoute", and all log lines from this class are grouped under that
        /// name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        #endregion
        #region CfcTest 4.8 Properties

        [TestParameter(DefaultValue = "120000", Description = "Timeout time in milliseconds")]
        public int TimeoutTimeInMilliseconds { get; set; }

        #endregion CfcTest 4.8 Properties

        
        #region Methods

        /// <summary>
        /// Makes one attempt and returns 0 only when the command runs and the reply matches
        /// exactly. Unlike the FTM variant, a nonzero transport code is not passed through. It is
        /// replaced by RTC_ERROR, and the message becomes that enum member's name.
        /// </summary>
        public int FTMRouteCommand(int portNumber, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = (int)CfcNexTestErrorCodes.AuxEngineReadyFtmFailed;
            testcommandclass rtc = new testcommandclass();
            
            try
            {
                //build the test command
                rtc.Build("0FF0", "044B0B0080418000");
                // The testcommandclass created above is used, not the testcommandsharp argument of
                // Execute, so each attempt starts from a fresh command object.
                ret = rtc.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, CfcNexTest.Tests.BaseTest.WriteTimeOutInMilliseconds, CfcNexTest.Tests.BaseTest.ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("aux engine failed with test command return code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.RTC_ERROR;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTest.Tests.CfcNexTestErrorCodes), ret);
                    return ret;
                }
                // The reply must equal "4B0B00804180FF" exactly. Equals here is ordinal and
                // case-sensitive, so a lowercase "ff" or any extra trailing byte counts as a wrong
                // response. On a match, ret is still 0 from the command call and is returned as
                // the pass code.
                if (rtc.GetTestCommandDataStringHex().Equals("4B0B00804180FF"))
                {
                    return ret;
                }
                // The actual reply is written into the message so that a mismatch can be seen in
                // the test result without reading the log.
                parametricdata.ErrorMessage = string.Format("aux engine ready test command response is {0}", rtc.GetTestCommandDataStringHex());
                ret = (int)CfcNexTestErrorCodes.RTC_TEST_COMMAND_RESPONSE_ERROR;
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                ret = (int)CfcNexTestErrorCodes.RTC_ERROR;
                string errormessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errmessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnknownTestError;
            }
            return ret;
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = (int)CfcNexTestErrorCodes.AuxEngineReadyFtmFailed;

            try
            {
                Stopwatch timeOut = Stopwatch.StartNew();
                timeOut.Start();
                // Example with the 120000 ms default: every failed attempt adds a 3 s pause, so
                // about 40 attempts fit before the elapsed time check stops the loop. The do-while
                // still makes one attempt if the limit is 0.
                do
                {
                    ret = FTMRouteCommand(portNumber, ref parametricdata);
                    if (ret != 0)
                    {
                        Thread.Sleep(3000);
                    }
                } while (ret != 0 && timeOut.ElapsedMilliseconds < TimeoutTimeInMilliseconds);
            }
            catch (Exception ex)
            {
                // FTMRouteCommand handles its own exceptions, so this handler only receives
                // failures from the loop itself, such as the pause.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errormessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnknownTestError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }
        #endregion
    }
}
