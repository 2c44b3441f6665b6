/*
 * Sends one master clear test command to the phone and turns the outcome into a test status.
 * Execute builds a new testcommandclass from the strings "0012" and "01". It runs the command over
 * the NETWORK interface descriptor with the shared write and read timeouts. A zero return leaves
 * testPassed. A nonzero code or a TestCommandException maps to the masterClearFailed constant, and
 * any other exception maps to testUnknownError. The enter and exit log lines bracket every path.
 */
using System;
using System.Reflection;
using System.Diagnostics;


namespace CfcNexTest.Tests
{
    using testcommandsharp;
    using DataAccess;

    [Test(
        Code = "MCLRP2",
        Name = "MASTER_CLEAR_P2K",
        Group = TESTGROUPS.SECURITY,
        CqaGroup = TESTCQAGROUP.SECURITY,
        Description = "master clear")]
    public class MasterClearP2K : BaseTest
    {
        /// <summary>
        /// This value is returned both for a nonzero command result and for a TestCommandException,
        /// so the status alone does not say which one happened.
        /// </summary>
        private const int masterClearFailed = -7739844;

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


			int testStatus=testPassed;
            testcommandclass testcommandsharp2 = new testcommandclass();

            try
            {
                testcommandsharp2.Build(
                                "0012",
                                "01");

                // Zero means success. A nonzero code is only written to the log, because the
                // status is replaced by masterClearFailed below.
                testStatus = testcommandsharp2.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds,
                                      ReadTimeOutInMilliseconds);

                if (testStatus != 0)
                {
                    Logger.LogMessage(LogGroup, thisMethodName, String.Format("master clear test command return code {0}", testStatus), TraceEventType.Error,
                                          AddTimeToLogMessage);
                    testStatus = masterClearFailed;
                    // Enum.GetName returns the name of the CfcNexTestErrorCodes member whose value
                    // equals masterClearFailed, or null if no member has that value.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testStatus);
                    // Returning from inside the try still runs the finally block, so the exit line
                    // is logged.
                    return testStatus;
                }

            }
            catch (testcommandsharp.TestCommandException tsExc)
            {
                parametricdata.ErrorMessage = tsExc.Message;
                // The thrown ErrorCode goes only into the log text; the returned status is the
                // fixed failure constant.
                testStatus = masterClearFailed;
                string buf = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tsExc.ErrorCode, tsExc.Message, tsExc.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, buf, TraceEventType.Error,
                                      AddTimeToLogMessage);
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogGroup, thisMethodName, String.Format("Exception raised"), TraceEventType.Error,
                                      AddTimeToLogMessage);
                string buf = String.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, buf, TraceEventType.Error,
                                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                // Any exception other than TestCommandException, such as one thrown by Build, ends
                // up here.
                testStatus = testUnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", TraceEventType.Information,
                                      AddTimeToLogMessage);
            }
            return testStatus;
        }

		[PreCondition]
		public new enum PreConditionEnum
		{
			TestPassed = 0,
			TestSkipped=3
		}
	}

}
