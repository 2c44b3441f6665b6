/*
 * Checks that a device's CID is not one forbidden value. Execute first runs the inherited
 * FastBootQueryCID query, which leaves the reply in getvarresponse. It then compares that reply
 * with UnexpectedCIDValue, ignoring case. ResultReading is 0 when the values differ and 1 on a
 * match, a failed query or an exception, and each case returns its own code.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;

namespace CfcNexTest.Tests
{
    [Test(Code = "FBVNCI", Name = "FASTBOOT_VERIFY_NOT_CID", Group = "FASTBOOT", CqaGroup = "reflash", Description = "verifies not the value of the CID")]
    public class FastBootVerifyNotCID : FastBootQueryCID
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PhoneConstants.TEST_RAW_RESULT_PASSED,
            TestCanceled = PhoneConstants.TEST_RAW_RESULT_CANCELED,
            TestSkipped = PhoneConstants.TEST_RAW_RESULT_SKIPPED
        }

        /// <summary>
        /// Both sides are upper-cased before the comparison, so "0x00AB" and "0x00ab" count as the
        /// same value.
        /// </summary>
        [TestParameter(DefaultValue = "0x0000", Description = "Unexpected CID value")]
        public string UnexpectedCIDValue { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            _MyPortNumber = portNumber;
            _myDevice = new Fastboot.IsMyDevice(IsMyFastbootDevice);

            string methodName = MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retval = BaseTest.NO_ERROR;
            try
            {
                // The base query must succeed before getvarresponse holds anything to compare. Any
                // non-zero result is passed back unchanged, with ResultReading set to 1.
                retval = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (retval != 0)
                {
                    parametricdata.ResultReading = 1;
                    return retval;
                }

                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CID value returned is: {0}", getvarresponse.ToString()), TraceEventType.Information, AddTimeToLogMessage);

                // With the default "0x0000", a reply of "0x0000" matches and fails with
                // FastBootFailGetRadioCIDInvalid, while a reply of "0x1234" differs and passes
                // with NO_ERROR.
                if (!getvarresponse.ToString().ToUpper().Equals(UnexpectedCIDValue.ToUpper()))
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CID value returned {0} is different from the unexpected {1}",
                        getvarresponse.ToString().ToUpper(), UnexpectedCIDValue.ToUpper()),
                        TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ResultReading = 0;
                    retval = BaseTest.NO_ERROR;
                }
                else
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("CID value returned {0} is the same as the unexpected {1}",
                        getvarresponse.ToString().ToUpper(), UnexpectedCIDValue.ToUpper()),
                        TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ResultReading = 1;
                    retval = (int)CfcNexTestErrorCodes.FastBootFailGetRadioCIDInvalid;
                }
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Exceptions thrown by the base query or by the comparison, such as a null
                // UnexpectedCIDValue, end here with ResultReading 1.
                retval = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
                parametricdata.ResultReading = 1;
            }
            finally
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retval;
        }
    }

}
