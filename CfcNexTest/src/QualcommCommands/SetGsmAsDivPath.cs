namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;

    /// <summary>
    /// Implementation of the Qualcomm SetGsmAsDivPath command.
    /// </summary>
    public class SetGsmAsDivPath : RfCommand
    {
        private ushort reqLen;
        private ushort rspLen;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetGsmAsDivPath"/> class.
        /// </summary>
        public SetGsmAsDivPath()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_GSM_SET_ASDIV_PATH;

            this.ReqLen = 0;
            this.RspLen = 0;
        }

        /// <summary>
        /// Gets or sets value for ReqLen parameter of Request Packet
        /// </summary>
        public ushort ReqLen
        {
            get { return this.reqLen; }

            set { this.reqLen = value; }
        }

        /// <summary>
        /// Gets or sets value for RspLen parameter of Request Packet
        /// </summary>
        public ushort RspLen
        {
            get { return this.rspLen; }

            set { this.rspLen = value; }
        }

        /// <summary>
        /// Overriding the Mode ID
        /// </summary>
        protected override FTM_Mode_Id_Enum RfModeId
        {
            get { return FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_EXTENDED_C; }
        }

        /// <summary>
        /// Create the binary packet to send.
        /// </summary>
        /// <returns>0 on success.</returns>
        public override int Build()
        {
            return 0;
        }

        /// <summary>
        /// Method to parse the response packet into class attributes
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
