using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {

    [Test(Code = "QMSLPDDI", Name = "QMSL_PROGRAM_DEFAULT_DUAL_IMEI", Group = "PKI",
    Description = "programs default dual imei")]

    public class QMSLProgramDefaultDualIMEI : QMSL {
        public string NewSerialNumber { get; set; }
        public string IMEI2 { get; set; }

        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3,
            ImeiAlreadyProgrammed = 4,
            ImeiGotProgrammed = 5,
            ImeiAlreadyIsDefaultValue = 6,
        }

        /// <summary>
        /// Writes a fixed all-zero value to both IMEI slots. Unlike the programming tests, it does
        /// not read or check any unit data.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int result = (int)CfcNexTestErrorCodes.UnknownError;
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

                // This value is 14 digits long and is written as it stands, with no length or
                // default check.
                NewSerialNumber = "00000000000000";
                IMEI2 = "00000000000000";

                result = WriteIMEI_DualSIM(DiagHandle, NewSerialNumber, 0);
                if (result != 0)
                    return result;

                // If the slot 0 write succeeds and this one fails, slot 0 stays at the zero value.
                result = WriteIMEI_DualSIM(DiagHandle, IMEI2, 1);
                if (result != 0)
                    return result;

                // Clears USER_DEFINED2 so the unit no longer carries the IMEI_PROGRAMMED mark set
                // by the programming tests. Its return value is not checked. ResultReading is left
                // as it was.
                CfcTestUtilities.SetUnitDataSetData(this.CurrentPhoneUnitData, "USER_DEFINED2", "", CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);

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
