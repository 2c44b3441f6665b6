/*
 * Checks the IFAA public key, key UID and product model held on the device against the values
 * stored for this unit. Each expected value is read from CurrentPhoneUnitData by field name. A
 * "006A" test command is then sent over the network interface with subcommands 0701 to 0704: 0701
 * has only its status checked, while 0702, 0703 and 0704 each return text that is compared with
 * the expected string. Every step returns early with its own code and puts an error message in
 * parametricdata, so a step runs only after all earlier ones pass. The product model is fetched
 * from unit data only after the UID matches. Exceptions become failure codes, and the finally
 * block logs exit on every path.
 */
namespace CfcNexTest.Tests
{
    using CfcNexTest.DataAccess;
    using QualcommCommands;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using testcommandsharp;

    [Test(Code = "VGMIFAA", Name = "VERIFY_IFAA_PUB_KEY", Group = "PKI", CqaGroup = "PKI", Description = "verifies ifaa pub key in device is valid")]
    public class VerifyIFAAPubKey : BaseTest
    {
        /// <summary>
        /// Declares the return values 0 (passed) and 3 (skipped) under the PreCondition attribute.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum 
        { 
            TestPassed = 0, 
            TestSkipped = 3 
        }     

        #region Class_Members
        /// <summary>
        /// Set during construction, so DeclaringType is this class and every log line is grouped
        /// under its class name.
        /// </summary>
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        private string LogGroup
        {
            get { return loggroup; }
        }

        #endregion

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            const string FunctionName = "Execute";
            Logger.LogMessage(LogGroup, FunctionName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Initial value only: the first statement in try assigns rc, and TestPassed is set
            // only after the last comparison succeeds.
            int rc = (int)CfcNexTestErrorCodes.UnknownError;
            string businessesalipubkey = string.Empty;
            string businessesalipubkeyuid = string.Empty;

            // This single command object is rebuilt for each subcommand, and every check reads its
            // response right after that step's Execute, before the next Build.
            testcommandclass testcommand = new testcommandclass();

            try
            {
                // A nonzero result is returned unchanged. The field-specific missing code is
                // passed in, and parametricdata goes by ref so the utility can record the error.
                rc = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PUB_KEY", 
                    CfcNexTestErrorCodes.UnitDataSetIfaaPubKeyFieldMissing, ref parametricdata, 
                    out businessesalipubkey);

                if (rc != 0)
                {
                    return rc;
                }

                rc = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PUB_KEY_UID", 
                    CfcNexTestErrorCodes.UnitDataSetIfaaPubKeyUidFieldMissing, ref parametricdata, 
                    out businessesalipubkeyuid);

                if (rc != 0)
                {
                    return rc;
                }

                // Subcommand 0701 runs before any read. Only its status byte is checked, and no
                // data from its response is used.
                testcommand.Build("006A", "0701");

                rc = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (rc != 0)
                {
                    string datarules_ErrorString = string.Format("verify ifaa pub key failed with test command return code {0}", rc);

                    Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                        TraceEventType.Error, AddTimeToLogMessage);

                    // A failed Execute for 0701 returns this literal code. Later steps use the
                    // enum codes instead.
                    rc = -7739373;
                    parametricdata.ErrorMessage = datarules_ErrorString;

