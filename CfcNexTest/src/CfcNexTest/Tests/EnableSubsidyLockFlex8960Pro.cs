/*
 * Writes two fixed NV items to the device over the FTM interface, reusing one NvItemWrite command
 * object. Item 0x2071 gets a fixed hex-string payload and item 0x2072 gets the single byte 01. A
 * nonzero result from either write is logged with its raw code, then mapped to
 * FtmTestCommandReturnedFailCode, and that enum name is stored in the parametric data's
 * ErrorMessage. Exceptions become TestCommandException or UnexpectedExceptionRaised codes, and
 * entry and exit are logged around the whole run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using QualcommCommands;
using testcommandsharp;


namespace CfcNexTest.Tests
{
    #region MIRAREXS SPECIFIC , THIS AS TO CHECK IN CASE THE subsidy lock needs to be enabled/controlled at PLY stage
    #region ENABLE_NWSCP_FLEX
    [Test(Code = "ENWSCF", Name = "ENABLE_NWSCP_FLEX", Group = "SUBSIDY_LOCK", CqaGroup = "Security", Description = "enables nwscp flex setting")]

    public class EnableSubsidyLockFlex8960Pro : BaseTest
    {
        /// <summary>
        /// Field initializers run inside this class's constructor, so this resolves to the name of
        /// the class that declares it, and that name tags every log line from this test.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// TestPassed takes the implicit value 0 and TestSkipped is pinned to 3, so the two values
        /// are not adjacent; keep these numbers if members are added.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed,
            TestSkipped = 3
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            var returncode = (int)CfcNexTestErrorCodes.NVItemWriteError;
            var nvwritecommand = new NvItemWrite();

            const string itemdata = "03130014";

            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // The item number is parsed as hexadecimal, so "2071" becomes 0x2071 (8305
                // decimal), not 2071. InvariantCulture keeps the parse independent of the
                // machine's locale.
                nvwritecommand.NvItem = UInt16.Parse("2071", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                nvwritecommand.ItemData = Conversion.HexStringToBytes(itemdata);

                // The port, interface type and both timeouts come from inherited members and
                // product attributes; NoError is the only result treated as an accepted write.
                returncode = nvwritecommand.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (returncode != (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("ftm test command return fail code {0}", returncode), TraceEventType.Error, AddTimeToLogMessage);
                    // The raw device code appears only in the log line above; the caller gets the
                    // generic FtmTestCommandReturnedFailCode, and ErrorMessage gets its enum name.
                    returncode = (int)CfcNexTestErrorCodes.FtmTestCommandReturnedFailCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                }

                // The same command object is reused, so both NvItem and ItemData are reassigned
                // here so that the second write does not send the first item's payload.
                nvwritecommand.NvItem = UInt16.Parse("2072", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                nvwritecommand.ItemData = Conversion.HexStringToBytes("01");

                returncode = nvwritecommand.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (returncode != (int)CfcNexTestErrorCodes.NoError)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("ftm test command return fail code {0}", returncode), TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.FtmTestCommandReturnedFailCode;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                }

                // Returning inside try still runs the finally block, so the exit line is logged on
                // this path too.
                return returncode;
            }
            catch (TestCommandException exception)
            {
                // The specific TestCommandException handler must stay ahead of the general
                // Exception handler so that its ErrorCode reaches the log.
                parametricdata.ErrorMessage = exception.Message;
                returncode = (int)CfcNexTestErrorCodes.TestCommandException;
                string exceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", exception.ErrorCode, exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                returncode = (int)CfcNexTestErrorCodes.UnexpectedExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // This return is reached only after one of the catch blocks, since the try block
            // always returns on its own.
            return returncode;
        }
    }
    #endregion ENABLE_NWSCP_FLEX
    #endregion MIRAREXS SPECIFIC
}
