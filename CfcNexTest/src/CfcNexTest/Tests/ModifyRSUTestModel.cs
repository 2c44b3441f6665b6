/*
 * Reads a device NV item over the FTM interface and, when the first byte of that item does not
 * show as hex "01", writes the item back as the bytes converted from "01". The framework calls
 * Execute with a port number. Execute returns the code of whichever command ran last: the read, or
 * the write when one was needed. Command exceptions and other exceptions are logged and turned
 * into failure codes, with the exception message stored in parametricdata.
 */
namespace CfcNexTest.Tests
{
    using CfcNexTest.DataAccess;
    using Pritatro.DraleBex.Conversions;
    using QualcommCommands;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using testcommandsharp;

    [Test(Code = "VNVFTM", Name = "VERIFY_NV_FTM_MODE_CLEARED", Group = "MODEM", CqaGroup = "Factory Verification", Description = "verifies NV_FTM_MODE byte is cleared")]
    public class ModifyRSUTestModel : BaseTest
    {
        /// <summary>
        /// Declares the return values 0 (passed) and 3 (skipped) under the PreCondition attribute.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum { TestPassed = 0, TestSkipped = 3 }


        #region Class_Members
        /// <summary>
        /// Field initializers run as part of construction, so GetCurrentMethod's DeclaringType is
        /// this class and the log group is its class name.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            const string FunctionName = "Execute";
            Logger.LogMessage(LogGroup, FunctionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Initial value only; the read's code always replaces it, and the write's code
            // replaces that when a write runs.
            int rc = (int)CfcNexTestErrorCodes.TestPassed;

            NvItemRead nvitemread = new NvItemRead();

            try
            {
                nvitemread.NvItem = 8424;

                rc = nvitemread.Execute(portNumber, SetProductAttributes.FtmInterfaceType,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // Renders all ItemData.Count bytes as hex text and checks only the first two
                // characters. Data starting 0x01 gives "01…" and skips the write, while data
                // starting 0x00 gives "00…" and triggers it.
                if (!Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(nvitemread.ItemData, nvitemread.ItemData.Count).StartsWith("01"))
                {
                    NvItemWrite nvitemwritecommand = new NvItemWrite()
                    { 
                        NvItem = 8424,
                        ItemData = Conversion.HexStringToBytes("01")
                    };

                    // Overwrites the read's result, so the returned code reflects the write
                    // whenever one happens.
                    rc =  nvitemwritecommand.Execute(portNumber, SetProductAttributes.FtmInterfaceType,
                        WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                }

            }
            catch (TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                // Any command exception, from the read or the write, returns this literal code
                // with the exception message in parametricdata.
                rc = -7739823;
                string datarules_ErrorString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, FunctionName, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string datarules_ErrorString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Catches every other exception, including any thrown by the hex conversion or the
                // prefix check.
                rc = (int)CfcNexTestErrorCodes.ExceptionRaisedDuringTestExecution;
            }
            finally
            {
                // Runs on every path, so each "enter..." log line is paired with an "exit...".
                Logger.LogMessage(LogGroup, FunctionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return rc;
        }
    }
}
