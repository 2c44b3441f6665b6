using System;
using System.Diagnostics;
using System.Reflection;
using CfcNexTest.DataAccess;

namespace CfcNexTest.Tests {
    [Test(Code = "PRGGSN", Name = "QMSL_PROGRAM_GROUP_SN", Group = "UNITIDENTIFIERS",
    CqaGroup = "GSN/SPC", Description = "Program Group Serial Number")]

    [UnitDataSet(FieldName = "GSN", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetGSNFieldMissing)]
    public class QMSLProgramGSN : QMSL {

        [PreCondition]
        public enum PreConditionEnum {
            TestPassed = 0,
            TestSkipped = 3
        }

        public string GSN { get; set; }

        /// <summary>
        /// Writes the GSN from unit data into NV item 2497. The item holds a 30-byte TrackId area
        /// followed by the GSN, 40 bytes in all.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata) {
            string strCurrentMethodName = MethodBase.GetCurrentMethod().Name;

            Logger.LogMessage(LogGroup, strCurrentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int result = 0;
            string strTag = "GSN"; // unit data set tag
            string strGSN = string.Empty; // returned from businesssystem
            string strMessage = string.Empty;
            string strTrackID = string.Empty;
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
                    CfcNexTestErrorCodes.UnitDataSetGSNFieldMissing, ref parametricdata, out strGSN);
                if (result != 0)
                    return result;

                // The GSN must be exactly GSN_LENGTH characters long, because the same constant is
                // passed as both bounds. No check on its content is made here.
                if (!CfcTestUtilities.ValidateLength(strGSN, CfcNexTestConstants.GSN_LENGTH, CfcNexTestConstants.GSN_LENGTH)) {
                    strMessage = string.Format("value from business system for {0} is {1} is invalid", strTag, strGSN);
                    Logger.LogMessage(LogGroup, strCurrentMethodName, strMessage, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = strMessage;
                    return (int)CfcNexTestErrorCodes.InvalidGSN;
                }

                // The TrackId already on the phone is read back so that writing the shared NV item
                // keeps it.
                result = ReadTrackId(DiagHandle, out strTrackID);
                if (result != 0)
                    return result;

                // The GSN is written together with the TrackId: the TrackId is padded with blanks
                // to 30 characters, then TrackId and GSN are merged into one buffer that is
                // written with NVWrite.
                if (strTrackID.Length < 30) {
                    // The length is saved first because strTrackID grows inside the loop. For
                    // example, a 12-character TrackId gets 18 blanks.
                    int qtStrLen = strTrackID.Length;
                    for (int i = 0; i < 30 - qtStrLen; i++)
                        strTrackID += " ";
                }

                // GetBytes replaces both arrays, so their stated sizes do not limit the data. A
                // TrackId longer than 30 characters, or a GSN that encodes to more than 10 bytes,
                // makes BlockCopy throw, and the catch reports -7739999.
                byte[] postTrackId = new byte[30];
                byte[] GSNinBytes = new byte[10];
                byte[] NVInfo = new byte[postTrackId.Length + GSNinBytes.Length];

                // First, getting the TrackID in Bytes and put it to buffer
                postTrackId = System.Text.Encoding.Default.GetBytes(strTrackID);
                // Then, getting the GSN in Bytes and put it to buffer
                GSNinBytes = System.Text.Encoding.Default.GetBytes(strGSN);
                // Finally merge the two buffers 
                System.Buffer.BlockCopy(postTrackId, 0, NVInfo, 0, postTrackId.Length);
                System.Buffer.BlockCopy(GSNinBytes, 0, NVInfo, postTrackId.Length, GSNinBytes.Length);

                // The length passed is 40, which matches 30 + 10 only when the GSN encodes to
                // exactly 10 bytes. The result of NVWrite is the test result.
                result = NVWrite(DiagHandle, 2497, NVInfo, 40);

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
