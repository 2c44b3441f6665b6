/*
 * Provisions an IFAA public key on a device and records it for the business system. Execute first
 * validates the product model version from the download set. It then runs
 * CheckIfIFAAPubKeyGenerated and generates a key only when none exists. Next it reads the key and
 * its UID back from the device, checks each against the length in its reply, and stores both, with
 * the model, in CurrentPhoneUnitData. Finally it writes the model to the device and calls
 * UpLoadIFAAData, which distributes the unit data and re-collects it to confirm that key, UID and
 * model match. The order matters because the upload compares against the fields Execute has just
 * set, and each step returns on its first failure.
 */
using System;
using System.Diagnostics;
using testcommandsharp;
using PnPDeviceManagement;
using static PnPDeviceManagement.InterfaceDescriptorTypeHelper;
using System.Globalization;
using System.Reflection;
using CfcNexTest.DataAccess;
using Pritatro.DraleBex.Conversions;
using System.Net;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Execute reads the VERSION value of the IFAA_PRODUCT_MODEL category named here. An empty
    /// VERSION is rejected separately in Execute.
    /// </summary>
    [Test(
    Code = "PGMIFA",
    Name = "PROGRAM_IFAA_PUB_KEY",
    Group = "PKI",
    CqaGroup = "PKI",
    Description = "generates ifaa pub key")]
    [DownloadSet(CategoryName = "IFAA_PRODUCT_MODEL", CategoryMissingErrorCode = CfcNexTestErrorCodes.DownloadSetIsMissing)]
    public class ProgramIFAAPubKey : BaseTest
    {
        /// <summary>
        /// Only pass and skip are declared here. The key-state readings come from
        /// CheckIfIFAAPubKeyGenerated, which writes into the same parametricdata.
        /// </summary>
        [PreCondition()]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        #region Constants
        private string LogGroup
        {
            get { return this.loggroup; }
        }
        #endregion
        /// <summary>
        /// Evaluated in the constructor, so the log group is the class name, "ProgramIFAAPubKey".
        /// </summary>
        private string loggroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        #region Code
        /// <summary>
        /// Pushes the unit data to the business system and reads it back to confirm the round trip.
        /// It stamps PASS_FAIL, STATION_ID and HOST, then distributes. It reads the three ALIPAY
        /// fields Execute stored, asks DataManager to collect the stored values keyed by order and
        /// device identifiers, and requires each value to match exactly. Returns 0 without
        /// uploading when DataManager is null or the station is local.
        /// </summary>
        private int UpLoadIFAAData(ref ParametricDataStruct parametricdata)
        {
            int returncode = 0;
            string methodname = MethodInfo.GetCurrentMethod().Name;
            string pubkey = string.Empty;
            string uid = string.Empty;
            string prodmodel = string.Empty;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // With no DataManager nothing is uploaded and 0 is returned. The local skip also needs
            // StationSetup to be set; if StationSetup is null, the upload runs even for a LOCAL
            // connector.
            if (DataManager != null)
            {
                // if test run station is local , disble the distribute
                if ((StationSetup != null) && (CfcDataConnector.CreateDataConnector().DistributeType == CfcDataConnector.DataConnectorType.LOCAL))
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("skipping uploading of ifaa to business system"), TraceEventType.Information, AddTimeToLogMessage);
                }
                else
                {
                    returncode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "PASS_FAIL", "ifaa", CfcNexTestErrorCodes.UnitDataSetPassFailFieldMissing, ref parametricdata);
                    returncode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "STATION_ID", CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetStationIdFieldMissing, ref parametricdata);
                    // HOST falls back to the machine's DNS name when SystemStation is null or
                    // empty. STATION_ID above takes SystemStation as it is, even when empty.
                    returncode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "HOST", string.IsNullOrEmpty(CommandLineArguments.SystemStation) ? Dns.GetHostName() : CommandLineArguments.SystemStation, CfcNexTestErrorCodes.UnitDataSetHostFieldMissing, ref parametricdata);
                    string errormessage = string.Empty;
                    // Distribution must succeed before any readback. A false result returns
                    // GenericProgramIFAAKeyUploadIfaaPubKeyError with the connector's error text
                    // in parametricdata.
                    if (!DataManager.DistributeParametricData(CurrentPhoneUnitData, false, out errormessage))
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("distribute ifaa failed for reason : {0}", errormessage), TraceEventType.Error, AddTimeToLogMessage);
                        returncode = (int)CfcNexTestErrorCodes.GenericProgramIFAAKeyUploadIfaaPubKeyError;
                        parametricdata.ErrorMessage = errormessage;
                        return returncode;
                    }

                    // These three reads fetch the values Execute stored earlier and form the
                    // device side of the comparison. A missing field returns its own error code at
                    // once.
                    returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PUB_KEY", CfcNexTestErrorCodes.UnitDataSetIfaaPubKeyFieldMissing, ref parametricdata, out pubkey);
                    if (returncode != 0)
                    {
                        return returncode;
                    }

                    returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PUB_KEY_UID", CfcNexTestErrorCodes.UnitDataSetIfaaPubKeyUidFieldMissing, ref parametricdata, out uid);
                    if (returncode != 0)
                    {
                        return returncode;
                    }

                    returncode = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PRODUCT_MODEL", CfcNexTestErrorCodes.UnitDataSetIfaaProductModelFieldMissing, ref parametricdata, out prodmodel);
                    if (returncode != 0)
                    {
                        return returncode;
                    }

                    // The collection query is keyed by PROTOCOL and ORDER_NUMBER from the order
                    // info plus IMEI, MEID, TRACK_ID and MSN. Each identifier is added as
                    // GetUnitDataSetData left it in its out argument.
                    CfcKeyValueList datasource = new CfcKeyValueList();
                    datasource.KeyValueList.Add("PROTOCOL", CurrentPhoneUnitData.OrderInfo.KeyValueList["PROTOCOL"]);
                    datasource.KeyValueList.Add("ORDER_NUMBER", CurrentPhoneUnitData.OrderInfo.KeyValueList["ORDER_NUMBER"]);
                    string imei = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
                    string meid = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
                    string trackid = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "TRACK_ID", CfcNexTestErrorCodes.UnitDataSetTrackIdFieldMissing, ref parametricdata, out trackid);
                    string msn = string.Empty;
                    CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MSN", CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out msn);
                    datasource.KeyValueList.Add("IMEI", imei);
                    datasource.KeyValueList.Add("MEID", meid);
                    datasource.KeyValueList.Add("TRACK_ID", trackid);
                    datasource.KeyValueList.Add("MSN", msn);

                    // A null result and a non-empty error text both count as failure, even if data
                    // came back alongside the error.
                    CfcKeyValueList distributeddata = DataManager.CollectAttkIfaaValidationData(datasource, out errormessage);
                    if ((distributeddata == null) || (!string.IsNullOrEmpty(errormessage)))
                    {
                        Logger.LogMessage(LogGroup, methodname, string.Format("collect ifaa data failed for reason : {0}", errormessage), TraceEventType.Error, AddTimeToLogMessage);
                        returncode = (int)CfcNexTestErrorCodes.ValidateIfaaTransactionFailed;
                        parametricdata.ErrorMessage = errormessage;
                        return returncode;
                    }

                    // The comparison uses string.Equals, so case and whitespace must match
                    // exactly. For example, a collected key that differs only in letter case fails
                    // with GenericProgramIFAAKeyCollectIfaaPubKeyError.
                    string distributedpubkey = distributeddata.KeyValueList["ALIPAY_PUB_KEY"];
                    if (!distributedpubkey.Equals(pubkey))
                    {
                        errormessage = string.Format("collect ifaa key value {0} does not match phone key value {1}", distributedpubkey, pubkey);
                        Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                        returncode = (int)CfcNexTestErrorCodes.GenericProgramIFAAKeyCollectIfaaPubKeyError;
                        parametricdata.ErrorMessage = errormessage;
                        return returncode;
                    }

                    // Key, UID and model are checked in that order. The first mismatch ends the
                    // method, so later fields are not compared.
                    string distributeduid = distributeddata.KeyValueList["ALIPAY_PUB_KEY_UID"];
                    if (!distributeduid.Equals(uid))
                    {
                        errormessage = string.Format("collect ifaa key uid value {0} does not match phone  key uid value {1}", distributeduid, uid);
                        Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                        returncode = (int)CfcNexTestErrorCodes.GenericProgramIFAAKeyCollectIfaaPubKeyError;
                        parametricdata.ErrorMessage = errormessage;
                        return returncode;
                    }

                    string distributedmodel = distributeddata.KeyValueList["ALIPAY_PRODUCT_MODEL"];
                    if (!distributedmodel.Equals(prodmodel))
                    {
                        errormessage = string.Format("collect ifaa model value {0} does not match phone model value {1}", distributedmodel, prodmodel);
                        Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                        returncode = (int)CfcNexTestErrorCodes.GenericProgramIFAAKeyCollectIfaaPubKeyError;
                        parametricdata.ErrorMessage = errormessage;
                        return returncode;
                    }
                }
            }
            // Reached after a successful readback or on either skip path. The code returned is 0
            // in all of these cases: from the last GetUnitDataSetData on the upload path, or from
            // the initial value on a skip.
            Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return returncode;

        }

        /// <summary>
        /// Runs the full provisioning sequence against one device. It validates the model version,
        /// checks for an existing key, and generates one only if absent. It reads back the key and
        /// UID with length checks, stores them and the model in the unit data, writes the model to
        /// the device, and finally uploads and verifies. Each step returns on its first failure, so
        /// no later command runs after an error.
        /// </summary>
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodname = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int returncode = (int)ErrorCodes.UnexpectedError;
            // One command object is rebuilt with Build and reused for every device step below.
            testcommandclass setup = new testcommandclass();
            CheckIfIFAAPubKeyGenerated ifaapubkeystatus = new CheckIfIFAAPubKeyGenerated();

            string category = "CATEGORY";
            string productmodel = "IFAA_PRODUCT_MODEL";
            string version = "VERSION";
            string productmodelhex = string.Empty;
            string productmodellength = string.Empty;
            string productmodelversion = string.Empty;
            try
            {
                // A non-zero code from the download-set lookup is returned unchanged, before any
                // device command.
                returncode = (int)CfcTestUtilities.GetDownloadSetData(CurrentPhoneUnitData, category, productmodel, version, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumn, CfcNexTestErrorCodes.DownloadSetIsMissingCategoryColumnIFAA_PRODUCT_MODEL, ref parametricdata, out productmodelversion);
                if (returncode != 0)
                {
                    return returncode;
                }
                // Checked before anything is sent, so a missing model version leaves the device
                // untouched.
                if (string.IsNullOrEmpty(productmodelversion))
                { 
                    string errormessage = string.Format( "IFAA_PRODUCT_MODEL VERSION field is mandatory");
                    parametricdata.ErrorMessage = errormessage;
                    Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.GenericGetIFAAProductModelExceptionError;
                    return returncode;
                }
                // The nested check uses the same port, command object and parametricdata by
                // reference, so its ResultReading of 4 or 5 stays in this test's record. A
                // non-zero return from it is passed up as it is; that happens only on a transport
                // failure or an unexpected exception.
                ifaapubkeystatus.UpdateFrom(this);
                returncode = ifaapubkeystatus.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (returncode != 0)
                {
                    return returncode;
                }

                if (!ifaapubkeystatus.IfaaKeyPreviouslyGenerated)
                {
                    string message = string.Format("Ifaa Key not previously Generated, going to generate");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);

                    // Sent only when no key exists, so a rerun on a provisioned unit keeps its key
                    // and goes straight to the readback.
                    setup.Build("006A", "0700");
                    returncode = setup.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                    if (returncode != 0)
                    {
                        string errormessage = string.Format("program ifaa pub key failed with test command return code {0}", returncode);
                        Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                        returncode = (int)CfcNexTestErrorCodes.GenericGetIFFAKeyFailedExceptionsError;
                        parametricdata.ErrorMessage = errormessage;
                        return returncode;
                    }

                    // A non-null reply that does not start with "00" means generation was refused.
                    // Substring(1) drops the first character so only the text after the status is
                    // logged.
                    if (setup.TestCommandDataStringHex != null && (!setup.TestCommandDataStringHex.StartsWith("00")))
                    {
                        message = string.Format("IFAA Pub Key generation failed with response " + setup.TestCommandDataStringAscii.Substring(1));
                        Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                        returncode = (int)CfcNexTestErrorCodes.GenericGetIFFAKeyFailedExceptionsError;
                        parametricdata.ErrorMessage = message;
                        return returncode;
                    }
                }
                else
                {
                    string message = string.Format("Ifaa Key previously Generated, skipping");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                }

                // Runs whether the key was just generated or already existed, so the key stored
                // below comes from the device either way.
                setup.Build("006A", "0702");
                returncode = setup.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    string errormessage = string.Format("get ifaa pub key failed with test command return code {0}", returncode);
                    Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.GenericTestCommandFailed;
                    parametricdata.ErrorMessage = errormessage;
                    return returncode;
                }

                if (!setup.TestCommandDataStringHex.StartsWith("00"))
                {
                    string message = string.Format("get IFAA Pub Key failed with response {0}", setup.TestCommandDataStringAscii.Substring(1));
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    returncode = -7739375;
                    parametricdata.ErrorMessage = message;
                    return returncode;
                }

                // The reply holds a status byte, a two-byte length and the key text. Hex
                // characters 2 to 5 give the length: for example, a hex reply starting "000040"
                // parses "0040" to 64. The ASCII form from its fourth character on must then be
                // exactly 64 characters long.
                int pubkeysize = int.Parse(setup.TestCommandDataStringHex.Substring(2, 4), NumberStyles.HexNumber);
                string ifaapubkey = setup.TestCommandDataStringAscii.Substring(3);
                Logger.LogMessage(LogGroup, methodname, string.Format("ifaa pub key size {0} and pub key data length {1}", pubkeysize, ifaapubkey.Length), TraceEventType.Information, AddTimeToLogMessage);

                // A payload that is shorter or longer than the stated length is rejected before
                // anything is written to the unit data.
                if (ifaapubkey.Length != pubkeysize)
                {
                    string message = string.Format("pub key size {0} doesnt match expected length {1}", ifaapubkey.Length, pubkeysize);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    returncode = (int)CfcNexTestErrorCodes.GenericTestCommandFailed;
                    return returncode;
                }

                // UpLoadIFAAData later compares the key stored here with the value the business
                // system returns.
                returncode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PUB_KEY", ifaapubkey, CfcNexTestErrorCodes.UnitDataSetIfaaPubKeyFieldMissing, ref parametricdata);
                if (returncode != 0)
                {
                    string message = string.Format("unit data set missing field ALIPAY_PUB_KEY");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return returncode;
                }

                setup.Build("006A", "0703");
                returncode = setup.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    string errormessage = string.Format("get ifaa uid failed with test command return code {0}", returncode);
                    Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.GenericGetIFFAKeyFailedExceptionsError;
                    parametricdata.ErrorMessage = errormessage;
                    return returncode;
                }

                if (!setup.TestCommandDataStringHex.StartsWith("00"))
                {
                    string message = string.Format("get IFAA UID failed with response {0}", setup.TestCommandDataStringAscii.Substring(1));
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    returncode = -7739372;
                    parametricdata.ErrorMessage = message;
                    return returncode;
                }

                // Same layout as the key reply. ifaauid holds the parsed length, not the UID, and
                // ifaauiddata holds the UID text, whose length must equal it.
                int ifaauid = int.Parse(setup.TestCommandDataStringHex.Substring(2, 4), NumberStyles.HexNumber);
                string ifaauiddata = setup.TestCommandDataStringAscii.Substring(3);
                Logger.LogMessage(LogGroup, methodname, string.Format("ifaa uid size {0} and ifaa uid data length {1}", ifaauid, ifaauiddata.Length), TraceEventType.Information, AddTimeToLogMessage);

                if (ifaauiddata.Length != ifaauid)
                {
                    string message = string.Format("pub key size {0} doesnt match expected length {1}", ifaauiddata.Length, ifaauid);
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    returncode = (int)CfcNexTestErrorCodes.GenericTestCommandFailed;
                    return returncode;
                }

                returncode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PUB_KEY_UID", ifaauiddata, CfcNexTestErrorCodes.UnitDataSetIfaaPubKeyUidFieldMissing, ref parametricdata);
                if (returncode != 0)
                {
                    string message = string.Format("unit data set missing field ALIPAY_PUB_KEY_UID");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return returncode;
                }

                // The model stored here is the download-set VERSION value, the same text written
                // to the device next.
                returncode = (int)CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PRODUCT_MODEL", productmodelversion, CfcNexTestErrorCodes.UnitDataSetIfaaProductModelFieldMissing, ref parametricdata);
                if (returncode != 0)
                {
                    string message = string.Format("unit data set missing field ALIPAY_PRODUCT_MODEL");
                    Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Information, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = message;
                    return returncode;
                }

                // The write payload joins "0705", the model length as four uppercase hex digits,
                // the model text converted to hex, and a trailing "00". For example, a
                // 10-character model gives the length field "000A".
                productmodelhex = Conversion.AsciiStringToHexString(productmodelversion);
                productmodellength = productmodelversion.Length.ToString("X4");
                setup.Build("006A", "0705" + productmodellength + productmodelhex + "00");
                returncode = setup.Execute(portNumber, INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (returncode != 0)
                {
                    Logger.LogMessage(LogGroup, methodname, string.Format("IFAA Product Model write failed with test command return code {0}", returncode), TraceEventType.Error, AddTimeToLogMessage);
                    returncode = (int)CfcNexTestErrorCodes.GenericCheckIfIFAAKeyIfaaProductionModelStatusCommandError;
                    // The error text is the name of the CfcNexTestErrorCodes member for the
                    // returned code.
                    parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), returncode);
                    return returncode;
                }

                // Success for this write rests on the command's return code alone; the response is
                // only logged.
                Logger.LogMessage(LogGroup, methodname, string.Format("IFAA Product Model test command response is {0}", setup.GetTestCommandDataStringHex()), TraceEventType.Information, AddTimeToLogMessage);
                // The upload's code becomes the test result, so a readback mismatch fails the test
                // after the device has already been written.
                returncode = UpLoadIFAAData(ref parametricdata);

                return returncode;

            }
            catch (TestCommandException testcommandexception)
            {
                // The nested check handles its own TestCommandException, so one raised by the
                // status query never reaches here. A TestCommandException from this test's own
                // commands, unlike in the nested check, is a failure.
                parametricdata.ErrorMessage = testcommandexception.Message;
                returncode = (int)CfcNexTestErrorCodes.GenericGetIFFAKeyFailedExceptionsError;
                string message = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", testcommandexception.ErrorCode, testcommandexception.Message, testcommandexception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, message, TraceEventType.Error, AddTimeToLogMessage);
                return returncode;
            }
            catch (Exception exception)
            {
                // Any other exception ends as GeneralError. This includes one from UpLoadIFAAData,
                // and a Substring or int.Parse failure on a reply too short to hold its length
                // field.
                Logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string errormessage = string.Format("Exception Message {0}, Stack Trace {1}", exception.Message, exception.StackTrace);
                Logger.LogMessage(LogGroup, methodname, errormessage, TraceEventType.Error, AddTimeToLogMessage);
                parametricdata.ErrorMessage = exception.Message;
                returncode = (int)ErrorCodes.GeneralError;
                return returncode;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }
        #endregion
    }
}
