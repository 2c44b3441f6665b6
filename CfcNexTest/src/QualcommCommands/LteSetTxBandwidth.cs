using testcommandsharp;


namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;

    /// <summary>
    /// A test command class.
    /// </summary>
    public class LteSetTxBandwidth : RfCommand
    {
        #region Constructors

        public LteSetTxBandwidth()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_SET_TX_BANDWIDTH;
        }

        #endregion

        #region Properties
        public LteSetBandwidth Band { get; set; }
        public byte ErrorCode { get; set; }

        #endregion

        #region Methods

        protected override void AddHeader()
        {
            // The header is built as if on the main path when the shared path is Diversity, then
            // the static setting is put back so later commands still see Diversity.
            if (RfCommand.CurrentRxPath == RxPath.Diversity)
            {
                RfCommand.CurrentRxPath = RxPath.Main;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.Diversity;
            }
            else
            {
                base.AddHeader();
            }
        }

        /// <summary>
        /// Build the data bytes to add to the SendData.
        /// </summary>
        public override int Build()
        {
            // The bandwidth enum goes out as a single byte, so its values must fit in 0 to 255.
            SendDataBytes.Add((byte)Band);
            return 0;
        }
				 		
        /// <summary>
        /// Invoke the command through the receive data that was passed in.
        /// </summary>
        protected override void ParseResponseData()
        {
            // The status is the single byte at offset 6 of the response.
            this.ErrorCode = this.ReceivedDataBytes[6];
        }

        #endregion Methods
    }
}
