/*
 * Sets the phone part status that later steps use. The base class copies its PartType into
 * CurrentPhoneIdentifiers.PhoneType, which is shared identifier state inherited from BaseTest. The
 * two [Test]-attributed subclasses each choose Engineering or Production and then call the base
 * Execute. No test command is sent to the phone here; the whole effect is one assignment. The
 * result is testPassed unless that assignment throws, in which case the exception is logged and
 * testUnknownError is returned.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Reflection;
    using System.Diagnostics;
    using DataAccess;

    public class ForcePkiPhonePartStatus : BaseTest
    {
        /// <summary>
        /// This runs in this class's constructor, so DeclaringType is ForcePkiPhonePartStatus.
        /// Because the field and LogGroup are private, the base Execute logs under this name even
        /// when a subclass called it.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Get/set the part value to use with the pkisetpartstatus
        /// </summary>
        protected PhonePartStatus PartType { get; set; }

        /// <summary>
        /// Execute the forcepkiphonestatus
        /// </summary>
        public override int Execute(
                           string testname,
                           int portNumber,
                           testcommandsharp.testcommandclass testcommandsharp,
                           ref DataAccess.ParametricDataStruct parametricdata)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", TraceEventType.Information,
                                  AddTimeToLogMessage);

            // Only the catch block changes this value, so a run without an exception returns
            // testPassed.
            int testStatus = testPassed;

            // Only the assignment is guarded. If it throws, the exception is not rethrown: it
            // becomes testUnknownError, and its message is copied to parametricdata.ErrorMessage.
            try
            {
                // part status is now contained within the individual phone identifiers
                CurrentPhoneIdentifiers.PhoneType = PartType;
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogGroup, thisMethodName, String.Format("Exception raised"), TraceEventType.Error,
                                      AddTimeToLogMessage);
                string buf = String.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, buf, TraceEventType.Error,
                                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                testStatus = testUnknownError;
            }
            finally
            {
                // This runs on both the normal path and the exception path, so every enter log
                // line has a matching exit line.
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", TraceEventType.Information,
                                      AddTimeToLogMessage);
            }
            return testStatus;
        }
    }

    [Test(
       Code = "FENGPP",
       Name = "FORCE_PHONE_PART_ENG",
       Group = TESTGROUPS.SECURITY,
       CqaGroup = TESTCQAGROUP.SECURITY,
       Description = "sets the phone part status as engineering")]
    public class ForceEngineeringPkiPhonePartStatus : ForcePkiPhonePartStatus
    {
        /// <summary>
        /// Each subclass declares its own private field so that its own class name becomes its log
        /// group. The base field is separate and keeps the base class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(
                           string testname,
                           int portNumber,
                           testcommandsharp.testcommandclass testcommandsharp,
                           ref DataAccess.ParametricDataStruct parametricdata)
        {
            // This must come before base.Execute, which copies PartType into
            // CurrentPhoneIdentifiers.PhoneType. Without it, the base would store whatever
            // PartType currently holds.
            PartType = PhonePartStatus.Engineering;

            return base.Execute(
                                   testname,
                                   portNumber,
                                   testcommandsharp,
                                   ref parametricdata);
        }


        /// <summary>
        /// It is declared with new because it hides a PreConditionEnum inherited through the base
        /// classes. It lists the values 0 and 3 under the names TestPassed and TestSkipped.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
    }

    [Test(
       Code = "FPRDPP",
       Name = "FORCE_PHONE_PART_PROD",
       Group = TESTGROUPS.SECURITY,
       CqaGroup = TESTCQAGROUP.SECURITY,

       Description = "sets the phone part status as production")]
    public class ForceProductionPkiPhonePartStatus : ForcePkiPhonePartStatus
    {
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(
                           string testname,
                           int portNumber,
                           testcommandsharp.testcommandclass testcommandsharp,
                           ref DataAccess.ParametricDataStruct parametricdata)
        {
            // This follows the same order as the engineering variant: PartType is set to
            // Production first, then the base copies it into the phone identifiers.
            PartType = PhonePartStatus.Production;

            return base.Execute(
                                   testname,
                                   portNumber,
                                   testcommandsharp,
                                   ref parametricdata);
        }


        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
    }
}
