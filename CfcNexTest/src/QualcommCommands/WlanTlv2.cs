using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Base for WLAN TLV2 commands. A TLV2 command travels in the WLAN TLV frame of WlanTlv: its
    /// command code takes the op code field, the parameter count follows, then the command
    /// signature and the parameters (coded as TLV parameters). The reply carries the reply command
    /// code, a status parameter and the reply parameters.
    /// </summary>
    public class WlanTlv2 : WlanTlv
    {
        /// <summary>
        /// TLV2 command codes; they lie above the TLV1 op codes.
        /// </summary>
        public enum Tlv2CommandCode : uint
        {
            CMD_BASICRSP = 0x100,
            CMD_TX = 0x101,
            CMD_TXSTATUS = 0x102,
            CMD_TXSTATUSRSP = 0x103,
            CMD_RX = 0x104,
            CMD_RXRSP = 0x105,
            CMD_RXSTATUS = 0x106,
            CMD_RXSTATUSRSP = 0x107,
            CMD_GETRSSI = 0x108,
            CMD_GETRSSIRSP = 0x109,
            CMD_SETPHYRFMODE = 0x10A,
        }

        /// <summary>
        /// Physical WLAN interface (PHY).
        /// </summary>
        public enum PhysicalIdType : byte
        {
            PhyA = 0,
            PhyB,
        }

        /// <summary>
        /// Bandwidth
        /// </summary>
        public enum BandwidthType : uint
        {
            FullSpeedMode = 0x0,
            HalfSpeedMode = 0x32,
            QuarterSpeedMode = 0x33
        }

        /// <summary>
        /// Rates in the order of their bits in a rate mask.
        /// </summary>
        private static readonly WlanDataRateType[] RateMaskOrder =
        {
            WlanDataRateType._1Mbps, WlanDataRateType._2Mbps_L, WlanDataRateType._2Mbps_S, WlanDataRateType._5p5Mbps_L,
            WlanDataRateType._5p5Mbps_S, WlanDataRateType._11Mbps_L, WlanDataRateType._11Mbps_S, WlanDataRateType._6Mbps,
            WlanDataRateType._9Mbps, WlanDataRateType._12Mbps, WlanDataRateType._18Mbps, WlanDataRateType._24Mbps,
            WlanDataRateType._36Mbps, WlanDataRateType._48Mbps, WlanDataRateType._54Mbps, WlanDataRateType.RATE_MCS_0_20,
            WlanDataRateType.RATE_MCS_1_20, WlanDataRateType._140Mbps,
        };

        protected Tlv2CommandCode SendCommandCode { get; set; }
        protected uint SendCommandSignature { get; set; }
        protected Tlv2CommandCode ResponseCommandCode { get; set; }

        /// <summary>
        /// Parameters to send, in send order; Build writes them.
        /// </summary>
        protected List<Tlv2Parameter> SendParameters { get; private set; }

        /// <summary>
        /// Index of the parameter count in SendDataBytes, written once the parameters are known.
        /// </summary>
        private int ParameterCountByteIndex;

        public WlanTlv2()
        {
            SendParameters = new List<Tlv2Parameter>();
        }

        /// <summary>
        /// Adds a parameter to send. A null value (an input left unset) is not sent.
        /// </summary>
        protected void AddParameter(Tlv2Parameter.CodeType code, object value)
        {
            if (value != null)
            {
                SendParameters.Add(new Tlv2Parameter(code, value));
            }
        }

        protected override void AddHeader()
        {
            TlvOpCode = (WlanTlvOpCodeType)(uint)SendCommandCode;
            base.AddHeader();
            ParameterCountByteIndex = SendDataBytes.Count - 4;
        }

        /// <summary>
        /// Writes the signature and the parameters, and sets the parameter count.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add(SendCommandSignature);
            foreach (Tlv2Parameter parameter in SendParameters)
            {
                SendDataBytes.AddRange(ParameterToByteArray(parameter));
            }

            NumberOfParameters = (uint)SendParameters.Count;
            List<byte> count = new List<byte>();
            count.Add(NumberOfParameters);
            for (int i = 0; i < count.Count; i++)
            {
                SendDataBytes[ParameterCountByteIndex + i] = count[i];
            }
            return 0;
        }

        /// <summary>
        /// Codes a parameter by the type of its value (enums by their underlying type).
        /// </summary>
        private List<byte> ParameterToByteArray(Tlv2Parameter parameter)
        {
            object value = parameter.Value;
            if (value is Enum)
            {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            }

            uint code = (uint)parameter.Code;
            if (value is byte) return ParameterToByteArray(value, code, 1, 1);
            if (value is ushort) return ParameterToByteArray(value, code, 2, 2);
            if (value is uint) return ParameterToByteArray(value, code, 3, 4);
            if (value is sbyte) return ParameterToByteArray(value, code, 4, 1);
            if (value is short) return ParameterToByteArray(value, code, 5, 2);
            if (value is int) return ParameterToByteArray(value, code, 6, 4);

            List<byte> data = new List<byte>();
            if (value is byte[])
            {
                data.AddRange((byte[])value);
            }
            else if (value is uint[])
            {
                foreach (uint item in (uint[])value)
                {
                    data.Add(item);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandErrorCode.QualcommWlanTlvCommandUnsupportedParameterCode,
                    this,
                    string.Format("Parameter {0} has a value of type {1} that a WLAN TLV2 command cannot send.", parameter.Code, value.GetType().Name),
                    TraceEventType.Critical);
            }
            return ParameterToByteArray(data, code, 7, (uint)data.Count);
        }

        /// <summary>
        /// Checks that the reply is the expected reply command, not segmented.
        /// </summary>
        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            if (ReceivedDataBytes.ToUInt32(40) != 0)
            {
                throw new TestCommandException(TestCommandResponseCode.FtmTlv2CommandResponseHeaderExtendedIndicatesSegmentationIsActive, this, "WLAN TLV2 response is segmented.", TraceEventType.Error);
            }

            uint responseCommandCode = ReceivedDataBytes.ToUInt32(44);
            if (responseCommandCode != (uint)ResponseCommandCode)
            {
                throw new TestCommandException(TestCommandResponseCode.FtmTlv2CommandResponseCommandCodeMismatch, this,
                    string.Format("WLAN TLV2 response command code 0x{0:X} does not match expected response command code {1}.", responseCommandCode, ResponseCommandCode), TraceEventType.Error);
            }
        }

        /// <summary>
        /// Reads the reply parameters; the status parameter must be there and be 0.
        /// </summary>
        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            object status = GetResponseParameterValue(Tlv2Parameter.CodeType.PARM_STATUS);
            if (status == null)
            {
                throw new TestCommandException(TestCommandResponseCode.FtmTlv2CommandResponseStatusParameterIsMissing, this, "WLAN TLV2 response has no status parameter.", TraceEventType.Error);
            }
            if (Convert.ToUInt32(status) != 0)
            {
                throw new TestCommandException(TestCommandResponseCode.FtmTlv2CommandResponseStatusFailure, this, string.Format("WLAN TLV2 command failed with status {0}.", status), TraceEventType.Error);
            }
        }

        /// <summary>
        /// Returns the value of a reply parameter, or null when the reply does not have it.
        /// </summary>
        protected object GetResponseParameterValue(Tlv2Parameter.CodeType code)
        {
            object value;
            if (ResponseParameterValues != null && ResponseParameterValues.TryGetValue((uint)code, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Returns the bit of a rate in a rate mask.
        /// </summary>
        protected int GetDataRateBitIndex(WlanDataRateType dataRate)
        {
            int index = Array.IndexOf(RateMaskOrder, dataRate);
            if (index < 0)
            {
                throw new ArgumentException(string.Format("WLAN data rate '{0}' has no rate mask bit.", dataRate));
            }
            return index;
        }

        /// <summary>
        /// Returns the rate bit index to send for a rate (as a byte), or null when no rate is set.
        /// </summary>
        protected object ConvertDataRateToIndex(WlanDataRateType? dataRate)
        {
            if (!dataRate.HasValue)
            {
                return null;
            }
            return (byte)GetDataRateBitIndex(dataRate.Value);
        }
    }

    /// <summary>
    /// One parameter of a WLAN TLV2 command: its code and value.
    /// </summary>
    public class Tlv2Parameter
    {
        /// <summary>
        /// Parameter codes. PARM_STATUS (0) is the status of a reply, as in TLV1 generic replies.
        /// </summary>
        public enum CodeType : uint
        {
            PARM_STATUS = 0,
            PARM_ACK = 1,
            PARM_AGG = 2,
            PARM_AIFSN = 3,
            PARM_ANTENNA = 4,
            PARM_ANTSWITCH1 = 5,
            PARM_ANTSWITCH2 = 6,
            PARM_BANDWIDTH = 7,
            PARM_BROADCAST = 8,
            PARM_BSSID = 9,
            PARM_BTADDR = 10,
            PARM_CHAIN = 11,
            PARM_CHAINMASK = 12,
            PARM_CRCPACKETS = 13,
            PARM_DACGAIN = 14,
            PARM_DACGAINEND = 15,
            PARM_DACGAINSTEP = 16,
            PARM_DATAPATTERN = 17,
            PARM_DECRYPERRORS = 18,
            PARM_DUTYCYCLE = 19,
            PARM_ENANI = 20,
            PARM_EXPECTEDPKTS = 21,
            PARM_FLAGS = 22,
            PARM_FREQ = 23,
            PARM_FREQ2 = 24,
            PARM_GAINIDX = 25,
            PARM_GI = 26,
            PARM_GOODPACKETS = 27,
            PARM_IR = 28,
            PARM_LPL = 29,
            PARM_NEEDREPORT = 30,
            PARM_NOISEFLOOR = 31,
            PARM_NPATTERN = 32,
            PARM_NSS = 33,
            PARM_NUMOFREPORTS = 34,
            PARM_OTHERERROR = 35,
            PARM_OTPWRITEFLAG = 36,
            PARM_PACONFIG = 37,
            PARM_PACONFIGEND = 38,
            PARM_PACONFIGSTEP = 39,
            PARM_PHYID = 40,
            PARM_PHYRFMODE = 41,
            PARM_PKTSZ = 42,
            PARM_RATE = 43,
            PARM_RATEBITINDEX = 44,
            PARM_RATEMASK = 45,
            PARM_RATEMASK11AC = 46,
            PARM_RATEMASKAC160 = 47,
            PARM_REGDMN = 48,
            PARM_RSSI = 49,
            PARM_RSSIINDBM = 50,
            PARM_RXMODE = 51,
            PARM_RXSTATION = 52,
            PARM_SCRAMBLEROFF = 53,
            PARM_SECERRPKT = 54,
            PARM_SHORTGUARD = 55,
            PARM_SPECTRALSCAN = 56,
            PARM_STAADDR = 57,
            PARM_STOPRX = 58,
            PARM_STOPTX = 59,
            PARM_SYNTH = 60,
            PARM_TOTALPACKETS = 61,
            PARM_TPCM = 62,
            PARM_TXMODE = 63,
            PARM_TXNUMPACKETS = 64,
            PARM_TXPATTERN = 65,
            PARM_TXPOWER = 66,
            PARM_TXSTATION = 67,
            PARM_WIFISTANDARD = 68,
            PARM_WLANMODE = 69,
        }

        public CodeType Code { get; private set; }
        public object Value { get; private set; }

        public Tlv2Parameter(CodeType code, object value)
        {
            Code = code;
            Value = value;
        }
    }
}
