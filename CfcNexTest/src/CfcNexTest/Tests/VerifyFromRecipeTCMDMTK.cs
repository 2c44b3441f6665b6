/*
 * Sends a command given as a recipe parameter and passes when the reply contains an expected
 * substring. Execute copies AtCommandHex into AtCommand, runs it through the AtCommandTCMDMTK
 * base, and then searches the ASCII reply for ExpectedResponse. A transport failure keeps the
 * base's code, and a missing match returns xUnknwonErr with both strings in ErrorMessage. An
 * exception returns xGenTestErrorNoRetest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CfcNexTest.DataAccess;
using testcommandsharp;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// VerifyFromRecipeTCMD
    /// </summary>
    [Test(Code = "VFRMTK", Name = "VERIFY_FROM_RECIPE_TCMD_MTK", Group = "AT",
        CqaGroup = "AT COMMAND", Description = "Verifies AT response in device matches value from recipe")]
    public class VerifyFromRecipeTCMDMTK : AtCommandTCMDMTK
    {
        /// <summary>
        /// This runs in this class's constructor, so the name is VerifyFromRecipeTCMDMTK, and the
        /// private LogGroup below hides the inherited one within this class.
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        /// <summary>
        /// Defaults to empty. The value is copied unchanged into AtCommand, so it must already be
        /// in the hex form that the base builds from.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "command in form of hex string")]
        public string AtCommandHex
        { get; set; }
        /// <summary>
        /// Leaving this at its empty default makes every run fail, because the check below requires
        /// a non-empty value.
        /// </summary>
        [TestParameter(DefaultValue="", Description="expected response in AT command")]
        public string ExpectedResponse
        { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber,
            testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string mname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, mname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int rc = (int)CfcNexTestErrorCodes.Ok;

            try
            {
                // Copied before the base call because the base reads AtCommand, not AtCommandHex.
                this.AtCommand = this.AtCommandHex;
                rc = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (rc != (int)CfcNexTestErrorCodes.Ok)
                {
                    return rc;
                }

                // This is a plain substring search. With ExpectedResponse 1234 and a reply of
                // x1234 followed by CRLF and OK, IndexOf gives 1 and the test passes; the position
                // itself is ignored.
                if (!string.IsNullOrEmpty(this.ExpectedResponse) && this.AtCommandResponse.IndexOf(this.ExpectedResponse) >= 0)
                {
                    Logger.LogMessage(LogGroup, mname, string.Format("Expected response {0} is in At command response {1}",
                        this.ExpectedResponse, this.AtCommandResponse), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    rc = (int)CfcNexTestErrorCodes.Ok;
                }
                else
                {
                    string message = string.Format("Expected response {0} is not in At command response {1}",
                        this.ExpectedResponse, this.AtCommandResponse);
                    Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // A mismatch reuses xUnknwonErr, so the message text written to ErrorMessage
                    // carries the detail.
                    rc = (int)CfcNexTestErrorCodes.xUnknwonErr;
                    parametricdata.ErrorMessage = message;
                    return rc;
                }
            }
            catch (System.Exception e)
            {
                Logger.LogMessage(LogGroup, mname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, mname, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                rc = (int)CfcNexTestErrorCodes.xGenTestErrorNoRetest;
            }
            finally
            {
                Logger.LogMessage(LogGroup, mname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return rc;
        }
    }
}
