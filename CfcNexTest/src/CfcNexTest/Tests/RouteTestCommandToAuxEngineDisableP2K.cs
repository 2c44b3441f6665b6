namespace CfcNexTest.Tests
{
    using System.Reflection;
    using System.Diagnostics;
    using DataAccess;


    /// <summary>
    /// Turns off routing of test commands to the aux engine. It uses the same base flow as the
    /// enable test, with shorter route data.
    /// </summary>
    [Test(
       Code = "DRTAXE",
       Name = "ROUTE_AUX_ENGINE_DISABLE_P2K",
       Group = TESTGROUPS.ROUTE,
       CqaGroup = TESTCQAGROUP.POWERUP,
       Description = "disable routing of test commands to aux engine")]
    public class RouteTestCommandToAuxEngineDisableP2K : RouteTestCommandToAuxEngine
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
                // This is the disable payload. It must be set before calling base.Execute, which
                // sends whatever RouteCommandData holds at that moment.
                RouteCommandData = "0100";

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
