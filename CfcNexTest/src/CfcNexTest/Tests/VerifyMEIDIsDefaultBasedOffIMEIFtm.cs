/*
 * Fails the test unless the IMEI item read over FTM holds a default value, and reports a failure
 * under the MEID error code. It runs the same base read as the IMEI default check, returns any
 * read that does not pass unchanged, and differs from it only in returning MeidIsNotDefault.
 * Unlike the MEID reader, it does not turn the base's placeholder into zeros, so the raw value
 * read goes to IsDefaultImei.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "VMDIME",
          Name = "VERIFY_MEID_DEFAULT_BASED_OFF_IMEI_FTM",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "Cfc Verification",
          Description = "Verify MEID based off IMEI using FTM command")]
    public class VerifyMEIDIsDefaultBasedOffIMEIFtm : ReadIMEIFtmBase
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodBase.GetCurrentMethod().Name;
            LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retValue = (int)CfcNexTestErrorCodes.FuncFail;

            var formattedErrorString = string.Empty;
            try
            {
                // Set first because the base parses it into the NV item number; a missing or
                // non-hex value ends as GenericException from the base.
                IMEINvLocationInHex = SetProductAttributes.IMEINvLocationInHex;
                IMEI = string.Empty;
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Read failures keep the base's code, ReadFail or GenericException, instead of
                // being reported as a non-default MEID.
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retValue;
                }
                if (CfcTestUtilities.IsDefaultImei(IMEI))
                {
                    retValue = (int)CfcNexTestErrorCodes.Pass;
                }
                else
                {
                    // The message text matches the IMEI check, but the return code below marks it
                    // as an MEID failure.
                    formattedErrorString = string.Format("phone value {0} is not default value(00000001123456,00000000000000)", IMEI);
                    Logger.LogMessage(LogGroup, MethodName, formattedErrorString, TraceEventType.Error, AddTimeToLogMessage);
                    retValue = (int)CfcNexTestErrorCodes.MeidIsNotDefault;
                    parametricdata.ErrorMessage = formattedErrorString;
                }
            }
            catch (Exception exception)
            {
                formattedErrorString = string.Format("Exception Message {0}, Stack Trace {1}",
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
