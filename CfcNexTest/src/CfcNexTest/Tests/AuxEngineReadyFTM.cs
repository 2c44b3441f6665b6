/*
 * Checks that the aux engine is ready by sending a fixed raw Qualcomm command over the FTM
 * interface. The check is repeated until the reply has "FF" at a fixed position or a time limit
 * runs out. Execute owns the retry loop, and FTMRouteCommand makes one attempt. Each attempt
 * reports through its return code and parametricdata.ErrorMessage, so the caller sees the code and
 * message of the last attempt. A return of 0 means ready.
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
    [Test(Code = "AXENRF",
    Name = "AUX_ENGINE_READY_FTM",
    Group = "ROUTE",
    Description = "verifies if the aux engine is ready")]
    public class AuxEngineReadyFTM : CfcNexTest.Tests.BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region Properties

        /// <summary>
        /// This is set in a field initializer, where the current method is the constructor. It
        /// therefore holds the class name "AuxEngineReadyFTM", and every log line from this class
        /// is grouped under it.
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

        /// <summary>
        /// This limit only controls whether a new attempt may start. An attempt already under way
        /// is allowed to finish, and the do-while always makes at least one attempt, even with a
        /// value of 0.
        /// </summary>
        [TestParameter(DefaultValue = "120000", Description = "Timeout time in milliseconds")]
        public int TimeoutTimeInMilliseconds { get; set; }

        #endregion CfcTest 4.8 Properties


        #region Methods

        /// <summary>
        /// Makes one attempt and returns 0 only when the command succeeds and the reply passes the
        /// check below. A nonzero transport code is returned unchanged. A bad reply or an exception
        /// is mapped to an error code from CfcNexTestErrorCodes.
        /// </summary>
        public int FTMRouteCommand(int portNumber, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = (int)CfcNexTestErrorCodes.AuxEngineReadyFtmFailed;
            string response;
            QualcommCommands.QualcommRawCommand rc = new QualcommCommands.QualcommRawCommand();

            try
            {
                //build the test command
                ret = (int)CfcNexTestErrorCodes.AuxEngineReadyFtmFailed;
                string formatCommand = "4B0B0080418000";
                ret = rc.Execute(formatCommand, portNumber, SetProductAttributes.FtmInterfaceType, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    string message = string.Format("unable to start WLAN radio in FTM mode with FTM command return code {0}", ret);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return ret;
                }

                response = rc.ResponseData;
                // The reply is a hex string and must be at least 20 characters long, which also
                // guards the Substring call. Characters 12 and 13 must be "FF". For example, a
                // 20-character reply with "FF" at index 12 passes, while a 19-character reply
                // fails whatever it holds. A null reply throws and ends in UnknownTestError below.
                if ((response.Length >= 20) && ((response.Substring(12, 2) == "FF")))
                {
                    // Execute reuses the same parametricdata across retries. Clearing the message
                    // here stops a message from an earlier failed attempt from remaining after
                    // success.
                    parametricdata.ErrorMessage = string.Empty;
                    return 0;
                }
                else
                {
                    ret = (int)CfcNexTestErrorCodes.AUX_ENGINE_READY_FAILED;
                }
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
                // Each failed attempt is followed by a 3 s pause. With the 120000 ms default this
                // allows at most about 40 attempts, and fewer when each command is slow. On
                // success the loop ends at once without pausing.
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
                // FTMRouteCommand catches its own exceptions, so this handler only sees failures
                // raised outside it, such as during the pause.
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
