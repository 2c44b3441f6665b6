/*
 * Registers a test variant that writes its fixed key blob, given here in upper-case hex, to the
 * inherited obdmKeyBlob field and then runs the base Execute, which does the work and supplies the
 * status. The override wraps that call with enter and exit log lines. Any exception that escapes
 * becomes a GeneralException status with the message stored in the parametric data.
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
           Code = "SDM450",
            Name = "PROGRAM_OBDM_SDM450",
            Group = "FTM",
            CqaGroup = "FTM",
            Description = "program obdm key")
        ]

    public class ProgramOBDMKeySDM450FTM : ProgramOBDMKeyFTM

    {
        /// <summary>
        /// Precondition result codes with explicit values; 1 and 2 are not declared, so reordering
        /// entries would not change their numbers.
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
        /// Set at construction time to this class's name and used as the log group for every
        /// message here.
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
                // Written before base.Execute so the base run uses this variant's blob. It
                // replaces any value the field held from a previous call.
                obdmKeyBlob = "80560600010000000400000002000000010000000000000000000000000000005B00BADCCDAB101893E3E1DC50B1616C358E0F4AA0B7CD103C2B65610B088F79EE5D57359845BFDC20A0000000871002F310FFFF89080001FF00000000000000000000000000000000FADAC9E5A16DE7176E1EFFA3F62006A62C557710";

                // Status and parametric results come entirely from the base; no extra checks are
                // made here.
                returnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                return returnStatus;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, thisMethodName, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // The exception message is copied for reporting, and the status becomes
                // GeneralException regardless of the exception type.
                parametricdata.ErrorMessage = ex.Message;
                returnStatus = (int)ElvoVioErrorCodes.GeneralException;
                return returnStatus;
            }
            finally
            {
                // Logged whether the try returned normally or the catch ran.
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
