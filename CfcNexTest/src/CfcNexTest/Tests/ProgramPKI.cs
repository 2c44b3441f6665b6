/*
 * Programs a PKI datablock into a phone in three exchanges. A 006A test command returns the
 * phone's PKI data, which is repacked with the unit's serial number into a message for
 * PkiServiceProxy, and the server's reply is written back with a second 006A command. Execute
 * checks the unit type and key type first, then does all three exchanges inside a lock on
 * _pkilock. Replies are handled as hex strings, so every byte offset is doubled when indexing
 * them. On success the resulting UID value is added to the unit's PKI data set and reported as the
 * test's text value.
 */
using CfcNexTest.DataAccess;
using CfcNexTest.PkiAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace CfcNexTest.Tests
{
    [Test(Code = "PGMPKI", Name = "PROGRAM_PKI", Group = "PKI", CqaGroup = "PKI", Description = "programs pki datablock")]
    public class ProgramPKI : BaseTest
    {
        private string loggroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private string LogGroup
        {
            get
            {
                return this.loggroup;
            }
        }

        /// <summary>
        /// Hex text placed after the command and unit-type bytes in the first 006A command, and
        /// padded with 60 zeros in the server message; the padded field is 64 characters only when
        /// this value has four characters. Empty or null fails with PkiKeyTypeNotPresent before the
        /// phone is contacted.
        /// </summary>
        [TestParameter(DefaultValue = "", Description = "pki key type")]
        public string PkiKeyType
        {
            get;
            set;
        }

        /// <summary>
        /// Only "no", compared case-insensitively, turns off the local serial number comparison;
        /// any other non-null value leaves it on.
        /// </summary>
        private string _validateserialnumber = "yes";
        /// <summary>
        /// Set this to 'no' to skip serial number validation.
        /// This is needed for provisioning legacy phones.
        /// </summary>
        [TestParameter(DefaultValue = "yes", Description = "determines whether test validates serial number")]
        public string TriggerValidateSerialNumber {
            get {
                return this._validateserialnumber;
            }
            set {
                this._validateserialnumber = value;
            }
        }

        /// <summary>
        /// Byte offsets within the phone's reply after its 2-byte length prefix is removed, doubled
        /// when indexing the hex string: the serial number starts at hex index 34 * 2 = 68, and its
        /// length byte sits just before it at index 66.
        /// </summary>
        protected static int PKI_SERIAL_NUM_OFFSET = 34;
        /// <summary>
        /// A full hex reply shorter than 228 * 2 = 456 characters is rejected before any field is
        /// read.
        /// </summary>
        protected static int PKI_DATA_RESPONSE_LEN = 228;
        /// <summary>
        /// Written into the message header as "00ED", but bytes 0 and 1 are overwritten with the
        /// real byte count before sending, so this value never reaches the server.
        /// </summary>
        protected static int PKI_DATA_REQUEST_TOTAL_LEN = 237;
        
        protected static int PKI_PROTOCOL_VERSION_OFFSET = 32;
        protected static int PKI_DATA_TYPES_LEN = 32;
        protected static int PKI_SERIAL_NUM_LEN = 64;

        [PreCondition]
        public enum PreConditionEnum : int
        {
            TestPassed = 0,
            TestSkipped = 3,
        }

        public override int Execute(string testname, int portNumber, testcommandsharp.testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string currentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            BaseTest.Logger.LogMessage(LogGroup, currentMethodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            int status = (int)CfcNexTestErrorCodes.UnknownError;
            testcommandsharp.testcommandclass testcommand = new testcommandsharp.testcommandclass();
            string data = string.Empty;
            int i = 0;
            string header;
            // Stays true for production units and is cleared for engineering units. It is passed
            // to the server request and is separate from the local comparison controlled by
            // TriggerValidateSerialNumber.
            bool bValidateSerialFlag = true;

            try
            {
                if ( this.UpdateTestProgress != null )
                {
                    this.UpdateTestProgress.Invoke( portNumber, "waiting for pki lock" );
                }
                // lock to ensure only one test executes at a time
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, "waiting for pki execute lock...", TraceEventType.Information, AddTimeToLogMessage );

                // Times only the wait for the lock; the log uses integer division, so a 2500 ms
                // wait is logged as 2 seconds.
                Stopwatch sw = Stopwatch.StartNew ();
                // Early returns and exceptions inside this block release the lock, as the lock
                // statement guarantees.
                lock ( _pkilock )
                {
                    sw.Stop();
                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, string.Format( "acquired pki execute lock, after {0} seconds", sw.ElapsedMilliseconds / 1000 ), TraceEventType.Information, AddTimeToLogMessage );

                    if ( this.UpdateTestProgress != null )
                    {
                        this.UpdateTestProgress.Invoke( portNumber, "executing pki test" );
                    }

                    // query unit type and program pki datablock
                    if ( this.CurrentPhoneIdentifiers.PhoneType != PhonePartStatus.Engineering
                        && this.CurrentPhoneIdentifiers.PhoneType != PhonePartStatus.Production )
                    {
                        string message = string.Format( "invalid phone part type {0}", Enum.GetName( typeof( PhonePartStatus ), this.CurrentPhoneIdentifiers.PhoneType ) );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiInvalidPhonePartType;
                        parametricdata.ErrorMessage = message;
                        return status;
                    }

                    // 0x02: engineering unit, 1 - production unit
                    if ( this.CurrentPhoneIdentifiers.PhoneType == PhonePartStatus.Engineering )
                    {
                        data = "02";
                        bValidateSerialFlag = false;
                    }
                    else
                    {
                        data = "01";
                    }

                    // 0x05 = Program pki
                    if ( string.IsNullOrEmpty( this.PkiKeyType ) )
                    {
                        string message = string.Format( "PkiKeyType is null or empty" );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiKeyTypeNotPresent;
                        parametricdata.ErrorMessage = message;
                        return status;
                    }
                    // Command data is "05", the unit type byte, then the key type; for a
                    // production unit with key type 1234 this gives "05011234".
                    data = "05" + data + this.PkiKeyType;
                    testcommand.Build( "006A", data );
                    // First round trip. A nonzero return fails with
                    // PkiProgramPkiTestCommandFailed, and exceptions it throws go to the catch
                    // blocks.
                    status = (int)testcommand.Execute( portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds );
                    if ( status != (int)CfcNexTestErrorCodes.TestCommandNoError )
                    {
                        string message = string.Format( "program pki failed with test command return code {0}", status );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiProgramPkiTestCommandFailed;
                        parametricdata.ErrorMessage = message;
                        return status;
                    }

                    // if phone has already been provisioned with this pki key type then done, return success
                    if ( testcommand.TestCommandDataStringHex.StartsWith( "02" ) )
                    {
                        // An "02" reply counts as success without contacting the server or writing
                        // a data set row. This check must come before the "00" check below, which
                        // would otherwise reject the reply.
                        string message = string.Format( "pki key type {0} is already programmed", this.PkiKeyType );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Information, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.TestCommandNoError;
                        parametricdata.ErrorMessage = string.Empty;
                        return status;
                    }

                    // fail if invalid command response returned
                    if ( !testcommand.TestCommandDataStringHex.StartsWith( "00" ) )
                    {
                        string message = string.Format( "pki data provision response {0} is invalid", testcommand.TestCommandDataStringHex );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiProgramPkiInvalidResponse;
                        parametricdata.ErrorMessage = message;
                        return status;
                    }

                    // The log receives the whole reply, but ErrorMessage receives only its length.
                    if ( testcommand.TestCommandDataStringHex.Length < PKI_DATA_RESPONSE_LEN * 2 )
                    {
                        string message = string.Format( "pki data provision response {0} is invalid because length is less than {1}", testcommand.TestCommandDataStringHex, PKI_DATA_RESPONSE_LEN * 2 );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        message = string.Format( "pki data provision response length {0} is invalid", testcommand.TestCommandDataStringHex.Length );
                        status = (int)CfcNexTestErrorCodes.PkiProgramPkiInvalidResponse;
                        parametricdata.ErrorMessage = message;
                        return status;
                    }

                    // After the first 4 hex characters are dropped, every later offset counts from
                    // the byte after the length prefix.
                    data = testcommand.TestCommandDataStringHex.Substring( 4 ); // remove message length

                    string pkiReplyTechType = this.PkiKeyType + new string('0', 60);// technology type (64 length)

                    int messageLength = PKI_DATA_REQUEST_TOTAL_LEN;
                    int messageType = 0x01;

                    string pkiReplySN = string.Empty; // serial number (64 length)
                    string pkiSNFromPhone = string.Empty;
                    string uidFromPkiDB = string.Empty;
                    string pkiReplyUid = string.Empty;

                    StringBuilder sb = new StringBuilder();

                    // Builds a 6-byte header: 2 length bytes, the protocol version byte copied
                    // from data byte 32 (hex index 64), message type 01, then the bytes 00 and 01.
                    // With protocol version 03 the header text is "00ED03010001".
                    sb.Append( string.Format( "{0}{1}{2}{3}{4}",
                        messageLength.ToString( "X4", CultureInfo.InvariantCulture ),
                        data.Substring( PKI_PROTOCOL_VERSION_OFFSET * 2, 2 ),
                        messageType.ToString( "X2", CultureInfo.InvariantCulture ),
                        "00",
                        "01" ) );

                    sb.Append( pkiReplyTechType );
                    // Copies the rest of the phone's data from byte 33 onward. That starts with
                    // the serial number length byte, so the serial number and everything after it
                    // go to the server as the phone reported them.
                    sb.Append( data.Substring( ( PKI_DATA_TYPES_LEN + 1 ) * 2 ) );
                    sb.Append( "0000" );// startup retries

                    // The serial number from the unit data set may come back empty; the empty case
                    // is handled further down.
                    CfcTestUtilities.GetSerialNumberUnitDataSetData( this.CurrentPhoneUnitData, out pkiReplySN );

                    // The byte before the serial number gives its length in bytes; "0F" at hex
                    // index 66 means 15 bytes, read as 30 hex characters from index 68.
                    int numSnLength = int.Parse( data.Substring( PKI_SERIAL_NUM_OFFSET * 2 - 2, 2 ), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture );
                    pkiSNFromPhone = data.Substring( PKI_SERIAL_NUM_OFFSET * 2, numSnLength * 2 );

                    i = 0;
                    bool uidFlag = false;
                    // Each hex pair becomes one byte, and the bytes are decoded as ASCII below;
                    // ASCII decoding turns any byte above 127 into '?'.
                    byte[] arrSNFromPhone = new byte[( pkiSNFromPhone.Length ) / 2];
                    for ( int k = 0; k <= ( pkiSNFromPhone.Length - 2 ); k += 2 )
                    {
                        arrSNFromPhone[i++] = (byte)Convert.ToChar( int.Parse( pkiSNFromPhone.Substring( k, 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture ) );
                    }
                    // process uid if present
                    pkiSNFromPhone = System.Text.Encoding.ASCII.GetString( arrSNFromPhone );
                    // An I+U serial has 3 prefix characters, 15 serial characters, then the UID
                    // from character 18 on. A decoded serial shorter than 18 characters makes
                    // Substring throw, which ends in PkiProgramPkiUnknownTestError.
                    if ( pkiSNFromPhone.StartsWith( "I+U" ) )
                    {
                        uidFromPkiDB = pkiSNFromPhone.Substring( 18, pkiSNFromPhone.Length - 18 ); // rev id (2), build version (16)
                        pkiSNFromPhone = pkiSNFromPhone.Substring( 3, 15 );  // reduced to 15 chars
                        uidFlag = true;
                    }

                    if ( pkiSNFromPhone.StartsWith( "M+U" ) )
                    {
                        // The M+U layout is the same but with a 14-character serial, so the UID
                        // starts at character 17.
                        uidFromPkiDB = pkiSNFromPhone.Substring( 17, pkiSNFromPhone.Length - 17 ); // rev id (2), build version (16)
                        pkiSNFromPhone = pkiSNFromPhone.Substring( 3, 14 );  // reduced to 14 chars
                        // limit the serial number from server to 14 chars
                        if ( pkiReplySN.Length > 14 )
                        {
                            // Trimming the business serial to 14 characters lets it match the
                            // 14-character phone serial in the comparison below.
                            pkiReplySN = pkiReplySN.Substring( 0, 14 );
                        }
                        uidFlag = true;
                    }

                    // donot validate serial false, for engineering legacy phones, set to yes for all other cases
                    if ( this.TriggerValidateSerialNumber.Equals( "no", StringComparison.OrdinalIgnoreCase ) )
                    {
                        // uidFlag is set only for I+U or M+U serials. Serials without those
                        // prefixes, and any run with this parameter set to no, skip the mismatch
                        // check.
                        uidFlag = false;
                    }

                    // case when server has altered serial number
                    if ( string.IsNullOrEmpty( pkiReplySN ) )
                    {
                        // With no business serial, the phone's serial is used both in the server
                        // request and in the comparison, which then always matches.
                        pkiReplySN = pkiSNFromPhone;
                    }

                    // validate serial number if uid is present
                    if ( uidFlag && !string.IsNullOrEmpty( pkiReplySN ) &&
                        !pkiReplySN.Equals( pkiSNFromPhone, StringComparison.OrdinalIgnoreCase ) )
                    {
                        // A mismatch, compared ignoring case, fails the test before the server is
                        // contacted.
                        string message = string.Format( "Business System Serial Number {0} does not match Pki Serial Number {1}",
                            pkiReplySN, pkiSNFromPhone );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiSerialNumberMismatch;
                        parametricdata.ErrorMessage = message;
                        return status;
                    }

                    BaseTest.Logger.LogMessage( LogGroup, currentMethodName, string.Format( "Using Business Serial Number" +
                        "{0}, Pki Serial Number {1}, Pki UID {2}",
                        pkiReplySN, pkiSNFromPhone, uidFromPkiDB ), TraceEventType.Information, AddTimeToLogMessage );

                    // The hex header text is converted pair by pair into the byte array sent to
                    // the server.
                    header = sb.ToString();
                    byte[] arrPkiReply = new byte[( int )( header.Length ) / 2];
                    i = 0;
                    for ( int k = 0; k <= ( header.Length - 2 ); k += 2 )
                    {
                        arrPkiReply[i++] = ( byte )Convert.ToChar( int.Parse( header.Substring( k, 2 ), NumberStyles.HexNumber, CultureInfo.InvariantCulture ) );
                    }
                    // Bytes 0 and 1 become the message length in big-endian order, replacing the
                    // placeholder; a 300-byte message gets 0x01 and 0x2C.
                    arrPkiReply[0] = ( byte )( arrPkiReply.Length / 256 );
                    arrPkiReply[1] = ( byte )( arrPkiReply.Length % 256 );

                    byte[] retData = null;
                    int retDataLen = 0;
                    string pkiServerResponse = string.Empty;
                    int serverStatus = 0;
                    string pkiServerErrorMessage = string.Empty;
                    string mobileUidFromPki = string.Empty;
                    string mobileUidCrcFromPki = string.Empty;
                    bool UseHancockPki = false;
                    string pkiLogId = string.Empty;
                    
                    // retrieve log id from unit data sets
                    CfcTestUtilities.GetUnitDataSetData( this.CurrentPhoneUnitData, "RSD_LOG_ID", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out pkiLogId );
                    
                    PkiServiceProxy pkiServer = PkiServiceProxy.CreatePkiServiceProxy();
                    // The business serial goes into two argument positions, along with
                    // bValidateSerialFlag and the built message. A false return fails with
                    // PkiProgramPkiServerRequestFailed; ErrorMessage takes the server's error
                    // text, or the enum name when that text is empty.
                    if (!pkiServer.RetrieveDbsResponseFor( "LATAMBSMIA001", bValidateSerialFlag, pkiReplySN, pkiReplySN, "0x05",
                        "0x00", arrPkiReply, pkiLogId, out UseHancockPki, out pkiServerResponse, out retData, out retDataLen,
                        out pkiReplyUid, out serverStatus, out pkiServerErrorMessage ))
                    {
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, string.Format( "pki data request to pki server failed with status code {0}, error {1}",
                            status, pkiServerErrorMessage ), TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiProgramPkiServerRequestFailed;
                        if ( string.IsNullOrEmpty( pkiServerErrorMessage ) )
                        {
                            parametricdata.ErrorMessage = Enum.GetName( typeof( CfcNexTestErrorCodes ), status );
                        }
                        else
                        {
                            parametricdata.ErrorMessage = pkiServerErrorMessage;
                        }
                        return status;
                    }

                    string pkiUidCrcFromPki = string.Empty;
                    // The second phone command's data starts with the fixed prefix 0101, followed
                    // by either the server reply or the mobile UID CRC value.
                    StringBuilder programPkiData = new StringBuilder( "0101" );
                    // The branch follows the proxy's UseHancockPki property; only this path parses
                    // retData.
                    if ( !pkiServer.UseHancockPki )
                    {
                        // Bytes 4 and 5 of the server reply form a 16-bit big-endian status, so
                        // bytes 00 03 give 3. Any nonzero status fails the test, and the 64 bytes
                        // from offset 6 are decoded as ASCII error text and cut at the first NUL.
                        if ( ( ( retData[4] ) << 8 ) + retData[5] % 256 != 0 )
                        {
                            byte[] errData = new byte[64];
                            Array.Copy( retData, 6, errData, 0, 64 );
                            pkiServerErrorMessage = Encoding.ASCII.GetString( errData );
                            int term = pkiServerErrorMessage.IndexOf( '\0' );
                            if ( term != -1 )
                            {
                                pkiServerErrorMessage = pkiServerErrorMessage.Substring( 0, term );
                            }

                            BaseTest.Logger.LogMessage( LogGroup, currentMethodName, string.Format( 
                                "pki response status from pki server is invalid, status bytes is {0}",
                                pkiServerErrorMessage ), TraceEventType.Error, AddTimeToLogMessage );

                            status = (int)CfcNexTestErrorCodes.PkiResponseFromPkiServerInvalid;
                            parametricdata.ErrorMessage = pkiServerErrorMessage;
                            return status;
                        }


                        int tail = 0;
                        byte[] tailBits = new byte[1]; //tail length is in decimal
                        // Byte 139 holds a count of bytes that follow from offset 140, and each
                        // byte is written as two hex digits, so a count of 8 yields a 16-character
                        // pkiUidCrcFromPki. The copy takes twice that count, so the reply must
                        // reach offset 140 + 2 × count or Array.Copy throws.
                        Array.Copy( retData, 139, tailBits, 0, 1 );
                        tail = ( int )( tailBits[0] % 256 );

                        byte[] pkiUidCrcFromPkiBits = new byte[tail * 2];
                        Array.Copy( retData, 140, pkiUidCrcFromPkiBits, 0, pkiUidCrcFromPkiBits.Length );
                        StringBuilder pkiUidCrcFromPkiTemp = new StringBuilder();
                        for ( int k = 0; k < tail; k++ )
                        {
                            Int32 pdm_data = Convert.ToInt32( pkiUidCrcFromPkiBits[k] );
                            pkiUidCrcFromPkiTemp.Append( pdm_data.ToString( "X2", CultureInfo.InvariantCulture ) );
                        }
                        pkiUidCrcFromPki = pkiUidCrcFromPkiTemp.ToString();

                        // Appends the first retDataLen reply bytes as hex after the prefix; bytes
                        // 0A FF become "0AFF".
                        for ( int k = 0; k < retDataLen; k++ )
                        {
                            string kk = String.Format( "{0:X2}", retData[k] );
                            char[] ch = kk.ToCharArray();
                            programPkiData.Append( ch[0] );
                            programPkiData.Append( ch[1] );
                        }
                    }
                    else
                    {
                        // This branch uses the mobile UID locals instead of parsing retData.
                        pkiUidCrcFromPki = mobileUidFromPki;
                        programPkiData.Append( mobileUidCrcFromPki );
                    }

                    // Second round trip writes the server data to the phone; a nonzero return
                    // fails with PkiProgramPkiTestCommandFailed.
                    testcommand.Build( "006A", programPkiData.ToString() );
                    status = (int)testcommand.Execute( portNumber, PnPDeviceManagement.InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK,
                        WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds );
                    if ( status != ( int )CfcNexTestErrorCodes.TestCommandNoError )
                    {
                        string message = string.Format( "program pki data failed with test command return code {0}", status );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiProgramPkiTestCommandFailed;
                        parametricdata.ErrorMessage = message;
                        return status;
                    }

                    // Checks the reply's second byte (hex characters 2 and 3); a reply shorter
                    // than 4 characters makes Substring throw and ends in the generic catch.
                    if ( !testcommand.TestCommandDataStringHex.Substring( 2, 2 ).Equals( "00" ) )
                    {
                        // This failure does not return early. Status falls through to the final
                        // return with the enum name as ErrorMessage, and no data set row is
                        // written.
                        string message = string.Format( "program pki response {0}, is invalid", testcommand.TestCommandDataStringHex );
                        BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                        status = (int)CfcNexTestErrorCodes.PkiProgramPkiInvalidResponse;
                        parametricdata.ErrorMessage = Enum.GetName( typeof( CfcNexTestErrorCodes ), ( int )status );
                    }
                    else
                    {
                        //Store the pki uid in the data store
                        CfcDataSet dataSet = this.CurrentPhoneUnitData.PkiDataSet;
                        // With no PKI data set the test still succeeds, but it records nothing and
                        // leaves TestTextValue unset.
                        if ( dataSet != null )
                        {
                            // One row per successful run, holding the key type, the UID value from
                            // the server reply and the server id returned by the proxy.
                            Dictionary<string, string> newData = new Dictionary<string, string>();
                            newData.Add( "MUA_TYPE", this.PkiKeyType );
                            newData.Add( "MUA_VALUE", pkiUidCrcFromPki );
                            newData.Add( "SERVER_ID", pkiReplyUid );
                            newData.Add( "COMMENT", string.Empty );
                            dataSet.AddRow( newData );

                            parametricdata.TestTextValue = pkiUidCrcFromPki;
                        }
                    }
                }
            }
            catch ( testcommandsharp.TestCommandException tce )
            {
                parametricdata.ErrorMessage = tce.Message;
                status = (int)CfcNexTestErrorCodes.PkiProgramPkiTestCommandFailed;
                string message = string.Format( "TestCommandException ErrorCode {0}, Message {1}, Stack Trace {2}", tce.ErrorCode, tce.Message, tce.StackTrace );
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
            }
            catch ( Exception e )
            {
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, string.Format( "Exception raised" ), TraceEventType.Error, AddTimeToLogMessage );
                string message = string.Format( "Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace );
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, message, TraceEventType.Error, AddTimeToLogMessage );
                parametricdata.ErrorMessage = e.Message;
                status = (int)CfcNexTestErrorCodes.PkiProgramPkiUnknownTestError;
            }
            finally
            {
                BaseTest.Logger.LogMessage( LogGroup, currentMethodName, "exit...", TraceEventType.Information, AddTimeToLogMessage );
            }

            // Reached after the second phone command or a catch. Status is then
            // TestCommandNoError, PkiProgramPkiInvalidResponse or a catch code.
            return status;
        }
    }
}
