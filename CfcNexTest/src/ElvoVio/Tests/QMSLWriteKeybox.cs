/*
 * Programs a keybox file into the device over the diag port in three requests: the two halves of
 * the file, then an install request naming the file. Execute reads the file name from unit data
 * and a directory from the download set, copies the joined path to a local file through
 * CopyFileHelper, reads that file into memory and splits it in two. Each request gets a fixed
 * header. Each reply must show ASCII '0' at byte 10; otherwise a code built from bytes 6 to 9 is
 * returned. On success ResultReading becomes KeyboxGotProgrammed.
 */
using ElvoVioErrorCodes = ElvoVio.ApplicationErrorCodes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Conversion = Pritatro.DraleBex.Conversions.Conversion;
using CfcNexTest.DataAccess;
using CfcNexTest.Tests;
using MivoriaTestUtilities = CfcNexTest.Tests.CfcTestUtilities;

namespace ElvoVio.Tests
{
    /// <summary>
    /// qmsl keybox write
    /// </summary>
    [Test(Code = "QMSLKEYBOX",
        Name = "QMSL_WRITE_KEYBOX",
        Group = "", CqaGroup = "",
        Description = "QMSL WRITE KEYBOX")]
    [UnitDataSet(FieldName = "KEYBOX_FILENAME", IsValueRequired = true, FieldOrValueMissingErrorCode = ElvoVioErrorCodes.UnitDataSetAFX_MD5FieldMissing)]
    public class QMSLWriteKeybox : QMSL
    {
        /// <summary>
        /// In milliseconds, passed directly to Thread.Sleep before the install request.
        /// </summary>
        [TestParameter(DefaultValue = "2000", Description = "set sleep time between write keybox and install")]
        public int SleepTimeBetweenWriteAndInstall { get; set; }

        /// <summary>
        /// In milliseconds, cast to uint and used as the timeout for all three QLIB_SendSync calls.
        /// </summary>
        [TestParameter(DefaultValue = "5000", Description = "the time wait for response")]
        public int ResponseTimeOutInMilliSeconds { get; set; }

        /// <summary>
        /// enumertate status code
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            /// <summary>
            /// Of these values, Execute uses only KeyboxGotProgrammed, which it writes to
            /// ResultReading on success.
            /// </summary>
            TestPassed = 0x00,
            TestSkipped = 0x03,
            KeyboxAlreadyProgrammed = 0x4,
            KeyboxGotProgrammed = 0x5
        }

        /// <summary>
        /// define log group
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// get loggroup in readonly mode
        /// </summary>
        private string LogGroup { get { return loggroup; } }

        /// <summary>
        /// Holds the file name read from the KEYBOX_FILENAME unit data field; Execute appends it to
        /// the download-set directory.
        /// </summary>
        public string keybox { get; set; }

        /// <summary>
        /// The port number that DisplyMessageFromCopyFileHelper reports along with each progress
        /// message.
        /// </summary>
        private int PortNumber { get; set; }

