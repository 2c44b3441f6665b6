/*
 * Reads one fastboot getvar item through the inherited FastBootReadUsingGetVar run and records it
 * as the test's text value. GetVarField must be set, or the test fails before the base run starts.
 * Command-layer exceptions map to UnExpectedFastbootReadVPDError and others map to
 * ExceptionRaised, and enter and exit are logged on every path.
 */
using CfcNexTest.DataAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "FLGVDA", Name = "FASTBOOT_LOG_GETVAR_",
          Group = "UTAG",
          CqaGroup = "Factory Verification",
          Description = "logs getvar data"
          )]
    public class FastbootLogGetVarData : FastBootReadUsingGetVar
    {
        /// <summary>
        /// Evaluated during construction, so the log group is the name of this declaring class.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Pre condition for the test
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Paramertes
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "getvar item field")]
        public override string GetVarField { get; set; }
        #region Execution

        /// <summary>
        /// Execution of this test
        /// </summary>
        /// <param name="testname">test name</param>
        /// <param name="portNumber">associated port number</param>
        /// <param name="testcommandsharp">testcommandsharp instance</param>
        /// <param name="parametricdata">parametric data to be generated</param> 
        /// <returns>error code</returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodNameForLogging = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodNameForLogging, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts at the inherited Success value; the parameter check and the base run replace
            // it below.
            int errorcode = Success;

            try
            {
                // GetVarField defaults to empty, so unless it is configured the test returns
                // InternalErrorMissingTestParameterInTagFile, with the enum member's name as the
                // message.
                if (string.IsNullOrEmpty(GetVarField))
                {
                    errorcode = (int)CfcNexTestErrorCodes.InternalErrorMissingTestParameterInTagFile;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), errorcode);
                    return errorcode;
                }

                // The base class performs the getvar read using GetVarField, and its return code
                // is kept as this test's result.
                errorcode = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // GetVarData is copied only when the read returned 0, so this method sets no text
                // value on failure.
                if (errorcode == 0)
                {
                    parametricdata.TestTextValue = GetVarData;
                }
            }
            catch (testcommandsharp.TestCommandException err)
            {
                parametricdata.ErrorMessage = err.Message;
                // This code replaces whatever the base run had returned when the command layer
                // throws.
                errorcode = (int)CfcNexTestErrorCodes.UnExpectedFastbootReadVPDError;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", err.ErrorCode, err.Message, err.StackTrace);
                Logger.LogMessage(LogGroup, methodNameForLogging, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception err)
            {
                Logger.LogMessage(LogGroup, methodNameForLogging, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", err.Message, err.StackTrace);
                Logger.LogMessage(LogGroup, methodNameForLogging, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = err.Message;
                // Any exception other than TestCommandException ends here with its message stored
                // and ExceptionRaised returned.
                errorcode = (int)CfcNexTestErrorCodes.ExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodNameForLogging, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return errorcode;
        }
        #endregion
    }
}
