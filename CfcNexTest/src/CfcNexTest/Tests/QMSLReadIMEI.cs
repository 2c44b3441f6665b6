/*
 * Reads the device IMEI over a Qualcomm diagnostic port and publishes it to the shared phone
 * identifiers. Execute opens the port and calls ReadIMEI_DualSIM with imeiIndex as the subscriber
 * index, then maps the outcome to a CfcNexTestErrorCodes value. ReadIMEI_DualSIM reads NV item 550
 * and turns its nibbles into a 15-character digit string. The finally block always calls
 * DisconnectDiagPort and copies IMEI into CurrentPhoneIdentifiers.PhoneImei, and into ScannedImei
 * when that is still empty, so these shared fields follow this run even when it fails.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Globalization;
using System.Reflection;
using QualcommCommands;

namespace CfcNexTest.Tests
{
    [Test(Code = "RDIMEI", Name = "READ_IMEI", Group = "UNITIDENTIFIERS", CqaGroup = "MEID/IMEI", Description = "Read IMEI using Qualcomm")]
    public class QMSLReadIMEI : QMSL
    {
        /// <summary>
        /// Passed to ReadIMEI_DualSIM as the subscriber index of the NV read, where it is cast to
        /// ushort.
        /// </summary>
        public int imeiIndex;
        /// <summary>
        /// overrides base test class Execute function
        /// </summary>
        /// <returns>int</returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref DataAccess.ParametricDataStruct parametricdata)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, TraceComment.ENTERING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

            int retVal = 0;
            var responseElementStr = string.Empty;
            uint handle = 0;
            // Reset before any device access. Every exit path reaches the finally block with this
            // value unless a successful read replaces it.
            IMEI = null;
            try
            {
                handle = ConnectDiagPort(portNumber);
                // A zero handle means the connection failed. Returning here still runs the finally
                // block, which calls DisconnectDiagPort with 0 and publishes the null IMEI.
                if (handle == 0)
                {
                    retVal = (int)CfcNexTestErrorCodes.DiagConnectPortFailed;
                    var logMsg = string.Format(CultureInfo.InvariantCulture, "Fail to connect to diag comport");
                    Logger.LogMessage(LogGroup, methodName, logMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logMsg;
                    return retVal;
                }
                // Any nvStatus other than 0 or 5 makes ReadIMEI_DualSIM throw. That exception
                // lands in the catch below as ReadIMEIIUnknownError rather than ReadIMEIError.
                retVal = ReadIMEI_DualSIM(handle, out responseElementStr, imeiIndex);

                // Success is judged by comparing with QLIB_ERROR_NO_ERROR; ReadIMEI_DualSIM itself
                // only returns 0 or throws.
                if (retVal == (int)Error.QLIB_ERROR_NO_ERROR)
                {
                    IMEI = responseElementStr;

                    //fix for RC - fake IMEI issue
                    if (string.IsNullOrEmpty(IMEI) || IMEI == "000000000000000")
                    {
                        // An empty result or fifteen zeros is replaced by this fixed value before
                        // it is published.
                        IMEI = "000000011234564";
                    }

                }
                else
                {
                    Logger.LogMessage(LogGroup, methodName, string.Format(CultureInfo.InvariantCulture, "Reading imei info failed with return code {0}", retVal), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                    // The raw return code is logged above and then replaced by ReadIMEIError, and
                    // ErrorMessage gets that enum member's name.
                    retVal = (int)CfcNexTestErrorCodes.ReadIMEIError;
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), retVal);
                }
            }
            catch (Exception exp)
            {
                // Both the message and the stack trace go to the log, but only the message goes
                // into ErrorMessage.
                var logMsg = string.Format(CultureInfo.InvariantCulture, "Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logMsg, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exp.Message;
                retVal = (int)CfcNexTestErrorCodes.ReadIMEIIUnknownError;
            }
            finally
            {
                DisconnectDiagPort(handle);
                // On failure this copies the IMEI cleared at the start of this run, so no value
                // from an earlier run is published.
                CurrentPhoneIdentifiers.PhoneImei = this.IMEI;
                //in case sacnned IMEI is not assigned, assign it to read IMEI
                if (string.IsNullOrEmpty(CurrentPhoneIdentifiers.ScannedImei))
                {
                    CurrentPhoneIdentifiers.ScannedImei = this.IMEI;
                }
                Logger.LogMessage(LogGroup, methodName, TraceComment.EXITING, System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return retVal;
        }

        /// <summary>
        /// Null until a successful read. Read back in the finally block to fill the shared
        /// identifiers.
        /// </summary>
        public string IMEI { get; set; }

        /// <summary>
        /// Scratch holder while decoding; imei is built by joining tac, fac, snr and luhnCode.
        /// </summary>
        private struct Imei_Info
        {
            public string imei;
            public string tac;
            public string fac;
            public string snr;
            public string svn;
            public string luhnCode;
        }

        /// <summary>
        /// Reads NV item 550 for the given subscriber into a 128-byte buffer and decodes 15 digits
        /// from bytes 1 to 8. Returns 0 with the digit string when the status is accepted, and
        /// throws otherwise.
        /// </summary>
        public int ReadIMEI_DualSIM(uint phoneHandle, out string imeiInfo, int SubscriberIndex)
        {
            byte[] itemData = new byte[128];
            string[] IMEI1_ = new string[15];
            int[] IMEI1 = new int[15];

            ushort nvStatus = 4; //initial status

            //NV_UE_IMEI_I = 550
            QLIB_DIAG_NV_READ_EXT_F(phoneHandle, 550, itemData, (ushort)SubscriberIndex, 128, ref nvStatus);

            if ((nvStatus == 0) || (nvStatus == 5))//NV_DONE_S - Done, with no errors
            {
                //IMEI calculation
                int l = 0;
                Imei_Info Oimei;
                // Each pass writes two digits: the high nibble of byte i and the low nibble of
                // byte i+1, so byte 0 and the low nibble of byte 1 are skipped. Example:
                // itemData[1]=0x3A and itemData[2]=0x21 give digit 0 = 3 and digit 1 = 1, and the
                // next pass takes digit 2 = 2 from the high nibble of byte 2.
                for (int i = 1; i <= 8; i++)
                {
                    if (i != 8)
                    {
                        IMEI1[l] = itemData[i];
                        IMEI1[l] &= 0xF0;
                        IMEI1[l] = IMEI1[l] >> 4;
                        IMEI1[l + 1] = itemData[i + 1] & 0xF;
                    }
                    else //To convert last odd IMEI nibble
                    {
                        // The last pass (i = 8) fills only digit 14, from the high nibble of byte
                        // 8, so nothing is written past index 14.
                        IMEI1[l] = itemData[i];
                        IMEI1[l] &= 0xF0;
                        IMEI1[l] = IMEI1[l] >> 4;
                    }
                    l = l + 2;
                }
                Oimei = new Imei_Info();
                for (int j = 0; j < IMEI1_.Length; j++)
                {

                    // Convert.ToString writes each nibble as decimal text, so a nibble above 9
                    // adds two characters; for example, 0xB gives "11".
                    IMEI1_[j] = Convert.ToString(IMEI1[j]);
                    // Digits 0–5 form tac, 6–7 form fac, 8–13 form snr, and digit 14 becomes
                    // luhnCode, so the joined string is the 15 digits in order.
                    if (j < 6)
                        Oimei.tac = Oimei.tac + IMEI1_[j];
                    else if (j >= 6 && j <= 7)
                        Oimei.fac = Oimei.fac + IMEI1_[j];
                    else if (j >= 8 && j <= 13)
                        Oimei.snr = Oimei.snr + IMEI1_[j];
                }
                Oimei.luhnCode = IMEI1_[14];
                Oimei.imei = (Oimei.tac + Oimei.fac) + Oimei.snr + Oimei.luhnCode;
                imeiInfo = Oimei.imei;

                return 0;
            }
            else
            {
                // Caught by the general Exception handler in Execute.
                throw new Exception("Could not read the specified NV");
            }
        }

        /// <summary>
        /// Maps precondition outcomes to error codes; this step defines only passed and skipped.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum : int
        {
            TestPassed = (int)CfcNexTestErrorCodes.Success,
            TestSkipped = (int)CfcNexTestErrorCodes.SkippedBecauseOfPreCondition,
        }
    }
}
