/*
 * Reads one element through the Rdelem command on the port's network interface and requires the
 * returned hex data to start with "00". Execute builds the request from a fixed hex string, sends
 * it, and then checks the data text. A non-"00" start returns its own code right away. Otherwise
 * the result of the command status check is returned.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "VFMCP2", Name = "VERIFY_NV_FTM_MODE_CLEARED_P2K",
        Group = "MODEM", CqaGroup = "Factory Verification",
        Description = "verifies NV_FTM_MODE byte is cleared in P2K")]
    public class VerifyNVFTMModeClearedP2K : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,

            TestSkipped = 3
        }

        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Inside a field initializer the current method is the constructor, so DeclaringType.Name
        /// is this class's name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
            ref ParametricDataStruct parametricdata)
        {
            string LogMethod = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, LogMethod, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int returnValue = 0;

            // A single Rdelem object both sends the request built below and holds the response
            // data that is read afterwards.
            Rdelem rdelem = new Rdelem();

            try
            {
                rdelem.Build("01C5000100000001");
                // This command goes over the NETWORK interface type, unlike the FTM-based tests,
                // which use SetProductAttributes.FtmInterfaceType.
                returnValue = rdelem.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // A non-passing status sets the command-failed code and message but does not
                // return. The data check below still runs, and a data mismatch then returns its
                // own code instead.
                if (returnValue != (int)CfcNexTestErrorCodes.Passed)
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("test command return fail code {0}", returnValue), TraceEventType.Error, AddTimeToLogMessage);

                    returnValue = (int)CfcNexTestErrorCodes.VerifyNVFTMModeBit0IsZeroTestCommandFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnValue);
                }

                // Takes the response data as hex text using argument 2, and only its first two
                // characters are checked.
                string dataRead = rdelem.GetTestCommandDataStringHex(2);

                // For example, "00..." passes this check, while "01..." logs the data and returns
                // the incorrect-data code.
                if (!dataRead.StartsWith("00"))
                {
                    Logger.LogMessage(LogGroup, LogMethod, string.Format("nvftmmode nv location 01C5 returned data {0}", dataRead), TraceEventType.Error, AddTimeToLogMessage);
                    return (int)CfcNexTestErrorCodes.VerifyNVFTMModeBit0IsZeroIncorrectDataReturned;
                }
            }
            catch (TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;

                returnValue = (int)CfcNexTestErrorCodes.VerifyNVFTMModeBit0IsZeroTestCommandFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, LogMethod, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);

                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);

                Logger.LogMessage(LogGroup, LogMethod, message, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;

                returnValue = (int)CfcNexTestErrorCodes.GenericCfcNexTestExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, LogMethod, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // With a passing command and "00" data, this returns the Passed status from Execute.
            // After a failed command, it returns the command-failed code set above.
            return returnValue;
        }
    }
}
