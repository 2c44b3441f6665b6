/*
 * Runs the inherited P2K read with IMEISeemLocationInHex set to the secondary location from the
 * product attributes, and returns the base result as is. The handlers here only map exceptions
 * that escape the base: TestCommandException becomes ReadFail and anything else becomes
 * GenericException, with the message copied into parametricdata. Entry and exit are logged on
 * every path.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "RSIIDP",
          Name = "READ_SECONDARY_IMEI_P2K",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "MEID/IMEI",
          Description = "Read Secondary IMEI using P2K command")]
    public class ReadSecondaryIMEIP2K : ReadIMEIP2KBase
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// In a static field initializer GetCurrentMethod returns the type initializer, so
        /// DeclaringType yields this class's name, computed once per type.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Private and static, so Execute here always logs under this class's name, even when a
        /// subclass calls it through base.Execute.
        /// </summary>
        private static string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = (int)CfcNexTestErrorCodes.FuncFail;
            Rdelem testCommand = new Rdelem();
            try
            {
                // Assigned before delegating, so the secondary location is in place when
                // base.Execute runs.
                IMEISeemLocationInHex = SetProductAttributes.SecondaryIMEISeemLocationInHex;
                // Returning from inside try still runs the finally, so the exit line is logged on
                // success as well.
                return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (testcommandsharp.TestCommandException exception)
            {
                parametricdata.ErrorMessage = exception.Message;
                retValue = (int)CfcNexTestErrorCodes.ReadFail;
                var formattedErrorString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                         exception.ErrorCode, exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                var formattedErrorString = string.Format("Exception Message {0}, Stack Trace {1}",
                                                         exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;

                retValue = (int)CfcNexTestErrorCodes.GenericException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return retValue;
        }
    }
}
