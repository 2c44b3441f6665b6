/*
 * Reads whether the device is subsidy locked through an FTM request with an asynchronous reply,
 * and reports the result as a precondition reading. Execute enables event reporting and replaces
 * the device's event mask with one that has only event 1039 set. It then sends a raw request and
 * polls asynchronous reads for a record whose status is zero and whose transaction ID matches the
 * request's reply. The lock byte of that record sets CurrentPhoneIdentifiers.IsUnitSubsidyLocked
 * and parametricdata.ResultReading, and event reporting is disabled afterwards. One-second sleeps
 * separate the stages, and most failures return early with ErrorMessage set.
 */
using CfcNexTest.DataAccess;
using QualcommCommands;
using System;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;
using PnPDeviceManagement;
using System.Threading;
using System.Collections.Generic;



namespace CfcNexTest.Tests
{
    [Test(Code = "ISLOCK",
        Name = "IS_UNIT_LOCKED",
        Group = "SUBSIDY_LOCK",
        Description = "checks if device is subsidy locked")]
    public class IsSubsidyLockFtm : BaseTest
    {
        /// <summary>
        /// ResultReading receives 5 when the unit is locked and 7 when it is not; this file never
        /// assigns TestPassed or TestSkipped.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            UnitIsLocked = 5,
            UnitIsNotLocked = 7,
        }

