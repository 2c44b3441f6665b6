/*
 * Runs one fixed test command over the network interface and sorts the phone into one of two
 * software kinds by the leading hex characters of the reply. The result goes into
 * parametricdata.ResultReading as a PreConditionEnum value. The return value is a
 * CfcNexTestErrorCodes value that reports whether the exchange and the classification succeeded. A
 * command failure, a reply that matches neither prefix, and any exception each map to their own
 * error code.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using PnPDeviceManagement;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "CHKSWV", Name = "CHECK_FACTORY_SW_OR_NOT",
        Group = "SUSPEND",
        CqaGroup = "Programming Issue",
        Description = "To check whether phone has factory sw or not")]

    public class CheckPhoneHasFactorySW : BaseTest
    {
        /// <summary>
        /// These values are what gets written to parametricdata.ResultReading: 4 and 5 stand for
        /// the two reply prefixes recognised in Execute, while 0 and 3 are declared here but not
        /// assigned anywhere in this class.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : Int32
        {
            TestPassed = 0,
            TestSkipped = 3,
            PhoneHasFactorySW = 4,
            PhoneHasCFCSW = 5,

        }

        #region internal variables
        /// <summary>
        /// The initializer runs as part of this class's constructor, so the declaring type is this
        /// class and log entries are grouped under its name.
        /// </summary>
        private String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        #endregion



        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Exposed method
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override Int32 Execute(String testname, Int32 portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {

            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts as PASS and is replaced on each failure path, so reaching the end with no
            // error leaves PASS.
            Int32 returnErrorCode = (Int32)CfcNexTestErrorCodes.PASS;
            // A new command object is built on every run, so no reply data carries over from an
            // earlier execution.
            testcommandsharp.testcommandclass tcCommand = new testcommandsharp.testcommandclass();


            try
            {

                // The value is preset before the command is sent, so every failure path, including
                // an unrecognised reply, leaves ResultReading at PhoneHasFactorySW.
                parametricdata.ResultReading = (Int32)CheckPhoneHasFactorySW.PreConditionEnum.PhoneHasFactorySW;

                // The command code and payload are fixed and are only ever compared as hex text
                // below; the payload is not built from any parameter.
                tcCommand.Build("0102", "00726F2E6275696C642E7479706500");
                returnErrorCode = tcCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A non-PASS code from the command layer is logged and then replaced by
                // CheckPhoneFactorySWFailure, and the method returns before it looks at any reply
                // data.
                if (returnErrorCode != (Int32)CfcNexTestErrorCodes.PASS)
                {
                    Logger.LogMessage(LogGroup, methodName, String.Format("Check phone has Factory SW with test command return code {0}", returnErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.CheckPhoneFactorySWFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode);
                    return returnErrorCode;
                }
                else if (tcCommand.GetTestCommandDataStringHex().Substring(0,10).Equals("0003656E67"))
                {
                    // Chosen when the first 10 hex characters (5 bytes) of the reply match; a
                    // reply shorter than 10 characters makes Substring throw, which the general
                    // catch turns into UnknownException.
                    parametricdata.ResultReading = (Int32)CheckPhoneHasFactorySW.PreConditionEnum.PhoneHasFactorySW;
                }
                else if (tcCommand.GetTestCommandDataStringHex().Substring(0, 12).Equals("000475736572"))
                {
                    // Checked only when the first prefix does not match; it compares 12 hex
                    // characters (6 bytes), so a reply of 10 or 11 characters passes the first
                    // Substring but throws here.
                    parametricdata.ResultReading = (Int32)CheckPhoneHasFactorySW.PreConditionEnum.PhoneHasCFCSW;
                }
                else
                {
                    // Any other prefix is reported as CheckPhoneFactorySWErrorInBuild; the logged
                    // code at this point is still the PASS from the command layer.
                    Logger.LogMessage(LogGroup, methodName, String.Format("Check phone has Factory SW with test command return code {0}", returnErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                    returnErrorCode = (Int32)CfcNexTestErrorCodes.CheckPhoneFactorySWErrorInBuild;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnErrorCode);
                }


            }
            catch (TestCommandException testCommandOrValidationException)
            {
                parametricdata.ErrorMessage = testCommandOrValidationException.Message;
                // Errors raised by the test-command layer get a different code from the non-PASS
                // return handled above, and the exception text becomes the parametric error
                // message.
                returnErrorCode = (Int32)CfcNexTestErrorCodes.ReadUsingTestCommandNGTC6Failure;

                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testCommandOrValidationException.ErrorCode, testCommandOrValidationException.Message, testCommandOrValidationException.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }

            catch (Exception ex)
            {

                Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // All other exceptions, including the Substring range errors above, end here as
                // UnknownException.
                returnErrorCode = (Int32)CfcNexTestErrorCodes.UnknownException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnErrorCode;
        }


    }
}
