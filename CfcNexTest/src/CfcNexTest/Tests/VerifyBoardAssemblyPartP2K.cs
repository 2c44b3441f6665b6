/*
 * Reads the board assembly part number from the device's factory tracking record. It checks the
 * number against the values order info allows: the comma-separated ALLOWABLE_BOARD_ASSEMBLY_PART
 * list plus the single BOARD_ASSEMBLY_PART value. A case-insensitive match returns 0. No match
 * returns VerifyBoardAssemblyPartInFactoryMismatch, with both sides in the message. Whatever the
 * outcome, the finally block stores the value read, or an empty string if nothing was read, in
 * CurrentPhoneIdentifiers.PhoneBoardAssemblyPartNumber for later tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using CfcNexTest.DataAccess;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "VBRDP2", Name = "VERIFY_BOARD_ASSEMBLY_PART_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "Verify Board Kit # using P2K command")]
	[OrderInfo(TagName = "ALLOWABLE_BOARD_ASSEMBLY_PART", IsValueRequired = false, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoAllowableBoardAssemblyPartFieldMissing)]
	[OrderInfo(TagName = "BOARD_ASSEMBLY_PART", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoBoardAssemblyPartFieldMissing)]
    public class VerifyBoardAssemblyPartP2K : BaseTest
    {
        /// <summary>
        /// Cleared at the start of each Execute, so a value from an earlier run is never published
        /// when this run fails before reading.
        /// </summary>
        public string BoardAssemblyPartNumber { get; set; }

        private static string LogGroup
        {
            get { return loggroup; }
        }

        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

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
            testcommandsharp.Rdelem readInFactorySeemTestCommand = new testcommandsharp.Rdelem();
            CFactoryInfo FactoryInfo = new CFactoryInfo();

            this.BoardAssemblyPartNumber = string.Empty;

            string boardAssemblyPart = string.Empty;
            string orderInfoTagName = "ALLOWABLE_BOARD_ASSEMBLY_PART";

            try
            {
                // A nonzero helper code ends Execute here. The finally block still runs and
                // publishes an empty part number.
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, true, CfcNexTestErrorCodes.OrderInfoAllowableBoardAssemblyPartFieldMissing, ref parametricdata, out boardAssemblyPart);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                // split the allowable values on comma into a list
                List<string> boardAssemblyList = new List<string>();
                if (!string.IsNullOrEmpty(boardAssemblyPart))
                {
                    // Split does not trim. "AB1,CD2" gives "AB1" and "CD2", but "AB1, CD2" gives "
                    // CD2" with a leading space, which will not match "CD2".
                    boardAssemblyList = boardAssemblyPart.Split(',').ToList();
                }

                boardAssemblyPart = string.Empty;
                orderInfoTagName = "BOARD_ASSEMBLY_PART";

                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, true, CfcNexTestErrorCodes.OrderInfoBoardAssemblyPartFieldMissing, ref parametricdata, out boardAssemblyPart);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                // An empty BOARD_ASSEMBLY_PART adds nothing. If both fields are empty, the list
                // stays empty and any device value fails as a mismatch.
                if (!string.IsNullOrEmpty(boardAssemblyPart))
                {
                    boardAssemblyList.Add(boardAssemblyPart);
                }

                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex),
                    TraceEventType.Information, AddTimeToLogMessage);
                // The read location comes from SetProductAttributes, the same source the CheckFTI
                // tests read from.
                readInFactorySeemTestCommand.Build(SetProductAttributes.FactorySeemLocationInHex);

                resultReading = readInFactorySeemTestCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (resultReading == 0)
                {
                    FactoryInfo.ConvertToString(readInFactorySeemTestCommand.GetTestCommandDataStringAscii(1));
                    // The part number is taken from the board assembly slot of the record loaded
                    // on the line above.
                    this.BoardAssemblyPartNumber = FactoryInfo.GetDataAsString(FactoryInfo.nBoardAssemblyIndex);

                    // Only letter case is ignored, so "ab1" on the device matches "AB1" in the
                    // list.
                    if (boardAssemblyList.Exists(x => x.Equals(this.BoardAssemblyPartNumber, StringComparison.OrdinalIgnoreCase)))
                    {
                        resultReading = 0;
                    }
                    else
                    {
                        string errorMessage = string.Format("business system BOARD_ASSEMBLY_PART or ALLOWABLE_BOARD_ASSEMBLY_PART values {0} does not contain phone value {1}", 
                            string.Join(",", boardAssemblyList.ToArray()), this.BoardAssemblyPartNumber);
                        Logger.LogMessage(LogGroup, methodName, errorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        resultReading= (int)CfcNexTestErrorCodes.VerifyBoardAssemblyPartInFactoryMismatch;
                        // ErrorMessage gets the full text with both the allowed list and the
                        // device value, not the code name.
                        parametricdata.ErrorMessage = errorMessage;
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory info failed with return code {0}", resultReading),
                                                            TraceEventType.Error, AddTimeToLogMessage);

                    // A failed read leaves BoardAssemblyPartNumber empty, so an empty value is
                    // what later tests receive.
                    resultReading = (int)CfcNexTestErrorCodes.ReadInFactoryInfoFailed;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultReading);
                }
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                parametricdata.ErrorMessage = tEx.Message;
                resultReading = (int)CfcNexTestErrorCodes.ReadInFactoryInfoFailed;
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
                // set the UUT attribute for later tests
                CurrentPhoneIdentifiers.PhoneBoardAssemblyPartNumber = this.BoardAssemblyPartNumber;

                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return resultReading;
        }
    }
}
