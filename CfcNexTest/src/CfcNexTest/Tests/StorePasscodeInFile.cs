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
    public class StorePasscodeInFile : BaseTest
    {
        /// <summary>
        /// The log group is the declaring type's name, "StorePasscodeInFile".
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
        /// Stores the passcode file entry with one fixed request and waits up to about 35 s for the
        /// phone's matching confirmation. Failures report SetupNwscpPasscodeInFileFailed.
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
                EnableEventReport enableEventReport = new EnableEventReport();
                rtnVal = enableEventReport.Execute(testname, portNumber, testcommandsharp, ref parametricdata);

                if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                {
                    LockedSetMask lockedSetMask = new LockedSetMask();
                    // The mask setup is delegated to LockedSetMask here instead of the inline
                    // get/zero/set sequence used by the other tests.
                    rtnVal = lockedSetMask.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }

                if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                {
                    //  Store "NwscpPasscode"

                    qualcommCommand = "4B21440001002F4E7773637050617373636F6465";

                    rtnVal = qualcommRawCommand.Execute(qualcommCommand, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds,
                        ReadTimeOutInMilliseconds);

                    if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("setup carrier codes ftm test command return fail code {0}", rtnVal),
                            TraceEventType.Error, AddTimeToLogMessage);
                        rtnVal = (int)CfcNexTestErrorCodes.SetupNwscpPasscodeInFileFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                        return rtnVal;
                    }
                }

                if (rtnVal != (int)CfcNexTestErrorCodes.Success)
                {
                    return rtnVal;
                }

                // Characters 8–15 of the hex reply, which are bytes 4–7, must be zero before any
                // confirmation is awaited.
                if (qualcommRawCommand.ResponseData.Substring(8, 8) == "00000000") //check status code
                {
                    // Bytes 8–9 are kept as the transaction id that the asynchronous event must
                    // carry.
                    qualcommResponseStatus = qualcommRawCommand.ResponseData.Substring(16, 4);

                    Stopwatch sw = Stopwatch.StartNew();
                    // Preset to the timeout code so a loop that ends without a match is reported
                    // as a failure.
                    rtnVal = (int)CfcNexTestErrorCodes.UnlockingSubsidyLockTimedoutRealarmReceived;

                    do
                    {
                        // Up to 15 s per read within the 35 s budget.
                        qualcommRawCommand.ExecuteAsynchronousRead(portNumber, (byte)QcDiagCommandSubsystemIds.GsdiAsynResponse, 15000);

                        // 46 hex characters (23 bytes) are the minimum before the status and id
                        // fields can be sliced.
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
                            // continue re-tests the loop condition, so short reads cannot extend
                            // past the time budget.
                            continue;
                        }

                    } while (sw.ElapsedMilliseconds <= 35000 && rtnVal != (int)CfcNexTestErrorCodes.Success);

                    if (rtnVal == (int)CfcNexTestErrorCodes.UnlockingSubsidyLockTimedoutRealarmReceived)
                    {
                        Logger.LogMessage(LogGroup, methodname, "asynchronous read failed - is non-zero or transaction ID mismatch",
                            TraceEventType.Error, AddTimeToLogMessage);

                        rtnVal = (int)CfcNexTestErrorCodes.SetupNwscpPasscodeInFileFailed;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                        return rtnVal;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("response status returns non-zero status", rtnVal),
                        TraceEventType.Error, AddTimeToLogMessage);
                    rtnVal = (int)CfcNexTestErrorCodes.SetupNwscpPasscodeInFileFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), rtnVal);
                    return rtnVal;
                }

                if (rtnVal == (int)CfcNexTestErrorCodes.Success)
                {
                    DisableEventReport disableEventReport = new DisableEventReport();
                    // Event reporting is turned off only after a confirmed store.
                    rtnVal = disableEventReport.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                }
            }
            catch (global::testcommandsharp.TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                rtnVal = (int)CfcNexTestErrorCodes.SetupNwscpPasscodeInFileFailed;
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
