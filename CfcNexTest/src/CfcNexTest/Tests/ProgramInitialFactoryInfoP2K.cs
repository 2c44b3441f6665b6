/*
 * Programs the initial factory tracking record. It copies seven order-info fields and the unit's
 * TRACK_ID into a CFactoryInfo, stamps the version slot with "FE", builds the record, refreshes
 * its checksum, and writes it to the device with one STELEM command. Each lookup goes through a
 * CfcTestUtilities helper that receives parametricdata by ref. Any nonzero code from a helper ends
 * Execute at once, before anything is written. After a successful build, the STELEM reply code is
 * returned as it is; missing fields and exceptions give CfcNexTestErrorCodes values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using PnPDeviceManagement;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "PINFAC", Name = "PROGRAM_INITIAL_FTI_P2K", Group = "FACTORYTRACKING", CqaGroup = "Factory Verification", Description = "programs the initial factory tracking info")]
    public class ProgramInitialFactoryInfoP2K : BaseTest
    {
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
            testcommandsharp.STELEM writeInFactorySeemTestCommand = new testcommandsharp.STELEM();
            CFactoryInfo FactoryInfo = new CFactoryInfo();

            // orderInfoTagName is reused for each lookup and OrderInfoData is overwritten by each
            // out call, so each SetData must come right after its own lookup and before the next
            // one.
            string orderInfoTagName;
            string OrderInfoData = "";

            try
            {
                orderInfoTagName = "XCVR_MODEL";
                // The early return inside try still runs the finally block, so exit is logged even
                // when a field is missing.
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, false, CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                FactoryInfo.SetData(FactoryInfo.nModelNumberIndex, OrderInfoData);

                orderInfoTagName = "TOPTION";
                // TOPTION is the only order-info field here fetched with the third argument set to
                // true; every other field passes false.
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, true, CfcNexTestErrorCodes.OrderInfoTOptionFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                FactoryInfo.SetData(FactoryInfo.nTOptionIndex, OrderInfoData);

                orderInfoTagName = "ASSEMBLY_VERSION";
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, false, CfcNexTestErrorCodes.OrderInfoAssemblyVersionFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                FactoryInfo.SetData(FactoryInfo.nAssemblyVersionIndex, OrderInfoData);

                orderInfoTagName = "BOARD_VERSION";
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, false, CfcNexTestErrorCodes.OrderInfoBoardVersionFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                FactoryInfo.SetData(FactoryInfo.nBoardVersionIndex, OrderInfoData);

                orderInfoTagName = "PCB_VERSION";
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, false, CfcNexTestErrorCodes.OrderInfoPCBVersionFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }  
                FactoryInfo.SetData(FactoryInfo.nPCBVersionIndex, OrderInfoData);

                orderInfoTagName = "BOARD_ASSEMBLY_PART";
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, false, CfcNexTestErrorCodes.OrderInfoBoardAssemblyPartFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                FactoryInfo.SetData(FactoryInfo.nBoardAssemblyIndex, OrderInfoData);

                orderInfoTagName = "RADIO_DESCRIPTION";
                resultReading = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, orderInfoTagName, false, CfcNexTestErrorCodes.OrderInfoRadioDescriptionFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }
                FactoryInfo.SetData(FactoryInfo.nRadioDescriptionIndex, OrderInfoData);

                orderInfoTagName = "TRACK_ID";
                // TRACK_ID comes from the unit data set through GetUnitDataSetData, not from order
                // info, and fills the serial number slot.
                resultReading = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, orderInfoTagName, CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out OrderInfoData);
                if (resultReading != 0)
                {
                    return resultReading;
                }

                // A zero helper code does not prove a value was found. An empty TRACK_ID is
                // rejected here with SerialNumberMissing, so no record without a serial number is
                // written.
                if (String.IsNullOrEmpty(OrderInfoData))
                {
                    resultReading = (int)CfcNexTestErrorCodes.SerialNumberMissing;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), resultReading);
                    return resultReading;
                }

                FactoryInfo.SetData(FactoryInfo.nSerialNumberIndex, OrderInfoData);
                // The factory byte version slot always gets the fixed text "FE", whatever the
                // order info holds.
                FactoryInfo.SetData(FactoryInfo.nFactoryByteVersionIndex, "FE");
                string tempSeem = String.Empty;
                // BuildSeem assembles the record from all the slots set above. tempSeem is filled
                // through ref but is not used afterwards.
                FactoryInfo.BuildSeem(ref tempSeem);
                // The checksum is updated only after BuildSeem. This mirrors the CheckFTI tests,
                // which call ValidateChecksum only after rebuilding with BuildSeem.
                FactoryInfo.UpdateChecksum();
                string newData = new string(FactoryInfo.GetSeemDataPointerAsCharArray());

                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}, data {1}", SetProductAttributes.FactorySeemLocationInHex, newData),
                    TraceEventType.Information, AddTimeToLogMessage);
                // The command argument is the location hex string followed directly by the record
                // text, with no separator.
                writeInFactorySeemTestCommand.Build(SetProductAttributes.FactorySeemLocationInHex + newData);

                // The STELEM reply code is returned as it is, so a nonzero write result reaches
                // the caller without being mapped to a CfcNexTestErrorCodes value.
                resultReading = writeInFactorySeemTestCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
            }
            catch (testcommandsharp.TestCommandException tEx)
            {
                // TestCommandException maps to WriteInFactoryInfoFailed, and any other exception
                // to GeneralException. Both keep the exception text in ErrorMessage.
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
