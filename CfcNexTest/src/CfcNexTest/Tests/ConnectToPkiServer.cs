/*
 * Runs a test that connects a new PkiServiceProxy to the PKI server and returns TestPassed or
 * ExceptionPkiServerNotConnected. Entry is logged first; the connect runs under a static lock so
 * concurrent runs of this test take turns. On failure the proxy's error message is stored in
 * parametricdata.ErrorMessage and logged as an error before returning. Because the exit log is in
 * a finally block inside the lock, it is written before the lock is released on every path,
 * including an exception from Connect.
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
    /// This test establishes a connection with the pki server
    /// </summary> 
    [CfcNexTest.Tests.Test(Code = "CONPKI", Name = "CONNECT_PKI_SERVER", Group = "PKI", CqaGroup = "PKI",
         Description = "establishes connection with pki server")]
    public class ConnectToPkiServer : BaseTest
    {
        private static readonly object _connectpkilock = new object();
        private static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        /// <summary>
        /// Evaluated in the static initializer, so the declaring type is this class and every log
        /// line is grouped under its name, ConnectToPkiServer.
        /// </summary>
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
            int retcode = (int)CfcNexTestErrorCodes.ExceptionPkiServerNotConnected;

            string connectErrMsg = String.Empty;

            lock (_connectpkilock)
            {
                try
                {
                    if (!PkiServiceProxy.CreatePkiServiceProxy().Connect(PkiType.PKI, Logger, out connectErrMsg))
                    {
                        parametricdata.ErrorMessage = connectErrMsg;

                        Logger.LogMessage(LogGroup, logMethodName, connectErrMsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        retcode = (int)CfcNexTestErrorCodes.ExceptionPkiServerNotConnected;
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
