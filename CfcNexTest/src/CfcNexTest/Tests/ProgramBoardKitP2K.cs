/*
 * Writes the order's board assembly part into the factory tracking block stored on the phone.
 * Execute first looks up BOARD_ASSEMBLY_PART in the order info. It then reads the block at the
 * product's factory location with an Rdelem command and parses the reply into a CFactoryInfo. It
 * replaces the board assembly field, rebuilds the block, updates its checksum and writes it back
 * to the same location with an STELEM command. A failed order lookup returns its own code, a
 * failed read is reported as CfcFailure, and exceptions become CfcFailure or UnknownError.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics;

using testcommandsharp;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The OrderInfo attribute declares BOARD_ASSEMBLY_PART as a required tag with
    /// OrderInfoBoardAssemblyPartFieldMissing as its error code, and Execute looks the same tag up
    /// with that same code.
    /// </summary>
    [Test(Code = "PBRDKT",
    Name = "PROGRAM_BOARD_KIT_P2K",
    Group = "FACTORYTRACKING",
    CqaGroup = "Factory Verification",
    Description = "programs board kit value in factory tracking info")]
    [OrderInfo(TagName = "BOARD_ASSEMBLY_PART",
               IsValueRequired = true,
               TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoBoardAssemblyPartFieldMissing)]
    public class ProgramBoardKitP2K : BaseTest
    {
        #region Constants

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        /// <summary>
        /// GetCurrentMethod here runs inside the type initializer, so DeclaringType is this class
        /// and the group is "ProgramBoardKitP2K"; each test class declares its own copy so its log
        /// lines carry its own name.
        /// </summary>
        static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        static string LogGroup // each class type will have its own LogGroup
        {
            get { return loggroup; }
        }
        #endregion

        #region Methods
        public override int Execute(string testname,
                                    int portNumber,
                                    testcommandclass testcommandsharp,
                                    ref ParametricDataStruct parametricdata)
        {
            string functionName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, functionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Starts as UnknownError, so any path that never assigns a result reports an unknown
            // error rather than a pass.
            int returnCode = (int)CfcNexTestErrorCodes.UnknownError;
            STELEM stelem = new STELEM();
            Rdelem rdelem = new Rdelem();
            CFactoryInfo factoryInfo = new CFactoryInfo();
            string boardAssemblyPart = string.Empty;

            try
            {
                // A non-Pass result returns at once, before any command reaches the phone; the
                // finally block still logs the exit.
                returnCode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "BOARD_ASSEMBLY_PART", false, CfcNexTestErrorCodes.OrderInfoBoardAssemblyPartFieldMissing, ref parametricdata, out boardAssemblyPart);
                if (returnCode != (int)CfcNexTestErrorCodes.Pass)
                {
                    return returnCode;
                }

                //Factory SEEM data starting address
                Logger.LogMessage(LogGroup, functionName, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex), TraceEventType.Information, AddTimeToLogMessage);
                // The read command is built from the hex location string alone and runs over the
                // network interface with the timeouts inherited from BaseTest.
                rdelem.Build(SetProductAttributes.FactorySeemLocationInHex);
                returnCode = rdelem.Execute(portNumber,
                                InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                WriteTimeOutInMilliseconds,
                                ReadTimeOutInMilliseconds);

                if (returnCode == (int)CfcNexTestErrorCodes.Pass)
                {
                    // The whole block is parsed from the ASCII reply so that the fields other than
                    // board assembly are written back as they were read.
                    factoryInfo.ConvertToString(rdelem.GetTestCommandDataStringAscii(1));

                    factoryInfo.SetData(factoryInfo.nBoardAssemblyIndex, boardAssemblyPart);

                    if (returnCode == (int)CfcNexTestErrorCodes.Pass)
                    {
                        string errorMessage = string.Empty;
                        // The field is set before the block is rebuilt and the checksum is updated
                        // after it, so the checksum is computed over data that already holds the
                        // new board assembly value.
                        factoryInfo.BuildSeem(ref errorMessage);

                        factoryInfo.UpdateChecksum();
                        string stelemString = new string(factoryInfo.GetSeemDataPointerAsCharArray());
                        Logger.LogMessage(LogGroup, functionName, string.Format("using factory seem location {0}, data {1}", SetProductAttributes.FactorySeemLocationInHex, stelemString), TraceEventType.Information, AddTimeToLogMessage);
                        // The write command is the same location string followed directly by the
                        // rebuilt block, so the block goes back to the address it was read from;
                        // the write's return code becomes the test result.
                        stelem.Build(SetProductAttributes.FactorySeemLocationInHex + stelemString);
                        returnCode = stelem.Execute(portNumber,
                                InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                                WriteTimeOutInMilliseconds,
                                ReadTimeOutInMilliseconds);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, functionName, string.Format("Reading of factory info failed with return code {0}", returnCode), TraceEventType.Error, AddTimeToLogMessage);
                    // The read's own code goes only to the log; the caller gets CfcFailure, and
                    // ErrorMessage is set to that enum member's name.
                    returnCode = (int)CfcNexTestErrorCodes.CfcFailure;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returnCode);
                }
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // Command-level exceptions are reported as CfcFailure here, while any other
                // exception falls to the next handler and becomes UnknownError.
                returnCode = (int)CfcNexTestErrorCodes.CfcFailure;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, functionName, message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                returnCode = (int)CfcNexTestErrorCodes.UnknownError;
            }
            finally
            {
                // Runs on every path, including the early return after the order lookup, so each
                // enter line has a matching exit line.
                Logger.LogMessage(LogGroup, functionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return returnCode;
        }
        #endregion
    }
}
