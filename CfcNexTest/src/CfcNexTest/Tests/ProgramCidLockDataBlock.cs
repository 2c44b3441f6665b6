using System;
using CfcNexTest.DataAccess;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// Programs the CID (lock) data block through test commands: the unit's IMEI (or MSN) as the new serial number, the
    /// channel id in the block when given; the rest is ProgramDataBlock.
    /// </summary>
    public class ProgramCidLockDataBlock : ProgramDataBlock
    {
        public string Channel_ID { get; set; }

        public DataBlockTypes CurrentDataBlockType { get; set; }

        protected override string BuildRequest(string testcommanddata)
        {
            char[] request = testcommanddata.ToCharArray();
            if (!string.IsNullOrEmpty(Channel_ID))
            {
                Channel_ID.PadLeft(4, '0').Substring(0, 4).CopyTo(0, request, (DB_CARRIER_ID_OFFSET + 1) * 2, 4);
            }
            if (CurrentDataBlockType == DataBlockTypes.IMEI)
            {
                return base.BuildRequest(new string(request));
            }
            string noheader = new string(request).Substring(2);
            return BuildHeader(int.Parse(noheader.Substring(0, 2)), noheader.Substring(DB_NONCE_OFFSET * 2, 32), NewSerialNumber.Length,
                Pritatro.DraleBex.Conversions.Conversion.AsciiStringToHexString(NewSerialNumber.ToUpperInvariant())) + noheader.Substring(DB_REQUEST_TYPE_HEADER_LEN * 2);
        }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string field = CurrentDataBlockType == DataBlockTypes.IMEI ? "IMEI" : "MSN";
            string serialNumber;
            int status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, field,
                CurrentDataBlockType == DataBlockTypes.IMEI ? CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing : CfcNexTestErrorCodes.UnitDataSetMSNFieldMissing, ref parametricdata, out serialNumber);
            if (status != 0)
            {
                return status;
            }
            NewSerialNumber = serialNumber;
            string phoneSerialNumber = CurrentDataBlockType == DataBlockTypes.IMEI ? CurrentPhoneIdentifiers.PhoneImei : CurrentPhoneIdentifiers.PhoneMsn;
            OldSerialNumber = string.IsNullOrEmpty(phoneSerialNumber) ? serialNumber : phoneSerialNumber;
            DataBlockType = "00F0";
            WebServiceDataBlockRequestType = "0x02";
            SerialNumberType = CurrentDataBlockType == DataBlockTypes.IMEI ? "00" : "04";
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }
}
