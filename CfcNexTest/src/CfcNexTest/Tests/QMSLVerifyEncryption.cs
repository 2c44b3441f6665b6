/*
 * Queries the device over a diagnostic port for a "yes" or "no" encryption answer and turns it
 * into a pass or fail. Execute connects the port, sends a fixed four-byte request with
 * QLIB_SendSync and hex-encodes the 10-byte reply. It then decodes part of the reply as ASCII. A
 * "yes" passes with ResultReading set to PhoneSecure. A "no" records PhoneUnsecure but fails the
 * test, as do any other answer and a failed send. The finally block disconnects the port on every
 * exit path.
 */
using System;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests
{
    [Test(Code = "QMSLVENCRY", Name = "QMSL_VERIFY_ENCRYPTION", Group = "", CqaGroup = "", Description = "QMSL VERIFY ENCRYPTION")]
    public class QMSLVerifyEncryption : QMSL
    {
        private string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// Two lower-case hex digits per byte, so the 10-byte reply becomes a 20-character string;
        /// Execute's Substring offsets count in these characters.
        /// </summary>
        public string convertToHexString(byte[] array)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            foreach (var d in array)
                strBuilder.AppendFormat("{0:x2}", d);
            return strBuilder.ToString();
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            // Starts at 0, but every path below assigns it before it is returned.
            int returncode = 0;
            // Stays 0 if ConnectDiagPort throws; the finally block disconnects with whatever value
            // this holds.
            uint subscriberportid = 0;

            try
            {

                subscriberportid = ConnectDiagPort(portNumber);

                if (subscriberportid == Definitions.INVALID_OUT_PORT)
                {
                    returncode = (int)Common.Codes.PLSERIALCREATE_DIAGPTR;
                    string mesg = string.Format("Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }

                uint timeOut = 2000;
                short cmdCode = (short)testcommands.QMSL_DIAG_RETRIEVE_INFO_F;
                byte[] requestData = { 0x4B, 0xFA, 0x10, 0x08 };
                // receiveSize is passed by ref to QLIB_SendSync, but later steps hex-encode all 10
                // bytes of receiveData, whatever size comes back.
                short receiveSize = 10;
                byte[] receiveData = new byte[receiveSize];
                ushort isSuccess = (ushort)enQLIB_ErrorTypes.enQLIB_ERR_NO_ERROR;

                isSuccess = QMSL.QLIB_SendSync(subscriberportid, cmdCode, requestData, ref receiveSize, receiveData, timeOut);
                // Only a return of 1 counts as a reply; any other value sets FATALERROR.
                if (isSuccess == 1)
                {
                    returncode = 0;
                    string response = convertToHexString(receiveData);
                    // Hex characters 8–13 are reply bytes 4–6 and characters 8–11 are bytes 4–5,
                    // so "yes" is matched against three bytes and "no" against two, both ignoring
                    // case.
                    string ReturnValue = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(response.Substring(8, 6));
                    string ReturnValue2 = Pritatro.DraleBex.Conversions.Conversion.HexStringToAsciiString(response.Substring(8, 4));

                    if (ReturnValue.Equals("yes", StringComparison.OrdinalIgnoreCase))
                    {
                        parametricdata.ResultReading = (int)PreConditionEnum.PhoneSecure;
                    }
                    else if (ReturnValue2.Equals("no", StringComparison.OrdinalIgnoreCase))
                    {
                        // For a "no" answer, ResultReading is written before the failure code is
                        // set, so the reading is still present when Execute fails.
                        parametricdata.ResultReading = (int)PreConditionEnum.PhoneUnsecure;
                        returncode = (int)Common.Codes.PLTEST_ENCR_OFF;
                    }
                    else
                    {
                        // Any other answer leaves ResultReading at its incoming value.
                        returncode = (int)Common.Codes.PLTEST_FAR;
                    }

                }
                else
                {
                    returncode = (int)Definitions.ReturnValue.FATALERROR;

                }

                // These logs run whether or not the send succeeded, so a failed exchange still
                // records the bytes.
                Logger.LogMessage(LogGroup, methodname, string.Format("Check encryption, send request data: {0}", convertToHexString(requestData)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, string.Format("Check encryption, receive data: {0}", convertToHexString(receiveData)), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                Logger.LogMessage(LogGroup, methodname, string.Format("QLIB_SendSync return: {0}", isSuccess), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                // Any nonzero code, including PLTEST_ENCR_OFF and FATALERROR, is logged in hex and
                // then reported as PLTEST_FAR. For example, a "no" reply logs its PLTEST_ENCR_OFF
                // code and returns PLTEST_FAR.
                if (returncode != 0)
                {
                    string mesg = string.Format("Check encryption failed with test command return code {0:x2}", returncode);
                    Logger.LogMessage(LogGroup, methodname, mesg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)Common.Codes.PLTEST_FAR;
                    parametricdata.ErrorMessage = mesg;
                    return returncode;
                }

            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string msg = string.Format("Exception Message {0}, Stack Trace {1}", exc.Message, exc.StackTrace);
                Logger.LogMessage(LogGroup, methodname, msg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                // Only the exception message reaches parametricdata; the stack trace goes to the
                // log.
                parametricdata.ErrorMessage = exc.Message;
                returncode = (int)Definitions.ReturnValue.EXCEPTION;

            }
            finally
            {

                DisconnectDiagPort(subscriberportid);

                Logger.LogMessage(LogGroup, methodname, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            }

            return returncode;
        }

        /// <summary>
        /// The initializer runs inside the constructor, so DeclaringType is this class and the log
        /// group is the class name.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// 4 and 5 are the values Execute writes to ResultReading for "yes" and "no" replies.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            PhoneSecure = 4,
            PhoneUnsecure = 5,
        }
    }
}
