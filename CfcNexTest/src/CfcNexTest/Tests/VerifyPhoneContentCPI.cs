/*
 * Asks the device over the network interface to search for customer private information, and
 * passes only when the response byte is zero. The request is sent up to 600 times with a 200 ms
 * pause after each attempt that fails or throws. Any command that succeeds ends the loop at once,
 * with either a pass or ClearCPISearchRequestFailed. If every attempt fails, the error code of the
 * last attempt is returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verifies content on the device for customer private information
    /// </summary>
    [Test(Code = "VFPCPI", Name="VERIFY_PHONE_CONTENT_CPI", Group = "CONTENT", CqaGroup="Preload Content", Description = "Verifies content on the device for customer private information")]
    public class VerifyPhoneContentCPI : BaseTest
    {
		private string LogGroup { get { return loggroup; } }
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

		[PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = TEST_PASSED,
            TestFailed = TEST_FAILED,
            TestSkipped = TEST_SKIPPED
        }

		/// <summary>
		/// entry point for the test
		/// </summary>
		/// <param name="testname">name of test</param>
		/// <param name="portNumber">device port number</param>
		/// <param name="testcommandsharp">testcommandsharp object</param>
		/// <param name="parametricdata">returned test status</param>
		/// <returns>test pass/fail/skip</returns>

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
			string MethodName = MethodInfo.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, false);

			int testResult = SUCCESS;
			// 600 attempts with a 200 ms sleep each add up to at least two minutes of waiting
			// before the loop gives up, plus the write timeout and a 1000 ms read timeout on each
			// attempt.
			for (int i = 0; i < 600; i++)
			{
				try
				{
					// A new command object is built for each attempt.
					global::testcommandsharp.testcommandclass tcscmd = new global::testcommandsharp.testcommandclass();
					tcscmd.Build("008A", "02");
					testResult = tcscmd.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, 1000);
					if (testResult != SUCCESS)
					{
						Logger.LogMessage(LogGroup, MethodName, String.Format("Search request for customer private info failed with return code {0}", testResult), System.Diagnostics.TraceEventType.Error, false);
						// There is no return here: the loop sleeps and retries, and this code is
						// returned only if no later attempt succeeds.
						parametricdata.ResultReading = TEST_FAILED;
						testResult = (int)CfcNexTestErrorCodes.ClearCPISearchRequestFailed;
						parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
					}
					else
					{
						int response = tcscmd.GetTestCommandDataByte(0, 1);
						// Zero is the only passing reply and leaves testResult at SUCCESS with a
						// reading of 0.
						if (response == 0)
						{
							parametricdata.ResultReading = 0;
						}
						else
						{
							Logger.LogMessage(LogGroup, MethodName, String.Format("customer private info is not cleared response: {0}", response), System.Diagnostics.TraceEventType.Error, false);
							testResult = (int)CfcNexTestErrorCodes.ClearCPISearchRequestFailed;
							parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), testResult);
							parametricdata.ResultReading = TEST_FAILED;
						}
						Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
						// A successful command ends the test whether or not the information was
						// cleared, so a nonzero reply is never retried.
						return testResult;
					}
				}
				catch (Exception ex)
				{
					Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, false);
					string exceptionInfo = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
					Logger.LogMessage(LogGroup, MethodName, exceptionInfo, System.Diagnostics.TraceEventType.Error, false);
					parametricdata.ErrorMessage = ex.Message;
					// Exceptions are also retried; UnknownError is returned only if the final
					// attempt throws.
					testResult = (int)CfcNexTestErrorCodes.UnknownError;
					parametricdata.ResultReading = TEST_FAILED;
				}
				System.Threading.Thread.Sleep(200);
			}
            Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, false);
            return testResult;
        }
    }
}
