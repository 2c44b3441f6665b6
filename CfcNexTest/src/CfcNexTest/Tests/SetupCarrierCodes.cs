using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using Pritatro.DraleBex;

using CfcNexTest.DataAccess;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    public class SetupCarrierCodes : BaseTest
    {
        /// <summary>
        /// The log group is the declaring type's name, "SetupCarrierCodes".
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Sends the fixed carrier-code request and waits up to about 35 s for a matching
        /// asynchronous confirmation. Every failure is reported as
        /// SetupCarrierCodesFailedToSendIsUnitLockRequest.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int rtnVal = (int)CfcNexTestErrorCodes.Success;
            string qualcommCommand;
            string qualcommResponseStatus;

            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();
            GetMaskRequest getMaskRequest = new GetMaskRequest();
            SetMaskRequest setMaskRequest = new SetMaskRequest();

            try
            {
                // Event reporting must be enabled first, or the confirmation awaited below never
                // arrives.
                EnableEventReport enableEventReport = new EnableEventReport();
                rtnVal = enableEventReport.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                {
                    // Qualcomm Reference 80-CF655-2_G                
                    // Command GSDI Diag Get Mask  
                    // GSDI_DIAG_GET_MASK_F 0x217B 73 139

                    getMaskRequest.Pad = 0;

                    rtnVal = getMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds,
                        ReadTimeOutInMilliseconds);

                    if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command GetMaskRequest returned fail code {0}", rtnVal),
                            TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", rtnVal);

                        return rtnVal;
                    }

                    if (getMaskRequest.ErrorCode != (int)CfcNexTestErrorCodes.Success)
                    {   // should never get here... because the ftm command does not return an error code.. but adding extra precaution
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command GetMaskRequest returned fail code {0}", getMaskRequest.ErrorCode),
                            TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = string.Format("ftm test command GetMaskRequest returned nstatus of {0}", getMaskRequest.ErrorCode);

                        return (int)getMaskRequest.ErrorCode;
                    }

                    setMaskRequest.Pad = 0;
                    // The bit count is copied from the phone's mask so the written mask keeps the
                    // reported size.
                    setMaskRequest.NumBits = getMaskRequest.NumBits;

                    List<byte> listBytes = getMaskRequest.Mask;

                    // The mask is zeroed so that only the carrier-code verify event is enabled for
                    // the read loop.
                    for (int i = 0; i < listBytes.Count; i++)
                    {
                        listBytes[i] = 0;
                    }

                    setMaskRequest.SetEventIdEnable((uint)QualcommCommands.QcEventId.GsdiPersoErrorCarrierCodeVrfyMsg, true, ref listBytes);
                    setMaskRequest.Mask = listBytes;

                    rtnVal = setMaskRequest.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds,
                        ReadTimeOutInMilliseconds);

                    if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command SetMaskRequest returned fail code {0}", rtnVal),
                            TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", rtnVal);

                        return rtnVal;
                    }

                    if (setMaskRequest.ErrorCode != (int)CfcNexTestErrorCodes.Success)
                    {   // should never get here... because the ftm command does not return an error code.. but adding extra precaution
                        Logger.LogMessage(LogGroup, methodname, string.Format("ftm test command SetMaskRequest returned fail code {0}", setMaskRequest.ErrorCode),
                            TraceEventType.Error, AddTimeToLogMessage);

                        parametricdata.ErrorMessage = string.Format("ftm test command SetMaskRequest returned nstatus of {0}", setMaskRequest.ErrorCode);

                        return (int)setMaskRequest.ErrorCode;
                    }
                }

                // The request is sent only after the event setup succeeded.
                if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                {
                    // A fixed request with an all-zero payload. Its synchronous reply supplies the
                    // transaction id matched below.
                    qualcommCommand = "4B2143000100000000";

                    rtnVal = qualcommRawCommand.Execute(qualcommCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds,
                        ReadTimeOutInMilliseconds);

                    if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("is unit lock request ftm test command return fail code {0}", rtnVal),
                            TraceEventType.Error, AddTimeToLogMessage);
                        rtnVal = (int)CfcNexTestErrorCodes.SetupCarrierCodesFailedToSendIsUnitLockRequest;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);

                        return rtnVal;
                    }
                }

                // Hex characters 8–15, which are bytes 4–7, must be zero before any confirmation
                // is awaited.
                if (qualcommRawCommand.ResponseData.Substring(8, 8) == "00000000") //check status code
                {
                    // Bytes 8–9 are the transaction id that the asynchronous event must repeat.
                    qualcommResponseStatus = qualcommRawCommand.ResponseData.Substring(16, 4);

                    Stopwatch sw = Stopwatch.StartNew();
                    // The timeout code is preset so that running out the 35 s without a match
                    // counts as failure.
                    rtnVal = (int)CfcNexTestErrorCodes.UnlockingSubsidyLockTimedoutRealarmReceived;

                    do
                    {
                        // Each read blocks for up to 15 s, so the 35 s budget covers about three
                        // reads.
                        qualcommRawCommand.ExecuteAsynchronousRead(portNumber, (byte)QcDiagCommandSubsystemIds.GsdiAsynResponse, 15000);

                        // At least 46 hex characters (23 bytes) are needed to read the status at
                        // 28–35 and the id at 36–39.
                        if (qualcommRawCommand.ResponseData.Length >= 46)
                        {
                            if (qualcommRawCommand.ResponseData.Substring(28, 8) == "00000000" && qualcommRawCommand.ResponseData.Substring(36, 4) == qualcommResponseStatus) //check status code and transation id
                            {
                                rtnVal = (int)CfcNexTestErrorCodes.Success;
                            }
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, methodname, "AsynchronousRead Response Data is less than expected.",
                            TraceEventType.Information, AddTimeToLogMessage);
                            System.Threading.Thread.Sleep(1000);
                            // continue goes to the loop condition, so the elapsed-time limit still
                            // applies.
                            continue;
                        }

                    } while (sw.ElapsedMilliseconds <= 35000 && rtnVal != (int)CfcNexTestErrorCodes.Success);

                    // Only the preset timeout value can remain here. It means no event with a zero
                    // status and a matching id arrived in time.
                    if (rtnVal == (int)CfcNexTestErrorCodes.UnlockingSubsidyLockTimedoutRealarmReceived)
                    {
                        Logger.LogMessage(LogGroup, methodname, "asynchronous read failed - is non-zero or transaction ID mismatch",
                            TraceEventType.Error, AddTimeToLogMessage);
                        rtnVal = (int)CfcNexTestErrorCodes.SetupCarrierCodesFailedToSendIsUnitLockRequest;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                        return rtnVal;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("response status returns non-zero status", rtnVal),
                        TraceEventType.Error, AddTimeToLogMessage);
                    rtnVal = (int)CfcNexTestErrorCodes.SetupCarrierCodesFailedToSendIsUnitLockRequest;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }

                if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                {
                    DisableEventReport disableEventReport = new DisableEventReport();
                    // Event reporting is disabled only on success; failure returns leave it
                    // enabled.
                    rtnVal = disableEventReport.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
            }
            catch (global::testcommandsharp.TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                rtnVal = (int)CfcNexTestErrorCodes.SetupCarrierCodesFailedToSendIsUnitLockRequest;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                rtnVal = (int)CfcNexTestErrorCodes.GeneralExceptionRaised;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return rtnVal;
        }
    }
}
