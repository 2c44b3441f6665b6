using System;
using System.Xml.XPath;
using System.Linq;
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
    /// reads the subsidy lock status from the phone
    /// </summary>
    public class ReadSubsidyLockFinalStatusMTK : AtCommandTCMDMTK
    {
        /// <summary>
        /// Taken from the declaring type, so derived tests log under this name unless they declare
        /// their own, which both Verify subclasses do.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        /// <summary>
        /// Values 6 and 7 must stay equal to those used by the programming step and the Verify
        /// subclasses, because they compare the numbers directly.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsNotLocked = 6,
            UnitIsLocked = 7
        }
        /// <summary>
        /// decodes the value of the responses from the at command/response pair to compute the lock state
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
            // Start from this test's own error code. Any path that leaves the code unset reports
            // this test, not a generic success.
            int ret = (int)CfcNexTestErrorCodes.ReadSubsidyLockFinalStatusGenericException;
            BaseTest.Logger.LogMessage(LogGroup, mymethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // A fixed, prebuilt hex command with the same "07" prefix used by the programming
            // step.
            this.AtCommand = "075443415453454e442c302c41542b4d4f54534d4c44423d34232b4d4f54534d4c44423a";
            string fullyactivelocktype = "+MOTSMLDB:1";
            string fullysunsidylocktype = "+MOTSMLDB:0";
            try
            {
                // send the commands to the phone to upload the response that corresponds to the lock-unlock state                   
                ret = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (ret != (int)CfcNexTestErrorCodes.Success)
                {
                    return ret;
                }

                // see what we got 
                BaseTest.Logger.LogMessage(LogGroup, mymethod, string.Format("raw lock type:{0}", this.AtCommandResponse), TraceEventType.Information, AddTimeToLogMessage);
                // Only these two exact replies are recognised, ignoring case. Any other text,
                // including extra whitespace, gives ResponseBad and leaves ResultReading
                // untouched.
                if (this.AtCommandResponse.Equals(fullyactivelocktype, StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (float)ReadSubsidyLockFinalStatusMTK.PreConditionEnum.UnitIsLocked;
                }
                else if (this.AtCommandResponse.Equals(fullysunsidylocktype, StringComparison.OrdinalIgnoreCase))
                {
                    parametricdata.ResultReading = (float)ReadSubsidyLockFinalStatusMTK.PreConditionEnum.UnitIsNotLocked;
                }
                else
                {
                    ret = (int)CfcNexTestErrorCodes.ReadSubsidyLockFinalStatusResponseBad;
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
