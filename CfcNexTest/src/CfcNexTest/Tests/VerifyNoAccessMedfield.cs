/*
 * Checks that the device's BP access level is 0 by sending AT@SEC:STATUS_INFO and reading the
 * access_level line of the reply. Level 0 passes, and levels 1 to 3 fail with
 * BPPhoneAccessLevelInvalid. A missing line or any other number fails as unreadable data. If the
 * command fails or the reply lacks the expected tokens, parsing is skipped and that result is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Pritatro.DraleBex.Conversions;
using CfcNexTest.DataAccess;
using System.Linq;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verify the BP access level is no access
    /// </summary>
    [Test(
        Code = "VFNAMD",
        Name = "VERIFY_NO_ACCESS_MEDFIELD",
        Group = "Flash",
        Description = "validate current BP access level is 0 (no access)")]
    public class VerifyNoAccessMedfield : Medfield
    {
        /// <summary>
        /// This is a precondition set for the framework; TestPassed takes the value of
        /// DataAccessConstants.OK.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = DataAccessConstants.OK,
            TestSkipped = 3,
            NoAccess = 4,
            TestInterface = 5,
            BootCore = 6,
            SecModule = 7,
       }

        /// <summary>
        /// The initializer runs in the constructor, so the log group is this class's name.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private String LogGroup { get { return loggroup; } }
        private int PortNumber { get; set; }

        /// <summary>
        /// Verify the BP access level using at@sec:status_info
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, MethodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int testResult = (int)CfcNexTestErrorCodes.UnknownError;
            String logString = String.Empty;
            // The value -1 means not found. If no reply line holds the marker, it stays -1 and
            // falls to the default case.
            int access_level = -1;
            try
            {
                // send AT@SEC:STATUS_INFO
                global::testcommandsharp.IAT iat = new global::testcommandsharp.IAT();
                iat.IAT_Action = global::testcommandsharp.IAT.Action.DataPipe;
                iat.Data = @"at@sec:status_info()";
                iat.Build();
                BaseTest.Logger.LogMessage(LogGroup, MethodName, String.Format("Sending {0}", iat.Data), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                testResult = iat.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                // A failed command's code is returned without parsing and without setting an error
                // message here.
                if (DataAccessConstants.OK == testResult)
                {
                    // The reply must contain OK, result_cause = 0 and the access_level marker. An
                    // empty returned message means all were found; anything else skips parsing,
                    // leaving testResult as the validator set it.
                    parametricdata.ErrorMessage = ValidateAtResponse(iat.GetTestCommandDataStringAscii(), ref testResult, new string[] { "OK", "result_cause = 0", "access_level = " });
                    if (String.Empty == parametricdata.ErrorMessage)
                    {
                        // Splitting on the platform newline, CRLF and LF handles either line
                        // ending in the reply.
                        string[] response_array = iat.GetTestCommandDataStringAscii().Split(new string[] { Environment.NewLine, "\r\n", "\n" }, StringSplitOptions.None);
                        foreach (string s in response_array)
                        {
                            if (0 <= s.LastIndexOf("access_level = "))
                            {
                                // Substring(15) skips exactly the 15 characters of "access_level =
                                // ", so the marker has to open the line; for example,
                                // "access_level = 2" yields 2. Text that does not parse as an
                                // integer throws and ends as GenericShouldNotFail.
                                access_level = Convert.ToInt32(s.Substring(15));
                                break;
                            }
                        }
                        // Only 0 passes. Values 1, 2 and 3 are reported as an invalid access
                        // level, while -1 or any other number is reported as missing or invalid
                        // response data.
                        switch (access_level)
                        {
                            case 0:
                                testResult = DataAccessConstants.OK;
                                break;
                            case 1:
                            case 2:
                            case 3:
                                logString = String.Format("phone access level invalid, access level = '{0}'", access_level);
                                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                parametricdata.ErrorMessage = logString;
                                testResult = (int)CfcNexTestErrorCodes.BPPhoneAccessLevelInvalid;
                                break;
                            default:
                                logString = String.Format("Unable to determine the access level from phone response");
                                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                                parametricdata.ErrorMessage = logString;
                                testResult = (int)CfcNexTestErrorCodes.SecurityResponseDataMissingOrInvalidData;
                               break;
                        }
                    }
                }
            }
            catch (Exception e2)
            {
                // Any exception from the command or the parsing is logged with its stack trace and
                // reported as GenericShouldNotFail.
                logString = String.Format("Exception Message {0}, Stack Trace {1}", e2.Message, e2.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = e2.Message;
                testResult = (int)CfcNexTestErrorCodes.GenericShouldNotFail;
            }
            finally
            {
                // This logs exit on every path, including after exceptions.
                BaseTest.Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return testResult;
        }
    }
}
