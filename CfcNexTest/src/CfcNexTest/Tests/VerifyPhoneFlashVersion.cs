using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VFPFVL", Name = "VERIFY_PHONE_FLASH_VERSION_LATEST", Group = "CONTENT", CqaGroup = "Preload Content", Description = "Verifies phone flash version as the latest")]
    public class VerifyPhoneFlashVersion : BaseTest
    {
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestFailed,
            TestSkipped = 3,
        }
        
        /// <summary>
        /// The test entry point. This method calls the various wrapper class methods to stage the device, put the device 
        /// in a specific  mode of operation (OEM DIAG etc), issue commands to read data from device,
        /// perform operations on the read data, send a termination command to the device
        /// and perform operation to de-stage device
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber">Communication port where the device is connected</param>
        /// <param name="parametricdata">Dataset which contains the Test Specific Parameters</param>
        /// <param name="testcommandsharp">instance of the testcommand sharp wrapper class which is inherited by
        /// all the Analog tests classes</param>
        /// <returns>
        /// returncode - the value zero indicates success in communication
        /// any non value indicates failure to do the communication
        /// </returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {

            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, false);
            int returnCode = 0;
            // Tries up to 3 times, 5 seconds apart, but only a failing command or an exception
            // leads to a retry; a successful read returns at once, whether the version matches or
            // not.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    testcommandsharp.Version versioncmd = new testcommandsharp.Version();
                    // Selects which version field the command returns; the string at data field 1
                    // is then compared with the expected value.
                    versioncmd.Command = "0011";
                    versioncmd.Build();
                    // The read timeout is fixed at 1000 ms here instead of
                    // ReadTimeOutInMilliseconds, so a slow phone costs a retry, not a long wait.
                    returnCode = versioncmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, 1000);
                    if (returnCode != 0)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("Read phone FlashId failed with return code {0}", returnCode), TraceEventType.Error, false);
                        // ResultReading 1.0 marks failure and 0.0 marks success; a failed attempt
                        // keeps 1.0 unless a later retry overwrites it.
                        parametricdata.ResultReading = 1.0;
                        returnCode = (int)CfcNexTestErrorCodes.ERR_EXECUTE_VERSION_ERROR;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                    }
                    else
                    {
                        string versionId = versioncmd.GetTestCommandDataStringAscii(1);                        
                        BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Phone FlashId {0}  Latest FlashId {1}", versionId, parametricdata.UserDefined1), TraceEventType.Information, false);
                        // UserDefined1 holds the expected flash ID; the comparison ignores case,
                        // so "abc1" matches "ABC1". An unset UserDefined1 never equals a non-empty
                        // reply, so that case fails as not the latest.
                        if (String.Compare(parametricdata.UserDefined1, versionId, true) == 0)
                        {
                            BaseTest.Logger.LogMessage(LogGroup, methodName, "Phone FlashId is the latest", TraceEventType.Information, false);
                            parametricdata.ResultReading = 0.0;
                        }
                        else
                        {
                            BaseTest.Logger.LogMessage(LogGroup, methodName, "Phone FlashId is not the latest", TraceEventType.Error, false);
                            parametricdata.ResultReading = 1.0;
                            returnCode = (int)CfcNexTestErrorCodes.ERR_PHONE_FLASH_ID_NOT_THE_LATEST_VERSION;
                            parametricdata.ErrorMessage = String.Format("Device FlashId {0} is not the lastest {1}", versionId, parametricdata.UserDefined1);
                        }
                        BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, false);
                        return returnCode;
                    }
                }
                catch (Exception ex)
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, false);
                    String msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, false);
                    parametricdata.ErrorMessage = ex.Message;
                    returnCode = (int)CfcNexTestErrorCodes.ERR_EXECUTE_EXCEPTION;
                    parametricdata.ResultReading = 1.0;
                }
                // Also runs after the last failed attempt, adding 5 seconds before the final
                // failure is returned.
                Thread.Sleep(5000);
            }
            BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, false);
            // Reached only after all 3 attempts fail; the code and message from the last attempt
            // are the ones returned.
            return returnCode;
        }
    }
}
