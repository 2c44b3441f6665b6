/*
 * Passes only when the device reports no adb key. It runs AdbCheckKeyPresence with the caller's
 * parametricdata and passes back any failure code from that check unchanged. A reported key
 * presence becomes AdbKeyVerifyKeyDoesNotExistFailed.
 */
using CfcNexTest.DataAccess;
using System;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "ADBKEX", Name = "ADB_KEY_EXISTS", Group = "ENUMERATION", CqaGroup = "Power Up", Description = "verifies adb key exists")]
    public class AdbVerifyKeyDoesNotExist : BaseTest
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

            AdbCheckKeyPresence CheckAdbKeyTest = new AdbCheckKeyPresence();

            try
            {
                CheckAdbKeyTest.UpdateFrom(this);
                RetCode = CheckAdbKeyTest.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // The check has already set the error message, so its code is returned as it is.
                if (RetCode != (int)CfcNexTestErrorCodes.ReturnNoError)
                {
                    return RetCode;
                }

                // Only AdbKeyDoesNotExist (5) passes; the successful return is then the check's
                // ReturnNoError, and ResultReading stays 5.
                if (CheckAdbKeyTest.AdbKeyCheck != (int)AdbCheckKeyPresence.PreConditionEnum.AdbKeyDoesNotExist)
                {
                    RetCode = (int)CfcNexTestErrorCodes.AdbKeyVerifyKeyDoesNotExistFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), RetCode);
                    return RetCode;
                }
            }
            catch (Exception E)
            {
                // The check catches its own exceptions, so only failures elsewhere in the block,
                // such as in UpdateFrom, reach this handler.
                Logger.LogMessage(LogGroup, MethodName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                String exmessage = String.Format("Exception Message {0}, Stack Trace {1}", E.Message, E.StackTrace);
                Logger.LogMessage(LogGroup, MethodName, exmessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = E.Message;
                RetCode = (int)CfcNexTestErrorCodes.AdbKeyVerifyKeyDoesNotExistUnexpectedException;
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
