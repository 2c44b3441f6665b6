/*
 * Queries the eMMC memory part through two consecutive 0C1B commands and passes only when the
 * second reply is the single byte 00. The first request, payload 001200, must succeed at the
 * transport level, but its reply is not inspected. The second request, payload 001202, returns the
 * status that decides the result. Failures of the first request and command-layer exceptions map
 * to FailedToReadEMMCPartStatusSize, and other exceptions map to SoftwareBugRaisedException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using CfcNexTest;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using Pritatro.DraleBex.Conversions;

namespace CfcNexTest.Tests
{
    [Test(Code = "MEMSTA", Name = "MEMO_CHECK_STATUS", Group = "MSD", CqaGroup = "Memory Parts", Description = "verifies the EMMC part size and vendor")]

    public class MemoCheckStatus : BaseTest
    {
        private string LogGroup { get { return loggroup; } }
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Uses one fresh command object for both requests. Build is called again before the second
        /// Execute, so the reply read below belongs to payload 001202.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string functionname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)NexTestReturnCodes.RETURN_CODE_SUCCESS;

            testcommandsharp.testcommandclass testcmd = new testcommandsharp.testcommandclass();

            try
            {
                testcmd.Build("0C1B", "001200");

                returncode = testcmd.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // Only this first request turns a transport failure into
                // FailedToReadEMMCPartStatusSize with an error message set.
                if (returncode != (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                {
                    Logger.LogMessage(LogGroup, functionname, string.Format("Reading of emmc part status and size failed {0}", returncode),
                        System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.FailedToReadEMMCPartStatusSize;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), CfcNexTestErrorCodes.FailedToReadEMMCPartStatusSize);
                    return returncode;
                }
               
                testcmd.Build("0C1B", "001202");

                returncode = testcmd.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // If the second request fails at the transport level, its raw return code is
                // returned as is, and no error message is set.
                if (returncode == (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                {
                    if (returncode == (int)NexTestReturnCodes.RETURN_CODE_SUCCESS)
                    {
                        // Exact string comparison: 00 passes and leaves RETURN_CODE_SUCCESS in
                        // place. Any other reply, such as 01 or 0000, sets
                        // ReadDatFileIntoMMCFailed without writing an error message.
                        if (testcmd.TestCommandDataStringHex.Equals("00"))
                        {
                            Logger.LogMessage(LogGroup, functionname, string.Format("Read Memo test succesful, return status {0}.", testcmd.TestCommandDataStringHex),
                            System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, functionname, string.Format("Read Memo test fail, return status {0}.", testcmd.TestCommandDataStringHex),
                                System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                            returncode = (int)CfcNexTestErrorCodes.ReadDatFileIntoMMCFailed;
                        }
                    }
                }
            }
            catch (testcommandsharp.TestCommandException tce)
            {
                // A command-layer exception from either request is reported as
                // FailedToReadEMMCPartStatusSize, with the exception text as the error message.
                parametricdata.ErrorMessage = tce.Message;
                returncode = (int)CfcNexTestErrorCodes.FailedToReadEMMCPartStatusSize;
                string logStr = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, functionname, logStr, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, functionname, string.Format("Exception raised"),
                    System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string errorMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, functionname, errorMessage, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                returncode = (int)CfcNexTestErrorCodes.SoftwareBugRaisedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, functionname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return returncode;
        }
    }
}
