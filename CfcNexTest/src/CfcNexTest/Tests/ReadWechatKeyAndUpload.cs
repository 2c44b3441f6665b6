/*
 * Collects a device's ATTK key fields and identifiers and hands them to EllaNo.CyvaTec.WeChat in a
 * single call. Execute reads the five ATTK_* fields from unit data, each required, and then
 * TRACK_ID with a fallback to CurrentPhoneIdentifiers. Depending on SaveIMEI, SaveIMEI2 and
 * SaveMEID, it gathers IMEI, IMEI2 and MEID the same way, each with a fallback and a non-empty
 * check, and places the MEID in the first free identifier slot. A missing field ends the run early
 * with an error code. WriteDataToCsv appends one quoted CSV line to a per-machine, per-month file.
 */
using CfcNexTest.DataAccess;
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    [Test(Code = "RDUPATT", Name = "READ_ATTK_PUB_KEY_UUID_AND_UPLOAD", Group = "PKI", CqaGroup = "PKI", Description = "read and upload attk pub key and UUID")]
    public class ReadWechatKeyAndUpload : BaseTest
    {
        string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get { return loggroup; }
        }

        [TestParameter(DefaultValue = "true", Description = "save IMEI?")]
        public bool SaveIMEI { get; set; }

        [TestParameter(DefaultValue = "true", Description = "save IMEI2?")]
        public bool SaveIMEI2 { get; set; }

        [TestParameter(DefaultValue = "false", Description = "save MEID?")]
        public bool SaveMEID { get; set; }

        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = PhoneConstants.TEST_RAW_RESULT_PASSED,
            TestSkipped = PhoneConstants.TEST_RAW_RESULT_SKIPPED
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            // Get the method name.
            string methodName = MethodBase.GetCurrentMethod().Name;

            // Log the start of the method.
            BaseTest.Logger.LogMessage(
                LogGroup,
                methodName,
                "enter...",
                TraceEventType.Information,
                AddTimeToLogMessage);

            // Starts as UnknownError. It is overwritten by each lookup and set to 0 only after the
            // upload call returns without throwing.
            int retval = (int)CfcNexTestErrorCodes.UnknownError;

            testcommandclass testClass = new testcommandclass();

            try
            {
                string attk_pub_key = string.Empty;
                // Every required field follows the same pattern. A non-NO_ERROR code is returned
                // at once, so later fields are not read and nothing is uploaded.
                retval = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    "ATTK_PUB_KEY",
                    CfcNexTestErrorCodes.UnitDataSetAttkPubKeyFieldMissing,
                    ref parametricdata,
                    out attk_pub_key);

                if (retval != (int)BaseTest.NO_ERROR)
                {
                    return retval;
                }

                string attk_pub_key_uid = string.Empty;
                retval = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    "ATTK_PUB_KEY_UID",
                    CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing,
                    ref parametricdata,
                    out attk_pub_key_uid);

                if (retval != (int)BaseTest.NO_ERROR)
                {
                    return retval;
                }

                string attk_product_model = string.Empty;
                retval = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    "ATTK_PRODUCT_MODEL",
                    CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing,
                    ref parametricdata,
                    out attk_product_model);

                if (retval != (int)BaseTest.NO_ERROR)
                {
                    return retval;
                }

                string attk_security_level = string.Empty;
                retval = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    "ATTK_SECURITY_LEVEL",
                    CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing,
                    ref parametricdata,
                    out attk_security_level);

                if (retval != (int)BaseTest.NO_ERROR)
                {
                    return retval;
                }

                string attk_brand_name = string.Empty;
                retval = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    "ATTK_BRAND_NAME",
                    CfcNexTestErrorCodes.UnitDataSetAttkPubKeyUidFieldMissing,
                    ref parametricdata,
                    out attk_brand_name);

                if (retval != (int)BaseTest.NO_ERROR)
                {
                    return retval;
                }

                string trackId = string.Empty;
                // TRACK_ID is optional. A failed lookup falls back to
                // CurrentPhoneIdentifiers.PhoneTrackId, and that value is passed on without an
                // emptiness check.
                retval = (int)CfcTestUtilities.GetUnitDataSetData(
                    CurrentPhoneUnitData,
                    "TRACK_ID",
                    CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing,
                    ref parametricdata,
                    out trackId);

                if (retval != (int)BaseTest.NO_ERROR)
                {
                    trackId = CurrentPhoneIdentifiers.PhoneTrackId;
                }

                string imeiString = string.Empty;
                string imei2String = string.Empty;
                string meidString = string.Empty;
                // This label names what imeiString holds. It changes to "MEID" only when the MEID
                // takes the first slot.
                string paramType = "IMEI";

                if (SaveIMEI)
                {
                    BaseTest.Logger.LogMessage(
                        LogGroup,
                        methodName,
                        "Get IMEI from CurrentPhoneUnitData",
                        TraceEventType.Information,
                        AddTimeToLogMessage);

                    string imeiValue = string.Empty;
                    // The unit data value takes priority, and the cached identifier is read only
                    // when this lookup reports an error.
                    retval = (int)CfcTestUtilities.GetUnitDataSetData(
                        CurrentPhoneUnitData,
                        "IMEI",
                        CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                        ref parametricdata,
                        out imeiValue);

                    if (retval != (int)BaseTest.NO_ERROR)
                    {
                        imeiValue = CurrentPhoneIdentifiers.PhoneImei;
                    }

                    // A whitespace-only value counts as empty here. A null value from either
                    // source throws at Trim and ends in the general catch as
                    // UnhandledExceptionError.
                    if (imeiValue.Trim() == string.Empty)
                    {
                        BaseTest.Logger.LogMessage(
                            LogGroup,
                            methodName,
                            "imei is empty.",
                            TraceEventType.Error,
                            AddTimeToLogMessage);

                        return (int)CfcNexTestErrorCodes.PkiFailSendIMEIDataValidation;
                    }

                    imeiString = imeiValue;
                }

                if (SaveIMEI2)
                {
                    BaseTest.Logger.LogMessage(
                        LogGroup,
                        methodName,
                        "Get IMEI2 from CurrentPhoneUnitData",
                        TraceEventType.Information,
                        AddTimeToLogMessage);

                    string imei2Value = string.Empty;
                    retval = (int)CfcTestUtilities.GetUnitDataSetData(
                        CurrentPhoneUnitData,
                        "IMEI2",
                        CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                        ref parametricdata,
                        out imei2Value);

                    if (retval != (int)BaseTest.NO_ERROR)
                    {
                        // IMEI2 uses the same pattern as IMEI, but its fallback is
                        // PhoneContextIMEI2.
                        imei2Value = CurrentPhoneIdentifiers.PhoneContextIMEI2;
                    }

                    if (imei2Value.Trim() == string.Empty)
                    {
                        BaseTest.Logger.LogMessage(
                            LogGroup,
                            methodName,
                            "imei2 is empty.",
                            TraceEventType.Error,
                            AddTimeToLogMessage);

                        return (int)CfcNexTestErrorCodes.PkiFailSendIMEIDataValidation;
                    }

                    imei2String = imei2Value;
                }

                if (SaveMEID)
                {
                    BaseTest.Logger.LogMessage(
                        LogGroup,
                        methodName,
                        "Get MEID from CurrentPhoneUnitData",
                        TraceEventType.Information,
                        AddTimeToLogMessage);

                    string meidValue = string.Empty;
                    retval = (int)CfcTestUtilities.GetUnitDataSetData(
                        CurrentPhoneUnitData,
                        "MEID",
                        CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing,
                        ref parametricdata,
                        out meidValue);

                    if (retval != (int)BaseTest.NO_ERROR)
                    {
                        meidValue = CurrentPhoneIdentifiers.PhoneMeid;
                    }

                    if (meidValue.Trim() == string.Empty)
                    {
                        BaseTest.Logger.LogMessage(
                            LogGroup,
                            methodName,
                            "meid is empty.",
                            TraceEventType.Error,
                            AddTimeToLogMessage);

                        return (int)CfcNexTestErrorCodes.SendSpcDataFailMeidFieldMissing;
                    }

                    // The MEID goes into the first empty slot. For example, with SaveIMEI false,
                    // SaveIMEI2 true and SaveMEID true, the MEID becomes imeiString with paramType
                    // "MEID" and meidString stays empty. With all three true, both IMEI slots are
                    // full and the MEID goes to meidString.
                    if (imeiString == string.Empty)
                    {
                        imeiString = meidValue;
                        paramType = "MEID";
                    }
                    else if (imei2String == string.Empty)
                    {
                        imei2String = meidValue;
                    }
                    else
                    {
                        meidString = meidValue;
                    }
                }

                // The arguments are passed in this order: first identifier, its type label, second
                // identifier, extra MEID, product model, key UID, security level, public key,
                // brand name and track ID. Identifiers that were not requested are passed as empty
                // strings.
                EllaNo.CyvaTec.WeChat(imeiString, paramType, imei2String,
                    meidString, attk_product_model, attk_pub_key_uid, attk_security_level,
                    attk_pub_key, attk_brand_name, trackId);

                retval = 0;
            }
            catch (TestCommandException ex)
            {
                parametricdata.ErrorMessage = ex.Message;
                retval = (int)CfcNexTestErrorCodes.SendSpcDataFailTestCommandException;

                string msg = String.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", ex.ErrorCode, ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(
                    LogGroup,
                    methodName,
                    msg,
                    TraceEventType.Error,
                    AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                // Any other exception, including a null identifier reaching Trim, is logged with
                // its stack trace and returned as UnhandledExceptionError.
                BaseTest.Logger.LogMessage(
                      LogGroup,
                      methodName,
                      string.Format("Exception raised"),
                      System.Diagnostics.TraceEventType.Error,
                      AddTimeToLogMessage);

                string msg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                BaseTest.Logger.LogMessage(
                    LogGroup,
                    methodName,
                    msg,
                    System.Diagnostics.TraceEventType.Error,
                    AddTimeToLogMessage);

                parametricdata.ErrorMessage = ex.Message;
                retval = (int)CfcNexTestErrorCodes.UnhandledExceptionError;
            }
            finally
            {
                // Log the end of the method.
                BaseTest.Logger.LogMessage(
                    LogGroup,
                    methodName,
                    "exit...",
                    TraceEventType.Information,
                    AddTimeToLogMessage);
            }

            return retval;
        }

        /// <summary>
        /// Writes one CSV line to a file named &lt;machine&gt;_&lt;year&gt;_&lt;month&gt;.csv in a
        /// fixed folder on drive C. The folder and the file are created when missing. The whole
        /// file is then read, the new line is appended, and the file is rewritten. Each list item
        /// becomes one quoted field, in list order.
        /// </summary>
        private void WriteDataToCsv(List<string> dataToBeSavedLocally)
        {
            // The year is padded to four digits and the month to two, so month 3 is written as
            // "03" and each machine gets a new file every month.
            String fileName = System.Environment.MachineName.ToString() + "_" + DateTime.Now.Year.ToString("0000") + "_" + DateTime.Now.Month.ToString("00") + ".csv";
            string folder = @"c:\WeChatKey\";

            string filePath = folder + fileName;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            if (!File.Exists(filePath))
            {
                // Creating an empty file here lets the StreamReader below open the path even on
                // the first write of the month.
                File.Create(filePath).Close();
            }

            string Content = string.Empty;
            using (StreamReader sReader = new StreamReader(filePath))
            {
                Content = sReader.ReadToEnd();
            }

            String dataForCVS = String.Empty;
            foreach( String component in dataToBeSavedLocally)
            {
                // Embedded double quotes are doubled, and the field is wrapped as a quote, a tab,
                // the value and a quote. For example, ab"c becomes the quoted tab-prefixed text
                // ab""c.
                String adjusted = component.Replace("\"", "\"\"");
                adjusted = "\"\t" + adjusted + "\"";
                if (dataForCVS.Length == 0)
                {
                    dataForCVS = adjusted;
                }
                else
                {
                    dataForCVS = dataForCVS + "," + adjusted;
                }
            }

            // Append new CSV line to the original file
            if (Content.Length == 0)
            {
                Content = dataForCVS;
            }
            else
            {
                Content = Content + "\r\n" + dataForCVS;
            }

            // save csv data to file
            using (StreamWriter sWriter = new StreamWriter(filePath))
            {
                sWriter.Write(Content);
            }
        }
    }
}
