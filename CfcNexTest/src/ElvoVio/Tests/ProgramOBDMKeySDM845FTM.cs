/*
 * Registers a test variant whose Execute sets the inherited obdmKeyBlob field to an empty string
 * and then runs the base Execute, returning whatever status that gives. The only additions are
 * enter and exit logging and the mapping of an escaping exception to GeneralException, with the
 * message placed in the parametric data.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Collections.Generic;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using testcommandsharp;

namespace ElvoVio.Tests
{
    [Test(
           Code = "SDM845",
            Name = "PROGRAM_OBDM_SDM845",
            Group = "FTM",
            CqaGroup = "FTM",
            Description = "program obdm key")
        ]

    public class ProgramOBDMKeySDM845FTM : ProgramOBDMKeyFTM

    {
        /// <summary>
        /// Explicit precondition values with a gap at 1 and 2; entries keep their numbers
        /// independent of order.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        }
        /// <summary>
        /// Evaluated during construction to this class's name, so log output is grouped per
        /// variant.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int returnStatus = (int)ElvoVioErrorCodes.Success;

            try
            {
                // Assigned before the base call on every run, so no blob from an earlier run
                // carries over into this one.
                obdmKeyBlob = "";

                // The base status is returned as is.
                returnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                return returnStatus;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // Stores the message only; the stack trace goes to the log two lines above.
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)ElvoVioErrorCodes.GeneralException;
                return returnStatus;
            }
            finally
            {
                // Runs on every exit path, including after the catch block has returned.
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
