/*
 * Registers a test variant that puts a fixed hex key blob into the inherited obdmKeyBlob field and
 * then hands the whole run to the base Execute, which produces the status and parametric data. The
 * override adds enter and exit logging. It also turns any exception that escapes into
 * GeneralException, with the message copied into the parametric data.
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
           Code = "PO8953",
            Name = "PROGRAM_OBDM_8953",
            Group = "FTM",
            CqaGroup = "FTM",
            Description = "program obdm key")
        ]

    public class ProgramOBDMKey8953FTM : ProgramOBDMKeyFTM

    {
        /// <summary>
        /// Result codes declared as preconditions. The values are explicit and skip 1 and 2, so
        /// entries must keep their numbers rather than depend on declaration order.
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
        /// Evaluated during construction, where the current method's declaring type is this class,
        /// so log lines are grouped under ProgramOBDMKey8953FTM.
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
                // The assignment comes before base.Execute so the field holds this variant's blob
                // when the base runs. It is rewritten on every call.
                obdmKeyBlob = "80560600010000000400000002000000010000000000000000000000000000005B00badccdab102a72bcf87e3f4e3d520af03c4125732c109d72d6928d59a0510ae131d5cbf9676920a0000000871002f310ffff89080001ff000000000000000000000000000000001b9b0897dc86f1268d24fdb53b7406e78d44483d";

                returnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                return returnStatus;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message goes into the parametric data; the stack trace stays
                // in the log.
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)ElvoVioErrorCodes.GeneralException;
                return returnStatus;
            }
            finally
            {
                // Runs on both the return path and the exception path, so each enter line gets a
                // matching exit line.
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
