/*
 * Runs a series of modem test steps over the FTM interface, each a BaseTest subclass whose Test
 * attribute carries its code, name and group. Every Execute builds a QualcommCommands object, sets
 * its fields, runs it against the port with SetProductAttributes.FtmInterfaceType, and turns a
 * nonzero result or a caught exception into an error code, with ParametricDataStruct.ErrorMessage
 * filled in by reference. The steps share no fields, so the caller decides their order.
 * SetNVFTMMode, SetNVLPMMode and ClearNVFTMMode all write item 453, and VerifyNVFTMModeCleared
 * reads that item back, so its outcome depends on which of those writes ran last. CheckFTMModeFtm
 * alone retries and polls against a time budget.
 */
using CfcNexTest.DataAccess;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// This test checks FTM mode in Power Up mode.
    /// </summary>
    [Test(Code = "CFTFTM",
        Name = "CHECK_FTM_MODE_FTM",
        Group = "MODEM",
        CqaGroup = "Power Up",
        Description = "checks the modem is ftm mode")]
    public class CheckFTMModeFtm : BaseTest
    {
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType.Name yields this class's own name, "CheckFTMModeFtm",
        /// which tags every log line from this test.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// This single budget bounds the polling loop in CheckModeFTM and is also passed as both
        /// the write and read timeout of each poll; the default of 60000 ms is one minute.
        /// </summary>
        [TestParameter(DefaultValue = "60000", Description = "check modem timeout in ms")]
        public int TimeoutInMilliSeconds { get; set; }

        /// <summary>
        /// delegate method that checks FTM mode in Power Up mode.
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public int CheckModeFTM(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Resolves to "CheckModeFTM" and names the function in its log lines, so they can be
            // told apart from those of Execute, which shares the log group.
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            int ret = 0;

            // A separate test object sends the first raw command; UpdateFrom is given this test
            // before the command strings are set and Execute is called.
            SendRawFTMCommand sendrawcommand = new SendRawFTMCommand();
            sendrawcommand.UpdateFrom(this);

            // One raw-command object serves every poll in the loop below, so ResponseData always
            // holds the reply to the latest poll.
            QualcommCommands.QualcommRawCommand qualcommrawcommand = new QualcommCommands.QualcommRawCommand();

            try
            {
                // The command and the response string it is compared against are fixed hex text,
                // passed unchanged to SendRawFTMCommand.
                sendrawcommand.RawFTMCommand = "290700";
                sendrawcommand.RawFTMResponse = "290700E1147E";
                ret = sendrawcommand.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // Any nonzero code from the raw command is replaced by CheckFTMModeFailed, and the
                // enum name goes into ErrorMessage, so the caller sees one error code for this
                // step whatever the lower-level cause.
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.CheckFTMModeFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                    return ret;
                }
                // Polls until the reply shows the wanted value or the stopwatch passes
                // TimeoutInMilliSeconds. There is no delay between polls, and because the check
                // comes after the body, at least one poll is sent even with a zero timeout.
                Stopwatch watch = Stopwatch.StartNew();
                do
                {
                    // A failed send ends the whole check at once with CheckFTMModeFailed rather
                    // than polling again; only a sent poll whose reply lacks the wanted value
                    // loops.
                    ret = qualcommrawcommand.Execute("4B0F0000", portNumber, SetProductAttributes.FtmInterfaceType, TimeoutInMilliSeconds, TimeoutInMilliSeconds);
                    if (ret != 0)
                    {
                        Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                        ret = (int)CfcNexTestErrorCodes.CheckFTMModeFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                        return ret;
                    }
                    // Reads characters 16 and 17 of the reply string. A reply shorter than 18
                    // characters makes Substring throw ArgumentOutOfRangeException, which lands in
                    // the general catch below as UnhandledExceptionError.
                    if (qualcommrawcommand.ResponseData.Substring(16, 2).Equals("01"))
                    {
                        return 0;
                    }

                } while (watch.ElapsedMilliseconds <= TimeoutInMilliSeconds);

                // Reached only when the time budget ran out with every reply showing some value
                // other than "01"; for example, with the default 60000 ms this happens once more
                // than 60 s have passed since the stopwatch started.
                ret = (int)CfcNexTestErrorCodes.CheckFTMModeFailed;
                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
            }
            catch (TestCommandException ex)
            {
                // The exception's own message, not the enum name, is stored, so the caller sees
                // the command layer's text while the code is still CheckFTMModeFailed.
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.CheckFTMModeFailed;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including the Substring range error above, gives
                // UnhandledExceptionError, which Execute treats as a failure to retry like any
                // other nonzero code.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Runs on every path, including the early returns inside the try, so each call to
                // CheckModeFTM logs exactly one "exit..." line and each retry from Execute adds
                // another.
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Holds CheckFTMModeFailed after a timeout or a command exception, or
            // UnhandledExceptionError after any other exception.
            return ret;
        }

        /// <summary>
        /// method that checks FTM mode in Power Up mode.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Here the name resolves to "Execute"; the "enter..." line is logged only once,
            // however many times CheckModeFTM is retried.
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            try
            {
                // The post-decrement compares before lowering the counter, so CheckModeFTM runs up
                // to six times: after calls one to five the checks see 5, 4, 3, 2, 1 and loop
                // again, and after the sixth the check sees 0 and stops. A zero return ends the
                // loop at once.
                int tries = 5;
                do
                {
                    // parametricdata is passed by reference on every try, so after repeated
                    // failures ErrorMessage holds whatever the last attempt wrote.
                    ret = CheckModeFTM(testname, portNumber, testcommandsharp, ref parametricdata);
                }
                while (tries-- > 0 && ret != 0);

                // Only a pass is followed by a five-second pause (5000 ms) before returning; a
                // failure returns at once.
                if (ret == 0)
                {
                    System.Threading.Thread.Sleep(5000);
                }

                // The result is that of the final attempt, either 0 or the code from the last
                // CheckModeFTM call.
                return ret;
            }
            catch (TestCommandException ex)
            {
                // CheckModeFTM handles its own exceptions, so these handlers cover only exceptions
                // raised outside its try blocks, such as during the pause.
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.CheckFTMModeFailed;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }

        /// <summary>
        /// TestPassed is 0, the same value Execute returns on success; TestSkipped carries the code
        /// 3.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    /// <summary>
    /// This test sets the modem to factory test mode.
    /// </summary>
    [Test(Code = "CTOFAT",
        Name = "CHANGE_TO_FACTORY_TEST",
        Group = "MODEM",
        CqaGroup = "Power Up",
        Description = "sets the qualcomm mode to factory test")]
    public class ChangeToFactoryTestFtm : BaseTest
    {
        /// <summary>
        /// As in the other classes, this yields the class name "ChangeToFactoryTestFtm" because the
        /// initializer runs in the constructor.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that sets the modem to factory test mode.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            // Created outside the try so it exists before any handler runs; it is used for one
            // mode-change request only.
            QualcommCommands.ChangeMode changemode = new QualcommCommands.ChangeMode();

            try
            {
                // The target mode must be set before Execute, since the command object carries it
                // into the request.
                changemode.Mode = QualcommCommands.ChangeMode.OperatingMode.FactoryTestMode;

                // Unlike CheckFTMModeFtm, this step uses the inherited write and read timeouts and
                // has no retry or polling of its own.
                ret = changemode.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A nonzero command code is replaced by ChangeToFactoryTestFailed, and its enum
                // name becomes the error message.
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.ChangeToFactoryTestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }
                // Returns 0 on success or the mapped failure code; the finally block still logs
                // "exit..." before the value leaves.
                return ret;
            }
            catch (TestCommandException ex)
            {
                // A command-layer exception gives the same code as a returned failure, but keeps
                // the exception's message text.
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.ChangeToFactoryTestFailed;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception gives the shared UnhandledExceptionError code rather than
                // this step's own code.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after one of the catch blocks has set ret.
            return ret;
        }

        /// <summary>
        /// Same pair of codes as the other steps in this file: 0 for TestPassed, 3 for TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "SRPERR",
    Name = "SET_RC_PROCESSOR_ERRORS",
    Group = "MODEM",
    CqaGroup = "Factory Verification",
    Description = "sets the rc processor errors")]
    public class SetRcProcessorErrorsFtm : BaseTest
    {
        /// <summary>
        /// Gives "SetRcProcessorErrorsFtm" as the log group for this class.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that clears the rc processor errors NV item.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            // One NV write request; its item number and data are set inside the try before it is
            // sent.
            QualcommCommands.NvItemWrite itemwrite = new QualcommCommands.NvItemWrite();

            try
            {
                // The item number and the data bytes written to it are fixed; nothing from the
                // test parameters changes them.
                itemwrite.NvItem = 6861;
                // The data is built from a 32-digit hex string of zeros, so the value written is
                // all zero bytes.
                itemwrite.ItemData = Conversion.HexStringToBytes("00000000000000000000000000000000");

                // Sent over the FTM interface with the inherited timeouts; the code returned is
                // the only success signal read here.
                ret = itemwrite.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // A nonzero write result maps to SetRcProcessorErrorsFailed with its enum name as
                // the message.
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.SetRcProcessorErrorsFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }
                return ret;
            }
            catch (TestCommandException ex)
            {
                // Command-layer exceptions give the same step code as a failed write, with the
                // exception text kept.
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.SetRcProcessorErrorsFailed;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions give UnhandledExceptionError.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }

        /// <summary>
        /// Codes 0 (TestPassed) and 3 (TestSkipped), as in every class here.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "WCHOFF",
    Name = "SET_WCDMA_HDET_OFF",
    Group = "MODEM",
    CqaGroup = "Factory Verification",
    Description = "sets the wcdma hdet off")]
    public class SetWcdmaHdetOffFtm : BaseTest
    {
        /// <summary>
        /// Gives "SetWcdmaHdetOffFtm" as the log group.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that sets the wcdma hdet NV item off.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            QualcommCommands.NvItemWrite itemwrite = new QualcommCommands.NvItemWrite();

            try
            {
                // Writes one zero byte, from the hex string "00", to item 543; the value is fixed,
                // with no parameter to change it.
                itemwrite.NvItem = 543;
                itemwrite.ItemData = Conversion.HexStringToBytes("00");

                // Same request pattern as SetRcProcessorErrorsFtm, with a different item number
                // and a one-byte payload.
                ret = itemwrite.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    // A nonzero result maps to SetWcdmaHdetOffFailed.
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.SetWcdmaHdetOffFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }
                return ret;
            }
            catch (TestCommandException ex)
            {
                // Keeps the exception's message while reporting this step's own failure code.
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.SetWcdmaHdetOffFailed;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Anything other than a TestCommandException becomes UnhandledExceptionError.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }

        /// <summary>
        /// Codes 0 (TestPassed) and 3 (TestSkipped).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "EFSSYC",
    Name = "QCOM_EFS_SYNC",
    Group = "MODEM",
    CqaGroup = "Factory Verification",
    Description = "sync EFS with NV memory")]
    public class QComEfsSyncFtm : BaseTest
    {
        /// <summary>
        /// Gives "QComEfsSyncFtm" as the log group.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that syncs EFS with NV memory.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            // Two commands work as a pair: the first starts the sync and yields a token, and the
            // second polls status for that token.
            QualcommCommands.EfsSyncNoWait efssync = new QualcommCommands.EfsSyncNoWait();
            QualcommCommands.EfsSyncGetStatus efssyncstatus = new QualcommCommands.EfsSyncGetStatus();

            try
            {
                //send an EfsSyncNoWait command
                efssync.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                // The token must be copied after the first Execute has run, since it is read from
                // the completed sync request.
                efssyncstatus.SyncToken = efssync.SyncToken;
                // Polls status for the token over the same interface and timeouts; 15000 is the
                // last argument passed to the polling call.
                efssyncstatus.PollForSyncStatus(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds, 15000);


                // Neither call's return value is read, so this step returns 0 unless one of them
                // throws.
                return ret;
            }
            catch (TestCommandException ex)
            {
                // A command-layer exception from either the start or the poll maps to
                // QComEfsSyncFailed.
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.QComEfsSyncFailed;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions map to UnhandledExceptionError.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }

        /// <summary>
        /// Codes 0 (TestPassed) and 3 (TestSkipped).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "SNVFTM",
   Name = "SET_NV_FTM_MODE",
   Group = "MODEM",
   CqaGroup = "Factory Verification",
   Description = "sets NV_FTM_MODE")]
    public class SetNVFTMMode : BaseTest
    {
        /// <summary>
        /// Gives "SetNVFTMMode" as the log group.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that sets the NV_FTM_MODE item.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            QualcommCommands.NvItemWrite itemwrite = new QualcommCommands.NvItemWrite();

            try
            {
                // Item 453 is the same item that SetNVLPMMode and ClearNVFTMMode write and that
                // VerifyNVFTMModeCleared reads; this class writes the one byte from "01".
                itemwrite.NvItem = 453;
                itemwrite.ItemData = Conversion.HexStringToBytes("01");

                // One write with the inherited timeouts; no read-back follows in this step.
                ret = itemwrite.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    // This class uses a literal failure code instead of a named
                    // CfcNexTestErrorCodes member, and the same literal appears in its
                    // TestCommandException handler.
                    ret = -7739823;
                    // The message is whatever Enum.GetName returns for that literal.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }
                return ret;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // A command-layer exception gets the same literal code as a failed write.
                ret = -7739823;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions still map to the named UnhandledExceptionError.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }

        /// <summary>
        /// Codes 0 (TestPassed) and 3 (TestSkipped).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "SNVLPM",
   Name = "SET_NV_LPM_MODE",
   Group = "MODEM",
   CqaGroup = "Factory Verification",
   Description = "sets NV_LPM_MODE")]
    public class SetNVLPMMode : BaseTest
    {
        /// <summary>
        /// Gives "SetNVLPMMode" as the log group.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that sets the NV mode item to LPM.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            QualcommCommands.NvItemWrite itemwrite = new QualcommCommands.NvItemWrite();

            try
            {
                // Same item 453 as SetNVFTMMode, written here with the byte from "06"; whichever
                // of the writes to this item runs last sets the value VerifyNVFTMModeCleared will
                // see.
                itemwrite.NvItem = 453;
                itemwrite.ItemData = Conversion.HexStringToBytes("06");

                // A single write; on a zero result the step passes with no further check.
                ret = itemwrite.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    // Same literal failure code as SetNVFTMMode, so a failure here is reported
                    // with the same code as a failure there.
                    ret = -7739823;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }
                return ret;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Exception failures share that literal code.
                ret = -7739823;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions map to UnhandledExceptionError.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }

        /// <summary>
        /// Codes 0 (TestPassed) and 3 (TestSkipped).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "CNVFTM",
   Name = "CLEAR_NV_FTM_MODE",
   Group = "MODEM",
   CqaGroup = "Factory Verification",
   Description = "clears NV_FTM_MODE")]
    public class ClearNVFTMMode : BaseTest
    {
        /// <summary>
        /// Gives "ClearNVFTMMode" as the log group.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that clears the NV_FTM_MODE item.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            QualcommCommands.NvItemWrite itemwrite = new QualcommCommands.NvItemWrite();

            try
            {
                // Writes the byte from "00" to item 453, the value VerifyNVFTMModeCleared looks
                // for in the first two hex digits it reads back.
                itemwrite.NvItem = 453;
                itemwrite.ItemData = Conversion.HexStringToBytes("00");

                // Passing depends only on the write's return code; the stored value is checked
                // only when VerifyNVFTMModeCleared runs.
                ret = itemwrite.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    // Same literal failure code as the other item-453 writers.
                    ret = -7739823;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }
                return ret;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Exception failures share that literal code.
                ret = -7739823;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Other exceptions map to UnhandledExceptionError.
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return ret;
        }

        /// <summary>
        /// Codes 0 (TestPassed) and 3 (TestSkipped).
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }

    [Test(Code = "VNVFTM",
   Name = "VERIFY_NV_FTM_MODE_CLEARED",
   Group = "MODEM",
   CqaGroup = "Factory Verification",
   Description = "verifies NV_FTM_MODE byte is cleared")]
    public class VerifyNVFTMModeCleared : BaseTest
    {
        /// <summary>
        /// Gives "VerifyNVFTMModeCleared" as the log group.
        /// </summary>
        string loggroup = System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// method that verifies the NV_FTM_MODE item is cleared.
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentfunction = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, currentfunction, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int ret = 0;

            // A read request; after Execute its ItemData holds the bytes returned for the item.
            QualcommCommands.NvItemRead itemread = new QualcommCommands.NvItemRead();

            try
            {
                // Reads item 453, the item written by SetNVFTMMode, SetNVLPMMode and
                // ClearNVFTMMode.
                itemread.NvItem = 453;

                // A nonzero read code sets the literal failure code and message, then the code
                // below still runs.
                ret = itemread.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (ret != 0)
                {
                    Logger.LogMessage(LogGroup, currentfunction, string.Format("ftm test command return fail code {0}", ret), TraceEventType.Error, AddTimeToLogMessage);
                    ret = -7739823;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), ret);
                }

                // Converts all ItemData.Count bytes to hex text; if ItemData is null, reading
                // Count throws and the general catch returns UnhandledExceptionError.
                string data = Conversion.AsciiBytesToHexString(itemread.ItemData, itemread.ItemData.Count);

                // Only the first two hex digits are compared. For example, data "0001" passes
                // because it starts with "00", while "01" or "06" from the other writers fails.
                if (!data.StartsWith("00"))
                {
                    // A non-zero first byte returns this second literal code directly, without
                    // setting ErrorMessage.
                    return -7739702;
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                ret = -7739823;
                string testExceptionMessage = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, testExceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, currentfunction, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exceptionMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, currentfunction, exceptionMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                ret = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, currentfunction, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Holds 0 when the read succeeded and the data began with "00", and otherwise the code
            // set by the read failure or by a catch block.
            return ret;
        }

        /// <summary>
        /// Codes 0 (TestPassed) and 3 (TestSkipped), matching the other steps.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }
    }
}
