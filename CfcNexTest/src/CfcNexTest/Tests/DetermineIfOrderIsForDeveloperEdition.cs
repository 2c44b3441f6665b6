/*
 * Reads the DEVELOPER_EDITION order info value for the current phone and reports the edition as a
 * numeric result reading rather than as pass or fail. A value of "yes" in any letter case gives
 * DeveloperEdition (5) and anything else gives NonDeveloperEdition (4). Either way the same yes or
 * no is recorded as a component version in the unit data. The method returns the order info lookup
 * code, or UnhandledExceptionError if anything throws.
 */
using System;
using System.Reflection;
using System.Net.Sockets;
using System.Management;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
 
using CfcNexTest.DataAccess;

using CfcNexTest;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>test to check if an order is for a developer edition phone.</para>
    /// <para>Uses the order info value for checking the edition.</para>
    /// </summary>
    [Test(Code = "IODDEV", Name = "IS_ORDER_DEVELOPER_", Group = "SETUP", CqaGroup = "Cfc Verification", Description = "verifies order is developer edition")]
    [OrderInfo(TagName = "DEVELOPER_EDITION", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing)]
    public class DetermineIfOrderIsForDeveloperEdition : BaseTest
    {

        //to allow disabling the test when it is skipped using Test plan
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3, NonDeveloperEdition = 4, DeveloperEdition = 5 };

        /// <summary>
        /// Set in the field initializer, so the current method is the constructor and its declaring
        /// type is this class; the log group is therefore the class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
        

        public override int Execute(string testname, int portNumber, global::testcommandsharp.testcommandclass testcommandsharp,
        ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)CfcNexTestErrorCodes.Success;
            string developerEdition = string.Empty;

            try
            {
                // Marks the reading as a variable value and sets the non-developer default first,
                // so an exception thrown before a branch runs still leaves reading 4.
                parametricdata.TestHasVariableResultReading = true;
                parametricdata.ResultReading = (double)PreConditionEnum.NonDeveloperEdition; //default 

                // This lookup code is what the method returns when no exception occurs, because
                // neither branch below checks or replaces it.
                returncode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "DEVELOPER_EDITION", true,
                    CfcNexTestErrorCodes.OrderInfoDeveloperEditionFieldMissing, ref parametricdata, out developerEdition);
                // Only an exact "yes" after lowercasing matches: "YES" gives reading 5, while "Yes
                // " with a trailing space, "y", an empty value or a missing value all give reading
                // 4.
                if (!string.IsNullOrEmpty(developerEdition) && developerEdition.ToLower().Equals("yes"))
                {   //this is a developer edition
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "DEVELOPER_EDITION", "yes");
                    parametricdata.ResultReading = (double)PreConditionEnum.DeveloperEdition; //developer edition

                }
                else
                {   //phone not developer edition
                    CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, "DEVELOPER_EDITION", "no");
                    parametricdata.ResultReading = (double)PreConditionEnum.NonDeveloperEdition; //non developer edition
                }
                // The enum name for the reading is found by casting the double back to int, so 5.0
                // logs as DeveloperEdition.
                Logger.LogMessage(LogGroup, methodname, string.Format("PERSONALIZED_ORDER field has value {0}, OrderType is {1}", developerEdition, Enum.GetName(typeof(PreConditionEnum), (int)parametricdata.ResultReading)), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any exception replaces the lookup code, while the result reading keeps whatever
                // value was last assigned.
                returncode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every exit path, including after an exception.
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }
    }
}
