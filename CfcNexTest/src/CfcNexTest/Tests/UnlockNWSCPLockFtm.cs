using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using Pritatro.DraleBex;

using CfcNexTest.DataAccess;
using QualcommCommands;
using Pritatro.DraleBex.Conversions;

namespace CfcNexTest.Tests
{
    [Test(Code = "UNLOCK",
          Name = "UNLOCK_NWSCP_LOCK",
          Group = "SUBSIDY_LOCK",
          Description = "unlocks the nwscp subsidy lock")]
    [UnitDataSet(FieldName = "SUBSIDY_LOCK_GSM_NWSCP", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing)]
    public class UnlockNWSCPLockFtm : BaseTest
    {
        /// <summary>
        /// The log group is the declaring type's name, so every log line from this test is tagged
        /// "UnlockNWSCPLockFtm".
        /// </summary>
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// The framework reads these values as result readings. 0 means the test ran; 3 means it
        /// was skipped because its precondition did not hold.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// Unlocks the NWSCP subsidy lock with the 8-digit code from the SUBSIDY_LOCK_GSM_NWSCP
        /// unit data field. It then waits up to about 35 s for the phone's asynchronous
        /// confirmation. On success it clears CurrentPhoneIdentifiers.IsUnitSubsidyLocked.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int rtnVal = (int)CfcNexTestErrorCodes.Success;
            string unitDataSetField = "SUBSIDY_LOCK_GSM_NWSCP";

            string lockKeyValue = string.Empty;
            string machinedValue;

            string qualcommCommand;
            string qualcommResponseStatus;

            QualcommRawCommand qualcommRawCommand = new QualcommRawCommand();
            GetMaskRequest getMaskRequest = new GetMaskRequest();
            SetMaskRequest setMaskRequest = new SetMaskRequest();

            try
            {
                // A unit that is not subsidy locked is not failed. Its reading is set to
                // TestSkipped (3) and Success is returned, so no diagnostic traffic is sent.
                if (!CurrentPhoneIdentifiers.IsUnitSubsidyLocked)
                {
                    parametricdata.ResultReading = ((int)PreConditionEnum.TestSkipped);
                    return rtnVal;
                }

                EnableEventReport enableEventReport = new EnableEventReport();
                // Event reporting has to be on before the phone can push the unlock confirmation
                // that the read loop below waits for.
                rtnVal = enableEventReport.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                // If enabling event reports fails, only the mask setup is skipped. rtnVal is
                // overwritten by the key lookup below, so the unlock request is still sent.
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
                        rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
                        return rtnVal;
                    }

                    setMaskRequest.Pad = 0;
                    // The bit count is copied from the phone's current mask so the mask written
                    // back has the size the phone reported.
                    setMaskRequest.NumBits = getMaskRequest.NumBits;

                    List<byte> listBytes = getMaskRequest.Mask;

                    // Every byte is cleared first, so after the next call only the
                    // provisioning-control event is enabled and no unrelated events reach the
                    // asynchronous read.
                    for (int i = 0; i < listBytes.Count; i++)
                    {
                        listBytes[i] = 0;
                    }

