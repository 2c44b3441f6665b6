/*
 * Routes test commands to aux engine 1. It sets RouteCommandData and leaves the rest of the work
 * to the inherited RouteTestCommandToAuxEngine.Execute, returning that result unchanged. There is
 * no catch block, so an exception from the base reaches the caller after the finally block has
 * logged the exit line.
 */
namespace CfcNexTest.Tests
{
    using System.Reflection;
    using System.Diagnostics;
    using DataAccess;


    [Test(
        Code = "RTAXE1",
        Name = "ROUTE_AUX_ENGINE1_P2K",
        Group = TESTGROUPS.ROUTE,
        CqaGroup = TESTCQAGROUP.POWERUP,
        Description = "routes test commands to aux engine 1")]
    public class RouteTestCommandToAuxEngine1P2K : RouteTestCommandToAuxEngine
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
            string thisMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, thisMethodName, "enter...", TraceEventType.Information,
                                 AddTimeToLogMessage);

            int testStatus = testPassed;
            try
            {
                // This is set before the call so that the base Execute sees this route data. The
                // string is passed through exactly as written.
                RouteCommandData = "01010001";

                return base.Execute(
                               testname,
                               portNumber,
                               testcommandsharp,
                               ref parametricdata);
            }

            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", TraceEventType.Information,
                                      AddTimeToLogMessage);
            }
        }

        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
    }
}
