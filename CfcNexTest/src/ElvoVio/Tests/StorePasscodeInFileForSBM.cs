/*
 * Sends one raw diagnostic command to the device and waits for an asynchronous event confirming
 * it, returning an integer status. Execute enables event reporting and then runs the LockedSetMask
 * test to set up the event mask. It then sends the command, requires a zero status in the
 * immediate reply and keeps that reply's sequence field. Asynchronous reads are polled until a
 * successful event with the same sequence arrives or about 35 seconds pass, after which event
 * reporting is disabled. Failures map to SetupCarrierCodesTestFailed, and exceptions other than
 * TestCommandException map to SystemException.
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
     * Test: StorePasscodeInFileForSBM
     *  
     * Description: This test is applicable to only security blocked units ,
     *              Stores passcode in file which cannot be read.
     *  
     * Envoke tests:
     * 
     *    
     * Messages sent:
     *    Message.............Timeout..............Expected...........Retry..............Delay..............Comment.....................
     * 
     *    IsUnitLockRequest    5 sec               0                 0                  0                  
     *    
     * Prior tests:
     * 
     * Problem values, error codes:
     *  
     */
    public class StorePasscodeInFileForSBM : BaseTest
    {
        /// <summary>
        /// Because this runs in the constructor, DeclaringType yields this class, so the log group
        /// is "StorePasscodeInFileForSBM".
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
        /// On success, the result is DisableEventReport's status; on failure, it is an error code.
        /// ErrorMessage reaches the caller through the ref parametricdata.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            var nstatus = 0;
            string ftmcommandstring;
            string sequencenumberstring;
            QualcommRawCommand qualcommrawcommand = new QualcommRawCommand();

            GetMaskRequest getMaskRequest = new GetMaskRequest();

            SetMaskRequest setMaskRequest = new SetMaskRequest();

            try
            {
                nstatus = new EnableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (nstatus == General.ERROR_SUCCESS)
                {
                    // The event mask is set by the LockedSetMask test, which runs only if enabling
                    // event reporting succeeded.
                    nstatus = new LockedSetMask().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }

                if (nstatus == General.ERROR_SUCCESS)
                {
                    // Two hex strings are concatenated and sent as one command string.
                    ftmcommandstring = "4B21440001012F4E" + "7773637050617373636F6465";

                    nstatus = qualcommrawcommand.Execute(ftmcommandstring, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                    if (nstatus != General.ERROR_SUCCESS)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("setup carrier codes ftm test command return fail code {0}", nstatus),
                                          TraceEventType.Error, AddTimeToLogMessage);
                        // A transport failure is replaced by SetupCarrierCodesTestFailed instead
                        // of being returned raw.
                        nstatus = (int)ElvoVioErrorCodes.SetupCarrierCodesTestFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                        return nstatus;
                    }
                }

                // If EnableEventReport or LockedSetMask failed, no command was sent, so their
                // status is returned unchanged before ResponseData is read.
                if (nstatus != General.ERROR_SUCCESS)
                {
                    return nstatus;
                }

                // Async CNF response does not use the mask (but the reponse to the qualcommreadrequest uses it)
                // So, if we got a event of success, then we can do the async read

                if (qualcommrawcommand.ResponseData.Substring(8, 8) == "00000000")        // successful result from previous instruction?
                {
                    // Characters 16–19 of the hex reply (bytes 8–9) are the sequence number that
                    // the later event must repeat.
                    sequencenumberstring = qualcommrawcommand.ResponseData.Substring(16, 4);   // 2 bytes
                    Stopwatch stopWatch = Stopwatch.StartNew();

                    // nstatus is preset to failure, so the loop ending without a match leaves
                    // EventNotReceived.
                    nstatus = (int)ElvoVioErrorCodes.EventNotReceived;       // set to error since while loop ends on success
                    do
                    {
                        // Each read waits up to 15000 ms and overwrites ResponseData, which is why
                        // the sequence was copied out first.
                        qualcommrawcommand.ExecuteAsynchronousRead(portNumber,
                                                                   (byte)SubSystemIdEnum.EcalDiag,  // subsystemid = 0x60
                                                                   15000);                          // wait 15 seconds on each read attempt

                        // 46 hex characters (23 bytes) cover the status at 28–35 and the sequence
                        // at 36–39. Anything shorter skips the checks and pauses for one second.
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

                    // The time budget is checked only between reads, so the wait can go past 35 s
                    // by up to one read's 15-second wait.
                    if (nstatus == (int)ElvoVioErrorCodes.EventNotReceived)
                    {
                        Logger.LogMessage(LogGroup, methodname, "asynchronous read failed - is non-zero or transaction ID mismatch", TraceEventType.Error, AddTimeToLogMessage);
                        nstatus = (int)ElvoVioErrorCodes.SetupCarrierCodesTestFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                        return nstatus;
                    }
                }
                else
                {
                    // This branch runs when the immediate reply's status is not all zeros; no
                    // event is awaited.
                    Logger.LogMessage(LogGroup, methodname, string.Format("response status returns non-zero status", nstatus),
                                      TraceEventType.Error, AddTimeToLogMessage);
                    nstatus = (int)ElvoVioErrorCodes.SetupCarrierCodesTestFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(ElvoVioErrorCodes), nstatus);
                    return nstatus;
                }


                if (nstatus == General.ERROR_SUCCESS)
                {
                    // Event reporting is disabled only on success, and that call's status becomes
                    // the result.
                    nstatus = new DisableEventReport().Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
            }
            catch (TestCommandException e)
            {
                parametricdata.ErrorMessage = e.Message;
                // A TestCommandException from any step becomes SetupCarrierCodesTestFailed while
                // keeping the exception's message.
                nstatus = (int)ElvoVioErrorCodes.SetupCarrierCodesTestFailed;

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
                // Any other exception becomes SystemException.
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
