/*
 * Reads the final subsidy-lock state from the phone and reports it as a number in
 * parametricdata.ResultReading. Execute sends an Rdelem command built from "20D8000100000001" and
 * reads the reply as a hex string. It maps that string to one of the lock values in
 * PreConditionEnum. The VerifySubsidyLock classes that derive from this one call base.Execute and
 * then compare ResultReading against the one state each of them expects. A reply carrying "Item
 * never programmed" counts as unlocked rather than as a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using System.Diagnostics;    

namespace CfcNexTest.Tests
{
    /// <summary>
    /// There is no Test attribute here. The state is checked by the subclasses, which run this read
    /// and then test the outcome.
    /// </summary>
    public class ReadSubsidyLockFinalStatusAPQP2K : BaseTest
    {
        /// <summary>
        /// Values 4 through 7 are written to ResultReading as doubles. Subclasses repeat these
        /// numbers in their own PreConditionEnum and compare ResultReading against them, so the
        /// numbers must stay identical in all copies.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsNWSCPLocked = 4,
            UnitIsNotLocked = 5,
            UnitIsServiceProviderLocked = 6,
            UnitIsLockedForOtherLocks = 7,
        }

        /// <summary>
        /// Evaluated in this class's constructor, so even when a subclass runs base.Execute, the
        /// lines logged here are grouped under "ReadSubsidyLockFinalStatusAPQP2K".
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Starts as a failure code, so no path returns success unless the command or the
            // "never programmed" case sets NoError.
            int retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            testcommandsharp.Rdelem rdelemcmd = new testcommandsharp.Rdelem();

            string data = "";
            BaseTest.Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            try
            {
                // The log message below refers to this read as location 20D8.
                rdelemcmd.Build("20D8000100000001");
                retstatus = rdelemcmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);
                if (retstatus == (int)CfcNexTestErrorCodes.NoError)
                {
                    // The argument 2 is passed straight to the command object, and the resulting
                    // string is what the comparisons below match against.
                    data = rdelemcmd.GetTestCommandDataStringHex(2);
                    BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("value in seem location 20D8 is {0}", data), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    // If the command succeeded but returned nothing, the code becomes
                    // PhoneSubsidyLockStatusReadError and ResultReading is left untouched.
                    if (!(String.IsNullOrEmpty(data)))
                    {
                        // The match is exact, as in "00" → 5 (not locked), "01" → 4 (NWSCP), "03"
                        // → 6 (service provider).
                        if (data.Equals("00"))
                        {
                            parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLocked;
                        }
                        else if (data.Equals("01"))
                        {
                            parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNWSCPLocked;
                        }
                        else if (data.Equals("03"))
                        {
                            parametricdata.ResultReading = (double)PreConditionEnum.UnitIsServiceProviderLocked;
                        }
                        else
                        {
                            // Any other non-empty value, for example "02" or "FF", counts as
                            // locked for some other reason (7).
                            parametricdata.ResultReading = (double)PreConditionEnum.UnitIsLockedForOtherLocks;
                        }
                    }
                    else
                    {
                        // When the command itself failed, its own return code passes through
                        // unchanged and ResultReading is not set.
                        retstatus = (int)CfcNexTestErrorCodes.PhoneSubsidyLockStatusReadError;
                    }
                }
            }
            catch (testcommandsharp.TestCommandException exp)
            {
                // Matched against the exception text. The element was never written, which is
                // treated as success with the unlocked reading, so verifiers that expect unlocked
                // still pass.
                if (exp.Message.Contains("Response ASCII error: Item never programmed"))
                {
                    retstatus = (int)CfcNexTestErrorCodes.NoError;
                    BaseTest.Logger.LogMessage(LogGroup, methodname, "testcommand failed because the seem element is not initialized, setting lock state to unlocked", TraceEventType.Warning, BaseTest.AddTimeToLogMessage);
                    parametricdata.ResultReading = (double)PreConditionEnum.UnitIsNotLocked;
                }
                else
                {
                    // save last exception message to the unit data log
                    parametricdata.ErrorMessage = exp.Message;
                    // retrieve test command return status
                    retstatus = (int)CfcNexTestErrorCodes.PhoneSubsidyLockStatusReadError;
                    // Any other command exception is reported as PhoneSubsidyLockStatusReadError,
                    // and the text is logged together with the command's ErrorCode.
                    string logmessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exp.ErrorCode, exp.Message, exp.StackTrace);
                    BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                }
            }
            catch (Exception exp)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, String.Format("Exception raised"), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string logmessage = String.Format("Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodname, logmessage, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                
                //set error description
                parametricdata.ErrorMessage = exp.Message;
                
                // Non-command exceptions give the generic programming error, and ResultReading
                // stays at whatever it held before.
                retstatus = (int)CfcNexTestErrorCodes.UnspecifiedProgrammingError;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            // Subclasses rely on this value: they check the lock reading only when this is
            // NoError.
            return retstatus;
        }
    }
}
