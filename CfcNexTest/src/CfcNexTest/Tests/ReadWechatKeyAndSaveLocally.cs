/*
 * Collects a unit's attestation public key, its key UID and product model, and optionally its
 * track ID, IMEI, IMEI2 and MEID. These are appended as one quoted row to a per-machine monthly
 * CSV file. The key and UID come either from the unit data set or from three test commands sent
 * over the device's NETWORK interface, and each command's reply must begin with the status byte
 * 00. Each optional identifier is looked up in the unit data set first, falling back to
 * CurrentPhoneIdentifiers. Execute builds the row in a fixed column order and passes it to
 * WriteDataToCsv under a static lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using testcommandsharp;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using PnPDeviceManagement;
using System.Globalization;

namespace CfcNexTest.Tests
{
    [Test(Code = "RDSVATT", Name = "READ_ATTK_PUB_KEY_UUID_AND_SAVE_LOCALLY", Group = "PKI", CqaGroup = "PKI", Description = "read and save attk pub key and UUID locally")]
    public class ReadWechatKeyAndSaveLocally : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3
        }

        /// <summary>
        /// Because this lock object is static, it serializes the CSV read-modify-write across all
        /// instances of this test in one process; it does not coordinate with other processes.
        /// </summary>
        private static readonly object csvFileLock = new object();

        private string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return loggroup;
            }
        }

        /// <summary>
        /// When false, the key and UID are read from the device with test commands instead of from
        /// the unit data set.
        /// </summary>
        [TestParameter(DefaultValue = "true", Description = "Get wechat pubkey and UUID from unitdataset? if false, will use test cmd to read from device")]
        public bool GetWechatDataFromUnitDataset { get; set; }

        [TestParameter(DefaultValue = "true", Description = "save track id?")]
        public bool SaveTrackID { get; set; }

        [TestParameter(DefaultValue = "true", Description = "save IMEI?")]
        public bool SaveIMEI { get; set; }

        [TestParameter(DefaultValue = "true", Description = "save IMEI2?")]
        public bool SaveIMEI2 { get; set; }

        [TestParameter(DefaultValue = "false", Description = "save MEID?")]
        public bool SaveMEID { get; set; }

        /// <summary>
        /// Any configured value is replaced during Execute by the ATTK_PRODUCT_MODEL field from the
        /// unit data set.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "Product Name")]
        public string AttkProductModel { get; set; }

        /// <summary>
        /// Returns Success once the row is written. Otherwise it returns the code of the first
        /// failing data-set lookup, an Empty*InCurrentPhoneObject code for a blank identifier,
        /// GetAttkPubKeyFailed or UnitDataSetUpdateFailed for device command failures, or
        /// UnspecifiedError for other exceptions.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int tcErrorValue = (int)CfcNexTestErrorCodes.UnspecifiedError;

            string UUIDFromUnitDataSet = string.Empty;
            string PubKeyFromUnitDataSet = string.Empty;
            // One new command object is rebuilt for each of the three device commands; the
            // testcommandsharp argument is not used for them.
            testcommandclass testCommand = new testcommandclass();

            try
            {
                var AttkPubKey = string.Empty;
                var AttkPubKeyUUID = string.Empty;
                if (this.GetWechatDataFromUnitDataset)
                {
                    // Both fields are required, so the first missing one ends the test with the
                    // code the helper returns.
                    tcErrorValue = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "ATTK_PUB_KEY",
                        CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing, ref parametricdata, out PubKeyFromUnitDataSet);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                        return tcErrorValue;

                    AttkPubKey = PubKeyFromUnitDataSet;

                    tcErrorValue = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "ATTK_PUB_KEY_UID",
                        CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata, out UUIDFromUnitDataSet);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                        return tcErrorValue;

                    AttkPubKeyUUID = UUIDFromUnitDataSet;
                    Logger.LogMessage(LogGroup, methodName, "attkpubkeyuid:" + AttkPubKeyUUID, TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {

                    // The reply to this first command is checked only for status and its data is
                    // not used. A transport error here maps to UnitDataSetUpdateFailed, whereas
                    // the later two commands map to GetAttkPubKeyFailed.
                    testCommand.Build("006A", "0601");
                    tcErrorValue = testCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                        WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                    {
                        var message = string.Format("verify attk pub key failed with test command return code {0}", tcErrorValue);
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.UnitDataSetUpdateFailed;
                        parametricdata.ErrorMessage = message;
                        return tcErrorValue;
                    }

                    // The first hex byte of the reply is a status; anything other than 00 fails,
                    // and the message shows the ASCII reply after that byte.
                    if (!testCommand.TestCommandDataStringHex.StartsWith("00"))
                    {
                        var message = string.Format("ATTK Pub Key generation failed with response " + testCommand.TestCommandDataStringAscii.Substring(1));
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Information, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.GetAttkPubKeyFailed;
                        parametricdata.ErrorMessage = message;
                        return tcErrorValue;
                    }

                    testCommand.Build("006A", "0602");
                    tcErrorValue = testCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                        WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                    {
                        var message = string.Format("get attk pub key failed with test command return code {0}", tcErrorValue);
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.GetAttkPubKeyFailed;
                        parametricdata.ErrorMessage = message;
                        return tcErrorValue;
                    }

                    if (!testCommand.TestCommandDataStringHex.StartsWith("00"))
                    {
                        var message = string.Format("get ATTK Pub Key failed with response {0}", testCommand.TestCommandDataStringAscii.Substring(1));
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Information, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.GetAttkPubKeyFailed;
                        parametricdata.ErrorMessage = message;
                        return tcErrorValue;
                    }

                    // Hex characters 2 to 5 hold a 16-bit size; for example, a reply starting
                    // 000041 gives 0x0041 = 65. The size is only logged and is not compared with
                    // the data.
                    var pubKeyHexSize = Int32.Parse(testCommand.TestCommandDataStringHex.Substring(2, 4),
                        NumberStyles.HexNumber);
                    // ASCII index 3 skips the status byte and the two size bytes, at one character
                    // per byte.
                    AttkPubKey = testCommand.TestCommandDataStringAscii.Substring(3);
                    Logger.LogMessage(LogGroup, methodName, string.Format("attk pub key size {0} and pub key data length {1}", pubKeyHexSize, AttkPubKey.Length),
                        TraceEventType.Information, AddTimeToLogMessage);

                    testCommand.Build("006A", "0603");
                    tcErrorValue = testCommand.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                       WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                    {
                        var message = string.Format("get attk uid failed with test command return code {0}", tcErrorValue);
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.GetAttkPubKeyFailed;
                        parametricdata.ErrorMessage = message;
                        return tcErrorValue;
                    }

                    if (!testCommand.TestCommandDataStringHex.StartsWith("00"))
                    {
                        var message = string.Format("get ATTK UID failed with response {0}", testCommand.TestCommandDataStringAscii.Substring(1));
                        Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Information, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.GetAttkPubKeyFailed;
                        parametricdata.ErrorMessage = message;
                        return tcErrorValue;
                    }

                    var uidHexSize = Int32.Parse(testCommand.TestCommandDataStringHex.Substring(2, 4),
                        NumberStyles.HexNumber);
                    // The UID skips the same three bytes in hex form, at two characters per byte,
                    // hence index 6; that hex is then converted to ASCII text.
                    AttkPubKeyUUID = testCommand.TestCommandDataStringHex.Substring(6);
                    Logger.LogMessage(LogGroup, methodName, string.Format("attk uid size {0} and attk uid data length {1}", uidHexSize, AttkPubKeyUUID.Length),
                        TraceEventType.Information, AddTimeToLogMessage);
                    AttkPubKeyUUID = Conversion.HexStringToAsciiString(AttkPubKeyUUID);
                }

                var UnitProductModelFromUnitDataset = String.Empty;

                // The product model is required in both modes; a missing field returns the
                // helper's code, built from the UID-missing error code.
                tcErrorValue = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "ATTK_PRODUCT_MODEL",
                CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing, ref parametricdata, out UnitProductModelFromUnitDataset);
                if (tcErrorValue != SUCCESS_RESULT_CODE)
                    return tcErrorValue;

                AttkProductModel = UnitProductModelFromUnitDataset;

                // The first column is the current time, converted to UTC and formatted with the
                // current culture's default pattern.
                var dataToBeSavedLocally = new List<string>();
                //this is a required field so always save
                dataToBeSavedLocally.Add(DateTime.Now.ToUniversalTime().ToString());

                // Optional columns follow in the fixed order track ID, IMEI, IMEI2, MEID, so which
                // columns a row holds depends on the Save flags.
                if (SaveTrackID)
                {
                    string trackId = string.Empty;
                   
                    Logger.LogMessage(LogGroup, methodName, "Get TrackID from CurrentPhoneUnitData", TraceEventType.Information, AddTimeToLogMessage);
                    tcErrorValue = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "TRACK_ID",
                        CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackId);
                    // A failed lookup falls back to CurrentPhoneIdentifiers instead of failing,
                    // and tcErrorValue is overwritten later in any case.
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                    {
                        trackId = this.CurrentPhoneIdentifiers.PhoneTrackId;
                    }
                    

                    // A blank or whitespace-only value ends the test. A null value throws
                    // NullReferenceException at Trim and ends as UnspecifiedError.
                    if (trackId.Trim() == string.Empty)
                    {
                        Logger.LogMessage(LogGroup, methodName, "trackID is empty.", TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.EmptyTrackIDInCurrentPhoneObject;
                        return tcErrorValue;
                    }

                    dataToBeSavedLocally.Add(trackId);
                }

                if (SaveIMEI)
                {
                    Logger.LogMessage(LogGroup, methodName, "Get IMEI from CurrentPhoneUnitData", TraceEventType.Information, AddTimeToLogMessage);
                    string imei = string.Empty;

                    tcErrorValue = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "IMEI",
                        CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                    {
                        imei = this.CurrentPhoneIdentifiers.PhoneImei;
                    }

                    if (imei.Trim() == string.Empty)
                    {
                        Logger.LogMessage(LogGroup, methodName, "imei is empty.", TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.EmptyImeiInCurrentPhoneObject;
                        return tcErrorValue;
                    }

                    dataToBeSavedLocally.Add(imei);
                }

                if (SaveIMEI2)
                {
                    Logger.LogMessage(LogGroup, methodName, "Get IMEI2 from CurrentPhoneUnitData", TraceEventType.Information, AddTimeToLogMessage);
                    string imei2 = string.Empty;

                    tcErrorValue = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "IMEI2",
                        CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei2);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                    {
                        imei2 = this.CurrentPhoneIdentifiers.PhoneContextIMEI2;
                    }

                    // IMEI2 uses the same missing-field and empty-value codes as IMEI, so the two
                    // cannot be told apart by code alone.
                    if (imei2.Trim() == string.Empty)
                    {
                        Logger.LogMessage(LogGroup, methodName, "imei2 is empty.", TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.EmptyImeiInCurrentPhoneObject;
                        return tcErrorValue;
                    }

                    dataToBeSavedLocally.Add(imei2);
                }

                if (SaveMEID)
                {
                    Logger.LogMessage(LogGroup, methodName, "Get MEID from CurrentPhoneUnitData", TraceEventType.Information, AddTimeToLogMessage);
                    string meid = string.Empty;

                    tcErrorValue = (int)CfcTestUtilities.GetUnitDataSetData(this.CurrentPhoneUnitData, "MEID",
                        CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
                    if (tcErrorValue != SUCCESS_RESULT_CODE)
                    {
                        meid = this.CurrentPhoneIdentifiers.PhoneMeid;
                    }

                    if (meid.Trim() == string.Empty)
                    {
                        Logger.LogMessage(LogGroup, methodName, "meid is empty.", TraceEventType.Error, AddTimeToLogMessage);
                        tcErrorValue = (int)CfcNexTestErrorCodes.EmptyMeidInCurrentPhoneObject;
                        return tcErrorValue;
                    }

                    dataToBeSavedLocally.Add(meid);
                }

                //these data is required as well so always save
                dataToBeSavedLocally.Add(AttkPubKey);
                dataToBeSavedLocally.Add(AttkPubKeyUUID);
                dataToBeSavedLocally.Add(AttkProductModel);

                // The full row, including the key and UID, is written to the log before it is
                // saved.
                Logger.LogMessage(LogGroup, methodName, string.Format("DataToBeSavedLocally:{0}", string.Join(",", dataToBeSavedLocally.ToArray())),
                       TraceEventType.Error, AddTimeToLogMessage);

                lock (csvFileLock)
                {
                    WriteDataToCsv(dataToBeSavedLocally);
                }

                tcErrorValue = (int)CfcNexTestErrorCodes.Success;
            }
            catch (TestCommandException ex)
            {
                // A test command exception from the device path is reported as GetAttkPubKeyFailed
                // and returned directly; the finally block still logs the exit.
                parametricdata.ErrorMessage = ex.Message;
                tcErrorValue = (int)CfcNexTestErrorCodes.GetAttkPubKeyFailed;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}",
                                               ex.ErrorCode, ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, message, TraceEventType.Error, AddTimeToLogMessage);
                return tcErrorValue;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, methodName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string Message = string.Format("Exception Message {0}, Stack Trace {1}",
                                               ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, Message, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                tcErrorValue = (int)CfcNexTestErrorCodes.UnspecifiedError;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            return tcErrorValue;
        }

        /// <summary>
        /// Adds one row by reading the whole file and writing it back with the new line appended.
        /// Rows are separated by CRLF, and no line break follows the last row.
        /// </summary>
        private void WriteDataToCsv(List<string> dataToBeSavedLocally)
        {
            // The file name is the machine name plus the local year and month, padded to four and
            // two digits (month 3 renders as 03), so each machine gets one file per month.
            var filename = Environment.MachineName.ToString() + "_" 
                + DateTime.Now.Year.ToString("0000") + "_" 
                + DateTime.Now.Month.ToString("00") + ".csv";

            string directory = @"c:\WeChatKey\";
            string fullFileName = directory + filename;
            // The directory and an empty file are created on first use, so the read below always
            // finds a file.
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (!File.Exists(fullFileName))
            {
                FileStream fs = File.Create(fullFileName);
                fs.Close();
            }

            string line = string.Empty;
            string text = string.Empty;
            //read
            using (StreamReader reader = new StreamReader(fullFileName))
            {
                text = reader.ReadToEnd();
            }

            //append
            line = string.Empty;
            foreach (var data in dataToBeSavedLocally)
            {
                // Embedded quotes are doubled, then each field is wrapped in quotes with a tab
                // after the opening quote. For example, ab"c is written as a quote, a tab, ab""c
                // and a closing quote.
                string update_str = data.Replace("\"", "\"\"");
                update_str = "\"\t" + update_str + "\"";
                if (line.Length == 0)
                    line = update_str;
                else
                    line = line + "," + update_str;
            }

            // An empty file receives the row alone; otherwise CRLF separates the row from the
            // earlier content.
            if (text.Length == 0)
                text = line;
            else
                text = text + "\r\n" + line;

            //write it
            using (StreamWriter outfile = new StreamWriter(fullFileName))
            {
                // A StreamWriter opened on a path truncates the file, so the previous text and the
                // new row are written back together.
                outfile.Write(text);
            }
        }
    }
}
