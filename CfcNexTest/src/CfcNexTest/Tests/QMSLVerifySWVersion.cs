using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {
    [Test(Code = "VFSWVER", Name = "QMSL_VERIFY_SWVERSION_MMI", Group = "",
    CqaGroup = "", Description = "QMSL Verify Software Version")]
    public class QMSLVerifySWVersion : QMSL {

        //Two first digits from Software Version name, ie, "M_SOLN6006_169" the value is "SO"
        [TestParameter(DefaultValue = "", Description = "Two first digits of SW Version Name")]
        public string TwoDigitsSWInitials { get; set; }

        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Reads the software version from the phone over diag and compares it, ignoring case, with
        /// the SWVERSION order data. The order value is recorded as a component version before the
        /// phone is asked.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            string tag = "SWVERSION";
            string swVersionFromPhone = string.Empty;
            string isEntered = string.Empty;

            string strMessage = string.Empty;

            int result = 0;

            uint DiagHandle = 0;
            UInt32 returnValue;

            try {
                DiagHandle = ConnectDiagPort(portNumber);
                if (DiagHandle == 0) {

                    result = (int)CfcNexTestErrorCodes.FailConnectoToServer;
                    strMessage = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    return result;
                }

                // A nonzero result from the order data lookup is returned as is, as the test's own
                // error code.
                result = (int)CfcTestUtilities.GetOrderInfoData(this.CurrentPhoneUnitData, tag,
                    false,
                    CfcNexTestErrorCodes.OrderInfoSwVersionFieldMissing, ref parametricdata, out isEntered);

                if (result != 0)
                    return result;

                CfcTestUtilities.AddComponentVersion(CurrentPhoneUnitData, tag, isEntered);

                // Only the first txLength bytes of SendBuffer are sent. rxLength goes in as the
                // receive capacity and comes back as the number of bytes received.
                byte[] SendBuffer = new byte[4096];
                byte[] RecvBuffer = new byte[2048];
                short txLength = 7;
                short rxLength = 2048;

                SendBuffer[0] = 0x4B;
                SendBuffer[1] = 0x0B;
                SendBuffer[2] = 0x36;
                SendBuffer[3] = 0x00;
                SendBuffer[4] = 0x11;
                SendBuffer[5] = 0x00;
                SendBuffer[6] = 0x00;

                // The sync request waits up to 20 seconds for the phone to answer.
                uint timeout = 20000; //milliseconds
                returnValue = QLIB_SendSync(DiagHandle, txLength, SendBuffer, ref rxLength, RecvBuffer, timeout);
                if (returnValue == 0) {
                    result = (int)CfcNexTestErrorCodes.FailSendSync;
                    strMessage = string.Format("Fail to send sync command to get software version");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    return result;
                }

                swVersionFromPhone = string.Empty;

                if (rxLength == 0) {
                    strMessage = string.Format("SendSync command returned empty");
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    result = (int)CfcNexTestErrorCodes.ReadSWVersionFailed;
                    return result;
                }

                // Each received byte is turned into one char, so the string keeps any leading
                // bytes and embedded NULs.
                for (int i = 0; i < rxLength; i++)
                    swVersionFromPhone +=
                        Convert.ToChar(RecvBuffer[i]).ToString();

                strMessage = string.Format("SW Version from Phone [{0}]", swVersionFromPhone);
                Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Information, AddTimeToLogMessage);

                //Truncating unexpected data returned from the phone.
                int index1 = swVersionFromPhone.IndexOf(TwoDigitsSWInitials);
                // The version is taken to start at the first place TwoDigitsSWInitials appears. If
                // it does not appear, IndexOf returns -1, Substring throws, and the catch reports
                // -7739999. With an empty parameter, IndexOf returns 0 and nothing is cut.
                swVersionFromPhone = swVersionFromPhone.Substring(index1);

                // The version is taken to end at the first NUL after its start. If no NUL follows,
                // index2 is -1 and Substring throws, so the reply must be NUL-terminated after the
                // version.
                int index2 = swVersionFromPhone.IndexOf("\0");
                swVersionFromPhone = swVersionFromPhone.Substring(0, index2);

                // The match ignores case. For example, "so6006" equals "SO6006".
                if (!swVersionFromPhone.Equals(isEntered, StringComparison.OrdinalIgnoreCase)) {
                    strMessage = string.Format("business system firmware value <{0}> does not match phone value <{1}>", isEntered, swVersionFromPhone);
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    result = (int)CfcNexTestErrorCodes.FirmwareMismatch;
                    parametricdata.ErrorMessage = strMessage;
                    return result;
                }

                Logger.LogMessage(LogGroup, strCurrentMethodName, "Read_SW_Version Result: " + result.ToString(), TraceEventType.Information, AddTimeToLogMessage);

            }
            catch (Exception ex) {
                Logger.LogMessage(LogGroup, strCurrentMethodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                strMessage = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally {
                DisconnectDiagPort(DiagHandle);
            }

            return result;
        }
    }
}
