namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using testcommandsharp;

    /// <summary>
    /// Representation of Qualcomm's set transmit burst calibration command (_FTM_SET_TRANSMIT_BURST for GSM mode).
    /// This command sets up the downlink burst.
    /// </summary>
    public class SetTxBurst : RfCommand
    {
        /// <summary>
        /// Initializes a new instance of the SetTxBurst class
        /// </summary>
        public SetTxBurst()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_SET_TRANSMIT_BURST;

            // The mode is chosen from the shared static path when the command is built. For any
            // path other than Primary or SimultaneousVoice, the base default mode is kept.
            if (RfCommand.CurrentRxPath == RxPath.Primary)
            {
                this.RfModeId = FTM_Mode_Id_Enum.FTM_MODE_ID_GSM;
            }
            else if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoice)
            {
                this.RfModeId = FTM_Mode_Id_Enum.FTM_MODE_ID_GSM_C2;
            }
        }

        public enum TxDataSource : ushort
        {
            RANDOM_DATA = 0x00,
            TONE = 0x01,
            BUFFER_DATA = 0x02
        }

        /// <summary>
        /// Gets or sets the DataSource attribute
        /// </summary>
        [TestCommandInput]
        [TestCommandOutput]
        public TxDataSource DataSource { get; set; }

        public enum TxTSCIndex : byte
        {
            ZERO = 0,
            ONE = 1,
            TWO = 2,
            THREE = 3,
            FOUR = 4,
            FIVE = 5,
            SIX = 6,
            SEVEN = 7,
            EIGHT = 8,
            NINE = 9
        }

        /// <summary>
        /// Gets or sets the value of TSCIndex that is a required parameter for the command
        /// </summary>
        [TestCommandInput]
        [TestCommandOutput]
        public TxTSCIndex TSCIndex { get; set; }

        public enum TxInfiniteDuration : byte
        {
            FALSE = 0,
            TRUE = 1
        }

        /// <summary>
        /// Gets or sets the value of InfiniteDuration that is a required parameter for the command
        /// </summary>
        [TestCommandInput]
        [TestCommandOutput]
        public TxInfiniteDuration InfiniteDuration { get; set; }

        /// <summary>
        /// Gets or sets the NumberOfBurst attribute
        /// </summary>
        [TestCommandInput]
        [TestCommandOutput]
        public uint NumberOfBurst { get; set; }

        /// <summary>
        /// Gets or sets the SlotNumber attribute
        /// </summary>
        [TestCommandInput]
        [TestCommandOutput]
        public byte SlotNumber { get; set; }
   
        /// <summary>
        /// Create the binary packet to send.
        /// </summary>
        /// <returns>0 on success.</returns>
        public override int Build()
        {
            // The byte count is always sent as 0.
            this.SendDataBytes.Add((ushort)0); //// Normal byte count
        
            this.SendDataBytes.Add(this.SlotNumber);   

            this.SendDataBytes.Add((ushort)this.DataSource);

            this.SendDataBytes.Add((byte)this.TSCIndex);

            // NumberOfBurst is sent here; that property is also filled
            // from the response.
            this.SendDataBytes.Add(this.NumberOfBurst); //// Number of bursts

            this.SendDataBytes.Add((byte)this.InfiniteDuration);

            return 0; 
        }

        /// <summary>
        /// Processes the response packet
        /// </summary>
        protected override void ParseResponseData()
        {
            this.SlotNumber = this.ReceivedDataBytes[8];

            this.DataSource = (TxDataSource)this.ReceivedDataBytes.ToUInt16(9);

            this.TSCIndex = (TxTSCIndex)this.ReceivedDataBytes[11];

            this.NumberOfBurst = this.ReceivedDataBytes.ToUInt32(12);

            this.InfiniteDuration = (TxInfiniteDuration)this.ReceivedDataBytes[16];      
        }
    }
}
