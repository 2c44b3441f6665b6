using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

using Pritatro.DraleBex;

using CfcNexTest.DataAccess;
using QualcommCommands;

 
namespace CfcNexTest.Tests
{
    public class IsNWSCPLockRequired : BaseTest
    {
        /// <summary>
        /// The log group is the declaring type's name, "IsNWSCPLockRequired".
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
 
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Reads the phone's lock-state byte and sets
        /// CurrentPhoneIdentifiers.IsSubsidyLockRequired. Units whose order is marked as developer
        /// edition are exempt from the lock.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int rtnVal = (int)CfcNexTestErrorCodes.Success;

            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();

            try
            {
                // A fixed read request. The reply carries the lock state in its fourth byte.
                string qualcommCommand = "267220";
                rtnVal = qualcommRawCommand.Execute(qualcommCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds,
                ReadTimeOutInMilliseconds);

                if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("rdelem of seem 1bff ftm test command return fail code {0}", rtnVal),
                        TraceEventType.Error, AddTimeToLogMessage);
                    rtnVal = (int)CfcNexTestErrorCodes.UnlockingSubsidyLockFailedUnableToReadLockSeem;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }

                //return one byte for lock state
                //LOCKED:   0x01, 
                //UNLOCKED: 0x00,

                if (qualcommRawCommand.ResponseData.Substring(6, 2) == "01")
                {
                    CurrentPhoneIdentifiers.IsSubsidyLockRequired = true;

                    Logger.LogMessage(LogGroup, methodname, "Device requires subsidy locking",
                        TraceEventType.Information, AddTimeToLogMessage);

                    // check to see if this is a test phone, devices labeled for testing purposes only should not be subsidy locked
                    string orderInfoDeveloperEditionValue = string.Empty;
                    // The return code is not checked. A missing DEVELOPER_EDITION field leaves the
                    // value empty, and the unit stays lock-required.
                    CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "DEVELOPER_EDITION", true, CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing, ref parametricdata, out orderInfoDeveloperEditionValue);
                    // The match is case-insensitive, so "YES" and "Yes" also exempt the unit. Any
                    // other value, including empty, leaves the lock required.
                    if (!string.IsNullOrEmpty(orderInfoDeveloperEditionValue) && orderInfoDeveloperEditionValue.ToLower().Equals("yes"))
                    {
                        Logger.LogMessage(LogGroup, methodname, "DEVELOPER_EDITION tag set to \"yes\", setting subsidy lock required to \"false\"",
                            TraceEventType.Information, AddTimeToLogMessage);
                        CurrentPhoneIdentifiers.IsSubsidyLockRequired = false;
                    }
                }
                else if (qualcommRawCommand.ResponseData.Substring(6, 2) == "00")
                {
                    CurrentPhoneIdentifiers.IsSubsidyLockRequired = false;

                    Logger.LogMessage(LogGroup, methodname, "Device does not require subsidy locking",
                        TraceEventType.Information, AddTimeToLogMessage);

                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("unknown lock state ftm test command return fail code {0}", rtnVal),
                         TraceEventType.Error, AddTimeToLogMessage);
                    rtnVal = (int)CfcNexTestErrorCodes.UnlockingSubsidyLockFailedUnableToReadLockSeem;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }
            }
            catch (global::testcommandsharp.TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                rtnVal = (int)CfcNexTestErrorCodes.UnlockingSubsidyLockFailedUnableToReadLockSeem;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                rtnVal = (int)CfcNexTestErrorCodes.GeneralExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return rtnVal;
        }
    }
}
