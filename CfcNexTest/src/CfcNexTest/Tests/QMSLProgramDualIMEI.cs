using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {
    [Test(Code = "PRGDIMEI", Name = "QMSL_PROGRAM_DUAL_IMEI_MMI", Group = "UNITIDENTIFIERS",
    CqaGroup = "MEID/IMEI", Description = "Program DUAL IMEI Qualcomm")]

    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    public class QMSLProgramDualIMEI : QMSL {
        public string NewSerialNumber { get; set; }
        public string IMEI2 { get; set; }

        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3,
            ImeiAlreadyProgrammed = 4,
            ImeiGotProgrammed = 5,
        }

        /// <summary>
        /// Writes both IMEIs of a dual-SIM phone from unit data. IMEI goes to slot 0 and IMEI2 to
        /// slot 1. Both values are checked before either is written, so a bad IMEI2 leaves the
        /// phone untouched.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // The starting code is always replaced before the method returns. It only shows as the
            // result if that stops being true.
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

                // Each IMEI must pass the length check against IMEI_LENGTH and IMEI_CHECK_LENGTH,
                // must be all decimal, and must not be a default IMEI. Otherwise it is rejected
                // before anything is written.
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

                strTag = "IMEI2";
                result = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, strTag, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out strSN);
                if (result != 0)
                    return result;

                if (!CfcTestUtilities.ValidateLength(strSN, CfcNexTestConstants.IMEI_LENGTH,
                    CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(strSN) || CfcTestUtilities.IsDefaultImei(strSN)) {
                    strMessage = string.Format("value from business system for {0} is {1} is invalid", strTag, strSN);
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    return (int)CfcNexTestErrorCodes.InvalidIMEI;
                }

                Logger.LogMessage(LogGroup, strCurrentMethodName, string.Format("value from business system for {0} is {1}", strTag, strSN), TraceEventType.Information, AddTimeToLogMessage);
                IMEI2 = strSN;
                // strSN is put back to the first IMEI because strSN now holds IMEI2 from the
                // second lookup.
                strSN = NewSerialNumber;

                result = WriteIMEI_DualSIM(DiagHandle, strSN, 0);

                if (result != 0)
                    return result;

                // If the slot 1 write fails, slot 0 has already been written and stays written.
                result = WriteIMEI_DualSIM(DiagHandle, IMEI2, 1);

                if (result != 0)
                    return result;

                // The unit is marked IMEI_PROGRAMMED only after both writes succeed. The reading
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
