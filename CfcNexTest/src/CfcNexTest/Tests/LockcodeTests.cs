/*
 * Drives a phone through a series of raw hex command exchanges, one exchange per test class, each
 * derived from BaseTest and run through Execute. OpenLockcodeFile stores a descriptor in
 * CurrentPhoneIdentifiers. ReadLockcodeFile and CloseDeleteLockcodeFile put that descriptor into
 * their commands, so they depend on OpenLockcodeFile having run first for the same phone.
 * ReadLockcodeFile also stores the hex value it reads in CurrentPhoneIdentifiers.NWSCPLockcode,
 * and SubsidyLockActivation sends that value when NWSCPFileDescriptorLocked is false. Every
 * Execute returns 0 on success or a CfcNexTestErrorCodes value, and on failure puts a reason in
 * parametricdata.ErrorMessage.
 */
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using QualcommCommands;
using testcommandsharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Sends two fixed commands and keeps the descriptor from the second reply. ReadLockcodeFile
    /// and CloseDeleteLockcodeFile later append that descriptor to their own commands.
    /// </summary>
    public class OpenLockcodeFile : BaseTest
    {
        /// <summary>
        /// Carries the PreCondition attribute, with TestPassed as 0 and TestSkipped as 3. The same
        /// enum is declared in all five test classes here.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// This initializer runs inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType is this class. The log group is therefore the class name,
        /// and every class in this file gets its own group from the same line.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Testname = GSM_OPEN_LOCKCODE_FILE
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Inside Execute this yields "Execute", which is used as the method tag on every log
            // line below.
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retCode = 0;
            string testCommand = string.Empty;
            // One command object is reused for both sends, so ResponseData always holds the reply
            // to the most recent Execute.
            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();
            try
            {
                // Only the return code of this first command is checked; its reply data is never
                // read.
                testCommand = "4B13000000000000000000000000000000000000000000000000000000000000000000000000000000000000";
                retCode = qualcommRawCommand.Execute(testCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (0 != retCode)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("open lockcode file ftm test command return fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsOpenLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // The reply to this command supplies both the status and the descriptor that are
                // read below.
                testCommand = "4B13020000000000010000002F4E7773637050617373636F646500";
                retCode = qualcommRawCommand.Execute(testCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (0 != retCode)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("open lockcode file ftm test command return fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsOpenLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // Replies are hex strings with two characters per byte, so Substring(16, 8) is
                // bytes 8 to 11. A reply shorter than 24 characters makes Substring throw, which
                // the general catch reports as UnhandledException.
                if (qualcommRawCommand.ResponseData.Substring(16, 8) == "00000000")
                {
                    // Characters 8 to 15 (bytes 4 to 7) are stored as text and later concatenated
                    // straight into the close and read commands.
                    CurrentPhoneIdentifiers.NWSCPFileDescriptorString = qualcommRawCommand.ResponseData.Substring(8, 8);
                }
                else
                {
                    // The message contains the raw status hex. It goes into ErrorMessage as is,
                    // instead of the error code name used by the other failure paths.
                    var responseStatus = String.Format("non-zero status from open file response: {0}", qualcommRawCommand.ResponseData.Substring(16, 8));
                    Logger.LogMessage(LogGroup, methodName, responseStatus, TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsOpenLockcodeFtm;
                    parametricdata.ErrorMessage = responseStatus;
                    return retCode;
                }
            }
            catch (TestCommandException tce)
            {
                // A TestCommandException is mapped to this step's own error code. Execution then
                // falls through to the final return after the finally block has logged the exit.
                parametricdata.ErrorMessage = tce.Message;
                retCode = (int)CfcNexTestErrorCodes.qsOpenLockcodeFtm;
                string message = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                // Any other exception is caught here, including ArgumentOutOfRangeException from a
                // Substring on a short reply. Both cases are reported as UnhandledException.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                retCode = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                // Runs on every path, including the early returns inside try, so each "enter..."
                // log line is paired with an "exit...".
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Sends a command carrying the stored descriptor, then a second fixed command. Each reply must
    /// show a zero status at hex characters 8 to 15.
    /// </summary>
    public class CloseDeleteLockcodeFile : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Testname = GSM_CLOSE_DELETE_NWSCP_FILE
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retCode = 0;
            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();
            try
            {
                // Puts the descriptor that OpenLockcodeFile saved straight after a fixed prefix.
                // If OpenLockcodeFile has not run for this phone, whatever value
                // CurrentPhoneIdentifiers holds is sent instead.
                string testCommand = "4B130300" + CurrentPhoneIdentifiers.NWSCPFileDescriptorString;
                retCode = qualcommRawCommand.Execute(testCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (0 != retCode)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("close delete lockcode file ftm test command return fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsCloseDeleteLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // The status for this reply is at characters 8 to 15 (bytes 4 to 7), an earlier
                // offset than in the open reply.
                if (qualcommRawCommand.ResponseData.Substring(8, 8) != "00000000")
                {
                    Logger.LogMessage(LogGroup, methodName, "close file response status returns non-zero status", TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsCloseDeleteLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // This command does not use the descriptor. It is sent only after the first
                // command's status came back zero.
                testCommand = "4B1308002F4E7773637050617373636F646500";
                retCode = qualcommRawCommand.Execute(testCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (0 != retCode)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("delete the file ftm test command return fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsCloseDeleteLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // The same status offset is checked again on the second reply, which has replaced
                // the first one in ResponseData.
                if (qualcommRawCommand.ResponseData.Substring(8, 8) != "00000000")
                {
                    Logger.LogMessage(LogGroup, methodName, "delete file response status returns non-zero status", TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsCloseDeleteLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }
            }
            catch (TestCommandException tce)
            {
                parametricdata.ErrorMessage = tce.Message;
                retCode = (int)CfcNexTestErrorCodes.qsCloseDeleteLockcodeFtm;
                string message = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                retCode = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Reads 8 bytes through the stored descriptor and saves them as NWSCPLockcode. The ASCII form
    /// is then either stored locally or uploaded and read back from the business system to confirm
    /// the round trip.
    /// </summary>
    public class ReadLockcodeFile : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Testname = GSM_READ_NWSCP_FILE
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retCode = 0;
            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();
            // The same unit data key is used by SubsidyLockActivation to fetch the value that this
            // class stores.
            string nwscpParameterName = "SUBSIDY_LOCK_GSM_NWSCP";
            try
            {
                // The descriptor goes between a fixed prefix and a fixed tail. The tail is the
                // same every time, so the amount read is not a parameter.
                string testCommand = "4B130400" + CurrentPhoneIdentifiers.NWSCPFileDescriptorString + "0800000010000000";
                retCode = qualcommRawCommand.Execute(testCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (0 != retCode)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("read lockcode file ftm test command return fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsReadLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // Status is at characters 32 to 39. The 56-character check that follows covers the
                // data read at characters 40 to 55; without it, a short reply would throw and be
                // reported as UnhandledException rather than qsReadLockcodeFtm.
                if (qualcommRawCommand.ResponseData.Substring(32, 8) == "00000000")
                {
                    // status 00000000, amount read 08000000, length written 10000000
                    if (qualcommRawCommand.ResponseData.Length < 56)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("response from phone has invalid length"), TraceEventType.Error, AddTimeToLogMessage);
                        retCode = (int)CfcNexTestErrorCodes.qsReadLockcodeFtm;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                        return retCode;
                    }
                    // 16 hex characters equal the 8 data bytes that follow the status field.
                    string nwscpHexString = qualcommRawCommand.ResponseData.Substring(40, 16);
                    // convert nwscp to ascii since that is the form used in plant and the phone stores as hex string
                    string nwscpAsciiString = Conversion.HexStringToAsciiString(nwscpHexString);
                    // The hex form is kept, not the ASCII form, because SubsidyLockActivation
                    // inserts NWSCPLockcode unchanged into a hex command.
                    CurrentPhoneIdentifiers.NWSCPLockcode = nwscpHexString;
                    Logger.LogMessage(LogGroup, methodName, "Lockcode read from phone", TraceEventType.Information, AddTimeToLogMessage);

                    // When DataManager is null, no value is recorded or uploaded and the step
                    // returns 0 just because the read succeeded.
                    if (retCode == 0 && DataManager != null)
                    {
                        // Only a non-null StationSetup together with a LOCAL connector type takes
                        // the local branch. A null StationSetup sends the flow to the
                        // upload-and-verify branch.
                        if (StationSetup != null && CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL)
                        {
                            Logger.LogMessage(LogGroup, methodName, String.Format("skipping uploading of nwscp to business system"), TraceEventType.Information, AddTimeToLogMessage);
                            // Local path: the value is written to the unit data and passed to
                            // StoreTemplateDataGnpo under "LOCK", with no upload. A non-zero
                            // result here is returned by the check after the branch.
                            retCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData,
                                                                                nwscpParameterName,
                                                                                nwscpAsciiString,
                                                                                CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing,
                                                                                ref parametricdata);
                            CfcTestUtilities.StoreTemplateDataGnpo(CurrentPhoneUnitData, CurrentPhoneIdentifiers, "LOCK", nwscpAsciiString);
                        }
                        else
                        {
                            // Upload path: the NWSCP value and PASS_FAIL "U" are both set on the
                            // unit data before DistributeParametricData sends it. The second
                            // call's result replaces the first one's in retCode.
                            retCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData,
                                                                                nwscpParameterName,
                                                                                nwscpAsciiString,
                                                                                CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing,
                                                                                ref parametricdata);
                            retCode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData,
                                                                                "PASS_FAIL",
                                                                                "U",
                                                                                CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing,
                                                                                ref parametricdata);

                            string errors = string.Empty;
                            // If distribution fails, the step returns UploadFailed with the
                            // connector's error text, and the read-back below does not run.
                            if (!DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out errors))
                            {
                                Logger.LogMessage(LogGroup, methodName, String.Format("distribute nwscp failed for reason : {0}", errors), TraceEventType.Error, AddTimeToLogMessage);
                                retCode = (int)CfcNexTestErrorCodes.UploadFailed;
                                parametricdata.ErrorMessage = errors;
                                return retCode;
                            }


                            // Collect nwscp for requested phone and verify is has been stored properly in the bus system.
                            var collectNwscpGroup = new CfcKeyValueList();
                            // The lookup key is built from PROTOCOL and ORDER_NUMBER in the order
                            // info, plus four identifiers read from the unit data.
                            collectNwscpGroup.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
                            collectNwscpGroup.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);

                            string imei = string.Empty;
                            // Each GetUnitDataSetData result is discarded. If a field is missing,
                            // its string stays empty and is still added to the lookup.
                            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                            string meid = string.Empty;
                            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
                            string trackId = string.Empty;
                            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackId);
                            string msn = string.Empty;
                            CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
                            collectNwscpGroup.KeyValueList.Add("IMEI", imei);
                            collectNwscpGroup.KeyValueList.Add("MEID", meid);
                            collectNwscpGroup.KeyValueList.Add("TRACK_ID", trackId);
                            collectNwscpGroup.KeyValueList.Add("MSN", msn);

                            // Reads back what the business system holds. A null result or a result
                            // without the NWSCP key counts as DownloadFailed, and ErrorMessage
                            // gets the errors from this call.
                            var dataList = DataManager.CollectNwscpValidationData(collectNwscpGroup, out errors);
                            if (dataList == null || !dataList.KeyValueList.Keys.Contains(nwscpParameterName))
                            {
                                Logger.LogMessage(LogGroup, methodName, String.Format("collect nwscp failed for reason : {0}", errors), TraceEventType.Error, AddTimeToLogMessage);
                                retCode = (int)CfcNexTestErrorCodes.DownloadFailed;
                                parametricdata.ErrorMessage = errors;
                                return retCode;
                            }

                            string nwscpCollected = dataList.KeyValueList[nwscpParameterName];
                            // Uses string.Equals, an ordinal case-sensitive comparison, against
                            // the ASCII value read from the phone in this same call. An empty or
                            // null stored value also fails.
                            if (string.IsNullOrEmpty(nwscpCollected) || !nwscpCollected.Equals(nwscpAsciiString))
                            {
                                errors = "collect nwscp value does not match phone value";
                                Logger.LogMessage(LogGroup, methodName, errors, TraceEventType.Error, AddTimeToLogMessage);
                                retCode = (int)CfcNexTestErrorCodes.ComparisonError;
                                parametricdata.ErrorMessage = errors;
                                return retCode;
                            }
                        }
                    }

                    // return or continue with testcommandsharp test
                    if (retCode != 0)
                    {
                        // Reached only on the local path when SetUnitDataSetData returned
                        // non-zero; on the upload path every failure has already returned.
                        return retCode;
                    }
                }
                else
                {
                    // A non-zero status at characters 32 to 39 fails the step before any data is
                    // read or stored.
                    Logger.LogMessage(LogGroup, methodName, "read lockcode file response status returns non-zero status", TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsReadLockcodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }
            }
            catch (TestCommandException tce)
            {
                // Exceptions are mapped the same way as in the other classes here, using this
                // step's qsReadLockcodeFtm code.
                parametricdata.ErrorMessage = tce.Message;
                retCode = (int)CfcNexTestErrorCodes.qsReadLockcodeFtm;
                string message = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                retCode = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Sets the event mask so that only event 1037 is enabled, then sends the lock code and polls
    /// asynchronous replies. The replies must carry a zero status and the same four hex digits the
    /// first reply returned. The event report is disabled again only on success.
    /// </summary>
    public class SubsidyLockActivation : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Testname = GSM_SUBSIDY_LOCK_ACTIVATION
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retCode = 0;
            // Holds the four hex characters taken from the first reply, which later asynchronous
            // replies must repeat.
            string xtmp = string.Empty;
            string lockcode = string.Empty;
            string nwscpParameterName = "SUBSIDY_LOCK_GSM_NWSCP";
            string testCommand = string.Empty;
            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();
            // GetMaskRequest supplies the current mask size and buffer; SetMaskRequest writes a
            // mask of that size back.
            GetMaskRequest getMaskRequest = new GetMaskRequest();
            SetMaskRequest setMaskRequest = new SetMaskRequest();
            try
            {
                // Enable "ComponentId: COMP_TIMAIN, EventId : 1037 (DEBUG_PON_GSM_NO_NWSCP)" Event Report in Phone's Event Mask
                retCode = new EnableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // The mask steps run only when EnableEventReport returned 0. Otherwise its code
                // remains in retCode and the command block below is skipped as well.
                if (retCode == 0)
                {
                    getMaskRequest.Pad = 0;
                    // Failure is checked at two levels: first the transport return code, then the
                    // ErrorCode the device reports.
                    retCode = getMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (0 != retCode)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("ftm test command GetMaskRequest returned fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                        // A transport failure returns Execute's own code unchanged, not a
                        // CfcNexTestErrorCodes value.
                        parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", retCode);
                        return retCode;
                    }

                    // A device-reported error is mapped to qsSubsidyLockActivationCodeFtm. The
                    // device's ErrorCode appears only in the message.
                    if (0 != getMaskRequest.ErrorCode)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("ftm test command GetMaskRequest returned fail code {0}", getMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", getMaskRequest.ErrorCode);
                        retCode = (int)CfcNexTestErrorCodes.qsSubsidyLockActivationCodeFtm;
                        return retCode;
                    }

                    setMaskRequest.Pad = 0;
                    // NumBits is copied so that the mask written back has the same size as the one
                    // read.
                    setMaskRequest.NumBits = getMaskRequest.NumBits;
                    List<byte> byteMask = getMaskRequest.Mask;
                    // Every byte is cleared, so after the next call event 1037 is the only event
                    // enabled in the mask that is written.
                    for (int i = 0; i < byteMask.Count; i++)
                        byteMask[i] = 0;

                    // Sets the bit for event 1037 in byteMask through the ref parameter; the
                    // updated list is then assigned to the request.
                    setMaskRequest.SetEventIdEnable(1037u, true, ref byteMask);
                    setMaskRequest.Mask = byteMask;

                    // The same two-level check follows for the set request, with the same error
                    // mapping as the get request.
                    retCode = setMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (0 != retCode)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("ftm test command SetMaskRequest returned fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", retCode);
                        return retCode;
                    }

                    if (0 != setMaskRequest.ErrorCode)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("ftm test command SetMaskRequest returned fail code {0}", setMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", setMaskRequest.ErrorCode);
                        retCode = (int)CfcNexTestErrorCodes.qsSubsidyLockActivationCodeFtm;
                        return retCode;
                    }
                }

                // Still zero only if the event report and both mask requests succeeded.
                if (retCode == 0)
                {
                    // Chooses where the lock code comes from: the unit data value when
                    // NWSCPFileDescriptorLocked is true, otherwise the hex value ReadLockcodeFile
                    // stored.
                    if (CurrentPhoneIdentifiers.NWSCPFileDescriptorLocked)
                    {
                        string AsciiLockCode = string.Empty;

                        // Reads the ASCII lock code under the same key ReadLockcodeFile writes.
                        // The helper's result is not checked; a missing value fails the validation
                        // that follows.
                        CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                                                                 nwscpParameterName,
                                                                 CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing,
                                                                 ref parametricdata,
                                                                 out AsciiLockCode);

                        // The code must be exactly 8 characters and decimal. A 7-character or
                        // non-digit value returns LockCodeMismatchError before anything is sent.
                        if (!CfcTestUtilities.ValidateLength(AsciiLockCode, 8, 8) ||
                        !CfcTestUtilities.IsDecimal(AsciiLockCode))
                        {
                            string errorstr = "invalid nwscp lockcode from business system";
                            Logger.LogMessage(LogGroup, methodName, errorstr, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = errorstr;
                            return (int)CfcNexTestErrorCodes.LockCodeMismatchError;
                        }

                        // The command carries hex, so the ASCII code is converted before it is
                        // inserted.
                        lockcode = Conversion.AsciiStringToHexString(AsciiLockCode);
                        // The lock code sits between a fixed prefix and a trailing "00".
                        testCommand = "4B2140000100" + lockcode + "00";
                    }
                    else
                    {
                        // NWSCPLockcode is already hex, so it is inserted without conversion.
                        testCommand = "4B2140000100" + CurrentPhoneIdentifiers.NWSCPLockcode + "00";
                    }

                    // Any failure of the send itself is mapped to qsSubsidyLockActivationCodeFtm.
                    retCode = qualcommRawCommand.Execute(testCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (0 != retCode)
                    {
                        Logger.LogMessage(LogGroup, methodName, string.Format("subsidy lock activation code ftm test command return fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                        retCode = (int)CfcNexTestErrorCodes.qsSubsidyLockActivationCodeFtm;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                        return retCode;
                    }
                }

                // Status for this reply is at characters 8 to 15. A non-zero status fails the step
                // without polling.
                if (qualcommRawCommand.ResponseData.Substring(8, 8) == "00000000")
                {
                    // Characters 16 to 19 (bytes 8 and 9) are kept in xtmp for matching against
                    // later asynchronous replies.
                    xtmp = qualcommRawCommand.ResponseData.Substring(16, 4);
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    // Presetting the error makes the loop repeat until a matching reply clears it,
                    // and lets the check after the loop recognise a timeout.
                    retCode = (int)CfcNexTestErrorCodes.LockCodeAsynchronousReadError;
                    // The elapsed time is checked only after each read, so a read that starts just
                    // before 35000 ms still runs to completion. The total time can therefore
                    // exceed 35 seconds by the length of one read.
                    do
                    {
                        // The result of this read is not checked. Only the contents of
                        // ResponseData afterwards decide whether the loop ends.
                        qualcommRawCommand.ExecuteAsynchronousRead(portNumber, 0x60, 15000);

                        // Replies shorter than 46 characters are treated as not yet arrived.
                        // Longer replies are checked at characters 28 to 35 and 36 to 39.
                        if (qualcommRawCommand.ResponseData.Length >= 46)
                        {
                            // Both conditions must hold: a zero status and the same four hex
                            // digits as xtmp. A long reply that fails either one is retried at
                            // once, without a pause.
                            if ((qualcommRawCommand.ResponseData.Substring(28, 8) == "00000000") &&
                                 (qualcommRawCommand.ResponseData.Substring(36, 4) == xtmp))
                                retCode = 0;
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, methodName, "AsynchronousRead Response Data is less than expected.", TraceEventType.Information, AddTimeToLogMessage);
                            // The one-second pause happens only after a short reply.
                            Thread.Sleep(1000);
                        }
                    } while (stopwatch.ElapsedMilliseconds <= 35000 && retCode != 0);

                    // retCode still holding the preset value means no matching reply arrived
                    // before time ran out.
                    if (retCode == (int)CfcNexTestErrorCodes.LockCodeAsynchronousReadError)
                    {
                        Logger.LogMessage(LogGroup, methodName, "asynchronous read failed - is non-zero or transaction ID mismatch", TraceEventType.Error, AddTimeToLogMessage);
                        retCode = (int)CfcNexTestErrorCodes.qsSubsidyLockActivationCodeFtm;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                        return retCode;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("response status returns non-zero status"), TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsSubsidyLockActivationCodeFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // DisableEventReport runs only after a matching reply, and its return code becomes
                // the step's result.
                if (retCode == 0)
                    retCode = new DisableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (TestCommandException tce)
            {
                // As in the other classes, a TestCommandException maps to this step's code. Early
                // failures leave the event report enabled.
                parametricdata.ErrorMessage = tce.Message;
                retCode = (int)CfcNexTestErrorCodes.qsSubsidyLockActivationCodeFtm;
                string message = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                retCode = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }

    /// <summary>
    /// Sends one fixed command and requires a zero status field in the reply.
    /// </summary>
    public class LockDownFileSystem : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Testname = GSM_LOCK_DOWN_FILE_SYSTEM
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int retCode = 0;
            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();
            try
            {
                // A fixed command with no values from the phone or from earlier steps, so this
                // step does not depend on the other classes.
                string testCommand = "8021480001000000AF00000001000000000000000000000000000000000000000000";
                retCode = qualcommRawCommand.Execute(testCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (0 != retCode)
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("lock down file system request ftm test command return fail code {0}", retCode), TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsLockDownFileSystemFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }

                // Status is at characters 40 to 47 (bytes 20 to 23). A reply shorter than 48
                // characters throws and is reported as UnhandledException.
                if (qualcommRawCommand.ResponseData.Substring(40, 8) != "00000000")
                {
                    Logger.LogMessage(LogGroup, methodName, "lock down file system response status returns non-zero status", TraceEventType.Error, AddTimeToLogMessage);
                    retCode = (int)CfcNexTestErrorCodes.qsLockDownFileSystemFtm;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retCode);
                    return retCode;
                }
            }
            catch (TestCommandException tce)
            {
                // A TestCommandException maps to qsLockDownFileSystemFtm; the step then returns
                // through the common exit.
                parametricdata.ErrorMessage = tce.Message;
                retCode = (int)CfcNexTestErrorCodes.qsLockDownFileSystemFtm;
                string message = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                    tce.ErrorCode, tce.Message, tce.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception exception)
            {
                // Any other exception is logged twice, once as a marker and once with its message
                // and stack trace, before UnhandledException is returned.
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                retCode = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                // Logs the exit on every path, matching the entry log.
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return retCode;
        }
    }
}
