/*
 * Writes the transceiver model from the unit's order information into the phone's factory tracking
 * record, using a read-modify-write over P2K commands on the network interface. The XCVR_MODEL tag
 * is fetched first. An Rdelem read of the record at SetProductAttributes.FactorySeemLocationInHex
 * is then parsed into a CFactoryInfo, and the model number field is set. The record is rebuilt,
 * its checksum is updated, and a STELEM command writes the location plus the data back. A failed
 * read becomes P2KCommandFailure2, while the write's own return code is passed through unchanged.
 */
using System;
using System.Reflection;
using testcommandsharp;
using PnPDeviceManagement;

namespace CfcNexTest.Tests
{
    [Test(Code = "PFXCVR",
        Name = "PROGRAM_XCVR_P2K",
        Group = "FACTORYTRACKING",
        CqaGroup = "Factory Verification",
        Description = "programs xcvr value in factory tracking info")]
    [OrderInfo(TagName = "XCVR_MODEL",
        IsValueRequired = true,
        TagOrValueMissingErrorCode = CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing)]

    public class ProgramXcvrP2K : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3, // not applicable for the given phone device
        }
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp,
           ref DataAccess.ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int retcode = (int)CfcNexTestErrorCodes.BaseErrorCode;
            STELEM command = new STELEM();
            Rdelem queryCommand = new Rdelem();
            CFactoryInfo factoryInfo = new CFactoryInfo();
            string transceiverModel = String.Empty;

            try
            {
                // A non-zero lookup code is returned as is, so no command is sent to the phone
                // when the model is missing; finally still logs the exit.
                retcode = (int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "XCVR_MODEL", false, CfcNexTestErrorCodes.OrderInfoXcvrModelFieldMissing, ref parametricdata, out transceiverModel);
                if (retcode != (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    return retcode;
                }

                Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}", SetProductAttributes.FactorySeemLocationInHex), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                // The read targets the same location that is written later, so the parsed record
                // holds the phone's current contents before the model field is set.
                queryCommand.Build(SetProductAttributes.FactorySeemLocationInHex);
                retcode = queryCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (retcode == (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                {
                    // The ASCII response data is parsed into factoryInfo's indexed fields; only
                    // the model number index is then set to the order value.
                    factoryInfo.ConvertToString(queryCommand.GetTestCommandDataStringAscii(1));
                    factoryInfo.SetData(factoryInfo.nModelNumberIndex, transceiverModel);
                    if (retcode == (int)CfcNexTestErrorCodes.CfcNexTestNoError)
                    {
                        string datavalue = String.Empty;
                        // The order of steps is: BuildSeem rebuilds the record, then
                        // UpdateChecksum runs, and only after both is the buffer copied out for
                        // the write. The write uses the characters from
                        // GetSeemDataPointerAsCharArray, not datavalue.
                        factoryInfo.BuildSeem(ref datavalue);
                        factoryInfo.UpdateChecksum();
                        string updatedSeemHexData = new string(factoryInfo.GetSeemDataPointerAsCharArray());
                        Logger.LogMessage(LogGroup, methodName, string.Format("using factory seem location {0}, data {1}", SetProductAttributes.FactorySeemLocationInHex, updatedSeemHexData), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                        // The write command takes one string: the location immediately followed by
                        // the rebuilt record data, with no separator between them.
                        command.Build(SetProductAttributes.FactorySeemLocationInHex + updatedSeemHexData);
                        // The STELEM result becomes the test's return code directly, without
                        // remapping.
                        retcode = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format("Reading of factory info failed with return code {0}", retcode), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // The read's own code appears only in the log; the caller sees
                    // P2KCommandFailure2, and its enum name is used as the error message.
                    retcode = (int)CfcNexTestErrorCodes.P2KCommandFailure2;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retcode);
                }
            }
            catch (testcommandsharp.TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                // In this test, command exceptions map to P2KCommandFailure2, the same code as a
                // failed read, rather than to TestCommnandException.
                retcode = (int)CfcNexTestErrorCodes.P2KCommandFailure2;
                string msg = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                retcode = (int)CfcNexTestErrorCodes.GenericErrorCode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }

            return retcode;
        }
    }

}
