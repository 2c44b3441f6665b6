/*
 * Runs the inherited ProgramSubsidyLockTest8960Pro flow with carrier-code setup made optional.
 * Execute sets executesetupcarriercodesalways to false and copies
 * UseNewNvItemReadForCarrierCodesSetup into usenewnvitemreadforcarriercodes, then delegates to
 * base.Execute. Both fields are set first, so any use of them during the base run sees this test's
 * values.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    #region PROGRAM_SUBSIDY_LOCK_OPTCARRIER_8960PRO
    [Test(Code = "PSLCOP", Name = "PROGRAM_SUBSIDY_LOCK_OPTCARRIER_8960PRO", Group = "SUBSIDY_LOCK", CqaGroup = "Security", Description = "programs the nwscp lockcode via ftm approach")]

    public class ProgramSubsidyLockOptionalCarrierCodesTest8960Pro : ProgramSubsidyLockTest8960Pro
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "false", Description = "determines if we should use new NV Item read for larger size NV")]
        public bool UseNewNvItemReadForCarrierCodesSetup { get; set; }
        /// <summary>
        /// This override logs only its entry and has no try block of its own, so any exception from
        /// base.Execute is handled by the base or by the caller.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            executesetupcarriercodesalways = false;

            //used to set the different client type
            usenewnvitemreadforcarriercodes = UseNewNvItemReadForCarrierCodesSetup;

            //base class Execute
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }

        /// <summary>
        /// TestPassed is implicitly 0 and TestSkipped is explicitly 3; keep these numbers stable if
        /// members are added.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3
        }
    }
    #endregion  OPTIONALCARRIER_CODES
}
