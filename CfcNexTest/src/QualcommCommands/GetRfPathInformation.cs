namespace QualcommCommands
{
    using System;
    using System.Collections.Generic;
    using Pritatro.DraleBex.Conversions;

    /// <summary>
    /// Attempted implementation of Qualcomm GetRfPathInformation Command.
    /// </summary>
    public class GetRfPathInformation : RfCommand
    {
        private ushort reqLen;
        private ushort rspLen;
        private byte tech;
        private ushort band;
        private byte version;
        private ushort packetVersion;
        private ushort numOfRfmPaths;
        private List<RFPathInformation> rfmPaths;
        private bool isLastPacket;
        private bool compressionStatus;
        private ErrorStatusEnum errStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetRfPathInformation"/> class.
        /// </summary>
        public GetRfPathInformation()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_GET_RF_PATH_INFORMATION;
            this.ReqLen = 0;
            this.RspLen = 0;
            this.Version = 0;
        }

        /// <summary>
        /// Gets or sets the first member of FTM_GET_RF_PATH_INFORMATION_REQ Packet. This represents the Length of the packet.
        /// </summary>
        public ushort ReqLen
        {
            get { return this.reqLen; }
            set { this.reqLen = value; }
        }

        /// <summary>
        /// Gets or sets the Response Length of packet FTM_GET_RF_PATH_INFORMATION_REQ.
        /// </summary>
        public ushort RspLen
        {
            get { return this.rspLen; }
            set { this.rspLen = value; }
        }

        /// <summary>
        /// Gets or sets the tech value to get RF Path Information.
        /// </summary>
        public byte Tech
        {
            get { return this.tech; }
            set { this.tech = value; }
        }

        /// <summary>
        /// Gets or sets the Signal Type
        /// </summary>
        public Pritatro.NexTestEquipment.TestSet.SignalType Signal
        {
            get
            {
                switch (this.Tech)
                {
                    case 0:
                        return Pritatro.NexTestEquipment.TestSet.SignalType.CDMA;
                    case 1:
                        return Pritatro.NexTestEquipment.TestSet.SignalType.WCDMA;
                    case 2:
                        return Pritatro.NexTestEquipment.TestSet.SignalType.GSM;
                    case 10:
                        return Pritatro.NexTestEquipment.TestSet.SignalType.LTE_FDD;
                    case 11:
                        return Pritatro.NexTestEquipment.TestSet.SignalType.TD_SCDMA;
                    default:
                        return Pritatro.NexTestEquipment.TestSet.SignalType.DO_NOT_CARE;
                }
            }

            set
            {
                if (Pritatro.DraleBex.Conversions.Conversion.DoesSignalTypeHaveCdma(value))
                {
                    this.Tech = 0;
                }
                else if (Pritatro.DraleBex.Conversions.Conversion.DoesSignalTypeHaveWcdma(value))
                {
                    this.Tech = 1;
                }
                else if (Pritatro.DraleBex.Conversions.Conversion.DoesSignalTypeHaveGsm(value))
                {
                    this.Tech = 2;
                }
                else if (Pritatro.DraleBex.Conversions.Conversion.DoesSignalTypeHaveLte(value))
                {
                    this.Tech = 10;
                }
                else if (Pritatro.DraleBex.Conversions.Conversion.DoesSignalTypeHaveTdScdma(value))
                {
                    this.Tech = 11;
                }
                else
                {
                    this.Tech = 255;
                }
            }
        }

        /// <summary>
        /// Gets or sets the band value to get RF Path Information.
        /// </summary>
        public ushort Band
        {
            get { return this.band; }
            set { this.band = value; }
        }

        /// <summary>
        /// Gets or sets the sub-band value to get RF Path Information.
        /// </summary>
        public byte subBand { get; set; }

        /// <summary>
        /// Gets or sets the version value to get RF Path Information.
        /// </summary>
        public byte Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is last packet received or not.
        /// </summary>
        public bool IsLastPacket
        {
            get { return this.isLastPacket; }
            set { this.isLastPacket = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether Compression status set or reset
        /// </summary>
        public bool CompressionStatus
        {
            get { return this.compressionStatus; }
            set { this.compressionStatus = value; }
        }

        /// <summary>
        /// Gets or sets the Error Status which indicates any error
        /// </summary>
        public ErrorStatusEnum errorStatus
        {
            get { return this.errStatus; }
            set { this.errStatus = value; }
        }

        /// <summary>
        /// Gets or sets the version of the RF Path Information response packet.
        /// </summary>
        public ushort PacketVersion
        {
            get { return this.packetVersion; }
            set { this.packetVersion = value; }
        }

        /// <summary>
        /// Gets or sets the Number Of RFM Paths returned in response packet.
        /// </summary>
        public ushort NumOfRfmPaths
        {
            get { return this.numOfRfmPaths; }
            set { this.numOfRfmPaths = value; }
        }

        /// <summary>
        /// Gets or sets the list of RFM Paths returned in response packet.
        /// </summary>
        public List<RFPathInformation> RFMPaths
        {
            get { return this.rfmPaths; }
            set { this.rfmPaths = value; }
        }

        /// <summary>
        /// Overriding the Mode ID
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get { return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON; }
        }

        /// <summary>
        /// Create the binary packet to send.
        /// </summary>
        /// <returns>0 on success.</returns>
        public override int Build()
        {
            this.SendDataBytes.Add(this.ReqLen);

            this.SendDataBytes.Add(this.RspLen);

            this.SendDataBytes.Add(this.Tech);                  // tech

            this.SendDataBytes.Add(this.Band);   // band

            this.SendDataBytes.Add(this.subBand);           // sub band

            this.SendDataBytes.Add(this.Version);           // version

            return 0;
        }

        /// <summary>
        /// Method to parse the response packet into class attributes
        /// </summary>
        protected override void ParseResponseData()
        {
            // Parsing starts at byte 6 because the header fields before it belong to the base
            // class; ReqLen and RspLen are read back from the response into the same properties
            // used for the request.
            int offset = 6;

            this.ReqLen = this.ReceivedDataBytes.ToUInt16(offset);
            offset += 2;

            this.RspLen = this.ReceivedDataBytes.ToUInt16(offset);
            offset += 2;

            // Only the exact byte 0x01 counts as true; any other value, including 2 or 0xFF, reads
            // as false.
            if (this.ReceivedDataBytes[offset++] == 0x01)
            {
                this.IsLastPacket = true;
            }
            else
            {
                this.IsLastPacket = false;
            }

            if (this.ReceivedDataBytes[offset++] == 0x01)
            {
                this.CompressionStatus = true;
            }
            else
            {
                this.CompressionStatus = false;
            }

            // The byte is cast without checking, so a value outside the listed ErrorStatusEnum
            // members is kept as an unnamed enum value.
            this.errorStatus = (ErrorStatusEnum)this.ReceivedDataBytes[offset++];

            // Everything after the error status byte is the payload; when the compression flag is
            // set it is inflated with ZLib before the path records are read.
            List<byte> data = new List<byte>();
            if (this.CompressionStatus)
            {
                data = Pritatro.DraleBex.Conversions.Compression.decompressString(this.ReceivedDataBytes.GetRange(offset, this.ReceivedDataBytes.Count - offset), Pritatro.DraleBex.Conversions.Compression.compressionType.ZLib);
            }
            else
            {
                data = this.ReceivedDataBytes.GetRange(offset, this.ReceivedDataBytes.Count - offset);
            }

            // The offset restarts at zero because the remaining fields are read from the extracted
            // payload, not from the received packet.
            offset = 0;
            this.PacketVersion = data.ToUInt16(offset);
            offset += 2;

            this.NumOfRfmPaths = data.ToUInt16(offset);
            offset += 2;

            // The list is replaced on every parse, so paths from an earlier response are never
            // carried over.
            this.RFMPaths = new List<RFPathInformation>();
            for (int i = 0; i < this.NumOfRfmPaths; i++)
            {
                // Each record is built with the packet version so that setData knows whether to
                // read the version 1 trailing fields.
                RFPathInformation tempRfmPath = new RFPathInformation(this.PacketVersion);

                // setData returns the number of bytes it consumed, which moves the offset to the
                // next record. With version 0 each record takes 29 bytes; with version 1 it takes
                // 50.
                offset += tempRfmPath.setData(data.GetRange(offset, data.Count - offset));
                this.RFMPaths.Add(tempRfmPath);
            }
        }

        /// <summary>
        /// Enumeration for Error Status field of Response Packet
        /// </summary>
        public enum ErrorStatusEnum : byte
        {
            /// <summary>
            /// No Error
            /// </summary>
            NoError = 0x00,

            /// <summary>
            /// Invalid/Unsupported technology selection or RF Information not available
            /// </summary>
            InvalidTechnology = 0x01,

            /// <summary>
            /// Invalid/Unsupported Band/SubBand Selection
            /// </summary>
            InvalidBand = 0x02,

            /// <summary>
            /// Invalid/Unsupported Path Type
            /// </summary>
            InvalidPathType = 0x03,

            /// <summary>
            /// RF path info unavailable (AMSS)
            /// </summary>
            NoRfPathInformationAvailable = 0x04,

            /// <summary>
            /// MODEM_MEM_ALLOC failure (AMSS, ME)
            /// </summary>
            ModmeMemoryAllocationFailed = 0x05,

            /// <summary>
            /// RF config item not present (AMSS)
            /// </summary>
            NullPointerReceived = 0x06,

            /// <summary>
            /// Max Packet Size Exceeded
            /// </summary>
            MaxPacketSizeExceeded = 0x07,
        }
    }

    /// <summary>
    /// The Class Contains the RF path information of one RFM device capability and Calibration Metadata.
    /// </summary>
    public class RFPathInformation
    {
        /// <summary>
        /// This selects the record layout used by setData, getData and ToString; version 1 and
        /// above adds 21 bytes of transmit self-cal fields.
        /// </summary>
        public ushort Version { get; private set; }

        /// <summary>
        /// Gets or sets the value of the selected band
        /// </summary>
        public ushort Band { get; set; }

        /// <summary>
        /// Gets or sets the value of the selected sub-band.
        /// </summary>
        public byte SubBand { get; set; }

        /// <summary>
        /// Gets or sets the value of the signal path.
        /// </summary>
        public uint SignalPath { get; set; }

        /// <summary>
        /// Gets or sets the value of the RFM device to which the current signal path is mapped.
        /// </summary>
        public ushort RfmDevice { get; set; }

        /// <summary>
        /// Gets or sets the value of the Antenna path to which the current signal path is mapped.
        /// </summary>
        public ushort AntennaPath { get; set; }

        /// <summary>
        /// Gets or sets the value of the feature information for the current signal path.
        /// </summary>
        public ushort Ip2cal_cfg_bitmask { get; set; }

        /// <summary>
        /// Gets or sets the value of the associated RF signal path.
        /// </summary>
        public uint AssociatedSignalPath { get; set; }

        /// <summary>
        /// Gets or sets the value of the RFM device to which the associated signal path is mapped.
        /// </summary>
        public ushort AssociatedRfmDev { get; set; }

        /// <summary>
        /// Gets or sets the value of the Antenna path to which the associated signal path is mapped.
        /// </summary>
        public ushort AssociatedAntennaPath { get; set; }

        /// <summary>
        /// Gets or sets the value of the signal path capability (e.g DLNA/DRX/DIV/TX).
        /// </summary>
        public ushort SignalPathCapability { get; set; }

        /// <summary>
        /// Gets or sets the value of NV container corresponding to the Rx path.
        /// </summary>
        public byte NvContainer { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates the type of RF path being defined (Used by subsequent RF Control Commands)
        /// </summary>
        public RfmPathTypes RfmTypePath { get; set; }

        /// <summary>
        /// Gets or sets the value to indicate whether a calibrations (e.g. RX, Quiet Mode, TX) specific to the current path definition is required or not.
        /// </summary>
        public ActionTypes ActionType { get; set; }

        /// <summary>
        /// Gets or sets the RF path to which the transmit LO leakage self-calibration data is to be used for derotating the transmit IQ samples
        /// </summary>
        public uint CalibrationReferenceSignalPath { get; set; }

        /// <summary>
        /// Gets or sets the RF path to which the transmit LO and gNB spur self-calibration is associated
        /// </summary>
        public uint AssociatedTxSignalPath { get; set; }

        /// <summary>
        /// Gets or sets the RFM device associated with the transmit LO leakage and gNB spur self-cal path.
        /// </summary>
        public ushort AssociatedTxRfmDev { get; set; }

        /// <summary>
        /// Gets or sets the Antenna path associated with the transmit LO leakage and gNB spur self-cal path.
        /// </summary>
        public ushort AssociatedTxAntennaPath { get; set; }

        /// <summary>
        /// Gets or sets a value for Future use
        /// </summary>
        public ushort AssociatedTxReserved { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether one combined self-cal is enough for all the AMPR regions (Single) or each AMPR region needs its own self-cal (Multiple)
        /// </summary>
        public byte AntennaConfigState { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates whether calibration is required or not, if yes then indicating what type the calibration is.
        /// </summary>
        public byte RxRsbCalAction { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates the antenna number associated with this path - to be used in case multiple paths use the same Tx device, basically Antenna specific config.
        /// </summary>
        public byte AntennaNumber { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RFPathInformation"/> class.
        /// </summary>
        /// <param name="version">the version of the class</param>
        public RFPathInformation(ushort version)
        {
            this.Version = version;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RFPathInformation"/> class.
        /// </summary>
        /// <param name="copy">RFPathInformation.</param>
        public RFPathInformation(RFPathInformation copy)
        {
            this.ActionType = copy.ActionType;
            this.AntennaConfigState = copy.AntennaConfigState;
            this.AntennaNumber = copy.AntennaNumber;
            this.AntennaPath = copy.AntennaPath;
            this.AssociatedAntennaPath = copy.AssociatedAntennaPath;
            this.AssociatedRfmDev = copy.AssociatedRfmDev;
            this.AssociatedSignalPath = copy.AssociatedSignalPath;
            this.AssociatedTxAntennaPath = copy.AssociatedTxAntennaPath;
            this.AssociatedTxRfmDev = copy.AssociatedTxRfmDev;
            this.AssociatedTxSignalPath = copy.AssociatedTxSignalPath;
            this.Band = copy.Band;
            this.CalibrationReferenceSignalPath = copy.CalibrationReferenceSignalPath;
            this.NvContainer = copy.NvContainer;
            this.Ip2cal_cfg_bitmask = copy.Ip2cal_cfg_bitmask;
            this.SignalPathCapability = copy.SignalPathCapability;
            this.AssociatedTxReserved = copy.AssociatedTxReserved;
            this.RfmDevice = copy.RfmDevice;
            this.RfmTypePath = copy.RfmTypePath;
            this.RxRsbCalAction = copy.RxRsbCalAction;
            this.SignalPath = copy.SignalPath;
            this.SubBand = copy.SubBand;
            this.Version = copy.Version;
        }

        /// <summary>
        /// Get data into byte list
        /// </summary>
        /// <returns>the data as byte list</returns>
        public List<byte> getData()
        {
            List<byte> dataList = new List<byte>();

            dataList.Add(this.Band);
            dataList.Add(this.SubBand);
            dataList.Add(this.SignalPath);
            dataList.Add(this.RfmDevice);
            dataList.Add(this.AntennaPath);
            dataList.Add(this.Ip2cal_cfg_bitmask);
            dataList.Add(this.AssociatedSignalPath);
            dataList.Add(this.AssociatedRfmDev);
            dataList.Add(this.AssociatedAntennaPath);
            dataList.Add(this.SignalPathCapability);
            dataList.Add(this.NvContainer);
            dataList.Add((byte)this.RfmTypePath);
            dataList.Add((byte)this.ActionType);

            // These fields are present only from version 1 on; leaving them out of a version 0
            // record keeps it at 29 bytes.
            if (this.Version >= 1)
            {
                dataList.Add(this.CalibrationReferenceSignalPath);
                dataList.Add(this.AssociatedTxSignalPath);
                dataList.Add(this.AssociatedTxRfmDev);
                dataList.Add(this.AssociatedTxAntennaPath);
                dataList.Add(this.AssociatedTxReserved);
                dataList.Add(this.AntennaConfigState);
                dataList.Add(this.RxRsbCalAction);
                dataList.Add(this.AntennaNumber);
            }

            return dataList;
        }

        /// <summary>
        /// Set data of byte list into the object
        /// </summary>
        /// <param name="dataList">the byte list to de-serialized</param>
        /// <returns>the parsed count</returns>
        public int setData(List<byte> dataList)
        {
            int offset = 0;

            this.Band = dataList.ToUInt16(offset);
            offset += 2;

            this.SubBand = dataList[offset++];

            this.SignalPath = dataList.ToUInt32(offset);
            offset += 4;

            this.RfmDevice = dataList.ToUInt16(offset);
            offset += 2;

            this.AntennaPath = dataList.ToUInt16(offset);
            offset += 2;

            this.Ip2cal_cfg_bitmask = dataList.ToUInt16(offset);
            offset += 2;

            this.AssociatedSignalPath = dataList.ToUInt32(offset);
            offset += 4;

            this.AssociatedRfmDev = dataList.ToUInt16(offset);
            offset += 2;

            this.AssociatedAntennaPath = dataList.ToUInt16(offset);
            offset += 2;

            this.SignalPathCapability = dataList.ToUInt16(offset);
            offset += 2;

            this.NvContainer = dataList[offset++];

            // The RfmTypePath and ActionType bytes are cast without range checks, so unknown
            // values stay as unnamed enum values.
            this.RfmTypePath = (RFPathInformation.RfmPathTypes)dataList[offset++];

            this.ActionType = (RFPathInformation.ActionTypes)dataList[offset++];

            if (this.Version >= 1)
            {
                this.CalibrationReferenceSignalPath = dataList.ToUInt32(offset);
                offset += 4;

                this.AssociatedTxSignalPath = dataList.ToUInt32(offset);
                offset += 4;

                this.AssociatedTxRfmDev = dataList.ToUInt16(offset);
                offset += 2;

                this.AssociatedTxAntennaPath = dataList.ToUInt16(offset);
                offset += 2;

                this.AssociatedTxReserved = dataList.ToUInt16(offset);
                offset += 2;

                this.AntennaConfigState = dataList[offset++];

                this.RxRsbCalAction = dataList[offset++];

                this.AntennaNumber = dataList[offset++];
            }

            return offset;
        }

        /// <summary>
        /// Overriding the ToString Method
        /// </summary>
        /// <returns>The String Representation of the object</returns>
        public override string ToString()
        {
            // Each field, including the last, is followed by a tab; the column order matches
            // GetTableHeaders for the same version.
            string response = string.Empty;

            response += this.Band + "\t";
            response += this.SubBand + "\t";
            response += this.SignalPath + "\t";
            response += this.RfmDevice + "\t";
            response += this.AntennaPath + "\t";
            response += this.Ip2cal_cfg_bitmask + "\t";
            response += this.AssociatedSignalPath + "\t";
            response += this.AssociatedRfmDev + "\t";
            response += this.AssociatedAntennaPath + "\t";
            response += this.SignalPathCapability + "\t";
            response += this.NvContainer + "\t";
            response += this.RfmTypePath + "\t";
            response += this.ActionType + "\t";
            if (this.Version >= 1)
            {
                response += this.CalibrationReferenceSignalPath + "\t";
                response += this.AssociatedTxSignalPath + "\t";
                response += this.AssociatedTxRfmDev + "\t";
                response += this.AssociatedTxAntennaPath + "\t";
                response += this.AssociatedTxReserved + "\t";
                response += this.AntennaConfigState + "\t";
                response += this.RxRsbCalAction + "\t";
                response += this.AntennaNumber + "\t";
            }

            return response;
        }

        /// <summary>
        /// returns a tab seperated string of fields
        /// </summary>
        /// <param name="version">the version of the list</param>
        /// <returns>tab seperated string of fields</returns>
        public static string GetTableHeaders(ushort version)
        {
            string response = string.Empty;

            response += "Band\t";
            response += "SubBand\t";
            response += "SignalPath\t";
            response += "RfmDevice\t";
            response += "AntennaPath\t";
            response += "Reserved1\t";
            response += "AssociatedSignalPath\t";
            response += "AssociatedRfmDev\t";
            response += "AssociatedAntennaPath\t";
            response += "Reserved2\t";
            response += "NvContainer\t";
            response += "RfmTypePath\t";
            response += "ActionType\t";
            if (version >= 1)
            {
                response += "CalibrationReferenceSignalPath\t";
                response += "AssociatedTxSignalPath\t";
                response += "AssociatedTxRfmDev\t";
                response += "AssociatedTxAntennaPath\t";
                response += "Reserved3\t";
                response += "AntennaConfigState\t";
                response += "RxRsbCalAction\t";
                response += "AntennaNumber\t";
            }

            return response;
        }

        /// <summary>
        /// Enumeration for RfmTypePath field of the Metadata
        /// </summary>
        public enum RfmPathTypes : byte
        {
            /// <summary>
            /// PRx RF Path
            /// </summary>
            PRx = 0,

            /// <summary>
            /// DRx (Div/MIMO) RF Path
            /// </summary>
            DRx = 1,

            /// <summary>
            /// Tx RF Path
            /// </summary>
            Tx = 2,
        }

        /// <summary>
        /// Enumeration for ActionType value field in the Response Packet
        /// </summary>
        public enum ActionTypes : byte
        {
            /// <summary>
            /// Calibration not Required
            /// </summary>
            CAL_NOT_REQUIRED = 0,

            /// <summary>
            /// Calibration Required
            /// </summary>
            CAL_REQUIRED = 1,

            /// <summary>
            /// Only offline calibration required for subband based split sounding DET/LUT. Online open loop calibration not required.
            /// </summary>
            OFFSET_CAL_REQUIRED = 2,
        }
    }
}
