/*
 * Asks the device over the network interface whether an adb key is stored, by sending test command
 * 0097 with data 04 and looking at the start of the hex reply. A reply starting 00 means the key
 * exists and 01 means it does not. The answer goes both into parametricdata.ResultReading and into
 * the public AdbKeyCheck property, which AdbDeleteKey and AdbVerifyKeyDoesNotExist read after
 * calling Execute on their own instance. Any other reply, a nonzero command status or an exception
 * yields an error code and leaves AdbKeyCheck at -1.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ADBKCH", Name = "ADB_KEY_CHECK", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "checks whether adb key present or absent")]
    public class AdbCheckKeyPresence : BaseTest
    {
        /// <summary>
        /// This runs in a field initializer, so the current method is the constructor and its
        /// declaring type yields this class's name for the log group.
        /// </summary>
        private String loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// Holds 4 or 5 from PreConditionEnum after a successful run and -1 otherwise, so callers
        /// must check Execute's return code before trusting it.
        /// </summary>
        public int AdbKeyCheck { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int RetCode = (int)CfcNexTestErrorCodes.IdleReturnCode;

            // Reset on every call so that a value from an earlier run never survives a failure in
            // this one.
            AdbKeyCheck = -1;

            testcommandclass testcmd = new testcommandclass();

            try
            {
                // Data 04 selects the presence query; the sibling tests send the same command code
                // with 03 for delete and 02 for write.
                testcmd.Build("0097", "04");
                RetCode = testcmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // A nonzero command status is not passed through; it becomes AdbKeyCheckFailed,
                // and the enum name is used as the error message.
                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("adb delete test command return code {0}", RetCode), TraceEventType.Error, AddTimeToLogMessage);
                    RetCode = (int)CfcNexTestErrorCodes.AdbKeyCheckFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                    return RetCode;
                }

                // process the returned data
                if (testcmd.TestCommandDataStringHex.StartsWith("00"))
                {
                    // Only the leading two hex characters are examined, so a reply such as 00AB
                    // still counts as key present.
                    Logger.LogMessage(LogGroup, MethodName, String.Format("adb key exists"), TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = String.Empty;
                    AdbKeyCheck = (int)PreConditionEnum.AdbKeyExists;
                    parametricdata.ResultReading = AdbKeyCheck;
                }
                else if (testcmd.TestCommandDataStringHex.StartsWith("01"))
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("adb key does not exist"), TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = String.Empty;
                    AdbKeyCheck = (int)PreConditionEnum.AdbKeyDoesNotExist;
                    parametricdata.ResultReading = AdbKeyCheck;
                }
                else
                {
                    // The reply is neither 00 nor 01, so the raw hex goes into the error message
                    // and the log where the unexpected value can be seen.
                    RetCode = (int)CfcNexTestErrorCodes.AdbKeyCheckUnexpectedData;
                    parametricdata.ErrorMessage = String.Format("adb key response {0} is not valid", testcmd.GetTestCommandDataStringHex());
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return RetCode;
                }
            }
            catch (TestCommandException TCex)
            {
                // A TestCommandException from Build or Execute maps to AdbKeyCheckFailed, the same
                // code as a nonzero status, with the exception message as error text.
                parametricdata.ErrorMessage = TCex.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbKeyCheckFailed;
                String FailDescription = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", TCex.ErrorCode, TCex.Message, TCex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, FailDescription, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception E)
            {
                // Any other exception maps to AdbKeyCheckUnexpectedException, and AdbKeyCheck
                // stays -1.
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exmessage = String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbKeyCheckUnexpectedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return RetCode;
        }

        /// <summary>
        /// 4 and 5 are the readings this test reports; TestPassed 0 and TestSkipped 3 have the same
        /// values as in the other tests' enums.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3, AdbKeyExists = 4, AdbKeyDoesNotExist = 5 }
    }
}
