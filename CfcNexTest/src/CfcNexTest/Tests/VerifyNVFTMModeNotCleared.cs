/*
 * Reads NV item NV_FTM_MODE through NvItemRead over the product's FTM interface and checks the
 * start of the returned data after converting it to a hex string. When that string begins with
 * "00", the step returns NVFTMModeNotCleared; otherwise it returns retVal as the read step left
 * it. Test-command exceptions map to VerifyNVFTMModeNotClearedFailed and other exceptions to
 * VerifyNVFTMModeNotClearedUnknownError, each with ErrorMessage set.
 */
using System;
using System.Globalization;
using System.Reflection;
using QualcommCommands;
using Pritatro.DraleBex.Conversions;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Verify the ftm mode have not been cleared
    /// </summary>
    [Test(Code = "VNVFMN",
    Name = "VERIFY_NV_FTM_MODE_NOT_CLEARED",
    Group = "MODEM",
    CqaGroup = "Factory Verification",
    Description = "verifies NV_FTM_MODE byte is NOT cleared")]
    public class VerifyNVFTMModeNotCleared : BaseTest
    {
        /// <summary>
        /// Logging group, resolved by reflection to this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// overrides base test class Execute function
        /// </summary>
        /// <returns>int</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, TraceComment.ENTERING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retVal = 0;
            NvItemRead nvItemRead = new NvItemRead();//NV 453 - NV_FTM_MODE
            try
            {

                nvItemRead.NvItem = (int)NvItems.NV_FTM_MODE;

                // The read uses the FTM interface type and the write and read timeouts named here.
                // A non-success code is logged and then replaced by
                // VerifyNVFTMModeNotClearedFailed, with that enum name in ErrorMessage.
                retVal = nvItemRead.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retVal != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format(CultureInfo.CurrentCulture, "ftm test command return fail code {0}", retVal), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    retVal = (int)CfcNexTestErrorCodes.VerifyNVFTMModeNotClearedFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                }

                // ItemData.Count sets how much of the data is converted; only the first two
                // characters of the result are checked.
                var hexString = Conversion.AsciiBytesToHexString(nvItemRead.ItemData, nvItemRead.ItemData.Count);
                if (hexString.StartsWith("00", StringComparison.InvariantCulture))
                {
                    // Returning from inside try still runs finally, so the exit message is logged.
                    return (int)CfcNexTestErrorCodes.NVFTMModeNotCleared;
                }
            }
            catch (testcommandsharp.TestCommandException testCommandException)
            {
                // Command failures share the read-failure code, and the command's ErrorCode is
                // included in the log.
                parametricdata.ErrorMessage = testCommandException.Message;
                retVal = (int)CfcNexTestErrorCodes.VerifyNVFTMModeNotClearedFailed;
                var logMsg = string.Format(CultureInfo.CurrentCulture, "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testCommandException.ErrorCode, testCommandException.Message, testCommandException.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exp)
            {
                // Any other exception yields the unknown-error code, with its message in
                // ErrorMessage.
                Logger.LogMessage(LogGroup, methodName, string.Format(CultureInfo.CurrentCulture, "Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                var logMsg = string.Format(CultureInfo.CurrentCulture, "Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exp.Message;
                retVal = (int)CfcNexTestErrorCodes.VerifyNVFTMModeNotClearedUnknownError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, TraceComment.EXITING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            // Success when the read succeeded and the data does not begin with "00".
            return retVal;
        }

        #region PreCondition

        /// <summary>
        /// Precondition outcomes: passed, failed or skipped.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum : int
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestFailed = (int)CfcNexTestErrorCodes.TestFail,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedBecauseOfPreCondition,
        }
        #endregion
    }
}
