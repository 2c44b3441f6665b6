using System;
using System.Xml.XPath;
using System.Reflection;
using System.Collections;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.Mail;
using System.Collections.Generic;
using System.Diagnostics;
using CfcNexTest;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// verifies subsidy lock mtk is active
    /// </summary>
    [Test(Code = "VSLLMTK", Name = "VERIFY_SUBSIDY_LOCK_ACTIVE_TCMD_MTK", Group = "SUBSIDY_LOCK", Description = "verifies the subsidy lock is active")]
    public class VerifySubsidyLockLockedTCMDMTK : ReadSubsidyLockFinalStatusMTK
    {
        /// <summary>
        /// Declared again so that this class logs under its own name rather than the base class
        /// name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        [PreCondition()]
        public new enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsNotLocked = 6,
            UnitIsLocked = 7
        }
        /// <summary>
        /// verifies the subsidy lock is active based on the decoded at command response
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // computer the status of the subsidy lock on the phone, 6 for unlocked state 7 for lock state, the parametric data will assume the value of this subsidy lock states
            string mymethod = MethodBase.GetCurrentMethod().Name;
            int ret = (int)CfcNexTestErrorCodes.VerifySubsidyLockLockedGenericException;
            BaseTest.Logger.LogMessage(LogGroup, mymethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            try
            {
                // send the commands to the phone to upload the response that corresponds to the lock-unlock state                   
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (ret != (int)CfcNexTestErrorCodes.Success)
                {
                    return ret;
                }

                //fail if the subsidy lock is not locked
                if (parametricdata.ResultReading == (float)PreConditionEnum.UnitIsNotLocked)
                {
                    BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("subsidy lock state value is {0}", Enum.GetName(typeof(SamVerifySubsidyLockLockedTCMD.PreConditionEnum), (int)parametricdata.ResultReading)), TraceEventType.Information, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.VerifySubsidyLockLockedSubsidyLockNotActive;
                }
            }
            catch (Exception exception)
            {
                BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string strmessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, mymethod, strmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                ret = (int)CfcNexTestErrorCodes.GenericException;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, mymethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }
    }
}
