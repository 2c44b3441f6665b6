/*
 * Sends the host's adb public key to the device as the data of test command 0097 over the network
 * interface. The key file is adbkey.pub in the .android folder under the directory named by the
 * HOME environment variable. Its contents are prefixed with 02 and the file length in hex. A
 * missing HOME, a missing key file, a nonzero command status and exceptions each map to their own
 * error code.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ADBWKY", Name = "ADB_WRITE_KEY", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "writes adb key")]
    public class AdbWriteKey : BaseTest
    {
        private String loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        private String LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int RetCode = (int)CfcNexTestErrorCodes.IdleReturnCode;

            testcommandclass testcmd = new testcommandclass();

            try
            {
                // Only HOME is consulted; if it is unset or empty, the run ends with
                // EnvironmentVariableHomeMissing before any file access.
                string homeDirectory = Environment.GetEnvironmentVariable("HOME");

                if (string.IsNullOrEmpty(homeDirectory))
                {
                    Logger.LogMessage(LogGroup, MethodName, "Environment variable HOME is missing", TraceEventType.Error, AddTimeToLogMessage);
                    RetCode = (int)CfcNexTestErrorCodes.EnvironmentVariableHomeMissing;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                    return RetCode;
                }

                // Paths are joined with backslashes; for example, HOME C:\Users\op leads to
                // C:\Users\op\.android\adbkey.pub.
                String user_android = homeDirectory + @"\.android";

                // Only its Name, adbkey.pub, is used below, where the full path is built again
                // from user_android.
                FileInfo keyFile = new FileInfo(user_android + @"\adbkey.pub");

                // file with key exists?
                if (!File.Exists(user_android + @"\" + keyFile.Name))
                {
                    parametricdata.ErrorMessage = String.Format("adb key file {0} does not exist", user_android + @"\" + keyFile.Name);
                    Logger.LogMessage(LogGroup, MethodName, parametricdata.ErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    RetCode = (int)CfcNexTestErrorCodes.AdbKeyFileDoesNotExist;
                    return RetCode;
                }

                // Read here so that the length written into the command matches the file that was
                // just checked.
                FileInfo fileInfo = new FileInfo(user_android + @"\" + keyFile.Name);

                StringBuilder commandData = new StringBuilder();

                // Layout: 02, then the file size in bytes as at least four uppercase hex digits;
                // for example, a 700-byte file gives 0202BC, and sizes above 65535 produce more
                // than four digits.
                commandData.Append("02" + fileInfo.Length.ToString("X4", CultureInfo.InvariantCulture));
                // The whole file text follows, passed through Conversion.AsciiStringToHexString.
                commandData.Append(Conversion.AsciiStringToHexString(File.ReadAllText(fileInfo.FullName)));

                testcmd.Build("0097", commandData.ToString());
                RetCode = testcmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // The device's status code is logged and then replaced by AdbWriteKeyFailed.
                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("adb write test command return code {0}", RetCode), TraceEventType.Error, AddTimeToLogMessage);
                    RetCode = (int)CfcNexTestErrorCodes.AdbWriteKeyFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                    return RetCode;
                }
            }
            catch (TestCommandException TCex)
            {
                // A TestCommandException from Build or Execute maps to the same AdbWriteKeyFailed
                // code, with the exception message as error text.
                parametricdata.ErrorMessage = TCex.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbWriteKeyFailed;
                String FailDescription = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", TCex.ErrorCode, TCex.Message, TCex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, FailDescription, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception E)
            {
                // Any other exception, including file read errors, maps to
                // AdbWriteKeyUnexpectedException.
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exmessage = String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbWriteKeyUnexpectedException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return RetCode;
        }

        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }
    }
}
