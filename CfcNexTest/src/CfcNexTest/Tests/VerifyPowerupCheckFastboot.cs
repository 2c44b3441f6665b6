/*
 * Passes only when the UTAG value read by the inherited base step is empty. Execute returns any
 * nonzero code from base.Execute unchanged. Otherwise an empty CommandResponse gives 0, and any
 * other value fails with PowerUpCheckIsNotTrue, with the value logged and stored as ErrorMessage.
 * A TestCommandException maps to GetUnitDataSetDataFailed, and other exceptions map to
 * GeneralExceptionErrorCode. LogMessageToFile is a separate helper that appends a line to a file
 * under a fixed directory.
 */
#region usings

using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;


using Pritatro.DraleBex.Conversions;

#endregion


namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verify the powerupCheck value through fastboot UTAG method
    /// the test passes only if powerup check is not set (empty value)
    /// </summary>
    [Test(
        Code = "VRPUTA",
        Name = "VERIFY_POWERUP_CHECK_THROUGH_FASTBOOT_UTAG",
        Group = "",
        CqaGroup = "",
        Description = "Verify unit dataset info using fastboot UTAG"
        )]
    

    public class VerifyPowerupCheckFastboot : FastbootReadUTAG

    {
        /// <summary>
        /// Set in the static constructor, where DeclaringType is this class, giving the log group
        /// "VerifyPowerupCheckFastboot".
        /// </summary>
        private static string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Main entry point for test execution
        /// </summary>
        /// <returns> 0 if test passes, negative number if test fails</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string logMethodName = MethodInfo.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Every path through the try block or a catch overwrites this starting value.
            int iRetVal = (int)CfcNexTestErrorCodes.UnknownError;

            try
            {
                // The base step reads the UTAG into CommandResponse. A nonzero return code is
                // passed on; otherwise it is replaced below by the check of the value read.
                iRetVal = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (iRetVal != 0)
                    return iRetVal;

                // Compared with "" exactly, so a null or whitespace-only response fails. A null
                // value prints as nothing in the message below, because string.Format formats null
                // as an empty string.
                if(CommandResponse == "")
                {
                    iRetVal = 0;
                    // The empty value is still recorded as the step's text value on a pass.
                    parametricdata.TestTextValue = CommandResponse;
                }
                else
                {
                    string errormsg = string.Format("UTAG powerup_check value is {0}, powerup process didn't work correctly.", CommandResponse);
                    BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg , TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    // Any non-empty value, for example "1", makes the step fail with this code.
                    iRetVal = (int)CfcNexTestErrorCodes.PowerUpCheckIsNotTrue;
                    parametricdata.ErrorMessage = errormsg;
                }
 
            }
            catch (testcommandsharp.TestCommandException tex)
            {
                parametricdata.ErrorMessage = tex.Message;
                // Listed before the general catch, as C# requires; test command failures during
                // the read report GetUnitDataSetDataFailed.
                iRetVal = (int)CfcNexTestErrorCodes.GetUnitDataSetDataFailed;
                string errormsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tex.ErrorCode, tex.Message, tex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string errormsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, errormsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                iRetVal = (int)CfcNexTestErrorCodes.GeneralExceptionErrorCode;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }

            return iRetVal;
        }

        /// <summary>
        /// Appends msg as one line to FileName inside a fixed directory, and creates the file if it
        /// is missing; the directory itself must already exist. AppendText runs before the try, so
        /// a failure to open reaches the caller, while a failure while writing is discarded.
        /// </summary>
        public void LogMessageToFile(string msg, string FileName)
        {
            System.IO.StreamWriter sw = System.IO.File.AppendText(@"C:\prod\PowerUpCheck\" + FileName);
            try
            {
                string logLine = msg;
                sw.WriteLine(logLine);
            }
            catch (Exception)
            {

            }
            finally
            {
                // Closing in finally flushes and releases the file on both the normal and the
                // exception path.
                sw.Close();
            }
        }
    }
}
