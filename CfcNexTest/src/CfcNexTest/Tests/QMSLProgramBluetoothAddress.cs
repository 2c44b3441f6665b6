/*
 * Writes a Bluetooth address from the unit's business-system data into the phone's NV memory over
 * a Qualcomm diag connection. Execute first opens the diag port for the given port number. It then
 * fetches the ULMA1 field and checks that it is a usable 12-character hex address. Finally it
 * writes the address as 6 bytes to NV item 447 through the inherited NVWrite. The finally block
 * disconnects the port on every exit path, including early returns and exceptions.
 */
namespace CfcNexTest.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Reflection;
    using System.Diagnostics;
    using CfcNexTest.DataAccess;

    [Test(Code = "PRGBTADD", Name = "QMSL_PROGRAM_BLUETOOTH_ADDRESS",
                Group = TestGroup.UnitIdentifiers,
                CqaGroup = CqaGroup.Bluetooth,
                Description = "programs bluetooth mac address using Qualcomm")]
    [UnitDataSet(
        FieldName = UnitDataSet.EnumULMA1,
        IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing)]
    public class QMSLProgramBluetoothAddress : QMSL
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int ret = 0;
            string fldName = UnitDataSet.EnumULMA1;
            uint diag_port = 0;

            try
            {

                // A result of 0 means the connection failed. Any other value is the handle that
                // every later QMSL call and DisconnectDiagPort use.
                diag_port = ConnectDiagPort(portNumber);

                if (diag_port == 0)
                {
                    ret = (int)CfcNexTestErrorCodes.QCMESsdkManualTestFactToQuartetComPortInvalid;
                    string errMsg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodName, errMsg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = errMsg;
                    return ret;
                }

                string ulma1;
                // Returns TestPassedCode when the field is present and fills ulma1. Otherwise the
                // helper has already set the error message, and its code is returned unchanged.
                ret = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fldName, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out ulma1);
                if (ret != CfcNexTestErrorCodesMriMe.TestPassedCode)
                {
                    //error message is set by the GetUnitDataSetData function
                    return ret;
                }
                
                Logger.LogMessage(LogGroup, methodName, string.Format("value from business system for {0} is {1}", fldName, ulma1), TraceEventType.Information, AddTimeToLogMessage);

                //if length of ulma1 is not 12 then fail
                if (ulma1.Length != 12 || !CfcTestUtilities.IsHex(ulma1) || ulma1.Equals("000000000000") || ulma1.Equals("FFFFFFFFFFFF"))
                {
                    // The address must be exactly 12 hex characters and must not be all zeros or
                    // all F. For example, "001A2B3C4D5E" passes, while "000000000000" or an
                    // 11-character value fails. A rejected value returns the missing-field code
                    // and leaves ErrorMessage as it was.
                    Logger.LogMessage(LogGroup, methodName, string.Format("Business system ULMA {0} is not valid", ulma1), TraceEventType.Error, AddTimeToLogMessage);
                    ret = (int)CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing;
                    return ret;
                }

                // Twelve hex characters pack into 6 bytes, so 6 is both the conversion size and
                // the write length. The NVWrite result becomes the test result.
                ret = this.NVWrite(diag_port, 447, this.ConvertStringToByteHex(ulma1, 6), 6);                       

            }
            catch (Exception e)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string logMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = e.Message;
                // Any exception, including one from the conversion or the write, maps to
                // SystemException, and its message is copied into ErrorMessage.
                ret = (int)CfcNexTestErrorCodes.SystemException;
            }
            finally
            {
                // This also runs after the early returns, so a failed connect still passes
                // diag_port 0 here.
                DisconnectDiagPort(diag_port);
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
            return ret;
        }
    }
}
