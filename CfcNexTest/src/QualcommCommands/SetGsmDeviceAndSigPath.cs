namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;

    /// <summary>
    /// Implementation of the Qualcomm SetGsmDeviceAndSigPath command.
    /// </summary>
    public class SetGsmDeviceAndSigPath : RfCommand
    {
        private ushort reqLen;
        private ushort rspLen;
        private byte prxDev;
        private byte drxDev;
        private byte txDev;
        private byte prxSigPath;
        private byte drxSigPath;
        private byte txSigPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetGsmDeviceAndSigPath"/> class.
        /// </summary>
        public SetGsmDeviceAndSigPath()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_GSM_SET_DEVICE_AND_SIG_PATH;

            // A ReqLen of 6 matches the six single-byte device and path fields that follow the two
            // length fields.
            this.ReqLen = 6;
            this.RspLen = 0;
        }

        /// <summary>
        /// Gets or sets the length of the packet. This parameter has to be included in the command packet.
        /// </summary>
        public ushort ReqLen
        {
            get
            {
                return this.reqLen;
            }

            set
            {
                this.reqLen = value;
            }
        }

        /// <summary>
        /// Gets or sets the response length of the parameter.
        /// </summary>
        public ushort RspLen
        {
            get
            {
                return this.rspLen;
            }

            set
            {
                this.rspLen = value;
            }
        }

        /// <summary>
        /// Gets or sets the PrxDev attribute. The PRx device can be set to RFM_DEVICE_0 or RFM_DEVICE_1 or RFM_DEVICE_2 or RFM_DEVICE_3 or RFM_MAX_DEVICES.
        /// </summary>
        public byte PrxDev
        {
            get
            {
                return this.prxDev;
            }

            set
            {
                this.prxDev = value;
            }
        }

        /// <summary>
        /// Gets or sets the DrxDev attribute. The DRx device can be set to RFM_DEVICE_0 or RFM_DEVICE_1 or RFM_DEVICE_2 or RFM_DEVICE_3 or RFM_MAX_DEVICES.
        /// </summary>
        public byte DrxDev
        {
            get
            {
                return this.drxDev;
            }

            set
            {
                this.drxDev = value;
            }
        }

        /// <summary>
        /// Gets or sets the TxDev attribute. The Tx device can be set to RFM_DEVICE_0 or RFM_DEVICE_1 or RFM_DEVICE_2 or RFM_DEVICE_3 or RFM_MAX_DEVICES.
        /// </summary>
        public byte TxDev
        {
            get
            {
                return this.txDev;
            }

            set
            {
                this.txDev = value;
            }
        }

        /// <summary>
        /// Gets or sets the PrxSigPath attribute.
        /// </summary>
        public byte PrxSigPath
        {
            get
            {
                return this.prxSigPath;
            }

            set
            {
                this.prxSigPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the DrxSigPath attribute.
        /// </summary>
        public byte DrxSigPath
        {
            get
            {
                return this.drxSigPath;
            }

            set
            {
                this.drxSigPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the TxSigPath attribute.
        /// </summary>
        public byte TxSigPath
        {
            get
            {
                return this.txSigPath;
            }

            set
            {
                this.txSigPath = value;
            }
        }

        /// <summary>
        /// Overriding the Mode ID
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get
            {
                return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C;
            }
        }

        /// <summary>
        /// Create the binary packet to send.
        /// </summary>
        /// <returns>0 on success.</returns>
        public override int Build()
        {
            this.SendDataBytes.Add(this.ReqLen);

            this.SendDataBytes.Add(this.RspLen);

            this.SendDataBytes.Add(this.PrxDev); 

            this.SendDataBytes.Add(this.DrxDev);

            this.SendDataBytes.Add(this.TxDev);

            this.SendDataBytes.Add(this.PrxSigPath);

            this.SendDataBytes.Add(this.DrxSigPath);

            this.SendDataBytes.Add(this.TxSigPath);

            return 0;
        }

        /// <summary>
        ///  Pull all data into attributes from response packet.
        /// </summary>
        protected override void ParseResponseData()
        {
            int offset = 6;            //// The Protocol ID and Mode ID is already checked by the Parent class

            this.ReqLen = this.ReceivedDataBytes.ToUInt16(offset);

            offset += 2;            //// Advanced to ResponseLength

            this.RspLen = this.ReceivedDataBytes.ToUInt16(offset);

            offset += 2;            //// Advanced to DataLength
        }
    }
}