                    return rc;
                }
                else
                {
                    // A response must start with hex "00" to pass. For any other start, the error
                    // text is the ASCII response after its first character. An empty ASCII
                    // response would make Substring(1) throw, which ends in the general catch.
                    if (!testcommand.TestCommandDataStringHex.StartsWith("00"))
                    {
                        string datarules_ErrorString = string.Format("IFAA Pub Key generation failed with response " + testcommand.TestCommandDataStringAscii.Substring(1));

                        Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                            TraceEventType.Information, AddTimeToLogMessage);

                        rc = (int)CfcNexTestErrorCodes.VerifyIfaaPubKeyTestFailed;
                        parametricdata.ErrorMessage = datarules_ErrorString;

                        return rc;
                    }
                }

                // Subcommand 0702 returns the stored public key. From here on, a failed Execute or
                // a bad status maps to VerifyIfaaPubKeyTestFailed.
                testcommand.Build("006A", "0702");

                rc =  testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (rc != 0)
                {
                    string datarules_ErrorString = string.Format("get ifaa pub key failed with test command return code {0}", rc);

                    Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                        TraceEventType.Error, AddTimeToLogMessage);

                    rc = (int)CfcNexTestErrorCodes.VerifyIfaaPubKeyTestFailed;
                    parametricdata.ErrorMessage = datarules_ErrorString;

                    return rc;
                }
                else
                {
                    if (!testcommand.TestCommandDataStringHex.StartsWith("00"))
                    {
                        string datarules_ErrorString = string.Format("get IFAA Pub Key failed with response {0}",
                            testcommand.TestCommandDataStringAscii.Substring(1));

                        Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                            TraceEventType.Information, AddTimeToLogMessage);

                        rc = (int)CfcNexTestErrorCodes.VerifyIfaaPubKeyTestFailed;
                        parametricdata.ErrorMessage = datarules_ErrorString;

                        return rc;
                    }
                }

                // Hex characters 2–5 are read as a hex number. For example, a response of
                // "0001F4…" gives Substring(2,4) = "01F4" = 500. The value is only logged, not
                // compared with the read-back length. A hex string shorter than six characters
                // makes Substring throw, and the general catch maps that to
                // ExceptionRaisedDuringTestExecution.
                int value = int.Parse(testcommand.TestCommandDataStringHex.Substring(2, 4), NumberStyles.HexNumber);

                // Skips the first three ASCII characters. With two hex characters per character,
                // these match the status (hex 0–1) and size (hex 2–5) fields read above. The rest
                // is taken as the key text.
                var ifaapubkeyreadback = testcommand.TestCommandDataStringAscii.Substring(3);

                Logger.LogMessage(LogGroup, FunctionName, string.Format("ifaa pub key size {0} and pub key data length {1}", value, ifaapubkeyreadback.Length),
                        TraceEventType.Information, AddTimeToLogMessage);

                // string.Equals is ordinal and case-sensitive, so any difference in case, padding
                // or trailing characters fails the test.
                if (!ifaapubkeyreadback.Equals(businessesalipubkey))
                {
                    string datarules_ErrorString = string.Format("ifaa pub key {0} doesnt match business value {1}",
                        ifaapubkeyreadback, businessesalipubkey);

                    Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                        TraceEventType.Error, AddTimeToLogMessage);

                    // The log carries both key values, but parametricdata gets only a generic
                    // message, along with this literal code.
                    rc = -7739375;
                    parametricdata.ErrorMessage = "ifaa pubkey doesnt match business system value";

                    return rc;
                }

                // Subcommand 0703 returns the key UID. It goes through the same status check, size
                // parse and index-3 slice as 0702.
                testcommand.Build("006A", "0703");

                rc = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (rc != 0)
                {
                    string datarules_ErrorString = string.Format("get ifaa uid failed with test command return code {0}", rc);

                    Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                        TraceEventType.Error, AddTimeToLogMessage);

                    rc = (int)CfcNexTestErrorCodes.VerifyIfaaPubKeyTestFailed;
                    parametricdata.ErrorMessage = datarules_ErrorString;

                    return rc;
                }
                else
                {
                    if (!testcommand.TestCommandDataStringHex.StartsWith("00"))
                    {
                        string datarules_ErrorString = string.Format("get IFAA UID failed with response {0}",
                            testcommand.TestCommandDataStringAscii.Substring(1));

                        Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                            TraceEventType.Information, AddTimeToLogMessage);

                        rc = (int)CfcNexTestErrorCodes.VerifyIfaaPubKeyTestFailed;
                        parametricdata.ErrorMessage = datarules_ErrorString;

                        return rc;
                    }
                }

                // Reuses value for the UID size, parsed from the same hex positions. Like the key
                // size, it is only logged.
                value = int.Parse(testcommand.TestCommandDataStringHex.Substring(2, 4), NumberStyles.HexNumber);

                var ifaapubkeyuidreadback = testcommand.TestCommandDataStringAscii.Substring(3);

                Logger.LogMessage(LogGroup, FunctionName, string.Format("ifaa uid size {0} and attk uid data length {1}",
                    value, ifaapubkeyuidreadback.Length),
                        TraceEventType.Information, AddTimeToLogMessage);

                // Same exact ordinal match as the key; a UID mismatch keeps the pub-key failure
                // code.
                if (!ifaapubkeyuidreadback.Equals(businessesalipubkeyuid))
                {
                    string datarules_ErrorString = string.Format("ifaa pub key uid {0} doesnt match business value {1}",
                        ifaapubkeyuidreadback, businessesalipubkeyuid);

                    Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                        TraceEventType.Error, AddTimeToLogMessage);

                    rc = (int)CfcNexTestErrorCodes.VerifyIfaaPubKeyTestFailed;
                    parametricdata.ErrorMessage = "ifaa pubkey uid doesnt match business system value";

                    return rc;
                }

                // Read only at this point, so a unit without this field fails with
                // UnitDataSetIfaaProductModelFieldMissing only after the key and UID have already
                // matched.
                string businessesalipubkeyproductmodel = string.Empty;
                rc = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "ALIPAY_PRODUCT_MODEL",
                    CfcNexTestErrorCodes.UnitDataSetIfaaProductModelFieldMissing, ref parametricdata,
                    out businessesalipubkeyproductmodel);

                if (rc != 0)
                {
                    return rc;
                }

                // Subcommand 0704 returns the product model. Every failure from here on, except an
                // exception, uses VerifyIfaaProductModelTestFailed.
                testcommand.Build("006A", "0704");

                rc = testcommand.Execute(portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                    WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);

                if (rc != 0)
                {
                    string datarules_ErrorString = string.Format("verify ifaa product model failed with test command return code {0}", rc);

                    Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                        TraceEventType.Error, AddTimeToLogMessage);

                    rc = (int)CfcNexTestErrorCodes.VerifyIfaaProductModelTestFailed;
                    parametricdata.ErrorMessage = datarules_ErrorString;

                    return rc;
                }
                else
                {
                    if (!testcommand.TestCommandDataStringHex.StartsWith("00"))
                    {
                        string datarules_ErrorString = string.Format("IFAA Product Model read failed with response " + testcommand.TestCommandDataStringAscii.Substring(1));

                        Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                            TraceEventType.Information, AddTimeToLogMessage);

                        rc = (int)CfcNexTestErrorCodes.VerifyIfaaProductModelTestFailed;
                        parametricdata.ErrorMessage = datarules_ErrorString;

                        return rc;
                    }
                }

                // Same size parse as the earlier steps, used only for the log line below.
                value = int.Parse(testcommand.TestCommandDataStringHex.Substring(2, 4), NumberStyles.HexNumber);

                var ifaapubkeyproductmodetmp = testcommand.TestCommandDataStringAscii.Substring(3);

                Logger.LogMessage(LogGroup, FunctionName, string.Format("ifaa model size {0} and pub model length {1}", value, ifaapubkeyproductmodetmp.Length),
                        TraceEventType.Information, AddTimeToLogMessage);

                // The product model must match the unit-data string exactly. Its log and error
                // message follow the key and UID pattern.
                if (!ifaapubkeyproductmodetmp.Equals(businessesalipubkeyproductmodel))
                    {
                    string datarules_ErrorString = string.Format("ifaa product model {0} doesnt match business value {1}",
                        ifaapubkeyproductmodetmp, businessesalipubkeyproductmodel);

                    Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString,
                        TraceEventType.Error, AddTimeToLogMessage);

                    rc = (int)CfcNexTestErrorCodes.VerifyIfaaProductModelTestFailed;
                    parametricdata.ErrorMessage = "ifaa product model doesnt match business system value";

                    return rc;
                }

                // Reached only when all four commands return zero with a "00" status and all three
                // strings match.
                rc = (int)CfcNexTestErrorCodes.TestPassed;
            }
            catch (TestCommandException tcex)
            {
                parametricdata.ErrorMessage = tcex.Message;
                // A command exception at any step maps here, including during the 0704
                // product-model step, which otherwise has its own code.
                rc = (int)CfcNexTestErrorCodes.VerifyIfaaPubKeyTestFailed;
                string datarules_ErrorString = string.Format("TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tcex.ErrorCode, tcex.Message, tcex.StackTrace);
                Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString, TraceEventType.Error, AddTimeToLogMessage);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogGroup, FunctionName, string.Format("Exception raised"), TraceEventType.Error, AddTimeToLogMessage);
                string datarules_ErrorString = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, FunctionName, datarules_ErrorString, TraceEventType.Error, AddTimeToLogMessage);
                // Parse errors, out-of-range Substring calls and unit-data lookup failures that
                // throw all end up with ExceptionRaisedDuringTestExecution and the exception
                // message.
                parametricdata.ErrorMessage = ex.Message;
                rc = (int)CfcNexTestErrorCodes.ExceptionRaisedDuringTestExecution;
            }
            finally
            {
                // Also runs for every early return inside try, so the exit log appears even when a
                // check fails partway.
                Logger.LogMessage(LogGroup, FunctionName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

            // Reached only after a catch block or after the full pass sets TestPassed; early
            // returns leave from inside try.
            return rc;
        }
    }
}
