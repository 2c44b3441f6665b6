/*
 * Asks the device to verify its phasing checksum with one raw test command, then checks the first
 * byte of the reply. A failed command gives VerifyPhasingChecksumFailed. A reply whose hex text
 * does not start with "00" gives VerifyPhasingChecksumMismatch and stores that first byte in
 * parametricdata.ResultReading. Otherwise the result is 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using System.Collections;
using System.Globalization;

namespace CfcNexTest.Tests
{
    [Test(Code = "VPHCSM", Name = "VERIFY_PHASING_CHECKSUM_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "verifies the phasing checksum in device")]
    public class VerifyPhasingChecksumP2K : BaseTest
    {
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// An instance field, so GetCurrentMethod runs in the constructor, and DeclaringType.Name
        /// still gives this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Starts at 0 rather than ResultCodeNotSet because a reply starting with "00" leaves
            // it untouched as the pass result.
            int resultReading = 0;
            testcommandsharp.testcommandclass verifyPhasingChecksumTestCommand = new testcommandsharp.testcommandclass();

            try
            {
                verifyPhasingChecksumTestCommand.Build("0C2A", "00");
                resultReading = verifyPhasingChecksumTestCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (resultReading != 0)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("verify phasing checksum failed with test command return code {0}", resultReading),
                        TraceEventType.Error, AddTimeToLogMessage);
                    resultReading = (int)CfcNexTestErrorCodes.VerifyPhasingChecksumFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultReading);
                    // The early return still runs the finally block, so exit is logged.
                    return resultReading;
                }
                else
                {
                    // The reply is checked as hex text, so "00" means the first byte is zero.
                    if (!verifyPhasingChecksumTestCommand.GetTestCommandDataStringHex().StartsWith("00"))
                    {
                        string errorMessage = string.Format("verify phasing checksum response {0}", verifyPhasingChecksumTestCommand.GetTestCommandDataStringHex());
                        Logger.LogMessage(LogGroup, methodName, errorMessage,
                           TraceEventType.Error, AddTimeToLogMessage);
                        resultReading = (int)CfcNexTestErrorCodes.VerifyPhasingChecksumMismatch;
                        parametricdata.ErrorMessage = errorMessage;
                        // Example: a reply of "3A01" gives "3A" and a ResultReading of 58. A reply
                        // with fewer than two hex characters fails StartsWith, then makes
                        // Substring throw, and the general handler turns that into
                        // GeneralException.
                        parametricdata.ResultReading = int.Parse(verifyPhasingChecksumTestCommand.GetTestCommandDataStringHex().Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    }
                }
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                parametricdata.ErrorMessage = tEx.Message;
                // A TestCommandException gets the same code as a nonzero reply, with the exception
                // text as the message.
                resultReading = (int)CfcNexTestErrorCodes.VerifyPhasingChecksumFailed;
                string errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tEx.ErrorCode,
                    tEx.Message, tEx.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error,
                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // ResultReading is left as it was on this path, because the exception may happen
                // before the parse.
                resultReading = (int)CfcNexTestErrorCodes.GeneralException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultReading;
        }
    }
}