                    setMaskRequest.SetEventIdEnable((uint)QualcommCommands.QcEventId.GsdiPersoErrorProvCtrlMsg, true, ref listBytes);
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
                        rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
                        return rtnVal;
                    }
                }

                // get the subsidy lock key value 
                rtnVal = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, unitDataSetField, CfcNexTestErrorCodes.UnitDataSetNWSCPFieldMissing,
                                                             ref parametricdata, out lockKeyValue);
                if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                {  // no subsidy lock key value... 
                    return rtnVal;
                }

                // The key must be exactly 8 characters, all decimal digits, before it is converted
                // and sent. Any other length or content fails the unlock without touching the
                // phone.
                if (!CfcTestUtilities.ValidateLength(lockKeyValue, 8, 8) || !CfcTestUtilities.IsDecimal(lockKeyValue))
                {
                    Logger.LogMessage(LogGroup, methodname, "invalid lockcode from business system",
                        TraceEventType.Error, AddTimeToLogMessage);
                    rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }

                // Each ASCII digit becomes two hex characters. For example, "12345678" becomes
                // "3132333435363738", which is 16 characters and 8 bytes.
                machinedValue = Conversion.AsciiStringToHexString(lockKeyValue);

                // The frame is 12 hex characters of fixed prefix, 16 of key and a trailing "00":
                // 30 hex characters, or 15 bytes, in total.
                qualcommCommand = "4B2141000100" + machinedValue + "00";

                rtnVal = qualcommRawCommand.Execute(qualcommCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds,
                    ReadTimeOutInMilliseconds);

                if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("unlock subsidy lock request ftm test command return fail code {0}", rtnVal),
                        TraceEventType.Error, AddTimeToLogMessage);

                    rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }

                // Gives the phone a second to act on the request before the response and the
                // asynchronous result are examined.
                System.Threading.Thread.Sleep(1000);

                // ResponseData is a hex string, so characters 8–15 are response bytes 4–7: the
                // synchronous status, which must be all zero.
                if (qualcommRawCommand.ResponseData.Substring(8, 8) == "00000000") //check status code
                {
                    // Characters 16–19, bytes 8–9, are kept as the transaction id. The
                    // asynchronous confirmation must carry the same id, so a stale event from
                    // another request is not taken as this one.
                    qualcommResponseStatus = qualcommRawCommand.ResponseData.Substring(16, 4);

                    Stopwatch sw = Stopwatch.StartNew();
                    // The timeout code is preset so that leaving the loop without a matching event
                    // reports failure.
                    rtnVal = (int)CfcNexTestErrorCodes.UnlockingSubsidyLockTimedoutRealarmReceived;

                    do
                    {
                        // Each read may block for up to 15 s. With the 35 s budget this allows
                        // roughly three reads, the last of which can start just before the budget
                        // runs out.
                        qualcommRawCommand.ExecuteAsynchronousRead(portNumber, (byte)QcDiagCommandSubsystemIds.GsdiAsynResponse, 15000);

                        // 46 hex characters are 23 bytes, enough to hold the status at characters
                        // 28–35 and the transaction id at 36–39. Shorter data must not be sliced.
                        if (qualcommRawCommand.ResponseData.Length >= 46)
                        {
                            if (qualcommRawCommand.ResponseData.Substring(28, 8) == "00000000" && qualcommRawCommand.ResponseData.Substring(36, 4) == qualcommResponseStatus) //check status code and transation id
                            {
                                // Success needs both a zero status (bytes 14–17) and the
                                // transaction id from the synchronous reply; either mismatch keeps
                                // the loop reading.
                                rtnVal = (int)CfcNexTestErrorCodes.Success;
                            }
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, methodname, "AsynchronousRead Response Data is less than expected.",
                            TraceEventType.Information, AddTimeToLogMessage);
                            System.Threading.Thread.Sleep(1000);
                            // In a do-while, continue jumps to the loop condition, so the 35 s
                            // budget still bounds repeated short reads.
                            continue;
                        }

                    } while (sw.ElapsedMilliseconds <= 35000 && rtnVal != (int)CfcNexTestErrorCodes.Success);

                    if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                    {
                        if (qualcommRawCommand.ResponseData.Substring(28, 8) == "00000000")
                        {
                            // Later steps read this flag, so it is cleared only after the phone
                            // has confirmed the unlock.
                            CurrentPhoneIdentifiers.IsUnitSubsidyLocked = false;
                            Logger.LogMessage(LogGroup, methodname, string.Format("Device is successfully UnLocked"),
                            TraceEventType.Information, AddTimeToLogMessage);
                        }
                        else
                        {
                            Logger.LogMessage(LogGroup, methodname, string.Format("failed to unlock device"),
                            TraceEventType.Error, AddTimeToLogMessage);

                            rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                            return rtnVal;
                        }
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, methodname, "asynchronous read failed - is non-zero or transaction ID mismatch",
                            TraceEventType.Error, AddTimeToLogMessage);
                        rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                        return rtnVal;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("response status returns non-zero status", rtnVal),
                        TraceEventType.Error, AddTimeToLogMessage);
                    rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }

                if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                {
                    DisableEventReport disableEventReport = new DisableEventReport();
                    // Event reporting is turned off only on the success path; every failure return
                    // above leaves it on.
                    rtnVal = disableEventReport.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
            }

            catch (global::testcommandsharp.TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                rtnVal = (int)CfcNexTestErrorCodes.UnLockNWSCPSubsidyLockFailed;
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
