/*
 * Sets the Qualcomm fast factory boot mode through QMSL. It opens the diag port, passes the
 * Boot_mode parameter to SetFFBootMode, and returns that call's result unchanged as the test
 * result. The port is released in the finally block on every path, including the early return when
 * opening fails.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest;
using CfcNexTest.DataAccess;
using System.Collections.Generic;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "SETFFBM",
    Name = "QMSL_SET_FAST_MMI_BOOT_MODE",
    Group = "",
    CqaGroup = "",
    Description = "QMSL Set Fast Factory Boot Mode")]
    public class QMSLSetFFBootMode : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region CfcTest 4.8 Properties

        /// <summary>
        /// This value goes straight to SetFFBootMode without any range check, so a value other than
        /// 0 or 1 reaches the device call as given.
        /// </summary>
        [TestParameter(DefaultValue = "0", Description = "Set Qualcomm boot mode 0 = Android, 1 = MMI")]
        public byte Boot_mode { get; set; }

        #endregion CfcTest 4.8 Properties
        #region Methods

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = (int)QMSLPass;
            uint hPort = 0;
            byte modeNoBootStop = 0; //Don’t care, not supported on .75
            const string errormessage1 = "Fail to connect to diag comport";

            try
            {
                hPort = this.ConnectDiagPort(portNumber);
                // A handle of 0 means the port did not open. ret becomes DloadAPIConnectErr, and
                // SetFFBootMode is not called.
                if (hPort == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.DloadAPIConnectErr;
                    string message = string.Format(errormessage1);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return ret;
                }
                
                // The second mode argument is fixed at 0 through modeNoBootStop and cannot be set
                // as a test parameter.
                ret = this.SetFFBootMode(hPort, Boot_mode, modeNoBootStop);
            }
            catch (Exception ex)
            {
                // Any exception, whether from opening the port or from SetFFBootMode, is reported
                // as SetFFBootModeFail with the exception text in ErrorMessage.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errmessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)QMSLErrorCodes.SetFFBootModeFail;
            }
            finally
            {
                this.DisconnectDiagPort(hPort);
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }
        #endregion
    }
}
