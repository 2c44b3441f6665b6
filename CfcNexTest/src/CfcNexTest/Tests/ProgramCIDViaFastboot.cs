using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CfcNexTest.DataAccess;
using CfcNexTest.PkiAccess;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace CfcNexTest.Tests
{
    /// <summary>
    /// The identity a CID data block is programmed for.
    /// </summary>
    public enum DataBlockTypes
    {
        IMEI,
        MSN
    }

    /// <summary>
    /// Programs the CID data block from fastboot: "fastboot oem &lt;prov_req_command_string&gt;" gives the phone's data block
    /// request (as hex, the ProgramDataBlock layout without the function id), the new serial number goes into its header
    /// (and, for an IMEI block, into the block), the channel id into the block when given, the PKI/DBS service signs it,
    /// and the signed block is flashed to the phone's "cid" partition.
    /// </summary>
    public class ProgramCIDViaFastboot : Fastboot
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private static string LogGroup
        {
            get { return loggroup; }
        }

        public const string CID_PARTITION = "cid";

        protected string prov_req_command_string = "cid_prov_req";

        [TestParameter(DefaultValue = "no", Description = "program Channel ID in datablock")]
        public string ProgramChannelIDInDataBlockRequest { get; set; } = "no";

        public string Channel_ID { get; set; }

        public DataBlockTypes CurrentDataBlockType { get; set; }

        /// <summary>
        /// The new serial number goes into the request header (the product serial number).
        /// </summary>
        public bool UpdatePSNInDataBlockRequest { get; set; } = true;

        public string DataBlockType { get; set; } = "00F0";

        public string WebServiceDataBlockRequestType { get; set; } = "0x02";

        public string SerialNumberType { get; set; } = "00";

        public string NewSerialNumber { get; set; }

        public string OldSerialNumber { get; set; }

        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, methodName, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            _MyPortNumber = portNumber;
            _myDevice = new IsMyDevice(IsMyFastbootDevice);
            string signedFile = null;
            try
            {
                FastBootOEM oem = new FastBootOEM();
                oem.UpdateFrom(this);
                oem.OemCommand = prov_req_command_string;
                int status = oem.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
                if (status != 0)
                {
                    return Fail(CfcNexTestErrorCodes.DataBlockTestCommandFailed, string.Format("fastboot oem {0} failed with {1}", prov_req_command_string, status), ref parametricdata);
                }
                string request = (oem.OemResponse ?? string.Empty).Replace("(bootloader)", string.Empty).Replace(" ", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
                if (request.Length < (ProgramDataBlock.DB_CARRIER_ID_OFFSET + 2) * 2 || !System.Text.RegularExpressions.Regex.IsMatch(request, "^([0-9A-Fa-f]{2})+$"))
                {
                    return Fail(CfcNexTestErrorCodes.DataBlockTestCommandReturnedInvalidResponse, string.Format("data block request {0} is invalid", request), ref parametricdata);
                }

                request = BuildRequest(request);
                Logger.LogMessage(LogGroup, methodName, string.Format("data block request {0}", request), TraceEventType.Information, AddTimeToLogMessage);
                bool readSubsidyLock;
                string subsidyLock, serverId, errorMessage;
                byte[] response;
                int responseSize, errorCode;
                if (!PkiServiceProxy.CreatePkiServiceProxy().RetrieveDbsResponseFor("LATAMBSMIA001", true, OldSerialNumber ?? NewSerialNumber, NewSerialNumber, WebServiceDataBlockRequestType,
                    "0x00", Conversion.HexStringToByteArray(request), string.Empty, out readSubsidyLock, out subsidyLock, out response, out responseSize, out serverId, out errorCode, out errorMessage)
                    || response == null)
                {
                    return Fail(CfcNexTestErrorCodes.DataBlockRequestToPkiServerFailed, string.Format("data block request to the pki server failed, {0} {1}", errorCode, errorMessage), ref parametricdata);
                }

                signedFile = Path.Combine(Path.GetTempPath(), string.Format("cid-{0}-{1}.bin", portNumber, Guid.NewGuid().ToString("N")));
                File.WriteAllBytes(signedFile, response);
                DummyWindow window = new DummyWindow();
                CreateParams windowParams = new CreateParams();
                windowParams.Caption = portNumber.ToString(CultureInfo.InvariantCulture);
                window.CreateHandle(windowParams);
                window.PnPPortNumber = portNumber;
                window.test = this;
                window.Logger = Logger;
                window.LogGroup = LogGroup;
                window.LogMethodName = methodName;
                IntPtr file = Marshal.StringToHGlobalAnsi(signedFile);
                IntPtr partition = Marshal.StringToHGlobalAnsi(CID_PARTITION);
                try
                {
                    status = FlashSingleFile(file, partition, IntPtr.Zero, SetProductAttributes.FastBootMultiFlashSize, SetProductAttributes.FastBootClass, window.Handle, _myDevice);
                }
                finally
                {
                    window.DestroyHandle();
                    Marshal.FreeHGlobal(file);
                    Marshal.FreeHGlobal(partition);
                }
                if (status != 0)
                {
                    return Fail(CfcNexTestErrorCodes.ProgramDataBlockTestCommandFailed, string.Format("flashing the signed data block failed with {0}", status), ref parametricdata);
                }
                parametricdata.TestTextValue = serverId;
                return (int)CfcNexTestErrorCodes.TestPassed;
            }
            catch (Exception ex)
            {
                return Fail(CfcNexTestErrorCodes.UnexpectedExceptionRaised, string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace), ref parametricdata);
            }
            finally
            {
                if (signedFile != null)
                {
                    File.Delete(signedFile);
                }
                Logger.LogMessage(LogGroup, methodName, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// The request (ProgramDataBlock layout without the function id) with the new serial number and channel id.
        /// </summary>
        protected virtual string BuildRequest(string request)
        {
            char[] block = request.ToCharArray();
            if (CurrentDataBlockType == DataBlockTypes.IMEI)
            {
                string serial = NewSerialNumber.PadRight(16, 'F');
                for (int i = 0; i < 16; i += 2)
                {
                    block[ProgramDataBlock.DB_IMEI_LOCATION_OFFSET * 2 + i] = serial[i + 1];
                    block[ProgramDataBlock.DB_IMEI_LOCATION_OFFSET * 2 + i + 1] = serial[i];
                }
            }
            if (!string.IsNullOrEmpty(Channel_ID))
            {
                Channel_ID.PadLeft(4, '0').Substring(0, 4).CopyTo(0, block, ProgramDataBlock.DB_CARRIER_ID_OFFSET * 2, 4);
            }
            request = new string(block);
            string serialArea = UpdatePSNInDataBlockRequest ? Conversion.AsciiStringToHexString(NewSerialNumber.ToUpperInvariant()) : request.Substring(ProgramDataBlock.DB_IMEI_OFFSET * 2, 128);
            ProgramDataBlock header = new ProgramDataBlock { WebServiceDataBlockRequestType = WebServiceDataBlockRequestType, SerialNumberType = SerialNumberType };
            return header.BuildHeader(int.Parse(request.Substring(0, 2), CultureInfo.InvariantCulture), request.Substring(ProgramDataBlock.DB_NONCE_OFFSET * 2, 32),
                NewSerialNumber.Length, serialArea) + request.Substring(ProgramDataBlock.DB_REQUEST_TYPE_HEADER_LEN * 2);
        }

        private int Fail(CfcNexTestErrorCodes code, string message, ref ParametricDataStruct parametricdata)
        {
            Logger.LogMessage(LogGroup, "Execute", message, TraceEventType.Error, AddTimeToLogMessage);
            parametricdata.ErrorMessage = message;
            return (int)code;
        }
    }

    /// <summary>
    /// The CID data block for the unit's IMEI, from fastboot.
    /// </summary>
    public class ProgramCIDViaFastbootIMEI : ProgramCIDViaFastboot
    {
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string imei;
            int status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "IMEI", CfcNexTestErrorCodes.UnitDataSetIMEIFieldMissing, ref parametricdata, out imei);
            if (status != 0)
            {
                return status;
            }
            CurrentDataBlockType = DataBlockTypes.IMEI;
            SerialNumberType = "00";
            NewSerialNumber = imei;
            OldSerialNumber = string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneImei) ? imei : CurrentPhoneIdentifiers.PhoneImei;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }

    /// <summary>
    /// The CID data block for the unit's MEID, from fastboot.
    /// </summary>
    public class ProgramCIDViaFastbootMEID : ProgramCIDViaFastboot
    {
        public override int Execute(string testname, int portNumber, testcommandclass testcommandsharp, ref ParametricDataStruct parametricdata)
        {
            string meid;
            int status = (int)CfcTestUtilities.GetUnitDataSetData(CurrentPhoneUnitData, "MEID", CfcNexTestErrorCodes.UnitDataSetMEIDFieldMissing, ref parametricdata, out meid);
            if (status != 0)
            {
                return status;
            }
            CurrentDataBlockType = DataBlockTypes.IMEI;
            SerialNumberType = "05";
            NewSerialNumber = meid;
            OldSerialNumber = string.IsNullOrEmpty(CurrentPhoneIdentifiers.PhoneMeid) ? meid : CurrentPhoneIdentifiers.PhoneMeid;
            return base.Execute(testname, portNumber, testcommandsharp, ref parametricdata);
        }
    }
}
