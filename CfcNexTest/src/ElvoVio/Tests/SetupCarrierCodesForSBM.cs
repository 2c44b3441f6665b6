/*
 * Sends two raw diagnostic commands to the device on an FTM port and confirms each one with an
 * asynchronous event, returning an integer status. Execute first enables event reporting. It then
 * reads the device's event mask, clears it and writes it back with only event id 1040 enabled.
 * Each command's immediate reply must carry a zero status. The reply's sequence field is then
 * matched against asynchronous reads until a successful event with that sequence arrives or about
 * 35 seconds pass. Event reporting is disabled only after both exchanges succeed. Failures store a
 * message in parametricdata and return an error code.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using ElvoVioErrorCodes = CfcNexTest.Tests.CfcNexTestErrorCodes;
using QualcommCommands;

namespace ElvoVio.Tests
{
    /*
     * Test: SetupCarrierCodesForSBM
     *  
     * Description: This test is applicable to only security blocked units,
     *              sets carrier codes for SBM unit.
     *  
     * Envoke tests:
     * 
     *    
     * Messages sent:
     *    Message.............Timeout..............Expected...........Retry..............Delay..............Comment.....................
     * 
     *    IsUnitLockRequest    5 sec               0                 0                  0                  
     *    SetupCarrierCodes  120 sec               0                 0                  0                  
     * 
     * Prior tests:
     * 
     * Problem values, error codes:
     *  
     */
    public class SetupCarrierCodesForSBM : BaseTest
    {
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns the
        /// constructor and DeclaringType yields this class. The group name is therefore
        /// "SetupCarrierCodesForSBM", and every log message here is filed under it.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        };

        /// <summary>
        /// The result is the value returned by DisableEventReport when every step succeeds, and an
        /// error code otherwise. parametricdata is passed by ref, so ErrorMessage values written
        /// here or by the nested tests reach the caller.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // nstatus carries the outcome from stage to stage. Each later block runs only while it
            // still equals General.ERROR_SUCCESS.
            var nstatus = 0;
            string ftmcommandstring;
            string sequencenumberstring;
            // This one instance sends both raw commands and does every asynchronous read, so
            // ResponseData always holds the latest reply. Any field needed from a reply must be
            // copied out before the next call overwrites it.
            QualcommRawCommand qualcommrawcommand = new QualcommRawCommand();
            GetMaskRequest getMaskRequest = new GetMaskRequest();

            SetMaskRequest setMaskRequest = new SetMaskRequest();

            try
            {
                // Event reporting is switched on first because both command confirmations are
                // picked up as asynchronous events.
                nstatus = new EnableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (nstatus == General.ERROR_SUCCESS)
                {
                    getMaskRequest.Pad = 0;
                    // The mask request is checked at two levels. The returned value is the
                    // send/receive status, and ErrorCode is the status the device put in its
                    // reply; both must be success before the mask is used.
                    nstatus = getMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (nstatus != General.ERROR_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command GetMaskRequest returned fail code {0}", nstatus), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", nstatus);
                        return nstatus;
                    }

                    if (getMaskRequest.ErrorCode != General.ERROR_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command GetMaskRequest returned fail code {0}", getMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", getMaskRequest.ErrorCode);
                        // The device's ErrorCode is cast to int and returned as the test result.
                        return (int)getMaskRequest.ErrorCode;
                    }
                    setMaskRequest.Pad = 0;
                    // NumBits is copied so the mask written back has the same size as the one
                    // read.
                    setMaskRequest.NumBits = getMaskRequest.NumBits;
                    var temp = getMaskRequest.Mask;
                    // Every element of the mask read from the device is cleared, so nothing
                    // previously enabled stays on. SetEventIdEnable then turns on event id 1040 in
                    // it through ref, before the result is assigned to setMaskRequest.
                    for (int i = 0; i < temp.Count; i++)
                        temp[i] = 0;
                    setMaskRequest.SetEventIdEnable(1040u, true, ref temp);
                    setMaskRequest.Mask = temp;

                    // The same two-level check applies to the write: a transport failure returns
                    // nstatus, and a device-reported failure returns ErrorCode.
                    nstatus = setMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (nstatus != General.ERROR_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command SetMaskRequest returned fail code {0}", nstatus), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", nstatus);
                        return nstatus;
                    }

                    if (setMaskRequest.ErrorCode != General.ERROR_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command SetMaskRequest returned fail code {0}", setMaskRequest.ErrorCode), TraceEventType.Error, AddTimeToLogMessage);
                        parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", setMaskRequest.ErrorCode);
                        return (int)setMaskRequest.ErrorCode;
                    }
                }

                // SubSystemId = 0x21 ( NVM ), SubSystemCommandCode = 0x43 ( NV Write/Read )
                // Item = 0x0001, NvramItemData = 0x01

                if (nstatus == General.ERROR_SUCCESS)
                {
                    ftmcommandstring = "4B2143000100000000";

                    // The command travels as a hex string. A transport failure is not returned
                    // raw; it is replaced by IsUnitLockRequestTestFailed.
                    nstatus = qualcommrawcommand.Execute(ftmcommandstring, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    if (nstatus != General.ERROR_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("is unit lock request ftm test command return fail code {0}", nstatus),
                                          TraceEventType.Error, AddTimeToLogMessage);
                        nstatus = (int)ElvoVioErrorCodes.IsUnitLockRequestTestFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                        return nstatus;
                    }
                }


                // Async CNF response does not use the mask (but the reponse to the qualcommreadrequest uses it)
                // So, if we got a event of success, then we can do the async read

                if (qualcommrawcommand.ResponseData.Substring(8, 8) == "00000000")        // successful result from previous instruction?
                {
                    // ResponseData is hex text with two characters per byte. Characters 8–15
                    // (bytes 4–7) hold the status just checked, and characters 16–19 (bytes 8–9)
                    // hold the sequence number. For example, "0A00" would be stored here and must
                    // reappear in the event.
                    sequencenumberstring = qualcommrawcommand.ResponseData.Substring(16, 4);   // 2 bytes
                    // The stopwatch spans all read attempts, giving one overall time budget rather
                    // than one per read.
                    Stopwatch stopWatch = Stopwatch.StartNew();

                    // nstatus is preset to a failure value, so leaving the loop without a match is
                    // reported as EventNotReceived.
                    nstatus = (int)ElvoVioErrorCodes.EventNotReceived;       // set to error since while loop ends on success
                    do
                    {
                        // Each attempt waits up to 15000 ms for an event from subsystem EcalDiag
                        // and replaces ResponseData with what arrives.
                        qualcommrawcommand.ExecuteAsynchronousRead(portNumber,
                                                                   (byte)SubSystemIdEnum.EcalDiag,  // subsystemid = 0x60
                                                                   15000);                          // wait 15 seconds on each read attempt

                        // 46 hex characters equal 23 bytes. That is enough for the event status at
                        // characters 28–35 and the sequence at 36–39, so the Substring calls below
                        // stay in range.
                        if (qualcommrawcommand.ResponseData.Length >= 46)      // see if recvd data is at least as long as expected.
                        {
                            // A reply that is long enough but has a non-zero status or another
                            // sequence number leaves nstatus unchanged. The loop then retries at
                            // once, with no pause.
                            if (qualcommrawcommand.ResponseData.Substring(28, 8) == "00000000" &&      // success status?
                                qualcommrawcommand.ResponseData.Substring(36, 4) == sequencenumberstring)   // same seq number sent?
                            {
                                nstatus = General.ERROR_SUCCESS;
                            }
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, methodname, "AsynchronousRead Response Data is less than expected.", TraceEventType.Information, AddTimeToLogMessage);
                            // Only short replies cause a one-second pause before the next read.
                            System.Threading.Thread.Sleep(1000);
                        }

                    } while ((stopWatch.ElapsedMilliseconds <= 35000) && (nstatus != General.ERROR_SUCCESS));     // keep doing it until success or over 35 seconds elapsedminutes

                    // The elapsed time is checked only after each read. If every read waits its
                    // full 15 s, reads end near 15 s and 30 s; since 30000 is at most 35000, a
                    // third read starts and the loop ends near 45 s.
                    if (nstatus == (int)ElvoVioErrorCodes.EventNotReceived)
                    {
                        Logger.LogMessage(LogGroup, methodname, "asynchronous read failed - is non-zero or transaction ID mismatch", TraceEventType.Error, AddTimeToLogMessage);
                        // A timeout is reported to the caller as IsUnitLockRequestTestFailed, with
                        // the enum member's name as the message.
                        nstatus = (int)ElvoVioErrorCodes.IsUnitLockRequestTestFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                        return nstatus;
                    }
                }
                else
                {
                    // This branch runs when the immediate reply's status is not all zeros; no
                    // asynchronous read is tried.
                    Logger.LogMessage(LogGroup, methodname, string.Format("response status returns non-zero status", nstatus),
                                      TraceEventType.Error, AddTimeToLogMessage);
                    nstatus = (int)ElvoVioErrorCodes.IsUnitLockRequestTestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                    return nstatus;
                }



                // SubSystemId = 0x21 ( NVM ), SubSystemCommandCode = 0x43 ( NV Write/Read )
                // Item = 0x0101, NvramItemData = 0x01

                if (nstatus == General.ERROR_SUCCESS)
                {
                    // The second command repeats the same send, status check and event wait as the
                    // first.
                    ftmcommandstring = "4B2143000101000000";

                    nstatus = qualcommrawcommand.Execute(ftmcommandstring, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    if (nstatus != General.ERROR_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("is unit lock request ftm test command return fail code {0}", nstatus),
                                          TraceEventType.Error, AddTimeToLogMessage);
                        nstatus = (int)ElvoVioErrorCodes.IsUnitLockRequestTestFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                        return nstatus;
                    }
                }

                // Async CNF response does not use the mask (but the reponse to the qualcommreadrequest uses it)
                // So, if we got a event of success, then we can do the async read

                if (qualcommrawcommand.ResponseData.Substring(8, 8) == "00000000")        // successful result from previous instruction?
                {
                    // The sequence number is taken from this second reply, replacing the first
                    // one. An event matches only if it carries this new value.
                    sequencenumberstring = qualcommrawcommand.ResponseData.Substring(16, 4);   // 2 bytes
                    // A new stopwatch gives the second exchange its own 35-second budget.
                    Stopwatch stopWatch = Stopwatch.StartNew();

                    nstatus = (int)ElvoVioErrorCodes.EventNotReceived;       // set to error since while loop ends on success
                    do
                    {
                        qualcommrawcommand.ExecuteAsynchronousRead(portNumber,
                                                                   (byte)SubSystemIdEnum.EcalDiag,  // subsystemid = 0x60
                                                                   15000);                          // wait 15 seconds on each read attempt

                        if (qualcommrawcommand.ResponseData.Length >= 46)      // see if recvd data is at least as long as expected.
                        {
                            if (qualcommrawcommand.ResponseData.Substring(28, 8) == "00000000" &&      // success status?
                                qualcommrawcommand.ResponseData.Substring(36, 4) == sequencenumberstring)   // same seq number sent?
                            {
                                nstatus = General.ERROR_SUCCESS;
                            }
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, methodname, "AsynchronousRead Response Data is less than expected.", TraceEventType.Information, AddTimeToLogMessage);
                            System.Threading.Thread.Sleep(1000);
                        }

                    } while ((stopWatch.ElapsedMilliseconds <= 35000) && (nstatus != General.ERROR_SUCCESS));     // keep doing it until success or over 35 seconds elapsedminutes

                    if (nstatus == (int)ElvoVioErrorCodes.EventNotReceived)
                    {
                        Logger.LogMessage(LogGroup, methodname, "asynchronous read failed - is non-zero or transaction ID mismatch", TraceEventType.Error, AddTimeToLogMessage);
                        nstatus = (int)ElvoVioErrorCodes.IsUnitLockRequestTestFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                        return nstatus;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("response status returns non-zero status", nstatus),
                                      TraceEventType.Error, AddTimeToLogMessage);
                    nstatus = (int)ElvoVioErrorCodes.IsUnitLockRequestTestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                    return nstatus;
                }


                if (nstatus == General.ERROR_SUCCESS)
                {
                    // DisableEventReport runs only after both confirmations, and its status
                    // becomes the method's result.
                    nstatus = new DisableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // A TestCommandException from any step, including the nested tests, becomes
                // IsUnitLockRequestTestFailed while keeping the exception's message.
                nstatus = (int)ElvoVioErrorCodes.IsUnitLockRequestTestFailed;

                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                                e.ErrorCode, e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any other exception maps to SystemException instead.
                nstatus = (int)ElvoVioErrorCodes.SystemException;

            }
            finally
            {
                // finally also runs on the early returns inside try, so an exit line is logged on
                // every path.
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return nstatus;
        }
    }
}
