/*
 * Runs a test that asks a freshly created PkiServiceProxy to connect to the DBS server and maps
 * the outcome to a framework result code. Execute logs entry, then holds a lock shared by all
 * instances of this class while it connects. A failed Connect puts the proxy's error text into the
 * parametric data, logs it as an error and returns ExceptionDBSServerNotConnected; success returns
 * TestPassed. The exit message sits in a finally block, so it is logged on both returns and also
 * if Connect throws.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using CfcNexTest.DataAccess;
using CfcNexTest.PkiAccess;
using System.Reflection;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// This test establishes a connection with the dbs server
    /// </summary> 
    [CfcNexTest.Tests.Test(Code = "CONDBS", Name = "CONNECT_DBS_SERVER", Group = "PKI", CqaGroup = "PKI",
         Description = "establishes connection with dbs server")]
    public class ConnectToDbsServer : BaseTest
    {
        /// <summary>
        /// Static, so only one thread at a time runs the DBS connect across every instance of this
        /// test; the PKI connect test locks a different object, so the two do not block each other.
        /// </summary>
        private static readonly object _connectdbslock = new object();
        private static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        private static string LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        [CfcNexTest.Tests.PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String logMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            int retcode = (int)CfcNexTestErrorCodes.ExceptionDBSServerNotConnected;

            string connectErrMsg = String.Empty;

            lock (_connectdbslock)
            {
                try
                {
                    if (!PkiServiceProxy.CreatePkiServiceProxy().Connect(PkiType.DBS, Logger, out connectErrMsg))
                    {
                        parametricdata.ErrorMessage = connectErrMsg;

                        Logger.LogMessage(LogGroup, logMethodName, connectErrMsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        retcode = (int)CfcNexTestErrorCodes.ExceptionDBSServerNotConnected;
                        return retcode;
                    }

                    retcode = (int)CfcNexTestErrorCodes.TestPassed;
                    return retcode;
                }
                finally
                {
                    Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                }
            }
        }
    }
}
