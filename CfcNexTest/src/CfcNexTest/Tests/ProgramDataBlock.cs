using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using CfcNexTest.DataAccess;
using CfcNexTest.PkiAccess;
using PnPDeviceManagement;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Programs a signed data block (IMEI, MEID, MSN, CID…): the phone's data block request is read (MSL test command,
    /// function 01 and the data block type), the subclass puts the new identity into it (BuildRequest), the PKI/DBS
    /// service signs it (PkiServiceProxy.RetrieveDbsResponseFor) and the signed block is written back (function 02).
    /// The request read from the phone starts with the function id; after it come the request header (sector size,
    /// request type, nonce, the serial number area with its size and type) and the data blocks (count, then each
    /// block: type, CID version, identity number and type, the identity in swapped-nibble BCD, ULMA, GSM identity type
    /// and carrier id; CID version 2 blocks carry 2 more bytes before the identity number).
    /// </summary>
    public class ProgramDataBlock : BaseTest
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        /// <summary>
        /// The MSL test command that reads the data block request and writes the signed data block.
        /// </summary>
        public const string MSL_OPCODE = "0079";
        public const string MSL_READ_DATABLOCK_REQUEST = "01";
        public const string MSL_WRITE_SIGNED_DATABLOCK = "02";

        // Offsets in bytes in the request without its function id.
        public const int DB_NONCE_OFFSET = 2;
        public const int DB_IMEI_OFFSET = 18;
        public const int DB_SERIAL_NUMBER_SIZE_OFFSET = 82;
        public const int DB_SERIAL_NUMBER_TYPE_OFFSET = 83;
        public const int DB_REQUEST_TYPE_HEADER_LEN = 84;
        public const int DB_NUM_OF_DATABLOCKS_OFFSET = 84;
        public const int DB_DATABLOCK_TYPE_OFFSET = 86;
        public const int DB_IDENTITY_NUMBER_LOCATION_OFFSET = 90;
        public const int DB_IDENTITY_TYPE_LOCATION_OFFSET = 91;
        public const int DB_IMEI_LOCATION_OFFSET = 92;
        public const int DB_ULMA_LOCATION_OFFSET = 100;
        public const int DB_GSM_IDENTITY_TYPE_LOCATION_OFFSET = 106;
        public const int DB_CARRIER_ID_OFFSET = 108;
        // Offsets in bytes in the request as read, with its function id.
        public const int DB_DATA_BLOCK_TYPE_LOCATION = DB_DATABLOCK_TYPE_OFFSET + 1;
        public const int DB_CID_VERSION_LOCATION = DB_DATABLOCK_TYPE_OFFSET + 3;

        public const int DEFAULT_DBS_SERIAL_NUMBER_SIZE = 15;

        public string NewSerialNumber { get; set; }

        public string OldSerialNumber { get; set; }

        public string IMEI2 { get; set; }

        /// <summary>
        /// The data block type as 4 hex digits, e.g. "000F" (IMEI/MEID) or "00F0" (MSN).
        /// </summary>
        public string DataBlockType { get; set; } = "000F";

        /// <summary>
        /// The DBS request type of the web service, e.g. "0x00".
        /// </summary>
        public string WebServiceDataBlockRequestType { get; set; } = "0x00";

        /// <summary>
        /// The serial number type of the request header as 2 hex digits, e.g. "00" IMEI, "04" MSN, "05" MEID.
        /// </summary>
        public string SerialNumberType { get; set; } = "00";

        /// <summary>
        /// The request with the new serial number put into its first data block (IMEI digits in swapped-nibble BCD)
        /// and a header for it.
        /// </summary>
        protected virtual string BuildRequest(string testcommanddata)
        {
            string request = testcommanddata.Substring(2);
            char[] block = request.ToCharArray();
            string serial = NewSerialNumber.PadRight(16, 'F');
            for (int i = 0; i < 16; i += 2)
            {
                block[DB_IMEI_LOCATION_OFFSET * 2 + i] = serial[i + 1];
                block[DB_IMEI_LOCATION_OFFSET * 2 + i + 1] = serial[i];
            }
            request = new string(block);
            return BuildHeader(int.Parse(request.Substring(0, 2), CultureInfo.InvariantCulture), request.Substring(DB_NONCE_OFFSET * 2, 32),
                NewSerialNumber.Length, Conversion.AsciiStringToHexString(NewSerialNumber.ToUpperInvariant()).PadRight(128, '0'))
                + request.Substring(DB_REQUEST_TYPE_HEADER_LEN * 2);
        }

        /// <summary>
        /// The request header (DB_REQUEST_TYPE_HEADER_LEN bytes as hex): sector size, request type, nonce (32 hex
        /// digits), serial number area (128 hex digits), serial number size and type.
        /// </summary>
        public string BuildHeader(int sectorSize, string nonce, int serialNumberSize, string serialNumber)
        {
            string requestType = (WebServiceDataBlockRequestType ?? "0x00").Replace("0x", string.Empty).PadLeft(2, '0');
            return sectorSize.ToString("X2", CultureInfo.InvariantCulture) + requestType + nonce + serialNumber.PadRight(128, '0').Substring(0, 128)
                + serialNumberSize.ToString("X2", CultureInfo.InvariantCulture) + SerialNumberType;
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            int status;
            try
            {
                testcommandclass command = new testcommandclass();
                command.Build(MSL_OPCODE, MSL_READ_DATABLOCK_REQUEST + DataBlockType);
                status = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    return Fail(CfcNexTestErrorCodes.DataBlockTestCommandFailed, string.Format("reading the data block request failed with test command return code {0}", status), ref parametricdata);
                }
                string reply = command.GetTestCommandDataStringHex();
                if (reply == null || reply.Length < (DB_CARRIER_ID_OFFSET + 3) * 2 || !reply.StartsWith(MSL_READ_DATABLOCK_REQUEST, StringComparison.Ordinal))
                {
                    return Fail(CfcNexTestErrorCodes.DataBlockTestCommandReturnedInvalidResponse, string.Format("data block request {0} is invalid", reply), ref parametricdata);
                }

                string request = BuildRequest(reply);
                Logger.LogMessage(LogGroup, methodName, string.Format("data block request {0}", request), TraceEventType.Information, AddTimeToLogMessage);
                string logId;
                CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "RSD_LOG_ID", CfcNexTestErrorCodes.UnitDataSetMissing, ref parametricdata, out logId);
                parametricdata.ErrorMessage = string.Empty;

                bool readSubsidyLock;
                string subsidyLock, serverId, errorMessage;
                byte[] response;
                int responseSize, errorCode;
                if (!PkiServiceProxy.CreatePkiServiceProxy().RetrieveDbsResponseFor("LATAMBSMIA001", true, OldSerialNumber ?? NewSerialNumber, NewSerialNumber, WebServiceDataBlockRequestType,
                    "0x00", Conversion.HexStringToByteArray(request), logId ?? string.Empty, out readSubsidyLock, out subsidyLock, out response, out responseSize, out serverId, out errorCode, out errorMessage))
                {
                    return Fail(CfcNexTestErrorCodes.DataBlockRequestToPkiServerFailed, string.Format("data block request to the pki server failed, {0} {1}", errorCode, errorMessage), ref parametricdata);
                }
                if (response == null || responseSize == 0)
                {
                    return Fail(CfcNexTestErrorCodes.DataBlockResponseStatusFromPkiServerIsInvalid, "the pki server returned no signed data block", ref parametricdata);
                }

                command.Build(MSL_OPCODE, MSL_WRITE_SIGNED_DATABLOCK + Conversion.AsciiBytesToHexString(response, responseSize));
                status = command.Execute(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, WriteTimeOutInMilliseconds, ReadTimeOutInMilliseconds);
                if (status != 0)
                {
                    return Fail(CfcNexTestErrorCodes.ProgramDataBlockTestCommandFailed, string.Format("writing the signed data block failed with test command return code {0}", status), ref parametricdata);
                }
                reply = command.GetTestCommandDataStringHex();
                if (reply == null || !reply.StartsWith("00", StringComparison.Ordinal))
                {
                    return Fail(CfcNexTestErrorCodes.ProgramDataBlockTestCommandResponseIsInvalid, string.Format("the phone refused the signed data block, {0}", reply), ref parametricdata);
                }
                parametricdata.TestTextValue = serverId;
                status = (int)CfcNexTestErrorCodes.TestPassed;
            }
            catch (TestCommandException tce)
            {
                status = Fail(CfcNexTestErrorCodes.DataBlockTestCommandFailed, string.Format("TestCommandException ErrorCode {0}, Message {1}", tce.ErrorCode, tce.Message), ref parametricdata);
            }
            catch (Exception ex)
            {
                status = Fail(CfcNexTestErrorCodes.UnexpectedExceptionRaised, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), ref parametricdata);
            }
            Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            return status;
        }

        private int Fail(CfcNexTestErrorCodes code, string message, ref ParametricDataStruct parametricdata)
        {
            Logger.LogMessage(LogGroup, "Execute", message, TraceEventType.Error, AddTimeToLogMessage);
            parametricdata.ErrorMessage = message;
            return (int)code;
        }
    }
}
