/*
 * Programs two IMEI data blocks on a phone in one request, using the IMEI and IMEI2 values from
 * the unit data set. Execute checks both values, compares the first against the IMEI the phone
 * reports, and may return early for certain site codes. It collects the optional ULMA and carrier
 * ID values and sets the inherited request fields before it hands over to base.Execute.
 * BuildRequest then reads the values Execute stored (NewSerialNumber, IMEI2, Ulma, FSG_Carrier_ID)
 * to rewrite the phone's hex data block text into a single header followed by two block bodies.
 */
using CfcNexTest.DataAccess;
using LoggingLibrary;
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Registers the test and declares the unit data it needs: IMEI, IMEI2 and the order's
    /// SITE_CODE are required, and FSG_CARRIER_ID is optional.
    /// </summary>
    [Test(Code = "PDIMDB", Name = "PROGRAM_DUAL_IMEI_DATABLOCK", Group = "PKI", Description = "programs dual imei datablocks")]

    [UnitDataSet(FieldName = "IMEI", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [UnitDataSet(FieldName = "IMEI2", IsValueRequired = true, FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing)]
    [OrderInfo(TagName = "SITE_CODE", IsValueRequired = true, TagOrValueMissingErrorCode = CfcNexTestErrorCodes.SiteCodeMissingInOrderData)]
    [UnitDataSet(FieldName = "FSG_CARRIER_ID", IsValueRequired = false)]

    public class ProgramDualIMEIDataBlock : ProgramDataBlock
    {
        /// <summary>
        /// Execute writes ImeiGotProgrammed (5) into parametricdata.ResultReading after the base
        /// class returns Passed.
        /// </summary>
        [PreCondition]
        public enum PreConditionEnum
        {
            TestPassed = 0,
            TestSkipped = 3,
            ImeiAlreadyProgrammed = 4,
            ImeiGotProgrammed = 5
        }
        
        /// <summary>
        /// Execute compares this value to "yes" without regard to case, so any other value counts
        /// as no and Ulma is set to twelve zeros.
        /// </summary>
        [TestParameter(DefaultValue = "no", Description = "is ulma required in datablock request")]
        public string IsUlmaRequiredInDataBlockRequest { get; set; }

        /// <summary>
        /// Only "yes", in any case, makes Execute read and check FSG_CARRIER_ID; otherwise
        /// FSG_Carrier_ID is not set here and BuildRequest skips the carrier field.
        /// </summary>
        [TestParameter(DefaultValue = "no", Description = "program FSG Carrier ID in datablock")]
        public string ProgramFSGCarrierIDInDataBlockRequest { get; set; }

        /// <summary>
        /// These are static, so every instance shares one logger, and LogGroup is fixed to this
        /// class's name when the type is first used.
        /// </summary>
        private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();
        private static string LogGroup = MethodInfo.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Ulma is set by Execute and read by BuildRequest, which copies exactly 12 of its
        /// characters, so it must hold at least 12.
        /// </summary>
        public string Ulma { get; set; }
        /// <summary>
        /// The "0x" prefix is removed before this value is stored, and Execute only keeps it if at
        /// least 4 characters remain, because BuildRequest reads its characters at index 2 and 3.
        /// </summary>
        public string FSG_Carrier_ID { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // value carries the status code through the method, and any non-Passed code from a
            // lookup is returned unchanged.
            int value = (int)CfcNexTestErrorCodes.Passed;
            string fieldname = "IMEI";

            string msg = string.Empty;
            string ApttrraicsResult = string.Empty;
            string siteCode = string.Empty;
            string user2 = string.Empty;

            try
            {
                // Reads IMEI from the unit data set; a missing field or value returns the helper's
                // error code at once.
                value = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out ApttrraicsResult);
                if (value != (int)CfcNexTestErrorCodes.Passed)
                    return value;
                // The IMEI is rejected if its length check fails, if it holds anything other than
                // digits, or if it is a default IMEI, and the error text goes to parametricdata.
                if (!CfcTestUtilities.ValidateLength(ApttrraicsResult, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || !CfcTestUtilities.IsDecimal(ApttrraicsResult) || CfcTestUtilities.IsDefaultImei(ApttrraicsResult))
                {
                    msg = string.Format("value from business system for {0} is {1} is invalid", fieldname, ApttrraicsResult);
                    Logger.LogMessage(LogGroup, MethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    return (int)CfcNexTestErrorCodes.ProgramDataBlockImeiInvalid;
                }
                Logger.LogMessage(LogGroup, MethodName, string.Format("value from business system for {0} is {1}", fieldname, ApttrraicsResult), TraceEventType.Information, AddTimeToLogMessage);

                // NewSerialNumber becomes the first IMEI; BuildRequest writes it into copy 1 and
                // also into the header's serial field.
                NewSerialNumber = ApttrraicsResult;

                fieldname = "IMEI2";
                // IMEI2 goes through the same lookup and checks as IMEI and uses the same missing
                // and invalid error codes.
                value = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing,
                    ref parametricdata, out ApttrraicsResult);
                if (value != (int)CfcNexTestErrorCodes.Passed)
                    return value;

                if (!CfcTestUtilities.ValidateLength(ApttrraicsResult, CfcNexTestConstants.IMEI_LENGTH, CfcNexTestConstants.IMEI_CHECK_LENGTH) || 
                    !CfcTestUtilities.IsDecimal(ApttrraicsResult) || CfcTestUtilities.IsDefaultImei(ApttrraicsResult))
                {
                    msg = string.Format("value from business system for {0} is {1} is invalid", fieldname, ApttrraicsResult);
                    Logger.LogMessage(LogGroup, MethodName, msg, TraceEventType.Error, AddTimeToLogMessage);
                    parametricdata.ErrorMessage = msg;
                    return (int)CfcNexTestErrorCodes.ProgramDataBlockImeiInvalid;
                }

                Logger.LogMessage(LogGroup, MethodName, string.Format("value from business system for {0} is {1}", 
                    fieldname, ApttrraicsResult), TraceEventType.Information, AddTimeToLogMessage);

                // IMEI2 is what BuildRequest writes into the second data block copy.
                IMEI2 = ApttrraicsResult;

                // Restores the first IMEI into ApttrraicsResult so the mismatch check below
                // compares the phone against IMEI, not IMEI2.
                ApttrraicsResult = NewSerialNumber;

                // A mismatch is reported only when the phone returned an IMEI, its first
                // IMEI_COMPARE_LENGTH characters differ from the business IMEI, and it is not a
                // default IMEI; a phone that reports no IMEI skips this check.
                if (!string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneImei) && 
                    !CurrentPhoneIdentifiers.PhoneImei.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH).
                    Equals(ApttrraicsResult.Substring(0, CfcNexTestConstants.IMEI_COMPARE_LENGTH)) && 
                    !CfcTestUtilities.IsDefaultImei(CurrentPhoneIdentifiers.PhoneImei))
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("phone imei {0} " +
                        "does not match default imei(00000000000000/00000001123456) or business meid {1}", 
                        CurrentPhoneIdentifiers.PhoneImei, ApttrraicsResult, value), TraceEventType.Error, AddTimeToLogMessage);
                    // The mismatch code goes into ResultReading as well as the return value.
                    parametricdata.ResultReading = (int)CfcNexTestErrorCodes.ProgramDataBlockImeiMismatch;
                    return (int)CfcNexTestErrorCodes.ProgramDataBlockImeiMismatch;
                }

                #region check if we need to skip based on sitecode and USER_DEFINED2

                // If the SITE_CODE lookup does not return Passed, the skip check is bypassed and
                // execution goes on to programming.
                if ((int)CfcTestUtilities.GetOrderInfoData(CurrentPhoneUnitData, "SITE_CODE", true, 
                    CfcNexTestErrorCodes.SiteCodeMissingInOrderData, ref parametricdata, out siteCode) == (int)CfcNexTestErrorCodes.Passed)
                {
                    // The site code comparison ignores case and matches only these three codes.
                    if (siteCode.ToUpper().Equals("LV") || 
                        siteCode.ToUpper().Equals("IL93") || 
                        siteCode.ToUpper().Equals("IL965"))
                    {
                        // A failed USER_DEFINED2 lookup only skips the check; value is overwritten
                        // later by the ULMA lookup or by base.Execute.
                        value = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2", 
                            CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata, out user2);
                        if (value == (int)CfcNexTestErrorCodes.Passed)
                        {
                            // Both markers count, including "IMEI_PROGRAMMED", which this test
                            // writes after it programs a phone successfully.
                            if (user2.ToUpper().Equals("PIPELINE_IMEI_PROGRAMMED") || user2.ToUpper().Equals("IMEI_PROGRAMMED"))
                            {
                                // The early return happens only if the phone also reports a
                                // default IMEI; otherwise programming goes ahead.
                                if (CfcTestUtilities.IsDefaultImei(CurrentPhoneIdentifiers.PhoneImei))
                                    return (int)CfcNexTestErrorCodes.ProgramDataBlockImeiAlreadyProgrammed;
                            }
                        }
                    }
                }
                #endregion

                fieldname = "ULMA1";
                ApttrraicsResult = string.Empty;
                // With "yes", ULMA1 must exist and be non-empty, or the test fails;
                // ApttrraicsResult is cleared first so a failed lookup leaves no stale IMEI
                // behind.
                if (IsUlmaRequiredInDataBlockRequest.ToLower().Equals("yes"))
                {
                    value = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, fieldname, CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing,
                    ref parametricdata, out ApttrraicsResult);
                    if (value != (int)CfcNexTestErrorCodes.Passed)
                        return value;
                    if (!string.IsNullOrEmpty(ApttrraicsResult))
                    {
                        Ulma = ApttrraicsResult;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("IsUlmaRequiredInDataBlockRequest is set to yes, no ULMA1 value from business system", ApttrraicsResult),
                            TraceEventType.Information, AddTimeToLogMessage);
                        value = (int)CfcNexTestErrorCodes.UnitDataSetUlmaNullOrEmpty;
                        // The error message is the enum member's name for the returned code.
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), value);
                        return value;
                    }
                }
                else
                {
                    // Twelve zeros fill exactly the 12 characters that BuildRequest copies into
                    // the ULMA field.
                    Ulma = "000000000000";
                }

                fieldname = "FSG_CARRIER_ID";
                ApttrraicsResult = string.Empty;
                // With "yes", FSG_CARRIER_ID must be present and non-empty after the "0x" prefix
                // is removed.
                if (ProgramFSGCarrierIDInDataBlockRequest.ToLower().Equals("yes"))
                {
                    value = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "FSG_CARRIER_ID", 
                        CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out ApttrraicsResult);
                    if (value != (int)CfcNexTestErrorCodes.Passed)
                        return value;
                    if (!string.IsNullOrEmpty(ApttrraicsResult))
                    {
                        FSG_Carrier_ID = ApttrraicsResult;
                        // The prefix test ignores case, so "0X00AB" becomes "00AB".
                        if (FSG_Carrier_ID.ToLower().StartsWith("0x"))
                            FSG_Carrier_ID = FSG_Carrier_ID.Substring(2);
                        // For example, "0x12" becomes "12", which has 2 characters and is
                        // rejected, while "0x1234" becomes "1234" and is kept.
                        if (FSG_Carrier_ID.Length < 4)
                        {
                            Logger.LogMessage(LogGroup, MethodName, string.Format("FSG_CARRIER_ID {0} from the unit data set has fewer than 4 characters", FSG_Carrier_ID), TraceEventType.Error, AddTimeToLogMessage);
                            value = (int)CfcNexTestErrorCodes.UnitDataSetFSGCarrierIDNullOrEmpty;
                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), value);
                            return value;
                        }
                        Logger.LogMessage(LogGroup, MethodName, string.Format("ProgramFSGCarrierIDInDataBlockRequest is " +
                            "set to yes, a FSG_CARRIER_ID is {0}", FSG_Carrier_ID), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, MethodName, string.Format("ProgramFSGCarrierIDInDataBlockRequest is set to yes, " +
                            "a FSG_CARRIER_ID is required in the unit data set", ApttrraicsResult), TraceEventType.Error, AddTimeToLogMessage);

                        value = (int)CfcNexTestErrorCodes.UnitDataSetFSGCarrierIDNullOrEmpty;
                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), value);
                        return value;
                    }
                }

                // These inherited request fields are set before base.Execute runs, after all
                // checks have passed.
                DataBlockType = "000F";
                WebServiceDataBlockRequestType = "0x00";
                //MSL data block types. 00 - IMEI, 01 - SEED, 02 - SEEDSSPC, 03 - SSPC, 04 MDNPRLSYSTYM 
                SerialNumberType = "00";

                // The phone's own IMEI is the old serial number; if the phone reported none, the
                // new IMEI stands in for it.
                if (!string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneImei))
                {
                    OldSerialNumber = CurrentPhoneIdentifiers.PhoneImei;
                }
                else
                {
                    Logger.LogMessage(LogGroup, MethodName, string.Format("no phone imei read, using unit data set value {0} as old serial number", ApttrraicsResult),
                        TraceEventType.Information, AddTimeToLogMessage);
                    OldSerialNumber = NewSerialNumber;
                }

                // Only after base.Execute returns Passed is USER_DEFINED2 set to IMEI_PROGRAMMED;
                // the site code check above looks for that marker on later runs.
                value = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (value == (int)CfcNexTestErrorCodes.Passed)
                {
                    #region store user data info
                    CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2", "IMEI_PROGRAMMED", 
                        CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);
                    // ResultReading is set to 5, but the method still returns Passed.
                    parametricdata.ResultReading = (int)PreConditionEnum.ImeiGotProgrammed;
                    #endregion
                }

                return value;
            }
            finally
            {
                // Runs on every exit path, including early returns and exceptions, so each
                // "enter..." log line has a matching "exit...".
                Logger.LogMessage(LogGroup, MethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }

        }

        /// <summary>
        /// Turns the phone's data block, given as hex text with two characters per byte, into the
        /// request text. It builds two edited copies of the sector, one for IMEI and one for IMEI2,
        /// and joins them behind one header.
        /// </summary>
        protected override string BuildRequest(string testcommanddata)
        {
            string MethodName = MethodInfo.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, MethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            // Type and version are read from the full testcommanddata at byte location × 2, with 4
            // hex characters each, before the first byte is removed below.
            string dataBlocktype = testcommanddata.Substring(DB_DATA_BLOCK_TYPE_LOCATION * 2, 4);
            string dataBlockCidVersion = testcommanddata.Substring(DB_CID_VERSION_LOCATION * 2, 4);
            int offset = 0;

            Logger.LogMessage(LogGroup, MethodName, string.Format("datablocktype {0}, version {1}", dataBlocktype, dataBlockCidVersion),
                TraceEventType.Information, AddTimeToLogMessage);

            // When the type is "000f" and the version is "0002", every field written below that
            // adds offset moves 2 bytes further along; the block count, nonce and datablock type
            // offsets do not add it.
            if (dataBlocktype.ToLower().Equals("000f") && 
                dataBlockCidVersion.ToLower().Equals("0002"))
            {
                Logger.LogMessage(LogGroup, MethodName, "found cid version 2, setting offset addr",
                    TraceEventType.Information, AddTimeToLogMessage);
                offset = 2;
            }
            // Sector Header
            string sectorHeader = testcommanddata.Substring(2);//remove the first byte; which id the MSL function ID
            string testcommanddatacopy1 = string.Empty;
            string testcommanddatacopy2 = string.Empty;
            // ToCharArray gives each copy its own array, so the IMEI and IMEI2 edits do not
            // overwrite each other.
            char[] testCommandDataCopy1CharArray = sectorHeader.ToCharArray();
            char[] testCommandDataCopy2CharArray = sectorHeader.ToCharArray();
            string serialOld = sectorHeader.Substring((DB_IMEI_OFFSET) * 2, 128);
            int oldsize = DEFAULT_DBS_SERIAL_NUMBER_SIZE;
            // The first two hex characters of the sector are parsed as a decimal number; only the
            // value 3 changes how the IMEI field is filled.
            int sectorSize = int.Parse(sectorHeader.Substring(0, 2));
            char[] NewSerialNumberCharArray = NewSerialNumber.ToCharArray();
            char[] NewSerialNumberCharArray2 = IMEI2.ToCharArray();

            // Writes 16 characters: the first digit, then 'A', then digit pairs in swapped order.
            // For IMEI "123456789012345" this gives 1A32547698103254 when sectorSize is 3, or
            // 1A32547698103204 otherwise. At least 14 digits are needed, or 15 when sectorSize is
            // 3.
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2] = NewSerialNumberCharArray[0];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 1] = 'A';
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 2] = NewSerialNumberCharArray[2];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 3] = NewSerialNumberCharArray[1];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 4] = NewSerialNumberCharArray[4];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 5] = NewSerialNumberCharArray[3];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 6] = NewSerialNumberCharArray[6];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 7] = NewSerialNumberCharArray[5];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 8] = NewSerialNumberCharArray[8];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 9] = NewSerialNumberCharArray[7];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 10] = NewSerialNumberCharArray[10];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 11] = NewSerialNumberCharArray[9];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 12] = NewSerialNumberCharArray[12];
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 13] = NewSerialNumberCharArray[11];
            // Index 14 holds the last digit only when sectorSize is 3; otherwise it is filled with
            // '0'.
            if (sectorSize == 3)
            {
                testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 14] = NewSerialNumberCharArray[14];
            }
            else
            {
                testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 14] = '0';
            }
            testCommandDataCopy1CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 15] = NewSerialNumberCharArray[13];

            //copy 2 for IMEI2
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2] = NewSerialNumberCharArray2[0];
            // Copy 2 receives IMEI2 with the same swapped layout as copy 1, including the same
            // sectorSize rule.
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 1] = 'A';
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 2] = NewSerialNumberCharArray2[2];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 3] = NewSerialNumberCharArray2[1];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 4] = NewSerialNumberCharArray2[4];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 5] = NewSerialNumberCharArray2[3];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 6] = NewSerialNumberCharArray2[6];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 7] = NewSerialNumberCharArray2[5];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 8] = NewSerialNumberCharArray2[8];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 9] = NewSerialNumberCharArray2[7];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 10] = NewSerialNumberCharArray2[10];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 11] = NewSerialNumberCharArray2[9];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 12] = NewSerialNumberCharArray2[12];
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 13] = NewSerialNumberCharArray2[11];
            if (sectorSize == 3)
            {
                testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 14] = NewSerialNumberCharArray2[14];
            }
            else
            {
                testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 14] = '0';
            }
            testCommandDataCopy2CharArray[(DB_IMEI_LOCATION_OFFSET + offset) * 2 + 15] = NewSerialNumberCharArray2[13];

            //MSB ulma 1 and 2
            char[] UlmaCharArray = Ulma.ToCharArray();
            // The same 12 ULMA characters go into both copies at the same position.
            for (int ctr = 0; ctr < 12; ++ctr)
            {
                testCommandDataCopy1CharArray[(DB_ULMA_LOCATION_OFFSET + offset) * 2 + ctr] = UlmaCharArray[ctr];
                testCommandDataCopy2CharArray[(DB_ULMA_LOCATION_OFFSET + offset) * 2 + ctr] = UlmaCharArray[ctr];
            }

            //FSG_CARRIER_ID for db version 2
            if (!string.IsNullOrEmpty(FSG_Carrier_ID))
            {
                // Only characters 2 and 3 of the carrier ID are copied, into positions 2 and 3 of
                // the field; for "1234" that writes '3' and '4', and the field's first two
                // characters keep whatever the phone sent.
                char[] FSG_Carrier_IDCharArray = FSG_Carrier_ID.ToCharArray();
                for (int ctr = 2; ctr < 4; ++ctr)
                {
                    testCommandDataCopy1CharArray[(DB_CARRIER_ID_OFFSET + offset) * 2 + ctr] = FSG_Carrier_IDCharArray[ctr];
                    testCommandDataCopy2CharArray[(DB_CARRIER_ID_OFFSET + offset) * 2 + ctr] = FSG_Carrier_IDCharArray[ctr];
                }
            }


            char[] DBSIdentityNum = "00".ToCharArray();//IMEI will always be 0
            char[] DBSIdentityNum2 = "01".ToCharArray();//IMEI2 will always be 1
            char[] TypeOfSerialNumberCharArray = "00".ToCharArray();//type of srial is 0

            //db_serial_identity
            for (int ctr = 0; ctr < 2; ++ctr)
            {
                // Copy 1 is marked with identity number 00 and copy 2 with 01, and both get serial
                // type 00.
                testCommandDataCopy1CharArray[(DB_IDENTITY_NUMBER_LOCATION_OFFSET + offset) * 2 + ctr] = DBSIdentityNum[ctr];
                testCommandDataCopy1CharArray[(DB_IDENTITY_TYPE_LOCATION_OFFSET + offset) * 2 + ctr] = TypeOfSerialNumberCharArray[ctr];
                //for IMEI2
                testCommandDataCopy2CharArray[(DB_IDENTITY_NUMBER_LOCATION_OFFSET + offset) * 2 + ctr] = DBSIdentityNum2[ctr];
                testCommandDataCopy2CharArray[(DB_IDENTITY_TYPE_LOCATION_OFFSET + offset) * 2 + ctr] = TypeOfSerialNumberCharArray[ctr];
            }

            // The block count "0002" is written only into copy 1, at an offset that does not move
            // with the version 2 shift.
            char[] DatablockNumsCharArray = "0002".ToCharArray();

            for (int ctr = 0; ctr < 4; ++ctr)
            {
                testCommandDataCopy1CharArray[DB_NUM_OF_DATABLOCKS_OFFSET * 2 + ctr] = DatablockNumsCharArray[ctr];
            }
            // The edited arrays are turned back into strings here, and the header and both bodies
            // are cut from these strings.
            testcommanddatacopy1 = new string(testCommandDataCopy1CharArray);
            testcommanddatacopy2 = new string(testCommandDataCopy2CharArray);

            // MSB sector header
            oldsize = NewSerialNumber.Length;
            // Each character of the upper-cased IMEI becomes its character code as two hex digits,
            // so '3' becomes "33" and a 15-digit IMEI gives 30 characters.
            StringBuilder serialNumberBuilder = new StringBuilder();
            foreach (char numberchar in NewSerialNumber.ToUpper().ToCharArray())
            {
                serialNumberBuilder.Append((Convert.ToInt32(numberchar)).ToString("X2"));
            }
            StringBuilder serialNumberCharBulder = new StringBuilder(128);
            serialNumberCharBulder.Append(serialNumberBuilder);
            // The header serial is padded with '0' to 128 characters, so a 15-digit IMEI gets 98
            // zeros of padding.
            serialNumberCharBulder.Append(new string('0', 128 - serialNumberCharBulder.Length));
            serialOld = serialNumberCharBulder.ToString();
            Logger.LogMessage(LogGroup, MethodName, string.Format("serial number in header: <{0}>", serialOld), TraceEventType.Information, AddTimeToLogMessage);

            StringBuilder testCommandadata = new StringBuilder();//we will use this to build up the final data block as we build up the header
            // The header is built from copy 1's parsed sector size, 32 hex characters (16 bytes)
            // from the nonce offset, the IMEI length and the padded serial.
            testCommandadata.Append(BuildHeader(int.Parse(testcommanddatacopy1.Substring(0, 2)),
                testcommanddatacopy1.Substring(DB_NONCE_OFFSET * 2, 32),
                oldsize, serialOld));
            // Copy 1 is appended from the block count onward. Copy 2 is then appended from its
            // datablock type onward, so the second block follows the first without repeating the
            // header or the count.
            testCommandadata.Append(testcommanddatacopy1.Substring(DB_NUM_OF_DATABLOCKS_OFFSET * 2));

            //copy 2 is used to build up datablock
            testCommandadata.Append(testcommanddatacopy2.Substring(DB_DATABLOCK_TYPE_OFFSET * 2));
            return testCommandadata.ToString();
        }
   }
}
