/*
 * Reads the IMEI through the inherited FTM read and reports whether it is a default value, without
 * failing the test either way. The NV location comes from the product attributes and is set before
 * the base read runs. A read that does not pass is returned unchanged. After a passing read, the
 * inherited IMEI is checked and ResultReading gets ImeiIsDefault or ImeiIsNotDefault while the
 * return code stays Pass.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;
using QualcommCommands;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "CIDFTM",
          Name = "CHECK_IMEI_DEFAULT_FTM",
          Group = "UNITIDENTIFIERS",
          CqaGroup = "Cfc Verification",
          Description = "Verify IMEI using FTM command")]
    public class CheckIMEIIsDefaultFtm : ReadIMEIFtmBase
    {
        /// <summary>
        /// These values are what ResultReading carries: 4 and 5 tell a default IMEI from a
        /// non-default one after a passing read.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            ImeiIsDefault = 4,
            ImeiIsNotDefault = 5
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
                // The base parses this hex text into the NV item number, so it must be set before
                // base.Execute. A null or non-hex value makes that parse throw inside the base,
                // which then returns GenericException.
                IMEINvLocationInHex = SetProductAttributes.IMEINvLocationInHex;
                IMEI = string.Empty;
                retValue = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (retValue != (int)CfcNexTestErrorCodes.Pass)
                {
                    return retValue;
                }

                // retValue is still Pass at this point, so both branches return Pass and only
                // ResultReading differs.
                if (CfcTestUtilities.IsDefaultImei(IMEI))
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.ImeiIsDefault;

                }
                else 
                {
                    parametricdata.ResultReading = (double)PreConditionEnum.ImeiIsNotDefault;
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
