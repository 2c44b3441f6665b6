/*
 * Runs a provisioning sequence on a device over the FTM interface: it reads NV item 8401 to learn
 * whether an authentication cookie is already provisioned and, if not, sends a key-programming raw
 * command, a key-read raw command and a cookie-provisioning raw command, then reads NV item 8401
 * again to confirm. Execute drives these steps in that fixed order and stops at the first one
 * whose status is not PASS, so the failing step's status, ErrorMessage and ResultReading become
 * the test result. The three raw-command helpers share one reply scheme: a single reply whose
 * status says work is still running triggers an asynchronous read before the final status check.
 * The derived classes differ only by the key blob they store in the shared obdmKeyBlob field
 * before delegating to the base Execute.
 */
using CfcNexTest.DataAccess;
using QualcommCommands;
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Registers the base variant under code POBFTM; the PreConditionEnum values below are the
    /// numbers that Execute and its helpers write into parametricdata.ResultReading.
    /// </summary>
    [Test(Code = "POBFTM", Name = "PROGRAM_OBDM", Group = "FTM", CqaGroup = "FTM", Description = "program obdm key")]
    public  class ProgramOBDMKeyFTM : BaseTest
    {
        /// <summary>
        /// ResultReading codes: 4 when the first status read already shows provisioning, 5 after a
        /// raw-command step reports success, and 6 when a step's reply or the final status check
        /// fails. Later steps overwrite earlier values, so the number left at the end comes from
        /// the last step that set it.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        };

        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns this class's
        /// constructor and DeclaringType is ProgramOBDMKeyFTM even on a derived instance. Methods
        /// declared here therefore always log under this name, while each derived class logs under
        /// its own.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Private, so it is neither inherited nor overridden: each class in the file reads its own
        /// loggroup through its own LogGroup.
        /// </summary>
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        /// <summary>
        /// Raw command string sent by ProgramOBDMKey. It is public and mutable, and the derived
        /// classes overwrite it at the start of their Execute, so its value at the moment
        /// ProgramOBDMKey runs decides which key is programmed.
        /// </summary>
        public string obdmKeyBlob = "<OBDM_KEY_BLOB>";


        /// <summary>
        /// read for OBDM cookie provisioning status.
        /// </summary>
        protected int ReadAuthenticationCookieProvisionStatus(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata, out bool provisionstatus)
        {
            // Starts as UnknownError, so an exception thrown by the NV read before any status is
            // assigned is returned as UnknownError instead of being promoted to FAIL_TTC_EXEC in
            // the catch below.
            int functionReturnStatus = (int)CfcNexTestErrorCodes.UnknownError;
            string methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            
            
            // Set before any device call, so every exit path, including failures and exceptions,
            // reports not provisioned unless the read data shows otherwise.
            provisionstatus = false;
           
            try
            {
                var nvRead = new QualcommCommands.NvItemRead();
                // This method treats NV item 8401 as the provisioning flag. Execute reads it
                // twice: once to decide whether to skip the sequence, and once at the end to
                // verify it.
                nvRead.NvItem = 8401;
                
                // The call's own status is checked before ItemData is looked at, so the data is
                // only examined after a PASS.
                functionReturnStatus = nvRead.Execute(portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                // A non-PASS device status is replaced by FAIL_TTC_RESPONSE. ErrorMessage receives
                // that enum member's name, and the original device code appears only in the log.
                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("ftm test command return fail code {0}", functionReturnStatus), TraceEventType.Error, AddTimeToLogMessage);
                    functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_TTC_RESPONSE;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), functionReturnStatus);
                    return functionReturnStatus;
                }

                // ItemData is converted to a hex string, and only a leading "01" counts as
                // provisioned. Any other leading text leaves provisionstatus false while the
                // method still returns PASS, which tells Execute to go on and program the key.
                if (Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(nvRead.ItemData, nvRead.ItemData.Count).StartsWith("01"))
                {
                    provisionstatus = true;                    
                }
            }
            catch (TestCommandException ttcEx)
            {
                // An inactive NV item is read as unprovisioned. The method returns PASS with
                // provisionstatus false, so Execute proceeds to programming instead of failing the
                // test.
                if (ttcEx.CmdSpecificErrorCode == TestCommandErrorCode.ReadWriteNVResponseVariableWasNotActiveError05)
                {
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("variable not active, so assuming not provisionied"), TraceEventType.Error, AddTimeToLogMessage);
                    provisionstatus = false;
                    functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
                    return functionReturnStatus;
                }

                // Any other command error fails the read. The status is promoted to FAIL_TTC_EXEC
                // only if it already held PASS. For example, an exception from the NV read's
                // Execute leaves UnknownError in place, while one raised after a PASS result
                // becomes FAIL_TTC_EXEC.
                parametricdata.ErrorMessage = ttcEx.Message;
                if (functionReturnStatus == (int)CfcNexTestErrorCodes.PASS)
                {
                    functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_TTC_EXEC;
                }
                // Error code, message and stack trace all go to the log, while ErrorMessage
                // carries only the exception message.
                string exMsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ttcEx.ErrorCode, ttcEx.Message, ttcEx.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached after a completed read, returning PASS, or after the catch has logged an
            // error other than an inactive NV item.
            return functionReturnStatus;
        }


        /// <summary>
        /// program obdm key.
        /// </summary>
        protected int ProgramOBDMKey(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {

            // Sends obdmKeyBlob as a raw command and interprets the status field of the last reply
            // packet. A lone reply with status 00000000 is success at once. A status of 01000000
            // means the operation is still running, so an asynchronous read follows. Anything else
            // falls through to the final check. TestCommandException is not caught here and
            // propagates to Execute's handler.
            int functionReturnStatus = (int)CfcNexTestErrorCodes.UnknownError;
            string methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Read at call time, so the value a derived class stored in obdmKeyBlob before calling
            // base.Execute is the one sent.
            string rawCommandBlob = this.obdmKeyBlob;
            QualcommCommands.QualcommRawCommand rawCommand = new QualcommCommands.QualcommRawCommand();

            string failureMessage = string.Empty;

            try
            {
                // The command's own return status is checked first; the reply content is examined
                // only when it is PASS.
                functionReturnStatus = rawCommand.Execute(rawCommandBlob, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    failureMessage = string.Format("Program OBDM Key Raw command failed, return status: {0}", functionReturnStatus);
                    Logger.LogMessage(this.LogGroup, methodName, failureMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = failureMessage;
                    return functionReturnStatus;
                }

                // get the response data
                // 80 56 06 xx xxxxxxxx
                // 80 56 06 01 01000000
                // 80 56 06 01 00000000
                // 80 56 06 xx 08000000

                // check for what we think is our response in the last packet
                int finalIndex = rawCommand.ResponseDataList.Count - 1;

                // The early path applies only when exactly one reply packet came back (finalIndex
                // 0) and it starts with 805606. With several packets, the code goes straight to
                // the final check on the last one. The status is the eight characters starting at
                // offset 24, so a reply shorter than 32 characters makes Substring throw
                // ArgumentOutOfRangeException. Execute's general catch turns that into
                // FAIL_BT2_INTERNAL.
                if (finalIndex == 0 && rawCommand.ResponseDataList[finalIndex].StartsWith("805606"))
                {
                    // success
                    if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("00000000"))
                    {
                        // Immediate success returns here with ResultReading 5, so no asynchronous
                        // read is started.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("programming success, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;

                        // we are done
                        return functionReturnStatus;
                    }
                    // working case
                    else if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("01000000"))
                    {
                        // For status 01000000 the method logs, then waits on
                        // ExecuteAsynchronousRead for the deferred reply. If that read fails, its
                        // status is returned with ErrorMessage set and ResultReading left
                        // unchanged.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("programming in progress, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);

                        // now read the asynchronous response
                        functionReturnStatus = rawCommand.ExecuteAsynchronousRead(portNumber, 0x80, 15000);

                        // On a PASS from the asynchronous read, control continues to the final
                        // check below, which inspects the entry at the same finalIndex.
                        if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                        {
                            failureMessage = string.Format("Program OBDM Key Raw command failed, return status: {0}", functionReturnStatus);
                            Logger.LogMessage(this.LogGroup, methodName, failureMessage, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = failureMessage;
                            return functionReturnStatus;
                        }
                    }
                }

                // check for result
                // 80 56 06 xx xxxxxxxx
                // 80 56 06 01 00000000
                // 80 56 06 xx 08000000
                if (rawCommand.ResponseDataList[finalIndex].StartsWith("805606"))
                {
                    // success
                    if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("00000000") ||
                        rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("08000000"))
                    {
                        // The final check accepts 00000000 or 08000000 as success. For example, a
                        // single reply with status 08000000 matches neither early branch, falls
                        // through, and is accepted here with PASS and ResultReading 5.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("programming success, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;
                    }
                    else
                    {
                        // Any other status behind the right prefix fails with FTM_OBDM_CP_FAILED
                        // and ResultReading 6. If the last packet lacks the prefix, neither branch
                        // runs, and the PASS from the raw command is returned with ResultReading
                        // untouched.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("programming failed, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.FTM_OBDM_CP_FAILED;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgramFailed;
                    }
                }
            }
            finally
            {
                // Logs exit on every path, including early returns and exceptions propagating to
                // Execute.
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return functionReturnStatus;
        }

        
        /// <summary>
        /// read obdm key.
        /// </summary>
        protected int ReadOBDMKey(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Uses the same reply handling as ProgramOBDMKey, but with a fixed request and the
            // 805607 prefix. Its final check accepts only 00000000 as success.
            int functionReturnStatus = (int)CfcNexTestErrorCodes.UnknownError;
            string methodName = MethodBase.GetCurrentMethod().Name;
           
            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Fixed request. The expected reply prefix 805607 equals its first six hex characters.
            string rawCommandBlob = "80560700010000000200000000000000";
            QualcommCommands.QualcommRawCommand rawCommand = new QualcommCommands.QualcommRawCommand();

            string failureMessage = string.Empty;

            try
            {
                // A non-PASS return from the command is passed straight back to Execute, with the
                // formatted message stored as ErrorMessage.
                functionReturnStatus = rawCommand.Execute(rawCommandBlob, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    failureMessage = string.Format("Read OBDM Key Raw command failed, return status: {0}", functionReturnStatus);
                    Logger.LogMessage(this.LogGroup, methodName, failureMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = failureMessage;
                    return functionReturnStatus;
                }

                // get the response data
                // 80 56 07 xx xxxxxxxxxx
                // 80 56 07 01 01000000... at the beginning, then later
                // 80 56 07 01 00000000...

                // check for what we think is our response in the last packet
                int finalIndex = rawCommand.ResponseDataList.Count - 1;

                // As in ProgramOBDMKey, the early path requires exactly one reply packet. Multiple
                // packets skip to the final check on the last packet.
                if (finalIndex == 0 && rawCommand.ResponseDataList[finalIndex].StartsWith("805607"))
                {
                    // success
                    if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("00000000"))
                    {
                        // A successful read also sets ResultReading to 5 (OBDMKeyProgrammed),
                        // overwriting the value from programming with the same number.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("reading success, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;

                        // we are done
                        return functionReturnStatus;
                    }
                    // working case
                    else if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("01000000"))
                    {
                        // Status 01000000 leads to the asynchronous read of the deferred reply,
                        // with the same arguments used by the other helpers.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("reading in progress, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);

                        // now read the asynchronous response
                        functionReturnStatus = rawCommand.ExecuteAsynchronousRead(portNumber, 0x80, 15000);

                        // If the deferred read fails, the method ends with that read's status and
                        // ErrorMessage set, and ResultReading keeps its previous value.
                        if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                        {
                            failureMessage = string.Format("Program OBDM Key Raw command failed, return status: {0}", functionReturnStatus);
                            Logger.LogMessage(this.LogGroup, methodName, failureMessage, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = failureMessage;
                            return functionReturnStatus;
                        }
                    }
                }

                // check for result
                // 805607 xx xxxxxxxxxx
                // 805607 xx 00000000...
                if (rawCommand.ResponseDataList[finalIndex].StartsWith("805607"))
                {
                    // success
                    if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("00000000"))
                    {
                        // Only 00000000 passes here; 08000000 is not accepted by this step.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("reading success, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;
                    }
                    // failure case
                    else
                    {
                        // Every other status behind the prefix gives FTM_OBDM_CP_FAILED and
                        // ResultReading 6, which makes Execute stop before the cookie is
                        // provisioned.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("reading failed, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.FTM_OBDM_CP_FAILED;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgramFailed;
                    }
                }


            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return functionReturnStatus;
        }
        
        /// <summary>
        /// provision authentication cookie.
        /// </summary>
        protected int ProvisionAuthenticationCookie(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Sends the short cookie-provisioning request and applies the same single-packet early
            // check, optional asynchronous read and final status check as the other raw-command
            // helpers, keyed on the 805605 prefix.
            int functionReturnStatus = (int)CfcNexTestErrorCodes.UnknownError;
            string methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The expected reply prefix 805605 equals the first six characters of this request.
            string rawCommandBlob = "80560500";
            QualcommCommands.QualcommRawCommand rawCommand = new QualcommCommands.QualcommRawCommand();

            string failureMessage = string.Empty;

            try
            {
                // As in the other helpers, a non-PASS return here ends the method before any reply
                // is parsed.
                functionReturnStatus = rawCommand.Execute(rawCommandBlob, portNumber, SetProductAttributes.FtmInterfaceType, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    failureMessage = string.Format("provision Authentication Cookie Raw command failed, return status: {0}", functionReturnStatus);
                    Logger.LogMessage(this.LogGroup, methodName, failureMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = failureMessage;
                    return functionReturnStatus;
                }

                // get the response data
                // 80 56 05 xx xxxxxxxx
                // 80 56 05 01 01000000
                // 80 56 05 01 00000000
                // 80 56 05 xx 08000000

                // check for what we think is our response in the last packet
                int finalIndex = rawCommand.ResponseDataList.Count - 1;

                // Early path: exactly one reply packet with the 805605 prefix. Otherwise the final
                // check runs directly on the last packet.
                if (finalIndex == 0 && rawCommand.ResponseDataList[finalIndex].StartsWith("805605"))
                {
                    // success
                    if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("00000000"))
                    {
                        // Success here records ResultReading 5, but Execute still requires the
                        // later NV read to confirm the cookie.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("provision authentication cookie success, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;

                        // we are done
                        return functionReturnStatus;
                    }
                    // working case
                    else if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("01000000"))
                    {
                        // Status 01000000 means the cookie operation is still running, so the
                        // method waits for the asynchronous reply before the final check.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("provision authentication cookie in progress, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);

                        // now read the asynchronous response
                        functionReturnStatus = rawCommand.ExecuteAsynchronousRead(portNumber, 0x80, 15000);

                        // A failed asynchronous read returns its own status with ErrorMessage set.
                        if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                        {
                            failureMessage = string.Format("Provision Authentication Cookie command failed, return status: {0}", functionReturnStatus);
                            Logger.LogMessage(this.LogGroup, methodName, failureMessage, TraceEventType.Error, AddTimeToLogMessage);
                            parametricdata.ErrorMessage = failureMessage;
                            return functionReturnStatus;
                        }
                    }
                }

                // check for result
                // 80 56 05 xx xxxxxxxx
                // 80 56 05 01 00000000
                // 80 56 05 xx 08000000
                if (rawCommand.ResponseDataList[finalIndex].StartsWith("805605"))
                {
                    // success
                    if (rawCommand.ResponseDataList[finalIndex].Substring(24, 8).Equals("00000000"))
                    {
                        // Only 00000000 passes the final check; every other status behind the
                        // prefix, 08000000 included, goes to the failure branch.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("reading success, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgrammed;
                    }
                    else
                    {
                        // Failure yields FTM_OBDM_CP_FAILED and ResultReading 6, and Execute
                        // returns this status without the confirming status read.
                        Logger.LogMessage(this.LogGroup, methodName, string.Format("reading failed, response returned {0}", rawCommand.ResponseDataList[finalIndex]), TraceEventType.Error, AddTimeToLogMessage);
                        functionReturnStatus = (int)CfcNexTestErrorCodes.FTM_OBDM_CP_FAILED;
                        parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgramFailed;
                    }
                }


            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return functionReturnStatus;
        }
        
        /// <summary>
        /// Runs the steps strictly in order: status read, key program, key read, cookie provision,
        /// status re-read. The method returns on the first non-PASS status, leaving that step's
        /// ErrorMessage and ResultReading in parametricdata.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // default to success
            int functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;

            string statusMessage = string.Empty;

            // Serves as the out target of both status reads; its value after the second read
            // decides the final check.
            bool isKeyProvisioned = false;
            

            try
            {
                // A failure of the first status read (not the inactive-item case, which returns
                // PASS) ends the test before any raw command is sent.
                functionReturnStatus = this.ReadAuthenticationCookieProvisionStatus(testname, portNumber, testcommandsharp, ref parametricdata, out isKeyProvisioned);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    return functionReturnStatus;
                }

                // An already provisioned device short-circuits the sequence with PASS and
                // ResultReading 4, so rerunning the test on a finished unit sends no programming
                // commands.
                if (isKeyProvisioned)
                {
                    // treat existing key as success
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("Skipping, key already provisioned"), TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyAlreadyProgrammed;
                    return functionReturnStatus;
                }

                // Programming comes before the key read and cookie steps; a failure here returns
                // its status before any later command is sent.
                functionReturnStatus = this.ProgramOBDMKey(testname, portNumber, testcommandsharp, ref parametricdata);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    return functionReturnStatus;
                }

                // The key read runs only after programming returned PASS, and its result decides
                // whether the cookie step is attempted.
                functionReturnStatus = this.ReadOBDMKey(testname, portNumber, testcommandsharp, ref parametricdata);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    return functionReturnStatus;
                }


                // Cookie provisioning runs only after both key steps returned PASS.
                functionReturnStatus = this.ProvisionAuthenticationCookie(testname, portNumber, testcommandsharp, ref parametricdata);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    return functionReturnStatus;
                }

                // The second status read checks the flag on the device instead of relying only on
                // the raw-command reply.
                functionReturnStatus = this.ReadAuthenticationCookieProvisionStatus(testname, portNumber, testcommandsharp, ref parametricdata, out isKeyProvisioned);

                if (functionReturnStatus != (int)CfcNexTestErrorCodes.PASS)
                {
                    return functionReturnStatus;
                }

                // ensure the cookie was provisioned
                if (!isKeyProvisioned)
                {
                    // All commands succeeded but NV item 8401 still does not start with 01. The
                    // test fails with FTM_OBDM_CP_FAILED, that member's name as ErrorMessage, and
                    // ResultReading 6.
                    Logger.LogMessage(this.LogGroup, methodName, string.Format("key not provisioned"), TraceEventType.Error, AddTimeToLogMessage);
                    functionReturnStatus = (int)CfcNexTestErrorCodes.FTM_OBDM_CP_FAILED;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), functionReturnStatus);
                    parametricdata.ResultReading = (int)PreConditionEnum.OBDMKeyProgramFailed;
                    return functionReturnStatus;
                }
            }
            catch (TestCommandException ttcEx)
            {
                // Because each non-PASS step result is returned at once, a TestCommandException
                // from a helper arrives while the status still holds PASS, so it is reported as
                // FAIL_TTC_EXEC.
                parametricdata.ErrorMessage = ttcEx.Message;
                if (functionReturnStatus == (int)CfcNexTestErrorCodes.PASS)
                {
                    functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_TTC_EXEC;
                }
                string exMsg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ttcEx.ErrorCode, ttcEx.Message, ttcEx.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, such as a Substring range error on a short reply, becomes
                // FAIL_BT2_INTERNAL with the exception message as ErrorMessage.
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_BT2_INTERNAL;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return functionReturnStatus;
        }
    }


    /// <summary>
    /// specifically use this obdm key with
    /// 8992
    /// </summary>
    [Test(Code = "POBAPQ", Name = "PROGRAM_OBDM_8992", Group = "FTM", CqaGroup = "FTM", Description = "program obdm key")]
    public class ProgramOBDMKey8992FTM : ProgramOBDMKeyFTM
    {
        /// <summary>
        /// Hides the base enum with identical values. The base Execute and helpers still write the
        /// base enum's numbers, which match these.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        };

        /// <summary>
        /// Initialised in this class's constructor, so it holds ProgramOBDMKey8992FTM. Only this
        /// wrapper's enter, exit and exception messages use it; base.Execute logs under the base
        /// class name.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        /// <summary>
        /// Selects this variant's key blob and runs the base sequence. The assignment must precede
        /// base.Execute because ProgramOBDMKey reads obdmKeyBlob when it runs, and the value stays
        /// in the field after the call.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
            try
            {
                this.obdmKeyBlob = "<OBDM_KEY_BLOB_8992>";
                // Returns the base sequence's status and parametric data as produced; this wrapper
                // adds only logging.
                functionReturnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (Exception ex)
            {
                // base.Execute turns its own exceptions into status codes, so this handler sees
                // only exceptions that escape it, mapping them to FAIL_BT2_INTERNAL in the same
                // way.
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_BT2_INTERNAL;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return functionReturnStatus;
        }
    }

    /// <summary>
    /// specifically use this obdm key with
    /// 8994
    /// </summary>
    [Test(Code = "POBAPQ", Name = "PROGRAM_OBDM_8994", Group = "FTM", CqaGroup = "FTM", Description = "program obdm key")]
    public class ProgramOBDMKey8994FTM : ProgramOBDMKeyFTM
    {
        /// <summary>
        /// Same hidden enum as the other variants, with unchanged values.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        };

        /// <summary>
        /// Resolves to ProgramOBDMKey8994FTM for this wrapper's own log messages.
        /// </summary>
        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
            try
            {
                // Stores the 8994 blob before delegating; otherwise this variant behaves like the
                // 8992 wrapper.
                this.obdmKeyBlob = "<OBDM_KEY_BLOB_8994>";
                functionReturnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_BT2_INTERNAL;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return functionReturnStatus;
        }
    }

    /// <summary>
    /// specifically use this obdm key with
    /// 8939
    /// </summary>
    [Test(Code = "POBAPQ", Name = "PROGRAM_OBDM_8939", Group = "FTM", CqaGroup = "FTM", Description = "program obdm key")]
    public class ProgramOBDMKey8939FTM : ProgramOBDMKeyFTM
    {
        /// <summary>
        /// Same hidden enum as the other variants, with unchanged values.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        };

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
            try
            {
                // Stores the 8939 blob before delegating so ProgramOBDMKey sends it.
                this.obdmKeyBlob = "<OBDM_KEY_BLOB_8939>";
                functionReturnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_BT2_INTERNAL;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return functionReturnStatus;
        }
    }

    /// <summary>
    /// specifically use this obdm key with
    /// 8084
    /// </summary>
    [Test(Code = "POBAPQ", Name = "PROGRAM_OBDM_8084", Group = "FTM", CqaGroup = "FTM", Description = "program obdm key")]
    public class ProgramOBDMKey8084FTM : ProgramOBDMKeyFTM
    {
        /// <summary>
        /// Same hidden enum as the other variants, with unchanged values.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        };

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
            try
            {
                // Stores the 8084 blob before delegating so ProgramOBDMKey sends it.
                this.obdmKeyBlob = "<OBDM_KEY_BLOB_8084>";
                functionReturnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_BT2_INTERNAL;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return functionReturnStatus;
        }
    }

    /// <summary>
    /// specifically use this obdm key with
    /// 8996
    /// </summary>
    [Test(Code = "POBAPQ", Name = "PROGRAM_OBDM_8996", Group = "FTM", CqaGroup = "FTM", Description = "program obdm key")]
    public class ProgramOBDMKey8996FTM : ProgramOBDMKeyFTM
    {
        /// <summary>
        /// Same hidden enum as the other variants, with unchanged values.
        /// </summary>
        [PreCondition]
        public new enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            OBDMKeyAlreadyProgrammed = 4,
            OBDMKeyProgrammed = 5,
            OBDMKeyProgramFailed = 6
        };

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return this.loggroup; }
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(this.LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int functionReturnStatus = (int)CfcNexTestErrorCodes.PASS;
            try
            {
                // Stores the 8996 blob before delegating so ProgramOBDMKey sends it.
                this.obdmKeyBlob = "<OBDM_KEY_BLOB_8996>";
                functionReturnStatus = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(this.LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string exMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(this.LogGroup, methodName, exMsg, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                functionReturnStatus = (int)CfcNexTestErrorCodes.FAIL_BT2_INTERNAL;
            }
            finally
            {
                Logger.LogMessage(this.LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            // Returns the base sequence's status unchanged unless an exception escaped it, in
            // which case it returns FAIL_BT2_INTERNAL.
            return functionReturnStatus;
        }
    }
}
