namespace QualcommCommands
{
    using System;
    using Pritatro.DraleBex.Conversions;

    /// <summary>
    /// Implementation of Qualcomm GsmGetNvContainer command.
    /// </summary>
    public class GsmGetNvContainer : RfCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GsmGetNvContainer"/> class.
        /// </summary>
        public GsmGetNvContainer()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_GSM_GET_NV_CONTAINER;

            this.Reserved = 0;
            this.Band = 0;
            this.Rx_Tx = 0;
            this.NvContainer = 0;
        }

        /// <summary>
        /// Gets or sets the Reserved attribute
        /// </summary>
        public ushort Reserved { get; set; }

        /// <summary>
        /// Gets or sets the Band attribute
        /// </summary>
        public byte Band { get; set; }

        /// <summary>
        /// Gets or sets the RfBand
        /// </summary>
        public Pritatro.NexTestEquipment.TestSet.RfBand rfBand
        {
            get
            {
                switch (this.Band)
                {
                    case 0x0A:
                        return Pritatro.NexTestEquipment.TestSet.RfBand.GSM_900;
                    case 0x0B:
                        return Pritatro.NexTestEquipment.TestSet.RfBand.GSM_1800;
                    case 0x0C:
                        return Pritatro.NexTestEquipment.TestSet.RfBand.GSM_1900;
                    case 0x12:
                        return Pritatro.NexTestEquipment.TestSet.RfBand.GSM_850;
                    default:
                        return Pritatro.NexTestEquipment.TestSet.RfBand.NONE;
                }
            }

            // Any band other than the four GSM bands is stored as 0, and the getter maps 0 back to
            // NONE.
            set
            {
                switch (value)
                {
                    case Pritatro.NexTestEquipment.TestSet.RfBand.GSM_900:
                        this.Band = 0x0A;
                        break;
                    case Pritatro.NexTestEquipment.TestSet.RfBand.GSM_1800:
                        this.Band = 0x0B;
                        break;
                    case Pritatro.NexTestEquipment.TestSet.RfBand.GSM_1900:
                        this.Band = 0x0C;
                        break;
                    case Pritatro.NexTestEquipment.TestSet.RfBand.GSM_850:
                        this.Band = 0x12;
                        break;
                    default:
                        this.Band = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the Rx_Tx attribute
        /// </summary>
        public byte Rx_Tx { get; set; }

        /// <summary>
        /// Gets or sets the NvContainer attribute
        /// </summary>
        public byte NvContainer { get; set; }

        /// <summary>
        /// Create the binary packet to send.
        /// </summary>
        /// <returns>0 on success.</returns>
        public override int Build()
        {
            this.SendDataBytes.Add(this.Reserved);

            this.SendDataBytes.Add(this.Band);

            this.SendDataBytes.Add(this.Rx_Tx);

            this.SendDataBytes.Add(this.NvContainer);

            return 0;
        }

        /// <summary>
        /// Pull all data into attributes from response packet..
        /// </summary>
        protected override void ParseResponseData()
        {
            int offset = 6;            //// The Protocol ID and Mode ID is already checked by the Parent class

            // These four bytes sit between the header and the container byte and are skipped
            // without being read.
            offset += 4;            //// skip over the Band Type and Category

            // The response value overwrites the NvContainer that was sent in the request.
            this.NvContainer = this.ReceivedDataBytes[offset++];
        }
    }
}
