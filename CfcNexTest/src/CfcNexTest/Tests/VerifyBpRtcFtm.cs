/*
 * Reads the clock through a raw FTM command and builds the expected date and hour from the host
 * clock. It passes only if that hex text appears somewhere in the reply. Execute logs entry and
 * exit in every case. A command failure, a mismatch or an exception becomes a status code plus an
 * error message in parametricdata.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Reads back the baseband real-time clock and checks its date and hour against the host UTC
    /// time, shifted the same way as in SetBpRtcFtm.
    /// </summary>
    [Test(
       Code = "VBPRTC",
       Name = "VERIFY_BP_RTC_FTM",
       Group = TESTGROUPS.RTC,
       CqaGroup = TESTCQAGROUP.PROGRAMMING_ISSUE,
       Description = "verifies the BP RTC clock time through a FTM command")]
    public class VerifyBpRtcFtm : BaseTest
    {
        /// <summary>
        /// Resolved by reflection to this class's name, VerifyBpRtcFtm, and used as the group for
        /// every log line.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Returns testPassed only when the command succeeds and the reply contains the expected
        /// text. Otherwise it returns the command's own status, the expected-response error code,
        /// testFailed or testUnknownError, and sets parametricdata.ErrorMessage.
        /// </summary>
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
            string strLogMessage = string.Empty;

            QualcommCommands.QualcommRawCommand QualcommRawCommand = new QualcommCommands.QualcommRawCommand();

            try
            {
                // The gap between these two epochs is 3657 days: ten years plus the leap days of
                // 1972 and 1976.
                DateTime CompareTime = new DateTime(1970, 1, 1, 0, 0, 0);
                DateTime QcomCompareTime = new DateTime(1980, 1, 6, 0, 0, 0);
                TimeSpan TimeComparedToCompareTime = QcomCompareTime.Subtract(CompareTime);

                // UTC is taken, so the result does not depend on the host's time zone.
                DateTime currentTime = DateTime.Now.ToUniversalTime();
                // The 3657-day offset is added to real UTC. All date fields below are read from
                // this shifted value.
                currentTime = currentTime.Add(TimeComparedToCompareTime);

                // Minutes and seconds are not compared. If the check runs across the turn of an
                // hour, it can fail even when the clock is correct.
                int tempHour = currentTime.Hour;
                int tempDay = currentTime.Day;
                int tempMonth = currentTime.Month;
                int tempYear = currentTime.Year;

                testStatus = (int)CfcNexTestErrorCodes.CFCNEX_ERROR_QCOM_SET_BP_TIME_FAILED;

                // This is the read form of the RTC command. It carries no date payload.
                string strTestCommand = "4B0B0B00000000000000000102";

                // The reply text ends up in QualcommRawCommand.ResponseData, which the match below
                // reads.
                testStatus = QualcommRawCommand.Execute(strTestCommand,
                                                        portNumber,
                                                        SetProductAttributes.FtmInterfaceType,
                                                        WriteTimeOutInMilliseconds,
                                                        ReadTimeOutInMilliseconds);

                // Any status other than testPassed ends the test here, and the command's own
                // status is returned unchanged.
                if (testStatus != testPassed)
                {
                    // Test commmand returned a failure status, return failure status
                    strLogMessage = String.Format("RTC FTM command failed, return status: {0}", testStatus);
                    Logger.LogMessage(LogGroup, thisMethodName,
                                          strLogMessage, TraceEventType.Error,
                                          AddTimeToLogMessage);
                    // The message is stored before returning, so a caller reading parametricdata
                    // sees why the test failed.
                    parametricdata.ErrorMessage = strLogMessage;
                    return testStatus;
                }

                // The encoding must match SetBpRtcFtm: month, day, year written low byte first,
                // then hour, all in hex.
                string strExpectedResponse = string.Format("{0}{1}{2}{3}",
                                                                (tempMonth.ToString("X2")),
                                                                (tempDay.ToString("X2")),
                                                                (tempYear.ToString("X4").Substring(2,2) + tempYear.ToString("X4").Substring(0, 2)),
                                                                (tempHour.ToString("X2")));                                    
                // The match may appear anywhere in the response, compared without regard to case.
                // A negative index means the expected value is not found.
                if (QualcommRawCommand.ResponseData.ToUpperInvariant().LastIndexOf(strExpectedResponse.ToUpperInvariant()) < 0)
                {
                    // Test commmand returned a failure, 
                    testStatus = (int)CfcNexTestErrorCodes.CFCNEX_ERROR_QCOM_SET_BP_TIME_FAILED_EXPECTED_RESPONSE;
                    // The expected hex is included in the message, so a mismatch can be compared
                    // against the reply by hand.
                    strLogMessage = String.Format("Response data does not match expected response: {0}", strExpectedResponse);
                    Logger.LogMessage(LogGroup, thisMethodName, strLogMessage,
                                          TraceEventType.Error,
                                          AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strLogMessage;
                    return testStatus;
                }

                Logger.LogMessage(LogGroup, thisMethodName, String.Format("response matches expected string"), TraceEventType.Information,
                                      AddTimeToLogMessage);
            }
            catch (testcommandsharp.TestCommandException tsExc)
            {
                // Command-layer exceptions are treated as an ordinary failure and return
                // testFailed, unlike the general handler below.
                parametricdata.ErrorMessage = tsExc.Message;
                testStatus = testFailed;
                string buf = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tsExc.ErrorCode, tsExc.Message, tsExc.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, buf, TraceEventType.Error,
                                      AddTimeToLogMessage);
            }
            catch (Exception exc)
            {
                // The short notice and the detailed message are logged as two separate entries.
                Logger.LogMessage(LogGroup, thisMethodName, String.Format("Exception raised"), TraceEventType.Error,
                                      AddTimeToLogMessage);
                string buf = String.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, thisMethodName, buf, TraceEventType.Error,
                                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = exc.Message;
                // Any other exception returns testUnknownError, kept apart from failures of the
                // command layer.
                testStatus = testUnknownError;
            }
            finally
            {
                // Runs on the early returns as well, so each "enter..." has a matching "exit...".
                Logger.LogMessage(LogGroup, thisMethodName, "exit...", TraceEventType.Information,
                                      AddTimeToLogMessage);
            }
            return testStatus;
        }


        /// <summary>
        /// The new modifier hides an inherited member of the same name. This class lists only
        /// statuses 0 (TestPassed) and 3 (TestSkipped).
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }
    }
}