        /// <summary>
        /// Runs as a field initializer, inside the constructor, so the declaring type is this class
        /// and log entries are grouped under its name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        string LogGroup
        {
            get { return loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref CfcNexTest.DataAccess.ParametricDataStruct parametricdata)
        {
            string step;
            int status = (int)CfcNexTestErrorCodes.OK;
            QualcommCommands.QualcommRawCommand localQcomRaw;
            localQcomRaw = new QualcommCommands.QualcommRawCommand();
            string ftmAsyncReadCommand;
            string transactionID;
            // After Execute, each request object holds the device's reply (ErrorCode, NumBits,
            // Mask) as well as its outgoing fields.
            GetMaskRequest localGetMaskRequest = new GetMaskRequest();
            SetMaskRequest localSetMaskRequest = new SetMaskRequest();

            step = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, step, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                // EnableEventReport shares this port and parametricdata, so any failure message it
                // writes stays in ErrorMessage; a non-OK status skips the mask block below.
                status = new EnableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // Pauses one second between stages; the same pause follows the mask update and the
                // raw request.
                Thread.Sleep(1000);
                if (status == (int)CfcNexTestErrorCodes.OK)
                {
                    localGetMaskRequest.Pad = 0;
                    // This status covers only the exchange itself; the device's own result is
                    // checked separately through ErrorCode.
                    status = localGetMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (status != (int)CfcNexTestErrorCodes.OK)
                    {
                        Logger.LogMessage(LogGroup, step, String.Format("ftm test command GetMaskRequest returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = String.Format("ftm test command GetMaskRequest returned nstatus of {0}", status);
                        return status;
                    }

                    // A device-side error is returned as its own code, since the transport status
                    // is OK at this point.
                    if (localGetMaskRequest.ErrorCode != (int)CfcNexTestErrorCodes.OK)
                    {
                        Logger.LogMessage(LogGroup, step, String.Format("ftm test command GetMaskRequest returned fail code {0}", localGetMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = String.Format("ftm test command GetMaskRequest returned nstatus of {0}", localGetMaskRequest.ErrorCode);
                        return (int)localGetMaskRequest.ErrorCode;
                    }

                    localSetMaskRequest.Pad = 0;
                    // NumBits comes from the device's reply, so the set request describes a mask
                    // of the size the device reported.
                    localSetMaskRequest.NumBits = localGetMaskRequest.NumBits;
                    List<byte> localMask = localGetMaskRequest.Mask;
                    // Every byte is cleared before one bit is set, so after the update only event
                    // 1039 is enabled, whatever was enabled before.
                    for (int i = 0; i < localMask.Count; i++) localMask[i] = 0x00;
                    // SetEventIdEnable sets the bit for event 1039 in localMask through ref, and
                    // the list is then assigned to the request.
                    localSetMaskRequest.SetEventIdEnable(1039u, true, ref localMask);
                    localSetMaskRequest.Mask = localMask;

                    status = localSetMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (status != (int)CfcNexTestErrorCodes.OK)
                    {
                        Logger.LogMessage(LogGroup, step, String.Format("ftm test command SetMaskRequest returned fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = String.Format("ftm test command SetMaskRequest returned nstatus of {0}", status);
                        return status;
                    }

                    if (localSetMaskRequest.ErrorCode != (int)CfcNexTestErrorCodes.OK)
                    {
                        Logger.LogMessage(LogGroup, step, String.Format("ftm test command SetMaskRequest returned fail code {0}", localSetMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = String.Format("ftm test command SetMaskRequest returned nstatus of {0}", localSetMaskRequest.ErrorCode);
                        // As above, a device-side error returns its own code.
                        return (int)localSetMaskRequest.ErrorCode;
                    }
                }
                Thread.Sleep(1000);
                if (status == (int)CfcNexTestErrorCodes.OK)
                {
                    ftmAsyncReadCommand = "4B21420001";
                    // The synchronous reply is kept in ResponseData and checked below; the lock
                    // state itself arrives later in an asynchronous record.
                    status = localQcomRaw.Execute(ftmAsyncReadCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (status != (int)CfcNexTestErrorCodes.OK)
                    {
                        Logger.LogMessage(LogGroup, step, String.Format("is unit lock request ftm test command return fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.VFX0008I_IsLock_AsyncRead_Response_Fail;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                }
                Thread.Sleep(1000);
                // Characters 8–15 of the synchronous reply must all be zero for polling to start;
                // characters 16–19 hold the transaction ID that the asynchronous record has to
                // repeat.
                if (localQcomRaw.ResponseData.Substring(8, 8) == "00000000")
                {
                    int availableRecordCriterion = 0;
                    transactionID = localQcomRaw.ResponseData.Substring(16, 4);

                    // Starts as a failure code so the loop keeps polling until a matching record
                    // sets OK.
                    status = (int)CfcNexTestErrorCodes.VPS0006_response_asynchronous_read_failed;

                    var step_timer = Stopwatch.StartNew();
                    // Each pass reads a batch of asynchronous responses and scans them in order.
                    // The limit is checked only after the read and the one-second sleep, so the
                    // total wait can run past 35000 ms.
                    do
                    {
                        localQcomRaw.ExecuteAsynchronousRead(portNumber, 96, 15000);
                        availableRecordCriterion = 0;
                        for (availableRecordCriterion = 0; availableRecordCriterion < localQcomRaw.ResponseDataList.Count; availableRecordCriterion++)
                        {

                            // Records shorter than 46 characters cannot hold the status,
                            // transaction ID and lock byte at offsets 28, 36 and 40, so they are
                            // only logged.
                            if (localQcomRaw.ResponseDataList[availableRecordCriterion].Length >= 46)
                            {

                                // A match needs characters 28–35 to be all zero and characters
                                // 36–39 to equal transactionID; for example, if the reply had
                                // "1A2B" at 16–19, only a record with "1A2B" at 36–39 is accepted.
                                if (((localQcomRaw.ResponseDataList[availableRecordCriterion].Substring(28, 8)) == "00000000") && ((localQcomRaw.ResponseDataList[availableRecordCriterion].Substring(36, 4)) == transactionID))
                                {
                                    status = (int)CfcNexTestErrorCodes.OK;
                                    // Break leaves the for loop with availableRecordCriterion on
                                    // the matching record, which the lock check below reads; the
                                    // do-while then ends because status is OK.
                                    break;
                                }
                            }
                            else
                            {
                                Logger.LogMessage(LogGroup, step, "AsynchronousRead Response Data is less than expected.", TraceEventType.Information, AddTimeToLogMessage);
                            }
                        }
                        Thread.Sleep(1000);
                    } while (step_timer.ElapsedMilliseconds <= 35000 && status != (int)CfcNexTestErrorCodes.OK);

                    if (status == (int)CfcNexTestErrorCodes.OK)
                    {
                        // Characters 40–41 of the matched record hold the lock value; anything
                        // other than 01 or 00 fails the test.
                        if (localQcomRaw.ResponseDataList[availableRecordCriterion].Substring(40, 2) == "01")// Locked is 01
                        {
                            // The state is stored on CurrentPhoneIdentifiers as well as in
                            // ResultReading.
                            CurrentPhoneIdentifiers.IsUnitSubsidyLocked = true;
                            Logger.LogMessage(LogGroup, step, "Device is Subsidy Locked", TraceEventType.Information, AddTimeToLogMessage);
                            parametricdata.ResultReading = (int)PreConditionEnum.UnitIsLocked;
                        }
                        else if (localQcomRaw.ResponseDataList[availableRecordCriterion].Substring(40, 2) == "00")// Unlocked is 00
                        {
                            CurrentPhoneIdentifiers.IsUnitSubsidyLocked = false;
                            Logger.LogMessage(LogGroup, step, "Device is NOT Subsidy Locked", TraceEventType.Information, AddTimeToLogMessage);
                            parametricdata.ResultReading = (int)PreConditionEnum.UnitIsNotLocked;
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, step, String.Format("unknown lock state ftm test command return fail code {0}", status), TraceEventType.Error, AddTimeToLogMessage);
                            status = (int)CfcNexTestErrorCodes.VFX0008I_IsLock_AsyncRead_Response_Fail;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                            return status;
                        }
                    }
                    else
                    {
                        // Reached when no record matched before the time limit.
                        Logger.LogMessage(LogGroup, step, String.Format("asynchronous read failed - is non-zero or transaction ID mismatch", status), TraceEventType.Error, AddTimeToLogMessage);
                        status = (int)CfcNexTestErrorCodes.VFX0008I_IsLock_AsyncRead_Response_Fail;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                        return status;
                    }
                }
                else
                {
                    // The synchronous reply did not have zeros at characters 8–15, so no
                    // asynchronous polling takes place.
                    Logger.LogMessage(LogGroup, step, String.Format("response status returns non-zero status", status), TraceEventType.Error, AddTimeToLogMessage);
                    status = (int)CfcNexTestErrorCodes.VFX0008I_IsLock_AsyncRead_Response_Fail;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), status);
                    return status;
                }

                // Reached only after a lock state was recorded. Its status becomes the returned
                // status, while ResultReading keeps the lock reading.
                if (status == (int)CfcNexTestErrorCodes.OK)
                {
                    // Disable event report
                    status = new DisableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }

            }
            catch (TestCommandException dse)
            {
                parametricdata.ErrorMessage = dse.Message;
                // Exceptions from this method's own commands map to the asynchronous-read failure
                // code; the helper tests catch their own and return a status instead.
                status = (int)CfcNexTestErrorCodes.VFX0008I_IsLock_AsyncRead_Response_Fail;
                string msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", dse.ErrorCode, dse.Message, dse.StackTrace);
                Logger.LogMessage(LogGroup, step, msg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, step, String.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string msg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, step, msg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                status = (int)CfcNexTestErrorCodes.VFX0008D_Default_Exception_Value;
            }
            finally
            {
                // Logs exit on every path, including the early returns inside the try.
                Logger.LogMessage(LogGroup, step, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return status;
        }
    }
}