        /// <summary>
        /// Convert hex bytes to hex string.
        /// </summary>
        /// <param name="array"> byte array.</param>
        /// <returns> string </returns>
        public string convertToHexString(byte[] array)
        {
            StringBuilder strBuilder = new StringBuilder();

            foreach (byte arrayb in array)
            {
                strBuilder.AppendFormat("{0:x2}", arrayb);
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Convert bytes to ASCII string.
        /// </summary>
        /// <param name="array">byte array.</param>
        /// <returns>output string.</returns>
        public string convertToASCIIString(byte[] array)
        {
            // Each byte maps to the Unicode code point of the same value (0 to 255), so {0x41,
            // 0x42} gives "AB".
            string strOutput = string.Empty;

            foreach (byte item in array)
            {
                strOutput += Char.ConvertFromUtf32(item);
            }

            return strOutput;
        }

        /// <summary>
        /// display copy message helper.
        /// </summary>
        /// <param name="message">message.</param>
        private void DisplyMessageFromCopyFileHelper(string message)
        {
            // Used as the CopyFileHelper display callback; messages are dropped when nothing is
            // subscribed to UpdateTestProgress.
            if (null != this.UpdateTestProgress)
            {
                this.UpdateTestProgress(this.PortNumber, message);
            }
        }

        /// <summary>
        /// execute test
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            BaseTest.Logger.LogMessage(LogGroup, methodName, "enter...", System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            // Overwritten by each lookup below. On a fully successful run it still holds NoError
            // from the download-set lookup when the method reaches its final return.
            int status = ElvoVioErrorCodes.General_Failure;
            int retValue = 0;
            uint diagckt = 0;
            string strUnitSetData_KeyboxFileName = "KEYBOX_FILENAME";
            string fileName = string.Empty;

            // Set, field and value names that select the directory holding the keybox file in the
            // download set.
            string downloadSetName = "CATEGORY";
            string downloadFieldName = "KEYBOX";
            string downloadValueName = "FILE_PATH";
            string downloadfilePath = string.Empty;

            try
            {
                diagckt = ConnectDiagPort(portNumber);
                // A handle of 0 is treated as a failed connection; the finally block still runs on
                // this return.
                if (diagckt == 0)
                {
                    status = ElvoVioErrorCodes.QCATClient_ConnectionFailure;
                    string iDataMissingErrMsg = String.Format("Fail to connect to diag comport");
                    BaseTest.Logger.LogMessage(LogGroup, methodName, iDataMissingErrMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = iDataMissingErrMsg;

                    return status;
                }

                //get the keybox file name from unit_set
                status = (int)MivoriaTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, strUnitSetData_KeyboxFileName,
                    ElvoVioErrorCodes.UnitDataSetAFX_MD5FieldMissing, ref parametricdata, out fileName);

                // A failed unit-data lookup returns the code GetUnitDataSetData produced; the
                // finally block still disconnects.
                if (status != ElvoVioErrorCodes.NoError)
                {
                    return status;
                }

                keybox = fileName;
                BaseTest.Logger.LogMessage(LogGroup, methodName,
                    String.Format("keybox file name from business system is {0}", keybox),
                    System.Diagnostics.TraceEventType.Information,
                    BaseTest.AddTimeToLogMessage);

                //get the download set
                status = (int)MivoriaTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                    downloadSetName, downloadFieldName, downloadValueName,
                    ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumn,
                    ElvoVioErrorCodes.DownloadSetIsMissingCategoryColumn,
                    ref parametricdata, out downloadfilePath);

                // The download-set lookup reports DownloadSetIsMissingCategoryColumn for both of
                // its failure cases.
                if (status != ElvoVioErrorCodes.NoError)
                {
                    return status;
                }

                // get remote file path
                string remotePath = downloadfilePath + "\\" + keybox;
                // The remote path is the download-set directory, a backslash and then the
                // unit-data file name.
                BaseTest.Logger.LogMessage(LogGroup, methodName,
                    "remote path is: " + remotePath,
                    System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                // get local file path
                string localPath = string.Empty;
                string copyErrorText = string.Empty;
                // CopyFileFrom reports progress through DisplyMessageFromCopyFileHelper and
                // returns the local copy's path and any error text through out parameters.
                bool isCopied = CopyFileHelper.CopyFileFrom(remotePath, BaseTest.Logger,
                    new CopyFileHelper.DisplayMessageToUI(DisplyMessageFromCopyFileHelper),
                    out localPath, out copyErrorText);
                BaseTest.Logger.LogMessage(LogGroup, methodName,
                    "local path is: " + localPath,
                    System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                // This block is entered when the copy reports failure or the local file is
                // missing, but it returns only when the file is missing. A reported copy failure
                // with an existing local file goes on to use that file.
                if (!isCopied || !File.Exists(localPath))
                {
                    BaseTest.Logger.LogMessage(LogGroup, methodName,
                        "copy file error is: " + copyErrorText,
                        System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    string errFileNotExistText = String.Format("file {0} does not exist, checking keybox filename from business system {1}",
                        localPath, remotePath);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, errFileNotExistText,
                        System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    if (!File.Exists(localPath))
                    {
                        status = ElvoVioErrorCodes.FAIL_SECURITYPROVISIONING_KEYBOXFILENOTPRESENT;
                        errFileNotExistText = String.Format("local keybox file {0} does not exist", localPath);
                        BaseTest.Logger.LogMessage(LogGroup, methodName, errFileNotExistText,
                            System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        parametricdata.ErrorMessage = errFileNotExistText;
                        return status;
                    }
                }

                // Everything after this uses the local copy, including the file name sent in the
                // install request.
                string filePath = localPath;
                //get keybox file into memory
                FileStream fs = new FileStream(filePath, FileMode.Open);  //filePath加入keybox文件的绝对路径
                // The whole file is read into one array sized from the stream length, which is
                // cast to int.
                int temp = (int)fs.Length;
                byte[] keyboxBytes = new byte[temp];
                fs.Read(keyboxBytes, 0, keyboxBytes.Length);
                fs.Close();

                //  the max length of keybox is 0x12e0.
                // the qlib supports keybox max lenghth 0x0a00
                // so half of keybox vector is the max size which qlib supports.
                short first = (short)(temp / 2); //get first half length of byte
                // Integer halving puts any odd byte in the second half: a 4801-byte file gives
                // first 2400 and second 2401.
                short second = (short)(temp - (temp / 2)); //get second half length of byte

                byte[] keybox_1 = new byte[first]; //Create new byte with the same length of first half
                byte[] keybox_2 = new byte[second]; //Create new byte with the same length of second half

                // Eight fixed header bytes, then two length bytes from BitConverter.GetBytes(first
                // + 4). On a little-endian host these are low byte then high byte: first 2400
                // gives 2404 = 0x0964, sent as 0x64 0x09.
                byte[] WriteKybobx_first = new byte[] { 0x4B, 0xFA, 0x21, 0x00, 0x02, 0x06, 0x50, 0x50,
                                                    BitConverter.GetBytes(first+4)[0],
                                                    BitConverter.GetBytes(first+4)[1] }; //First question bytes that is used to send to phone

                // Same layout as the first header except the seventh byte (0x52 instead of 0x50),
                // and the length comes from the second half plus 4.
                byte[] WriteKybobx_Second = new byte[] { 0x4B, 0xFA, 0x21, 0x00, 0x02, 0x06, 0x52, 0x50, 
                                                    BitConverter.GetBytes(second+4)[0], 
                                                    BitConverter.GetBytes(second+4)[1] }; //Second question bytes that is used to send to phone

                //copy first half of keyox to new array
                System.Buffer.BlockCopy(keyboxBytes, 0, keybox_1, 0, first);   //Copy first half of keybox to keybox_1

                //copy second half of keyox to new array
                System.Buffer.BlockCopy(keyboxBytes, first, keybox_2, 0, second);   //Copy second half of keybox to keybox_2


                // Merge first question bytes with first part of keybox byte
                List<byte> toModifyBytes_1 = new List<byte>();  //Create new list of type byte
                // Each request is its header followed directly by its half, so request 1 is 10 +
                // first bytes long.
                toModifyBytes_1.AddRange(WriteKybobx_first);
                toModifyBytes_1.AddRange(keybox_1);
                byte[] sendPhoneBytes_1 = toModifyBytes_1.ToArray();  //Transform list of type byte to byte

                // Merge second question byte with second part of keybox byte
                List<byte> toModifyBytes_2 = new List<byte>();  //Create new list of type byte
                toModifyBytes_2.AddRange(WriteKybobx_Second);
                toModifyBytes_2.AddRange(keybox_2);
                byte[] sendPhoneBytes_2 = toModifyBytes_2.ToArray();  //Transform list of type byte to byte

                //Send new total command with keybox array bytes
                uint responseTimeOutInMilliSeconds = (uint)ResponseTimeOutInMilliSeconds;
                // One 16-byte reply buffer serves all three requests. recvLength is passed by ref,
                // so it is reset to 16 before each later send.
                short recvLength = 16;
                byte[] ResponseReceived = new byte[16];

                UInt16 QMSLStatus = 0;

                //Send first question and parse its response
                QMSLStatus = QMSL.QLIB_SendSync(diagckt, (short)sendPhoneBytes_1.Length, sendPhoneBytes_1, ref recvLength, ResponseReceived, responseTimeOutInMilliSeconds); //Send first question to phone to write keybox

                //add debug log                
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Write keybox1.Send base command 1: {0}", convertToHexString(WriteKybobx_first)),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Recieve data: {0}",convertToHexString(ResponseReceived)),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("QLIB_SendSync return: {0}", QMSLStatus),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // A QMSLStatus of 1 is treated as a completed send. Unlike the two later checks,
                // this one does not also require recvLength > 10.
                if (QMSLStatus == 1)
                {
                    // ASCII '0' (0x30) at byte 10 means success; any other byte there leads to
                    // reading a code from bytes 6 to 9.
                    if (ResponseReceived[10] == 0x30)//phone is litter endian,response is 00000000...0x30 is '0'
                    {
                        retValue = 0;
                    }
                    else
                    {
                        // Both branches read bytes 6 to 9 as a big-endian Int32. On a
                        // little-endian host the buffer is reversed, so original bytes 9, 8, 7 and
                        // 6 sit from index 16 - 10 = 6, and ToInt32 there yields byte6<<24 |
                        // byte7<<16 | byte8<<8 | byte9; bytes 00 00 01 02 give 258. The second
                        // Reverse restores the buffer order.
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(ResponseReceived);
                            retValue = BitConverter.ToInt32(ResponseReceived, ResponseReceived.Length - 10);
                            Array.Reverse(ResponseReceived);
                        }
                        else
                        {
                            // On a big-endian host ToInt32 already reads bytes 6 to 9 most
                            // significant first.
                            retValue = BitConverter.ToInt32(ResponseReceived, 6);
                        }
                    }
                }
                else
                {
                    // Marks a send that did not return 1.
                    retValue = -1; //0xFFFFFFFF;
                }
                // The device code or -1 is returned as is, not mapped to an ElvoVio error code;
                // the message prints it with {0:x2}, so -1 shows as ffffffff.
                if (retValue != 0) // fail
                {
                    string logErrMsg = string.Format("write keybox1 fail, error code is {0:x2}", retValue);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, logErrMsg, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logErrMsg;

                    return retValue;
                }

                //Send second question and parse its response
                recvLength = 16;
                // Clearing drops the previous reply, so its byte 10 cannot be mistaken for this
                // reply's.
                Array.Clear(ResponseReceived, 0, ResponseReceived.Length);
                QMSLStatus = QMSL.QLIB_SendSync(diagckt, (short)sendPhoneBytes_2.Length, sendPhoneBytes_2, ref recvLength, ResponseReceived, responseTimeOutInMilliSeconds); //Send second question to phone to write keybox

                //add debug log
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Write keybox2.Send base command 2: {0}", convertToHexString(WriteKybobx_Second)),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Recieve data: {0}", convertToHexString(ResponseReceived)),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("QLIB_SendSync return: {0}", QMSLStatus),
                        System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // Here the reply must also be longer than 10 bytes before byte 10 is trusted.
                if (QMSLStatus == 1 && recvLength > 10)
                {
                    if (ResponseReceived[10] == 0x30) //phone is litter endian,response is 00000000...0x30 is '0'
                    {
                        retValue = 0;
                    }
                    else
                    {
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(ResponseReceived);
                            retValue = BitConverter.ToInt32(ResponseReceived, ResponseReceived.Length - 10);
                            Array.Reverse(ResponseReceived);
                        }
                        else
                        {
                            retValue = BitConverter.ToInt32(ResponseReceived, 6);
                        }
                    }
                }
                else
                {
                    retValue = -1; //0xFFFFFFFF;
                }
                if (retValue != 0) // fail
                {
                    string logErrMsg = string.Format("write keybox2 fail, error code is {0:x2}", retValue);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, logErrMsg, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    parametricdata.ErrorMessage = logErrMsg;

                    return retValue;
                }

                byte[] Begin_install;
                // Seven fixed bytes, then the file name's length as a two-byte short in host byte
                // order, then the name in Encoding.Default. A six-character ASCII name adds 06 00
                // on a little-endian host.
                Begin_install = new byte[] { 0x4B, 0xFA, 0x21, 0x00, 0x02, 0x07, 0x01 }; //install command
                // The name comes from the local copy's path, not from the unit-data value.
                string fileName_installKeybox = Path.GetFileName(filePath);
                byte[] keybox_name = System.Text.Encoding.Default.GetBytes(fileName_installKeybox); 
                List<byte> toModifyBytes_install = new List<byte>();
                toModifyBytes_install.AddRange(Begin_install);
                toModifyBytes_install.AddRange(BitConverter.GetBytes((short)keybox_name.Length)); //Convert from int to bytes
                toModifyBytes_install.AddRange(keybox_name);
                byte[] sendPhoneBytes_install = toModifyBytes_install.ToArray();

                //Sleeps then sends install command
                BaseTest.Logger.LogMessage(LogGroup, methodName, string.Format("sleep {0}s between write and install", SleepTimeBetweenWriteAndInstall),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // The pause comes between the second write request and the install request.
                Thread.Sleep(SleepTimeBetweenWriteAndInstall);
                recvLength = 16;
                // Reset like before the second write, so this reply is judged on its own bytes and
                // length.
                Array.Clear(ResponseReceived, 0, ResponseReceived.Length);
                QMSLStatus = QMSL.QLIB_SendSync(diagckt, (short)sendPhoneBytes_install.Length, sendPhoneBytes_install, ref recvLength, ResponseReceived, responseTimeOutInMilliSeconds); //Send install command to phone

                //add debug log                
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Install keybox file.Send command : {0}", convertToHexString(sendPhoneBytes_install)),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Recieve data: {0}", convertToHexString(ResponseReceived)),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("QLIB_SendSync return: {0}", QMSLStatus),
                    System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);

                // Same rules as the second write: QMSLStatus 1, more than 10 bytes, and '0' at
                // byte 10 for success, otherwise the code from bytes 6 to 9.
                if (QMSLStatus == 1 && recvLength > 10)
                {
                    if (ResponseReceived[10] == 0x30)
                    {
                        // byte 10 '0' means phone got programmed
                        retValue = 0;// TestPassed
                    }
                    else if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(ResponseReceived);
                        retValue = BitConverter.ToInt32(ResponseReceived, ResponseReceived.Length - 10);
                        Array.Reverse(ResponseReceived);
                    }
                    else
                    {
                        retValue = BitConverter.ToInt32(ResponseReceived, 6);
                    }
                }
                else
                {
                    retValue = -1; //0xFFFFFFFF;               
                }
                if (retValue != 0)
                {
                    string logErrMsg = string.Format("Install keybox fail, error code is {0:x2}", retValue);
                    BaseTest.Logger.LogMessage(LogGroup, methodName, logErrMsg, System.Diagnostics.TraceEventType.Information, BaseTest.AddTimeToLogMessage);                    
                    parametricdata.ErrorMessage = logErrMsg;
                    // As with the writes, the raw device code or -1 is the return value.
                    return retValue;
                }

                //Transfer to double
                parametricdata.ResultReading = Convert.ToDouble((int)PreConditionEnum.KeyboxGotProgrammed);
            }
            catch (Exception ex)
            {
                BaseTest.Logger.LogMessage(LogGroup, methodName, String.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                string exceptionMsg = String.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(LogGroup, methodName, exceptionMsg, System.Diagnostics.TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                // File, copy and send exceptions all end here, and the message is passed on in
                // parametric data.
                status = ElvoVioErrorCodes.QCATClient_NexTestSendCommandFailure;
            }
            finally
            {
                // Closes the port on every exit, including the early returns after failed lookups
                // and failed requests.
                DisconnectDiagPort(diagckt);
            }

            // After success, status still holds NoError from the download-set lookup and
            // ResultReading is 5 (KeyboxGotProgrammed); after an exception it holds
            // QCATClient_NexTestSendCommandFailure.
            return status;
        }
    }
}
