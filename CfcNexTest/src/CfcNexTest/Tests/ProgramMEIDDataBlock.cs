/*
 * Programs a MEID data block from the MEID held in the unit data set. Execute fetches and
 * validates that value, or the IMEI column's value when configured. It refuses when the phone
 * already holds a different non-default MEID, and it optionally gathers ULMA1 and FSG_CARRIER_ID.
 * It then sets old and new serial numbers plus fixed block settings on the inherited properties
 * and calls ProgramDataBlock.Execute. BuildRequest takes NewSerialNumber, Ulma and FSG_Carrier_ID
 * as Execute left them and patches the incoming hex data. It reverses the MEID's character pairs
 * into the identity field, writes ULMA, GSM identity type 0001 and the carrier ID, and puts a
 * rebuilt header in front. On a pass the unit data set is marked MEID_PROGRAMMED.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Diagnostics;
using CfcNexTest.DataAccess;
using System.Reflection;
using Microsoft.VisualBasic.CompilerServices;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Declares the unit data set fields this test uses: MEID must have a value, with a missing one
    /// mapped to UnitDataSetMEIDFieldMissing, while FSG_CARRIER_ID may be empty.
    /// </summary>
    [CfcNexTest.Tests.Test(Code = "PMEIDB", Name = "PROGRAM_MEID_DATABLOCK", Group = "PKI",
        Description = "programs meid datablock")]
    [CfcNexTest.Tests.UnitDataSet(FieldName = "MEID", IsValueRequired = true,
        FieldOrValueMissingErrorCode = CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing)]
    [CfcNexTest.Tests.UnitDataSet(FieldName = "FSG_CARRIER_ID", IsValueRequired = false)]
    // unitdataset group will come from parent=programdatablock
    public class ProgramMEIDDataBlock : ProgramDataBlock
    {
        private static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();
        private static string LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Codes placed in ResultReading; Execute sets MeidGotProgrammed (5) after a successful
        /// base run.
        /// </summary>
        [CfcNexTest.Tests.PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
            MeidAlreadyProgrammed = 4,
            MeidGotProgrammed = 5,
        }

       //this is an example of how to include a test parameter
       //define a public property of type String and name it exactly what you want the ini parameter to be named
        [CfcNexTest.Tests.TestParameter(DefaultValue = "no",
            Description = "is ulma required in datablock request")]
        public String IsUlmaRequiredInDataBlockRequest
        {
            get;
            set;
        }

        /// <summary>
        /// Only the text yes, in any case, turns on reading FSG_CARRIER_ID; any other value leaves
        /// FSG_Carrier_ID as it was.
        /// </summary>
        [CfcNexTest.Tests.TestParameter(DefaultValue = "no",
            Description = "program FSG Carrier ID in datablock")]
        public String ProgramFSGCarrierIDInDataBlockRequest
        {
            get;
            set;
        }

        /// <summary>
        /// When true, Execute reads the IMEI column instead of MEID and reports its absence with
        /// the IMEI error code; the value still goes through the MEID checks.
        /// </summary>
        [CfcNexTest.Tests.TestParameter(DefaultValue = "false",
            Description = "use value from IMEI column in unit data set")]
        public bool UseValueFromIMEIColumnInUnitDataSet
        {
            get;
            set;
        }

        /// <summary>
        /// Needs at least 12 characters because BuildRequest copies exactly 12; Execute fills it
        /// with ULMA1 or with twelve zeros.
        /// </summary>
        public String Ulma
        {
            get;
            set;
        }

        /// <summary>
        /// Once Execute has stripped any 0x prefix it holds at least four characters; BuildRequest
        /// writes only its third and fourth.
        /// </summary>
        public String FSG_Carrier_ID
        {
            get;
            set;
        }
        /// <summary>
        /// override BuildRequest in ProgramDataBlock to add IMEI,ULMA value to DataBlockSystemToolCommand request
        /// </summary>
        /// <param name="testcommanddata"></param>
        /// <returns></returns>
        protected override string BuildRequest(string testcommanddata)
        {
            String logMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            String datatblocktype = testcommanddata.Substring(DB_DATA_BLOCK_TYPE_LOCATION * 2, 4);
            String cid_ver_num = testcommanddata.Substring(DB_CID_VERSION_LOCATION * 2, 4);
            Logger.LogMessage(LogGroup, logMethodName,
                String.Format("datablocktype {0}, version {1}", datatblocktype, cid_ver_num), TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            int offsetaddr = 0;
            // Type 000F with CID version 0002, compared without regard to case, moves the
            // identity, ULMA, GSM type and carrier fields two bytes further in; otherwise the
            // offset stays 0.
            if ((datatblocktype.ToLower().Equals("000f")) &&
                (cid_ver_num.ToLower().Equals("0002")))
            {
                Logger.LogMessage(LogGroup, logMethodName,
                   String.Format("found cid version 2, setting offset addr"), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                offsetaddr = 2;
            }

            // Offsets below count from the text after its first two characters; fields are byte
            // offsets over two hex characters per byte, hence the doubling.
            String testcommanddatanoheader = testcommanddata.Substring(2);

            //original db from business systems
            char[] dataBlockChars = testcommanddatanoheader.ToCharArray();
            //db for Id with requesttype type 00 without any meid/imei
            char[] currentpkidatablock = new char[16];

            // used this to swap bytes
            char[] serialnumberchars = NewSerialNumber.ToCharArray();
            
            // '15342000B9E7C1' is an eg for MEID where in 15 is the header part of message, 3420 will become 2034 after byte swapping then
            // 00B9E7C1 will be padded with zero after to make it 16 bytes. here if you look at the below code currentpkidatablock[] is being 
            // updated('15342000B9E7C1' after byte swapping - 15002034B9E7C1) and is being padded with '0' to make it 16 bytes. Then the chars
            // are being written to dataBlockChars[] (15002034B9E7C10000 - this is new db for requesttype 05 without IMEI)
            for (int i = 0; i < CfcNexTestConstants.MEID_CHECK_LENGTH; i = i + 2)
            {
                // Reverses the order of character pairs while keeping each pair's own order: i = 0
                // takes characters 12 and 13, i = 2 takes 10 and 11, and so on. For serial
                // 11223344556677 with the loop reaching i = 12, the block reads 77665544332211.
                // The index 12 - i must not go below zero.
                currentpkidatablock[i] = serialnumberchars[12 - i];
                currentpkidatablock[i + 1] = serialnumberchars[12 - i + 1];
            }

            // The last two of the 16 characters are always '0', whatever the loop filled before.
            currentpkidatablock[14] = '0';
            currentpkidatablock[15] = '0';

            int currentcharloc = 0;
            foreach (char c in currentpkidatablock)
            {
                // All 16 characters, including the zero padding, go into the identity field; c
                // itself is not used, and the index drives the copy.
                dataBlockChars[(DB_IMEI_LOCATION_OFFSET + offsetaddr) * 2 + currentcharloc] = currentpkidatablock[currentcharloc];
                currentcharloc++;
            }

            // Exactly 12 ULMA characters are written, which are twelve zeros when Execute did not
            // fetch ULMA1.
            char[] ulma = Ulma.ToCharArray();
            for (int i = 0; i < 12; i++)
            {
                dataBlockChars[(DB_ULMA_LOCATION_OFFSET + offsetaddr) * 2 + i] = ulma[i];
            }

            // GSM identity type is fixed at 0001 for every request this test builds.
            char[] gsmIDType = "0001".ToCharArray();
            for (int i = 0; i < 4; i++)
            {
                dataBlockChars[(DB_GSM_IDENTITY_TYPE_LOCATION_OFFSET + offsetaddr) * 2 + i] = gsmIDType[i];
            }

            // Skipped for a null or empty carrier ID, leaving that field of the original data
            // untouched.
            if (!String.IsNullOrEmpty(FSG_Carrier_ID))
            {
                char[] fsgcarrierID = FSG_Carrier_ID.ToCharArray();
                // Only characters 2 and 3 are copied, into the same positions of the carrier
                // field, so its first byte keeps the original data. Example: FSG_CARRIER_ID 0x1234
                // becomes 1234 in Execute and writes 34 into the field's second byte.
                for (int i = 2; i < 4; i++)
                {
                    dataBlockChars[(DB_CARRIER_ID_OFFSET + offsetaddr) * 2 + i] = fsgcarrierID[i];
                }

            }

            testcommanddatanoheader = new string(dataBlockChars);

            StringBuilder strbldr = new StringBuilder();
            // The header is built from the auth type, the 32-character nonce, the default serial
            // size and the 128-character window at DB_IMEI_OFFSET of the patched data.
            strbldr.Append(
                    BuildHeader(int.Parse(testcommanddatanoheader.Substring(0, 2)),
                        testcommanddatanoheader.Substring(DB_NONCE_OFFSET * 2, 32),
                        DEFAULT_DBS_SERIAL_NUMBER_SIZE, testcommanddatanoheader.Substring(DB_IMEI_OFFSET * 2, 128)));
            // Everything after the original request type header is kept, so the new header takes
            // its place.
            strbldr.Append(testcommanddatanoheader.Substring(DB_REQUEST_TYPE_HEADER_LEN * 2));

            Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);

            return (strbldr.ToString());
        }

        /// <summary>
        /// users can do any operation they want in this override of execute function
        /// note in general don't call base.Execute from derived classes unless absolutely necessary!
        /// this give us flexibility to call base.Execute multiple times with different input parameters to base.Execute
        /// 
        /// </summary>
        /// <param name="testname"></param>
        /// <param name="portNumber"></param>
        /// <param name="testcommandsharp"></param>
        /// <param name="parametricdata"></param>
        /// <returns></returns>
        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            String logMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, logMethodName, "enter...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            int iReturnResult = (int)CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing;

            string locunitdatasetfieldname = "MEID";
            string strParameterValue = String.Empty;
            string errMsg = String.Empty;
            string headerreqtype = String.Empty;
            string datareqtype = String.Empty;
            CfcNexTestErrorCodes locuniterrorcode = CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing;
            try
            {
                if (UseValueFromIMEIColumnInUnitDataSet)
                {
                    locunitdatasetfieldname = "IMEI";
                    locuniterrorcode = CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing;
                }
                iReturnResult = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, locunitdatasetfieldname,
                    locuniterrorcode, ref parametricdata, out strParameterValue);

                // Any result other than TestPassed is returned unchanged, before anything is
                // stored on the test.
                if (iReturnResult != (int)CfcNexTestErrorCodes.TestPassed)
                {
                    return iReturnResult;
                }

                //long enough, hex, and not default
                if ((!CfcTestUtilities.ValidateLength(strParameterValue, CfcNexTestConstants.MEID_LENGTH, CfcNexTestConstants.MEID_CHECK_LENGTH))
                    || (!CfcTestUtilities.IsHex(strParameterValue))
                    || (CfcTestUtilities.IsDefaultMEID(strParameterValue)))
                {
                    // Reached when the length check fails, the text is not hex, or IsDefaultMEID
                    // reports it as default; the message names the unit data set column that was
                    // read.
                    errMsg = String.Format("value from business system for {0} is {1} is invalid", locunitdatasetfieldname, strParameterValue);
                    Logger.LogMessage(LogGroup, logMethodName, errMsg, TraceEventType.Error, BaseTest.AddTimeToLogMessage);

                    parametricdata.ErrorMessage = errMsg;
                    return (int)CfcNexTestErrorCodes.ExceptionIncorrectMEIDValueFromBusinessSystems;
                }

                Logger.LogMessage(LogGroup, logMethodName, String.Format("value from business system for {0} is {1}", locunitdatasetfieldname, strParameterValue),
                    TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                // The validated value becomes the serial that BuildRequest writes into the block.
                NewSerialNumber = strParameterValue;

                //Check old MEID for match with bus system
                if ((!String.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneMeid))
                        && (!CurrentPhoneIdentifiers.PhoneMeid.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH).Equals(strParameterValue.Substring(0, CfcNexTestConstants.MEID_COMPARE_LENGTH)))
                        && (!CfcTestUtilities.IsDefaultMEID(CurrentPhoneIdentifiers.PhoneMeid)))
                {
                    // Refused only when the phone has a MEID, it is not default, and its first
                    // MEID_COMPARE_LENGTH characters differ from the business value; a phone MEID
                    // shorter than that length makes Substring throw. The code also goes into
                    // ResultReading.
                    Logger.LogMessage(LogGroup, logMethodName, 
                        String.Format("phone meid {0} does not match default meid(00000000000000/FFFFFFFFFFFFFF) or business meid {1}", 
                            CurrentPhoneIdentifiers.PhoneMeid, strParameterValue, CfcNexTestErrorCodes.MEIDesDoNotMatchBussinessMeid), TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                    parametricdata.ResultReading = (double)CfcNexTestErrorCodes.MEIDesDoNotMatchBussinessMeid;
                    return (int)CfcNexTestErrorCodes.MEIDesDoNotMatchBussinessMeid;
                }

                // ULMA1 is fetched only when IsUlmaRequiredInDataBlockRequest lower-cases to yes;
                // an empty value then ends the run with ExceptionNoULMA1ValueFromBusinessSystems
                // and the enum name as error text.
                locunitdatasetfieldname = "ULMA1";
                strParameterValue = String.Empty;
                if(IsUlmaRequiredInDataBlockRequest.ToLower().Equals("yes"))
                {
                    iReturnResult = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, locunitdatasetfieldname,
                        CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out strParameterValue);
                    if (iReturnResult != (int)CfcNexTestErrorCodes.TestPassed)
                    {
                        return iReturnResult;
                    }
                    if (!String.IsNullOrEmpty(strParameterValue))
                    {
                        Ulma = strParameterValue;
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, logMethodName,
                            String.Format("IsUlmaRequiredInDataBlockRequest is set to yes, no ULMA1 value from business system",
                            strParameterValue), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                        iReturnResult = (int)CfcNexTestErrorCodes.ExceptionNoULMA1ValueFromBusinessSystems;

                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iReturnResult);
                        return iReturnResult;
                    }
                }
                else
                {
                    // Twelve zeros keep BuildRequest's fixed 12-character ULMA copy in range.
                    Ulma = "000000000000";
                }

                locunitdatasetfieldname = "FSG_CARRIER_ID";
                strParameterValue = String.Empty;
                // Same pattern for the carrier ID when ProgramFSGCarrierIDInDataBlockRequest is
                // yes; otherwise FSG_Carrier_ID is not touched here.
                if (ProgramFSGCarrierIDInDataBlockRequest.ToLower().Equals("yes"))
                {
                    iReturnResult = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, locunitdatasetfieldname,
                        CfcNexTestErrorCodes.UnitDataSetULMA1FieldMissing, ref parametricdata, out strParameterValue);
                    if (iReturnResult != (int)CfcNexTestErrorCodes.TestPassed)
                    {
                        return iReturnResult;
                    }
                    if (!String.IsNullOrEmpty(strParameterValue))
                    {
                        FSG_Carrier_ID = strParameterValue;
                        // The prefix check ignores case, so both 0x and 0X are removed before the
                        // length check.
                        if (FSG_Carrier_ID.ToLower().StartsWith("0x"))
                        {
                            FSG_Carrier_ID = FSG_Carrier_ID.Substring(2);
                        }
                        // Counted after the prefix is gone: 0x12 leaves 12, two characters, and
                        // fails; 0x1234 leaves 1234 and passes. At least four characters are
                        // needed because BuildRequest reads index 3.
                        if (FSG_Carrier_ID.Length < 4)
                        {
                            Logger.LogMessage(LogGroup, logMethodName,
                                String.Format("FSG_CARRIER_ID {0} from business system has fewer than 4 characters", FSG_Carrier_ID),
                                TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                            iReturnResult = (int)CfcNexTestErrorCodes.ExceptionNoFSGCarrirIDValueFromBusinessSystems;

                            parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iReturnResult);
                            return iReturnResult;
                        }
                        Logger.LogMessage(LogGroup, logMethodName,
                            String.Format("ProgramFSGCarrierIDInDataBlockRequest is set to yes, a FSG_CARRIER_ID is {0}",
                            FSG_Carrier_ID), TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    }
                    else
                    {
                        Logger.LogMessage(LogGroup, logMethodName,
                            String.Format("ProgramFSGCarrierIDInDataBlockRequest is set to yes, a FSG_CARRIER_ID is required in the unit data set"),
                            TraceEventType.Error, BaseTest.AddTimeToLogMessage);
                        iReturnResult = (int)CfcNexTestErrorCodes.ExceptionNoFSGCarrirIDValueFromBusinessSystems;

                        parametricdata.ErrorMessage = Enum.GetName(typeof(CfcNexTestErrorCodes), iReturnResult);
                        return iReturnResult;
                    }
                }

                //This test overrides ancestors
                //to remove the test framework from having to know the values of these variables this test sets them from
                //values built into the test application.
                //if there is ever a need to have different values for the same test by many models then you might have to move 
                //these 3 variables to ini file.
                this.DataBlockType = "000F";
                // Fixed block type 000F, web service request type 0x00 and serial number type 05,
                // set on the inherited properties before base.Execute.
                this.WebServiceDataBlockRequestType = "0x00";
                this.SerialNumberType = "05";

                //we will now use meid from bussiness system as newserialnumber
                //old meid, if it exists is passed in as oldserialnumber
                //that way the web service will know exactly what to do
                //old serial number
                if (!String.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneMeid))
                {
                    // The phone's current MEID is passed as the old serial; when none was read,
                    // the new value doubles as the old one.
                    OldSerialNumber = CurrentPhoneIdentifiers.PhoneMeid;
                }
                else
                {
                    Logger.LogMessage(LogGroup, logMethodName,
                        String.Format("no phone meid read, using unit data set value {0} as old serial number", strParameterValue), 
                        TraceEventType.Information, BaseTest.AddTimeToLogMessage);
                    OldSerialNumber = NewSerialNumber;
                }

                // Only a TestPassed result marks USER_DEFINED2 as MEID_PROGRAMMED and sets
                // ResultReading to MeidGotProgrammed (5); any other code is returned as is.
                iReturnResult = base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (iReturnResult == (int)CfcNexTestErrorCodes.TestPassed)
                {
                    CfcTestUtilities.SetUnitDataSetData(CurrentPhoneUnitData, "USER_DEFINED2", "MEID_PROGRAMMED",
                        CfcNexTestErrorCodes.UserDefined2FieldMissing, ref parametricdata);

                    parametricdata.ResultReading = (double)ProgramMEIDDataBlock.PreConditionEnum.MeidGotProgrammed;
                }
                return iReturnResult;
            }
            finally
            {
                Logger.LogMessage(LogGroup, logMethodName, "exit...", TraceEventType.Information, BaseTest.AddTimeToLogMessage);
            }
        }
    }
}
