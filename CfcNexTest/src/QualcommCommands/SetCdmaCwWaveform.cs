namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using testcommandsharp;

    /// <summary>
    /// the class that establishes the CDMA CW waveform at the specified power level
    /// </summary>
    public class SetCdmaCwWaveform : RfCommand
    {
        public SetCdmaCwWaveform()
        {
            this.RfSubCommand = FTM_Command_ID_Type._FTM_CDMA_CW_WAVEFORM;
        }

        public enum SetCDMACWParameters
        {
            /// <summary>
            /// Deactive the CW signal
            /// </summary>
            OFF_LO_FALSE = 0x0,

            /// <summary>
            /// Activate the CW signal
            /// </summary>
            ON_HI_TRUE = 0x1
        }


        /// <summary>
        /// Gets or sets the "channel" attribute
        /// </summary>
        [TestCommandInput]
        public SetCDMACWParameters CdmaCwWaveform { get; set; }

        /// <summary>
        /// Builds the binary packet to send
        /// </summary>
        /// <returns>Returns zero if successful</returns>
        public override int Build()
        {
            this.SendDataBytes.Add((byte)CdmaCwWaveform);

            return 0;
        }

        /// <summary>
        /// SimultaneousVoiceDiversity is swapped for SimultaneousVoice only while the header is
        /// built, then restored. This way the shared static path is unchanged for later commands.
        /// </summary>
        protected override void AddHeader()
        {
            if (RfCommand.CurrentRxPath == RxPath.SimultaneousVoiceDiversity)
            {
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoice;
                base.AddHeader();
                RfCommand.CurrentRxPath = RxPath.SimultaneousVoiceDiversity;
            }
            else
            {
                base.AddHeader();
            }
        }


    }
}
