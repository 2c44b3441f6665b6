/*
 * Sends one long, fixed hex payload to the device as a raw FTM command and reports the result as a
 * test status. Execute creates its own QualcommRawCommand and runs it over the product's FTM
 * interface with the shared write and read timeouts. A non-OK status and a command-layer exception
 * both give the set-mask failure code VFX0008K, and any other exception gives the default code.
 * The payload matches the one in LockedSetMask except for a few characters past the middle.
 */
using CfcNexTest.DataAccess;
using QualcommCommands;
using System;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;
using PnPDeviceManagement;
using System.Collections.Generic;

namespace CfcNexTest.Tests
{
    public class IsLockedSetMask : BaseTest
    {
        /// <summary>
        /// Runs as a field initializer, inside the constructor, so the declaring type is this class
        /// and log entries are grouped under its name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get { return loggroup; }
        }
        
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string step;
            int status = (int)CfcNexTestErrorCodes.OK;
            QualcommCommands.QualcommRawCommand localQcomRaw;
            localQcomRaw = new QualcommCommands.QualcommRawCommand();

            // Evaluates to "Execute", which is the step label for every log entry below.
            step = MethodBase.GetCurrentMethod().Name;

            try
            {
                // The whole string is the command sent, character for character, so its length and
                // content have to stay exactly as written; Execute receives it unchanged.
                string templockmask = "820000004008000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000800000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";
                status = localQcomRaw.Execute(templockmask, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // The raw status is logged and then replaced by VFX0008K, so callers see one value
                // for any non-OK result; ErrorMessage gets that code's enum name.
                if (status != (int)CfcNexTestErrorCodes.OK)
                {
                    Logger.LogMessage(LogGroup, step, String.Format("set event mask ftm test command return fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.VFX0008K_IsLock_SetMask_CommandExecutionFail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

            }
            catch (TestCommandException dse)
            {
                // Command-layer exceptions map to the same code as a non-OK status, but
                // ErrorMessage keeps the exception text instead of the enum name.
                parametricdata.ErrorMessage = dse.Message;
                status = (int)CfcNexTestErrorCodes.VFX0008K_IsLock_SetMask_CommandExecutionFail;
                string msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", dse.ErrorCode, dse.Message, dse.StackTrace);
                Logger.LogMessage(LogGroup, step, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, step, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, step, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception yields the shared default code rather than the set-mask one.
                status = (int)CfcNexTestErrorCodes.VFX0008D_Default_Exception_Value;
            }

            return status;
        }
    }
}
