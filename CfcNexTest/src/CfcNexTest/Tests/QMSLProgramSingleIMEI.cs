using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {

    [Test(Code = "PRGSIMEI", Name = "QMSL_PROGRAM_SINGLE_IMEI_MMI", Group = "UNITIDENTIFIERS",
    CqaGroup = "MEID/IMEI", Description = "Program SINGLE IMEI Qualcomm")]

    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class QMSLProgramSingleIMEI : QMSL {
        public string NewSerialNumber { get; set; }

        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3,
            ImeiAlreadyProgrammed = 4,
            ImeiGotProgrammed = 5,
        }

        /// <summary>
        /// Writes the single IMEI from unit data to slot 0 through the dual-SIM write routine.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // This starting code is overwritten on every path before the method returns.
            int result = (int)CfcNexTestErrorCodes.UnknownError;
            string strTag = "IMEI";
            string strSN = string.Empty;
            string strMessage = string.Empty;
            uint DiagHandle = 0;

            try {
                DiagHandle = ConnectDiagPort(portNumber);
                if (DiagHandle == 0) {
                    result = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                    strMessage = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    return result;
                }

                result = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, strTag,
                    CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out strSN);
                if (result != 0)
                    return result;

                // The IMEI is rejected before the write if its length is wrong, if it has any
                // non-decimal character, or if it is a default IMEI.
                if (!CfcTestUtilities.ValidateLength(strSN, CfcNexTestConstants.IMEI_LENGTH,
                    CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(strSN)
                    || CfcTestUtilities.IsDefaultImei(strSN)) {
                    strMessage = string.Format("value from business system for {0} is {1} is invalid", strTag, strSN);
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                Logger.LogMessage(LogGroup, strCurrentMethodName, string.Format("value from business system for {0} is {1}", strTag, strSN), TraceEventType.Information, AddTimeToLogMessage);
                NewSerialNumber = strSN;

                result = WriteIMEI_DualSIM(DiagHandle, NewSerialNumber, 0);
                if (result != 0)
                    return result;

                // The unit is marked as programmed only after the write succeeds. The reading
                // reports ImeiGotProgrammed (5).
                CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "USER_DEFINED2", "IMEI_PROGRAMMED", CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                parametricdata.ResultReading = (int)PreConditionEnum.ImeiGotProgrammed;

            }
            catch (Exception ex) {
                strMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally {
                DisconnectDiagPort(DiagHandle);
                Logger.LogMessage(LogGroup, strCurrentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return result;
        }
    }
}
