/*
 * Routes the fixed data "01010000" to the aux engine. It sets RouteCommandData on the base class
 * and then calls the base Execute, which does the sending and the error mapping. This class's own
 * "enter..." and "exit..." log lines wrap the base call.
 */
using System.Diagnostics;
using System.Reflection;
using CfcNexTest;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "RTAXE0",
    Name = "ROUTE_AUX_ENGINE0_P2K",
    Group = "ROUTE",
    CqaGroup = "Power Up",
    Description = "routes test commands to aux engine 0")]
    public class RouteTestCommandToAuxEngine0P2K : RouteTestCommandToAuxEngine
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        #region Properties

        /// <summary>
        /// This hides the base class's private field of the same name. Logs written here use
        /// "RouteTestCommandToAuxEngine0P2K", while the base Execute logs under its own class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }
        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = 0;
            try
            {
                // This is assigned on every call, so any value put into RouteCommandData
                // beforehand is replaced before the base sends it.
                RouteCommandData = "01010000";
                return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);              
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }
    }
}
