/*
 * Reads the rollback timestamp from the download set, writes it to the device with an
 * AT@SEC:STORE_TIMESTAMP command over the network interface, and checks the reply for the expected
 * success tokens. Every path through Execute returns an error code, and a failure text is left in
 * parametricdata.ErrorMessage wherever one is produced. The finally block logs exit even on the
 * early returns.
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
    /// ProgramRollbackTimestampMedfield
    /// </summary>
    [Test(
        Code = "PRBTSM",
        Name = "PROGRAM_ROLLBACK_TIMESTAMP_MEDFIELD",
        Group = "Flash",
        Description = "program the timestamp of the earliest allowed BP sw")]
    [DownloadSet(
        CategoryName = "ROLLBACK_TIMESTAMP",
        CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnROLLBACK_TIMESTAMP)]
    public class ProgramRollbackTimestampMedfield : Medfield
    {
        /// <summary>
        /// The framework treats this as a precondition set; TestPassed takes the value of
        /// DataAccessConstants.OK.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = DataAccessConstants.OK,
            TestSkipped = 3,
        }

        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod().DeclaringType
        /// resolves to this class and the log group becomes the class name.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private String LogGroup { get { return loggroup; } }
        private int PortNumber { get; set; }

        /// <summary>
        /// Test execution method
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
            String rollback_timestamp = String.Empty;
            try
            {
                // Read the rollback version from Download Set.
                testResult = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, "CATEGORY", "ROLLBACK_TIMESTAMP", "VERSION",
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn,
                    CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnROLLBACK_TIMESTAMP, ref parametricdata, out rollback_timestamp);
                // A failed lookup returns the helper's own code. A value that is present but empty
                // is rejected separately with the ROLLBACK_TIMESTAMP invalid-value code.
                if (testResult != (int)CfcNexTestErrorCodes.NoError)
                {
                    return testResult;
                }
                else if (String.IsNullOrEmpty(rollback_timestamp))
                {
                    return ((int)CfcNexTestErrorCodes.DownloadSetInvalidValueForCategoryROLLBACK_TIMESTAMP);
                }

                // send AT@SEC:STORE_TIMESTAMP(date)
                global::testcommandsharp.IAT iat = new global::testcommandsharp.IAT();
                iat.IAT_Action = global::testcommandsharp.IAT.Action.DataPipe;
                // The value is placed between the parentheses exactly as read, so a download-set
                // value ABC becomes at@sec:store_timestamp(ABC). Nothing checks its format beyond
                // the non-empty test above.
                iat.Data = String.Format("at@sec:store_timestamp({0})", rollback_timestamp);
                iat.Build();
                BaseTest.Logger.LogMessage(LogGroup, MethodName, String.Format("Sending {0}", iat.Data), System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                testResult = iat.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    BaseTest.WriteTimeOutInMilliseconds, BaseTest.ReadTimeOutInMilliseconds);

                // This runs whatever code Execute returned. The ASCII reply must contain both OK
                // and result_cause = 0. testResult is passed by ref so the validator can replace
                // it, and the returned text becomes the error message.
                parametricdata.ErrorMessage = ValidateAtResponse(iat.GetTestCommandDataStringAscii(), ref testResult, new string[] { "OK", "result_cause = 0" });
            }
            catch (Exception e2)
            {
                logString = String.Format("Exception Message {0}, Stack Trace {1}", e2.Message, e2.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, MethodName, logString, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = e2.Message;
                // Any exception from the lookup or the command is logged with its stack trace and
                // reported as GenericShouldNotFail.
                testResult = (int)CfcNexTestErrorCodes.GenericShouldNotFail;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, MethodName, "exit...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
            return testResult;
        }
    }
}
