/*
 * Asks the phone over the network interface whether it still holds personalized content, using the
 * command described above with a fresh command object built for each run. A nonzero Execute code,
 * or a TestCommandException, gives VerifyPhoneCleanTestCommandFailed. When the command succeeds,
 * only the response data "00" passes. In that case the AFX_MD5 unit data field is set to an empty
 * string, and any other data gives VerifyPhoneCleanTestDataInvalid.
 */
using System;
using PnPDeviceManagement;
using System.Reflection;
using System.Net.Sockets;
using System.Management;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
 
using CfcNexTest.DataAccess;

using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using CfcNexTest;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// <para>test to send test command to verify phone has no personalization content
    ///Command 0x010C Verify Personalized Content("01 0C 03").
    ///Data field: "00" = no personalsed content, "01" = personalised content needing clean, 
    ///"02" = already performed clean and rebooted instead of sending response.</para>
    /// </summary>
    [Test(Code = "VPERCL", Name = "VERIFY_PHONE_CLEAN", Group = "FASTBOOT", CqaGroup = "Reflash", Description = "verifies phone has no personalization content")]
    public class VerifyPhonePersonalizationIsClean : BaseTest
    {

        //to allow disabling the test when it is skipped using Test plan
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3, };

        private static int attempt;
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }
        
        public override int Execute(string testname, int portNumber, global::testcommandsharp.testcommandclass testcommandsharp,
        ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            //return error if test fails
            int returncode = (int)CfcNexTestErrorCodes.UnknownError;
            // A new command object is built here instead of using the testcommandsharp argument.
            global::testcommandsharp.testcommandclass  mytestcommand = new global::testcommandsharp.testcommandclass();

            try
            {
                mytestcommand.Build("010C", "03");
                // Uses the write and read timeouts from the base test. A nonzero code such as 5 is
                // logged and then replaced by VerifyPhoneCleanTestCommandFailed.
                returncode = mytestcommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("execute customzied is clean test failed with test command return code {0}",returncode), TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.VerifyPhoneCleanTestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }
                // An exact string comparison, so "01", "02" or any other data goes to the failing
                // branch.
                if (mytestcommand.TestCommandDataStringHex.Equals("00"))
                {   //no personalization content
                    // The returned code from the setter is not used, so the test reports Success
                    // even if the field update reports a problem.
                    CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "AFX_MD5", string.Empty,
                        CfcNexTestErrorCodes.UnitDataSetAFX_MD5FieldMissing, ref parametricdata);
                    returncode = (int)CfcNexTestErrorCodes.Success;
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("verify phone personalization content is clean test command return data {0}", mytestcommand.TestCommandDataStringHex), TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.VerifyPhoneCleanTestDataInvalid;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }
            }             
            catch (TestCommandException ex)
            {
                // A TestCommandException thrown by Build or Execute maps to the same code as a
                // nonzero Execute result.
                parametricdata.ErrorMessage = ex.Message;
                returncode = (int)CfcNexTestErrorCodes.VerifyPhoneCleanTestCommandFailed;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception gives UnhandledExceptionError, and the finally block still
                // logs the exit.
                returncode = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }

    }
}
