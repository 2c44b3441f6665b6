/*
 * Fills chosen unit data set fields with standalone-mode values when they are still empty. Execute
 * first checks the data connector and the order site code, and marks the test skipped unless the
 * connector is local or the site is one of three listed codes. It then walks the Identifiers
 * parameter, where each semicolon-separated entry gives a tag, a value type and a length.
 * GenerateElementValue builds a value from the type, while the CHANNEL_ID and FSG_CARRIER_ID tags
 * take theirs from the download set instead. Non-empty unit data values are kept, and the first
 * failing lookup or write ends the test with its code.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using CfcNexTest.DataAccess;


namespace CfcNexTest.Tests
{
    [Test(
        Code = "POSAID",
        Name = "POPULATE_SA_IDENTIFIERS",
        Group = "UNITIDENTIFIERS",
        CqaGroup = "Standalone",
        Description = "populates certain identifiers for SA mode")]
    public class PopulateSAIdentifiers : BaseTest
    {
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = (int)BaseTest.PreConditionEnum.TestPassed,
            TestSkipped = (int)BaseTest.PreConditionEnum.TestSkipped
        }

        /// <summary>
        /// Instance initializers run inside the constructor, whose declaring type is this class, so
        /// the group is the class name.
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup { get { return loggroup; } }

        [TestParameter(DefaultValue = "", Description = "Identifiers to populate in format 'uda tag,type,length;...'")]
        public string Identifiers { get; set; }

        /// <summary>
        /// Incremented once per mac or ulma value and never reset by this class, so successive
        /// values built by the same instance for the same track id differ in their last byte.
        /// </summary>
        public int DuplicateOffset;

        /// <summary>
        /// Maps a lower-case type to a value: whisper gives a fixed block, mac and ulma give a
        /// hash-derived hex string, and lock gives a fixed digit string cut to the requested
        /// length. Any other type gives an empty string, and only lock reads the length.
        /// </summary>
        private string GenerateElementValue(string type, string length)
        {
            string retval = string.Empty;

            string wlanmac = "3C438E";
            string whisperblock = "00010001Olympus.NA.2010.07.22 R1      0516AA6603000459B0000AC23B6A6768CE9251A6E894623099D2E4E1600E4C85135970A74EE50939EC01FC1067DFA641999DD6CF02D51C72770C0B2B9574F399E765616ECABEFABC803603C5879DA64F928EFD165A5A57951E9433FF6C29279B81FE994534B912EFE33E93DC8184D1BE118EB94B2D2C7F0A734F5003EE26F864B4B63E2FB40C949AD7FB987368747777E34500E18B30DCF5D5FB9F57013323AE2C1425A9FB5AADCC69B13604FEFC0798F756BA95185E87FF120F6065F32B64AB44EC596C5BE6C39DBE68BC66538131C5FD6E8967A1226AD8C9942B6CFAF10A9E7C03107DFFFCFF7091652D87B84CE10AC009482A8D278AFB665000A780FFA75BE4C9B76BF4F2FC471DF5E636B024DE854916093811127D05DB674CBB028EFB6A326B26C1070A11E796EE67DF01147F6652D53D6E94AD91F96736480112B90392B10489D05C4559186B49D755AE2A217234AE70769545D8AF2BE22B473C00513DDD4A7AC49015ECBB5DBB5748F767286CF355FB6E6265EE8A97B1A6B7E53DF65E3163460B256D6C08AD925CB4DE6C794BF4B23A6DCED6BD814A59CBB4CCAC0AB4A62ED0CD86B95A75F9901B9C5D95BFB5DBEC0F0B651B07744A5839E2044476F39562F293DF38F0C88984CF390413ED0449B1F0CED448189C172C4A8518C193E31293BBF6E2422D61FE37DDF72BEB7883D583375D15954587C6BF944F6389153F6CF25ADC4C00DB4D73DFEB511B96CF6A4690B926083EE160CC9196196056D427F2C7EF829EA7744535C518D6C3D53E672437B72A71A11E4C70B8FE085ED2C7703F9A693B0A48B26C922CD9FEE9CE6E964D2FB9C29F7AB88457A4113F1B2139819BA2B2C17555AC081AF16680957F2DFA91973D2247D91B4C2AE88BA6EC33ED50653FBAE7C0AE3F7A8955E8";

            switch (type)
            {
                case "whisper":
                    retval = whisperblock;
                    break;
                case "mac":
                case "ulma":
                    // Hashing the track id makes the value repeatable: the same id and offset
                    // always produce the same string.
                    MD5 md5 = MD5.Create();
                    byte[] buf = Encoding.Default.GetBytes(CurrentPhoneIdentifiers.PhoneTrackId);
                    byte[] hash = md5.ComputeHash(buf);
                    // The value is the six-character prefix followed by hash bytes 4 and 3, then
                    // byte 7 plus the offset, each as two hex digits, for twelve characters. If
                    // byte 7 is 0xFE and the offset is 2, the sum 256 formats as 100 and the
                    // substring keeps 10. The offset is read before it is incremented.
                    retval = wlanmac + string.Format("{0}{1}{2}", hash[4].ToString("X2"), hash[3].ToString("X2"), (hash[7] + (DuplicateOffset++)).ToString("X2").Substring(0, 2));
                    break;
                case "lock":
                    int len = 0;
                    try
                    {
                        // A non-numeric length falls back to 8 characters.
                        len = int.Parse(length);
                    }
                    catch (Exception)
                    {
                        len = 8;
                    }
                    retval = "123456781234567812345678123456781234567812345678";
                    // A length of 48 or more returns the whole string; a negative length makes
                    // Substring throw, which Execute reports as UnhandledException.
                    if (len < retval.Length)
                    {
                        retval = retval.Substring(0, len);
                    }
                    break;
            }

            return retval;
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string logmethod = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logmethod, "enter...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            int result = (int)CfcNexTestErrorCodes.Success;
            string resultstring = string.Empty;
            try
            {
                string sitecode = string.Empty;
                // The returned code is not checked here; only the site code value is used.
                CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData,
                    "SITE_CODE", true, CfcNexTestErrorCodes.SiteCodeMissingInOrderData, ref parametricdata, out sitecode);

                // Skips unless the connector is local or the upper-cased site code is LV, IL93 or
                // IL965; a skip still returns Success, with the reading set to SKIP.
                if (CfcDataConnector.CreateDataConnector().CollectType != CfcDataConnector.DataConnectorType.LOCAL &&
                    !sitecode.ToUpper().Equals("LV") &&
                    !sitecode.ToUpper().Equals("IL93") &&
                    !sitecode.ToUpper().Equals("IL965"))
                {
                    Logger.LogMessage(LogGroup, logmethod, string.Format("Site code set to {0} in Populate SA Identifiers.  Skipping test.", sitecode), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ResultReading = (double)TestResult.SKIP;
                    return result;
                }

                // The default empty parameter yields one empty entry. Entries without exactly
                // three comma-separated parts, such as that one or the empty entry after a
                // trailing semicolon, are ignored.
                string[] identifieritems = Identifiers.Split(';');
                foreach (string item in identifieritems)
                {
                    string[] identifier = item.Split(',');
                    if (identifier.Length == 3)
                    {
                        string udatag = identifier[0].ToUpperInvariant();
                        // Tags are upper-cased and types lower-cased, so the parameter is
                        // case-insensitive in both parts.
                        string udavalue = GenerateElementValue(identifier[1].ToLowerInvariant(), identifier[2]);
                        string datavalue = string.Empty;
                        switch (udatag)
                        {
                            case "CHANNEL_ID":
                                Logger.LogMessage(LogGroup, logmethod, string.Format("Populating channel id from download set to unit data set"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                                // The type part, upper-cased, is used as the download set CATEGORY
                                // and the VERSION column is read, so for this tag the generated
                                // value is replaced rather than used.
                                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                                "CATEGORY", identifier[1].ToUpperInvariant(), "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnCHANNEL_ID_DS, ref parametricdata, out datavalue);
                                if (result != (int)CfcNexTestErrorCodes.Success)
                                {
                                    return result;
                                }

                                Logger.LogMessage(LogGroup, logmethod, string.Format("Channel ID from business system is {0}", datavalue), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                // An empty VERSION value is an error here, not a fallback to the
                                // generated value.
                                if (!string.IsNullOrEmpty(datavalue))
                                {
                                    udavalue = datavalue;
                                }
                                else
                                {
                                    Logger.LogMessage(LogGroup, logmethod, string.Format("ProgramChannelIDInDataBlockRequest is set to yes, a CHANNEL_ID is required in the unit data set"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                    result = (int)CfcNexTestErrorCodes.ProgramChannelIDInDataBlockRequest;
                                    parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                                    return result;
                                }
                                break;
                            case "FSG_CARRIER_ID":
                                Logger.LogMessage(LogGroup, logmethod, string.Format("Populating fsgid from download set to unit data set"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);

                                // Same lookup as for CHANNEL_ID, with its own missing-category
                                // code.
                                result = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData,
                                "CATEGORY", identifier[1].ToUpperInvariant(), "VERSION", CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnFSG_CARRIER_ID_DS, ref parametricdata, out datavalue);
                                if (result != (int)CfcNexTestErrorCodes.Success)
                                {
                                    return result;
                                }

                                Logger.LogMessage(LogGroup, logmethod, string.Format("Channel ID from business system is {0}", datavalue), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                if (!string.IsNullOrEmpty(datavalue))
                                {
                                    udavalue = datavalue;
                                }
                                else
                                {
                                    Logger.LogMessage(LogGroup, logmethod, string.Format("ProgramFSGCarrierIDInDataBlockRequest is set to yes, a FSG_CARRIER_ID is required in the unit data set"), System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
                                    result = (int)CfcNexTestErrorCodes.ProgramFSGCarrierIDInDataBlockRequest;
                                    parametricdata.ErrorMessage = System.Enum.GetName(typeof(CfcNexTestErrorCodes), result);
                                    return result;
                                }
                                break;
                        }
                        datavalue = string.Empty;
                        // Reads the tag's current value; a non-success code ends the test before
                        // anything is written.
                        result = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData,
                                udatag, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata, out datavalue);
                        if (result != (int)CfcNexTestErrorCodes.Success)
                        {
                            return result;
                        }

                        // Only an empty field is written, so values already in the unit data set
                        // are kept and a repeat run leaves filled fields unchanged.
                        if (string.IsNullOrEmpty(datavalue))
                        {
                            result = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData,
                                udatag, udavalue, CfcNexTestErrorCodes.UnitDataSetGenericFieldOrValueMissing, ref parametricdata);
                        }

                        // When no write happened, this check sees the Success code from the read.
                        if (result != (int)CfcNexTestErrorCodes.Success)
                        {
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a Substring failure from a negative lock length,
                // becomes UnhandledException with the exception text as the error message. Fields
                // written before the exception stay written.
                Logger.LogMessage(LogGroup, logmethod, string.Format("Exception raised"), System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                string message = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, logmethod, message, System.Diagnostics.TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = ex.Message;
                result = (int)CfcNexTestErrorCodes.UnhandledException;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logmethod, "exit...", System.Diagnostics.TraceEventType.Information, AddTimeToLogMessage);
            }
            return result;
        }

    }

}
