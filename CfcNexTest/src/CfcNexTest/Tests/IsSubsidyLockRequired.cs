using System;  
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

using Pritatro.DraleBex;

using CfcNexTest.DataAccess;
using QualcommCommands;
 
namespace CfcNexTest.Tests
{
    public class IsSubsidyLockRequired : BaseTest
    {
        /// <summary>
        /// The log group is the declaring type's name, "IsSubsidyLockRequired".
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
        /// <summary>
        /// This field is public, so a caller can point the read at another location before Execute
        /// runs. The command is "26" followed by this value.
        /// </summary>
        public string seemLocation = "7420";

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Same decision as IsNWSCPLockRequired, but it reads from seemLocation and fails with
        /// SubsidyLockIsSubsidyLockRequiredFailedRetrieveLockRequiredValue.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int rtnVal = (int)CfcNexTestErrorCodes.Success;

            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();

            try
            {

                string qualcommCommand = "26" + seemLocation;
                rtnVal = qualcommRawCommand.Execute(qualcommCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds,
                    ReadTimeOutInMilliseconds);

                if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("ftm nv read return fail code {0}", rtnVal),
                        TraceEventType.Error, AddTimeToLogMessage);
                    rtnVal = (int)CfcNexTestErrorCodes.SubsidyLockIsSubsidyLockRequiredFailedRetrieveLockRequiredValue;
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
                    // The lookup result is ignored. Only a non-empty value equal to "yes",
                    // ignoring case, clears the requirement.
                    CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "DEVELOPER_EDITION", true, CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing, ref parametricdata, out orderInfoDeveloperEditionValue);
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
                    rtnVal = (int)CfcNexTestErrorCodes.SubsidyLockIsSubsidyLockRequiredFailedRetrieveLockRequiredValue;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }
            }
            catch (global::testcommandsharp.TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                rtnVal = (int)CfcNexTestErrorCodes.SubsidyLockIsSubsidyLockRequiredFailedRetrieveLockRequiredValue;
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
