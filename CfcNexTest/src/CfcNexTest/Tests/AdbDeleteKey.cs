/*
 * Removes the adb key from the device, but only after AdbCheckKeyPresence reports that one is
 * there. The check runs first on its own instance with the caller's parametricdata, and any
 * failure code it returns is passed straight back. A reported absence turns the run into a skip
 * with ResultReading 3. Otherwise command 0097 with data 03 is sent over the network interface,
 * and a nonzero status or a TestCommandException becomes AdbKeyDeleteFailed.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ADBDEL", Name = "ADB_DELETE_KEY", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "deletes adb key")]
    public class AdbDeleteKey : BaseTest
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

            // Used only for the delete command; the testcommandsharp argument is only forwarded to
            // the presence check.
            testcommandclass testcmd = new testcommandclass();
            AdbCheckKeyPresence AdbKeyCheckTest = new AdbCheckKeyPresence();

            try
            {
                // As in every composite test here, the nested test is prepared with
                // UpdateFrom(this) before its Execute is called.
                AdbKeyCheckTest.UpdateFrom(this);
                RetCode = AdbKeyCheckTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // The check has already filled parametricdata.ErrorMessage on each of its failure
                // paths, so nothing is added here.
                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    return RetCode;
                }

                if (AdbKeyCheckTest.AdbKeyCheck == (int)AdbCheckKeyPresence.PreConditionEnum.AdbKeyDoesNotExist)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("Adb key does not exist, skipping delete"), TraceEventType.Information, AddTimeToLogMessage);
                    // 3 is TestSkipped, the same value as in this class's PreConditionEnum;
                    // RetCode still holds the check's ReturnNoError, so a skip is returned as
                    // success.
                    parametricdata.ResultReading = (int)AdbWriteKey.PreConditionEnum.TestSkipped;
                    return RetCode;
                }

                // Sent only when the check reported AdbKeyExists (4).
                testcmd.Build("0097", "03");
                RetCode = testcmd.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // On success, ResultReading still holds AdbKeyExists (4) from the check, because
                // nothing here overwrites it.
                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    Logger.LogMessage(LogGroup, MethodName, String.Format("adb delete test command return code {0}", RetCode), TraceEventType.Error, AddTimeToLogMessage);
                    RetCode = (int)CfcNexTestErrorCodes.AdbKeyDeleteFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                    return RetCode;
                }
            }
            catch (TestCommandException TCex)
            {
                parametricdata.ErrorMessage = TCex.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbKeyDeleteFailed;
                String FailDescription = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", TCex.ErrorCode, TCex.Message, TCex.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, FailDescription, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception E)
            {
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exmessage = String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                // Exceptions from the check are caught inside its own Execute, so only failures
                // elsewhere in this block arrive here.
                RetCode = (int)CfcNexTestErrorCodes.AdbKeyDeleteUnexpectedException;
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
