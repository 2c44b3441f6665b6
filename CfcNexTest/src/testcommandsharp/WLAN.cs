/*
 * Builds and decodes one WLAN test command (opcode 0C1F, P2K group) whose first field is a
 * four-hex-digit action code selecting the subcommand. Build assembles the hex payload from the
 * inputs that action uses and passes it to the base Build(string). ParseResponseData later
 * switches on the same WlanAction, so that property must not change between the two calls. Only
 * RawDataMode, ReadMACAddress and Scan decode anything. The first two copy hex text, while Scan
 * walks a count followed by variable-length per-access-point records, filling parallel lists
 * indexed by access point.
 */
namespace testcommandsharp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class WLAN : testcommandclass
    {
        /// <summary>
        /// Sent as four hex digits after the ResetIC action code; for example, SoftReset gives
        /// "00020001".
        /// </summary>
        public enum ResetType
        {
            HardReset = 0,
            SoftReset = 1
        }

        /// <summary>
        /// Sent as four hex digits after the DownloadFirmware action code; for example,
        /// NormalFirmware gives "00010001".
        /// </summary>
        public enum FirmwaareType
        {
            TestFirmware = 0,
            NormalFirmware = 1,
        }

        /// <summary>
        /// Each value is sent as the first request field in four hex digits, so Scan (12) becomes
        /// "000C". Codes 6–10 have no member, so members keep explicit values.
        /// </summary>
        public enum Action
        {
            RawDataMode = 0,                         // WLAN: RAW Data Mode
            DownloadFirmware = 1,                    // WLAN: Download Firmware
            ResetIC = 2,                             // WLAN: Reset IC
            ReadMACAddress = 3,                      // WLAN: Read MAC Address
            WriteMACAddress = 4,                     // WLAN: Write MAC Address to SDB
            WlanSetTxPktStartStop = 5,               // WLAN: Set Tx Pkt Start/STOP
            PowerDown = 11,                          // Power Down WLAN
            Scan = 12                                // WLAN Scan
        }

        /// <summary>
        /// BSS type a scan looks for (the BSSType input).
        /// </summary>
        public enum BSS_TYPE : uint
        {
            WLAN_INFRASTRUCTURE = 1
        }

        [TestCommandInput]
        public Action WlanAction { get; set; }

        [TestCommandInput]
        public FirmwaareType WlanFirmwareType { get; set; }

        [TestCommandInput]
        public ResetType WlanResetType { get; set; }

        /// <summary>
        /// Sent verbatim after the RawDataMode action code, so it must already be hex text. The
        /// constructor sets it to empty, which gives a request of just "0000".
        /// </summary>
        [TestCommandInput]
        public string WlanRequestData { get; set; }

        /// <summary>
        /// Used in both directions. WriteMACAddress sends it left-padded with '0' to 12 characters,
        /// and ReadMACAddress overwrites it with the first 12 hex characters of the reply.
        /// </summary>
        [TestCommandInput]
        public string WlanMacAddress { get; set; }

        /// <summary>
        /// The six BSSID bytes, the four uint fields and the fourteen ChannelScanned values below
        /// form the Scan request. Each int goes out as two hex digits and must be 0–255; each uint
        /// goes out as eight digits.
        /// </summary>
        [TestCommandInput]
        public int BSSIDMacAddress1 { get; set; }
        public int BSSIDMacAddress2 { get; set; }
        public int BSSIDMacAddress3 { get; set; }
        public int BSSIDMacAddress4 { get; set; }
        public int BSSIDMacAddress5 { get; set; }
        public int BSSIDMacAddress6 { get; set; }
        public uint BSSType { get; set; }
        public uint ProbeDelay { get; set; }
        public uint MinimumChannelTime { get; set; }
        public uint MaximumChannelTime { get; set; }
        public int ChannelScanned1 { get; set; }  
        public int ChannelScanned2 { get; set; }  
        public int ChannelScanned3 { get; set; }  
        public int ChannelScanned4 { get; set; }  
        public int ChannelScanned5 { get; set; }  
        public int ChannelScanned6 { get; set; }  
        public int ChannelScanned7 { get; set; }  
        public int ChannelScanned8 { get; set; }  
        public int ChannelScanned9 { get; set; }  
        public int ChannelScanned10 { get; set; }

        public int ChannelScanned11 { get; set; }
        public int ChannelScanned12 { get; set; }
        public int ChannelScanned13 { get; set; }
        public int ChannelScanned14 { get; set; }

        /// <summary>
        /// StartStopTxWaveForm and the fields below feed WlanSetTxPktStartStop. OutputPower is
        /// signed and prints as two's complement; for example, -1 becomes FFFFFFFF.
        /// </summary>
        [TestCommandInput]
        public UInt32 StartStopTxWaveForm { get; set; }

        public UInt32 Channel { get; set; }
        public Int32 OutputPower { get; set; }
        public UInt16 DutyCycle { get; set; }
        public UInt16 DataRate { get; set; }
        public UInt32 FramePattern { get; set; }
        public byte Preamble { get; set; }
        public byte Band { get; set; }
        public byte TxPath { get; set; }
        /// <summary>
        /// Selects between the two WlanSetTxPktStartStop layouts. True widens FramePattern to ten
        /// hex digits and appends Band and TxPath as one byte each. False sends FramePattern in
        /// eight digits and omits Band and TxPath.
        /// </summary>
        public Boolean isBandAndPathInTxOnOffCommand { get; set; }

        // To be fetched from totalnumberAP block of BCM  
        [TestCommandOutput]
        public int TotalNumberOfAccessPoint { get; private set; }

        /// <summary>
        /// Holds the whole reply as hex text after a RawDataMode command; it starts empty.
        /// </summary>
        [TestCommandOutput]
        public string WlanResponseData { get; private set;}

        public List<ushort> AudioToneData { get; set; }

        // Block Size command from Response Data
        public List<int> Blocksize { get; private set; }        // at 0, 16

        // BSS Id, part 1
        public List<int> BSSIDRespMacAddr1 { get; private set; }                    // at 16, 08

        // BSS Id, part 2
        public List<int> BSSIDRespMacAddr2 { get; private set; }                    // at 24, 08

        // BSS Id, part 3
        public List<int> BSSIDRespMacAddr3 { get; private set; }                    // at 32, 08

        // BSS Id, part 4
        public List<int> BSSIDRespMacAddr4 { get; private set; }                    // at 40, 08

        // BSS Id, part 5
        public List<int> BSSIDRespMacAddr5 { get; private set; }                    // at 48, 08

        // BSS Id, part 6
        public List<int> BSSIDRespMacAddr6 { get; private set; }                    // at 56, 08

        // ESS type
        public List<int> BSSTypeResp { get; private set; }

        // WLAN Channel
        public List<int> ChannelReturned { get; private set; }                                 // at 72, 08

        // Received Signal Strength of WLAN
        public List<int> WlanRssi { get; private set; }                                        // at 80, 08
        /// <summary>
        /// Unlike the list outputs, this is a single value overwritten for each record, so after a
        /// scan it holds the spare byte of the last access point.
        /// </summary>
        public int spare { get; private set; } 

        // SSID : Service Set Identifier
        public List<string> SSIDReturned { get; private set; }                                 // at 96, N*08

        public WLAN()
            : base()
        {
            OpCodeGroup = OpCodeGroupType.P2K;
            OpCode = "0C1F";
            WlanRequestData = string.Empty;
            WlanResponseData = string.Empty;
            WlanMacAddress = string.Empty;
            // int.MinValue marks that no Scan reply has been decoded yet; a decoded scan replaces
            // it with the count read from the reply.
            TotalNumberOfAccessPoint = int.MinValue;
            isBandAndPathInTxOnOffCommand = false;

            // Creating the lists here lets callers read empty results before any scan; each Scan
            // decode replaces them again.
            Blocksize = new List<int>();
            BSSIDRespMacAddr1 = new List<int>();
            BSSIDRespMacAddr2 = new List<int>();
            BSSIDRespMacAddr3 = new List<int>();
            BSSIDRespMacAddr4 = new List<int>();
            BSSIDRespMacAddr5 = new List<int>();
            BSSIDRespMacAddr6 = new List<int>();
            BSSTypeResp = new List<int>();
            ChannelReturned = new List<int>();
            WlanRssi = new List<int>();
            SSIDReturned = new List<string>();
        }

        /// <summary>
        /// Returns the base Build(string) result for the assembled payload, or 0 without building
        /// when the action matches no case.
        /// </summary>
        public override int Build()
        {
            switch (WlanAction)
            {
                case Action.RawDataMode:
                    return Build(
                        ((int)WlanAction).ToString("X4") +
                        this.WlanRequestData);

                case Action.DownloadFirmware:
                    return Build(
                        ((int)WlanAction).ToString("X4") +
                        ((int)WlanFirmwareType).ToString("X4"));

                case Action.ResetIC:
                    return Build(
                        ((int)WlanAction).ToString("X4") +
                        ((int)WlanResetType).ToString("X4"));

                case Action.ReadMACAddress:
                    return Build(
                        ((int)WlanAction).ToString("X4"));

                // PadLeft only lengthens: "1A2B" becomes "000000001A2B", while text already 12
                // characters or longer is sent unchanged.
                case Action.WriteMACAddress:
                    return Build(
                        ((int)WlanAction).ToString("X4") +
                        this.WlanMacAddress.PadLeft(12, '0'));

                case Action.PowerDown:
                    return Build(
                        ((int)WlanAction).ToString("X4"));

                // The payload is 76 hex characters, in this order: 4 for the action, 12 for the
                // BSSID, 32 for the four uint fields and 28 for the fourteen channels.
                case Action.Scan:
                return Build(
                        ((int)WlanAction).ToString("X4") +
                        BSSIDMacAddress1.ToString("X2") +
                        BSSIDMacAddress2.ToString("X2") +
                        BSSIDMacAddress3.ToString("X2") +
                        BSSIDMacAddress4.ToString("X2") +
                        BSSIDMacAddress5.ToString("X2") +
                        BSSIDMacAddress6.ToString("X2") +
                        BSSType.ToString("X8") +
                        ProbeDelay.ToString("X8") +
                        MinimumChannelTime.ToString("X8") +
                        MaximumChannelTime.ToString("X8") +
                        ChannelScanned1.ToString("X2") +
                        ChannelScanned2.ToString("X2")+
                        ChannelScanned3.ToString("X2") +
                        ChannelScanned4.ToString("X2") +
                        ChannelScanned5.ToString("X2") +
                        ChannelScanned6.ToString("X2") +
                        ChannelScanned7.ToString("X2") +
                        ChannelScanned8.ToString("X2") +
                        ChannelScanned9.ToString("X2") +
                        ChannelScanned10.ToString("X2") +
                        ChannelScanned11.ToString("X2") +
                        ChannelScanned12.ToString("X2")+
                        ChannelScanned13.ToString("X2") +
                        ChannelScanned14.ToString("X2")
                        );

                // Both layouts share the action (four digits), StartStopTxWaveForm, Channel and
                // OutputPower (eight digits each), and DutyCycle and DataRate (four digits each).
                case Action.WlanSetTxPktStartStop:
                    if (isBandAndPathInTxOnOffCommand)
                    {
                        return Build(
                            ((int)WlanAction).ToString("X4") +
                            StartStopTxWaveForm.ToString("X8") +
                            Channel.ToString("X8") +
                            OutputPower.ToString("X8") +
                            DutyCycle.ToString("X4") +
                            DataRate.ToString("X4") +
                            FramePattern.ToString("X10") +
                            Band.ToString("X2") +
                            TxPath.ToString("X2"));
                    }
                    else
                    {
                        return Build(
                       ((int)WlanAction).ToString("X4") +
                       StartStopTxWaveForm.ToString("X8") +
                       Channel.ToString("X8") +
                       OutputPower.ToString("X8") +
                       DutyCycle.ToString("X4") +
                       DataRate.ToString("X4") +
                       FramePattern.ToString("X8"));
                    }
                // Reached only for a WlanAction value outside the named members, since every
                // member has a case; nothing is built.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Decodes through the base helpers, whose offsets and lengths here are in hex characters.
        /// DownloadFirmware, ResetIC, WriteMACAddress, WlanSetTxPktStartStop and PowerDown decode
        /// nothing and change no output.
        /// </summary>
        protected override void ParseResponseData(string responseData)
        {
            switch (WlanAction)
            {
                case Action.RawDataMode:
                    {
                         // Stores what the parameterless GetTestCommandDataStringHex returns,
                         // without slicing.
                         WlanResponseData = GetTestCommandDataStringHex();
                    }
                    break;

                case Action.ReadMACAddress:
                    {
                        // Twelve hex characters are the six bytes of the address.
                        WlanMacAddress = GetTestCommandDataStringHex(0, 12);
                    }
                    break;

                case Action.Scan:
                    

                    // Reset all the Vectors
                    this.Blocksize = new List<int>();

                    // Fresh lists on each decode keep one scan's records from mixing with the
                    // previous scan's. Every list is filled in step, so index i refers to the same
                    // access point in each.
                    this.BSSIDRespMacAddr1 = new List<int>();
                    this.BSSIDRespMacAddr2 = new List<int>();
                    this.BSSIDRespMacAddr3 = new List<int>();
                    this.BSSIDRespMacAddr4 = new List<int>();
                    this.BSSIDRespMacAddr5 = new List<int>();
                    this.BSSIDRespMacAddr6 = new List<int>();

                    this.BSSTypeResp = new List<int>();
                    this.ChannelReturned = new List<int>();
                    this.WlanRssi = new List<int>();

                    this.SSIDReturned = new List<string>();

                    // The first four characters hold a 16-bit access-point count; "0000" sets the
                    // count to zero and leaves every list empty.
                    if (GetTestCommandDataStringHex(0, 4).Equals("0000"))
                    {
                        this.TotalNumberOfAccessPoint = 0;
                    }
                    else
                    {
                        int Length;
                        // Convert.ToInt16 in base 16 reads the count, so "0003" gives three
                        // records. The records start right after the count, at character 4.
                        this.TotalNumberOfAccessPoint = Convert.ToInt16(GetTestCommandDataStringHex(0, 4), 16);
                        int start = 4;
                        for (int i = 0; i < this.TotalNumberOfAccessPoint; i++)
                        {
                            // Each record opens with a two-byte size that counts the whole record
                            // in bytes, including those two bytes. So Length = size * 2 - 4 is the
                            // rest of the record in hex characters.
                            this.Blocksize.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 4), 16));
                            start = start + 4;
                            Length = (Blocksize[i] * 2) - 4;
                            Log("WlanScanCommand", string.Format("Block Size = {0}", this.Blocksize[i].ToString("X2")));

                            // The next ten one-byte fields (six BSSID bytes, BSS type, channel,
                            // RSSI, spare) each advance start by 2 and take 2 from Length. That
                            // leaves 20 fewer characters for the SSID.
                            this.BSSIDRespMacAddr1.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;                        
                            Log("WlanScanCommand", string.Format("MAC_ADDRESS_1 = {0}", this.BSSIDRespMacAddr1[i].ToString("X2")));

                            this.BSSIDRespMacAddr2.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("MAC_ADDRESS_2 = {0}", this.BSSIDRespMacAddr2[i].ToString("X2")));

                            this.BSSIDRespMacAddr3.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Log("WlanScanCommand", string.Format("MAC_ADDRESS_3 = {0}", this.BSSIDRespMacAddr3[i].ToString("X2")));
                            Length = Length - 2;
                            this.BSSIDRespMacAddr4.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("MAC_ADDRESS_4 = {0}", this.BSSIDRespMacAddr4[i].ToString("X2")));

                            this.BSSIDRespMacAddr5.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("MAC_ADDRESS_5 = {0}", this.BSSIDRespMacAddr5[i].ToString("X2")));

                            this.BSSIDRespMacAddr6.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("MAC_ADDRESS_6 = {0}", this.BSSIDRespMacAddr6[i].ToString("X2")));

                            this.BSSTypeResp.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("BSS_TYPE = {0}", this.BSSTypeResp[i].ToString("X2")));

                            this.ChannelReturned.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("WLAN_CHANNEL = {0}", this.ChannelReturned[i].ToString("X2")));

                            // RSSI is stored as the raw byte value 0–255, with no sign conversion.
                            this.WlanRssi.Add((int)Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16));
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("WLAN_RSSI = {0}", this.WlanRssi[i].ToString("X2")));

                            spare = Convert.ToInt16(GetTestCommandDataStringHex(start, 2), 16);
                            start = start + 2;
                            Length = Length - 2;
                            Log("WlanScanCommand", string.Format("Not Used Byte = {0}", this.spare.ToString("X2")));

                            // The SSID is whatever remains of the record, kept as hex text. For
                            // example, size 0x14 (20) gives Length 40 - 4 = 36, minus 20 for the
                            // fixed fields, so 16 characters (8 bytes) of SSID. After it, start
                            // has moved 40 characters, to the next record.
                            this.SSIDReturned.Add(GetTestCommandDataStringHex(start, Length));
                            start = start + Length;
                            Log("WlanScanCommand", string.Format("SSID = {0}", this.SSIDReturned[i]));
                        }
                    }
                    break;
            }
        }
    }
}
