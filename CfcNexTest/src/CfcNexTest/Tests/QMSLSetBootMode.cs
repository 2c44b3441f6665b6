/*
 * Switches the phone's boot mode between FTM and ONLINE through QLIB_ChangeFTM_BootMode. It can
 * optionally ask for a reset as part of the same call. The two test parameters are turned into a
 * mode byte and a reset byte before the library call. An unknown mode fails before anything is
 * sent to the phone. The port is disconnected in finally on every path.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;

    [Test(Code = "SETBOOTM", Name = "QMSL_SET_BOOT_MODE", Group = "", CqaGroup = "", Description = "QMSL Set Boot Mode")]
    public class QMSLSetBootMode : QMSL
    {
        /// <summary>
        /// Compared exactly and case-sensitively in Execute. "FTM" maps to mode byte 0x01 and
        /// "ONLINE" to 0x00. Anything else, including "ftm" or null, fails with GeneralError.
        /// </summary>
        [TestParameter(DefaultValue = "FTM", Description = "FTM or ONLINE")]
        public string ModeSet
        {
            get;
            set;
        }

        /// <summary>
        /// When true, the reset byte passed to the boot-mode call becomes 0x01; otherwise it stays
        /// 0x00.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "true = reset unit after set mode")]
        public bool Reset_After_Execution        
        {
            get;
            set;
        }


        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = CfcNexTestErrorCodesMriMe.TestPassedCode;
            byte mode = 0x00;
            // Stays 0x00 unless Reset_After_Execution is true.
            byte reset = 0x00;

            uint diag_port = 0;

            try
            {
                diag_port = ConnectDiagPort(portNumber);

                if (diag_port == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.QCMESsdkManualTestFactToQuartetComPortInvalid;
                    string errMsg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }

                if (ModeSet == "FTM")
                {
                    mode = 0x01;
                }
                else if (ModeSet == "ONLINE")
                {
                    mode = 0x00;
                }
                else
                {
                    ret = (int)CfcNexTestErrorCodes.GeneralError;
                    string errMsg = string.Format("Mode not supported");
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }

                if (Reset_After_Execution == true)
                {
                    reset = 0x01;
                }

                // Example: ModeSet "FTM" with Reset_After_Execution true sends (port, 0x01, 0x01).
                // A return of 0 is treated as failure, and any other value leaves ret at the pass
                // code.
                if (QMSL.QLIB_ChangeFTM_BootMode(diag_port, mode,reset) == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.FailToSetBootMode;
                    string errMsg = string.Format("Failed to set boot mode");
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Exceptions report the same FailToSetBootMode code as a rejected call, differing
                // only in ErrorMessage.
                ret = (int)CfcNexTestErrorCodes.FailToSetBootMode;
            }
            finally
            {
                // Runs on every exit, including the unsupported-mode and failed-connect returns.
                DisconnectDiagPort(diag_port);
            }

            return ret;
        }
    }
}
