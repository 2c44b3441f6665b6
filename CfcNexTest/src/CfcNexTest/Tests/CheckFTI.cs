/*
 * Reads the factory tracking record from the device and checks that each of ten process status
 * bytes shows a passed process. It then rebuilds the record and tests its checksum.
 * CheckFTINoChecksumP2K reports a bad checksum only by setting parametricdata.ResultReading to 1
 * while still returning 0, so the checksum alone never fails it. CheckFTIP2K runs the same checks
 * through base.Execute and turns the pair "returned 0, ResultReading is 1" into a checksum failure
 * code. Each Execute returns 0 on success or a CfcNexTestErrorCodes value, and puts the code name
 * or the exception text into parametricdata.ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;
using System.ComponentModel;

namespace CfcNexTest.Tests
{
    [Test(Code = "CFNSP2", Name = "CHECK_FTI_NO_CHECKSUM_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "checks if device passed all factory processes using P2K command")]
    public class CheckFTINoChecksumP2K : BaseTest
    {
       private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Set in a static initializer, where GetCurrentMethod is the type initializer, so
        /// DeclaringType.Name is this class's name. The derived class declares its own copy, so its
        /// log lines carry its own name.
        /// </summary>
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// When true, a status byte whose upper nibble is not all ones passes as soon as bit 7 is
        /// set, even if its low nibble is 0. When false, it needs both bit 7 and a nonzero low
        /// nibble.
        /// </summary>
        [TestParameter(DefaultValue = "false", Description = "whether to allow units that passed with 0 attempts as valid")]
        public bool IgnoreZeroPassAttempts { get; set; }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int resultReading = (int)CfcNexTestErrorCodes.ResultCodeNotSet;
            byte[] ProcessByte = null;
            testcommandsharp.Rdelem readInFactorySeemTestCommand = new testcommandsharp.Rdelem();
            CFactoryInfo FactoryInfo = new CFactoryInfo();
           
            try
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex),
                   TraceEventType.Information, AddTimeToLogMessage);
                readInFactorySeemTestCommand.Build(SetProductAttributes.FactorySeemLocationInHex);

                // On a nonzero reply code every check is skipped, and the else branch replaces the
                // code with WriteInFactoryInfoFailed, so the raw code reaches only the log.
                resultReading = readInFactorySeemTestCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (resultReading == 0)
                {
                    // The reply text is loaded into FactoryInfo, and every later GetData and
                    // BuildSeem call works on this loaded copy.
                    FactoryInfo.ConvertToString(readInFactorySeemTestCommand.GetTestCommandDataStringAscii(1));

                    for (int i = 0; i < 10; i++)
                    {
                        //check all process flags are success.
                        //4 bits for in progress are all 1.
                        ProcessByte = FactoryInfo.GetData(FactoryInfo.nProcessByteIndex + i);
                        // Worked cases: 0xF3 passes at once because its upper nibble is all ones.
                        // 0x83 passes in both modes (bit 7 set, low nibble 3). 0x80 passes only
                        // when IgnoreZeroPassAttempts is true, because its low nibble is 0. 0x45
                        // fails in both modes because bit 7 is clear.
                        if(0xF0 != (ProcessByte[0] & 0xF0))
                        {
                            //allowing if result is 0 passes are allowed.
                            if(IgnoreZeroPassAttempts)
                            {
                                //any error not found.
                                if((0x80 & ProcessByte[0]) != 0)
                                {
                                    continue;
                                }
                                resultReading = (int)CfcNexTestErrorCodes.CheckFTIValueIsNotVerified;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultReading);
                                // The loop stops at the first failing byte, so later bytes are not
                                // examined and ErrorMessage names only that one failure.
                                break;
                            }
                            //result is other than success, any error not found    
                            //result part should not be 0.
                            else if(((0x80 & ProcessByte[0]) == 0) ||
                                ((0x0F & ProcessByte[0]) == 0))
                            {
                                resultReading = (int)CfcNexTestErrorCodes.CheckFTIValueIsNotVerified;
                                parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultReading);
                                break;
                            }
                        }
                    }

                    //if process global result is fail then no need to do further checks
                    if(resultReading == 0)
                    {
                        //generate seem without chsum.
                        string tempSeem = String.Empty;
                        // tempSeem is filled through ref but is not used after this call; only the
                        // rebuilt state inside FactoryInfo matters for ValidateChecksum.
                        FactoryInfo.BuildSeem(ref tempSeem);

                        //while generating seem checksum error may be true hence checking checksum after generating seem.
                        if (!FactoryInfo.ValidateChecksum())
                        {
                            // The return code stays 0 here. This 1 is the only trace of a bad
                            // checksum, and CheckFTIP2K reads it after base.Execute returns.
                            parametricdata.ResultReading = 1f;
                        }
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory info failed with return code {0}", resultReading),
                                                            TraceEventType.Error, AddTimeToLogMessage);

                    // A failed read on this path reports WriteInFactoryInfoFailed, the same code
                    // the TestCommandException handler below uses.
                    resultReading = (int)CfcNexTestErrorCodes.WriteInFactoryInfoFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultReading);
                }
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                parametricdata.ErrorMessage = tEx.Message;
                resultReading = (int)CfcNexTestErrorCodes.WriteInFactoryInfoFailed;
                string errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tEx.ErrorCode,
                    tEx.Message, tEx.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error,
                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // Any other exception maps to GeneralException. The finally block logs exit on
                // every path, including this one.
                resultReading = (int)CfcNexTestErrorCodes.GeneralException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultReading;
        }
    }

    /// <summary>
    /// Adds a hard checksum requirement to the base check. It inherits IgnoreZeroPassAttempts, so
    /// the same status-byte rules apply.
    /// </summary>
    [Test(Code = "CFCKP2", Name = "CHECK_FTI_WITH_CHECKSUM_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "checks if device passed all factory processes using P2K command")]
    public class CheckFTIP2K : CheckFTINoChecksumP2K
    {
        private static string LogGroup
        {
            get { return loggroup; }
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// This nested enum hides the base class's enum of the same name and has the same two
        /// values.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int resultReading = (int)CfcNexTestErrorCodes.ResultCodeNotSet;

            try
            {
                // base.Execute does the read, the status-byte checks and the checksum test, and
                // turns its own exceptions into codes itself.
                resultReading = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                // Example: if base returns 0 with ResultReading 1, the result becomes
                // CheckFTIChecksumNotVerified. If base returns CheckFTIValueIsNotVerified, that
                // code passes through unchanged, because the checksum is never tested after a
                // status-byte failure.
                if ((0 == resultReading) && (1 == parametricdata.ResultReading))
                {
                    resultReading = (int)CfcNexTestErrorCodes.CheckFTIChecksumNotVerified;
                }
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                // This handler and the next catch what escapes base.Execute, such as an exception
                // from its logging outside its own try block, and map it the same way the base
                // does.
                parametricdata.ErrorMessage = tEx.Message;
                resultReading = (int)CfcNexTestErrorCodes.WriteInFactoryInfoFailed;
                string errorMessage = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tEx.ErrorCode,
                    tEx.Message, tEx.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string errorMessage = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error,
                      AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                resultReading = (int)CfcNexTestErrorCodes.GeneralException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultReading;
        }
    }
}
