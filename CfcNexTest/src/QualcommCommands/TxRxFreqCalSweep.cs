namespace QualcommCommands
{
    using System.Collections.Generic;
    using testcommandsharp;
    using Pritatro.DraleBex.Conversions;
    using System.Diagnostics;

    /// <summary>
    /// This class provides the functionality of the Qualcomm RACH sweep calibration test
    /// (_FTM_TX_RX_FREQ_CAL_SWEEP for GSM mode) required during the testset calibration step.
    /// </summary>
    public class TxRxFreqCalSweep : RfCommand
    {
        private byte numberOfChannels;
        private byte numberOfPowerSteps;

        /// <summary>
        /// Initializes a new instance of the <see cref="TxRxFreqCalSweep"/> class.
        /// </summary>
        public TxRxFreqCalSweep()
        {
            this.RfModeId = FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON;
            this.RfSubCommand = FTM_Command_ID_Type._FTM_TX_RX_FREQ_CAL_SWEEP;
        }

        /// <summary>
        /// Gets or sets the RxChain attribute (required input of this command)
        /// </summary>
        [TestCommandInput]
        public RxPath RxChain { get; set; }

        /// <summary>
        /// Gets or sets the StepLengthMsec attribute. It must specify in miliseconds(required input of this command). Maximum number = 2000msecs
        /// </summary>
        [TestCommandInput]
        public ushort StepLengthMsec { get; set; }

        /// <summary>
        /// Gets or sets the Channels attribute (required input  of this command)
        /// </summary>
        [TestCommandInput]
        public ushort[] Channels { get; set; }

        /// <summary>
        /// Gets or sets the TxGains attribute (required input  of this command)
        /// Note that the same TxGains array should be used for both normalize and measurement sweeps. 
        /// </summary>
        [TestCommandInput]
        public ushort[] TxGains { get; set; }

        /// <summary>
        /// Gets or sets the ExpectedRxAgcs attribute (required input  of this command - should be all zeros for normalize sweep.  Note that
        /// the zeros do not represent 0 agc as expected, but they represent don't care so the testset can chose the agcs)
        /// Note that the same ExpectedRxAgcs array should be used for both normalize and measurement sweeps. 
        /// </summary>
        [TestCommandInput]
        public short[] ExpectedRxAgcs { get; set; }

        /// <summary>
        /// Gets or sets the PaRanges attribute (required input  of this command)
        /// Note that the same PaRanges array should be used for both normalize and measurement sweeps. 
        /// </summary>
        [TestCommandInput]
        public byte[] PaRanges { get; set; }

        /// <summary>
        /// Gets or sets the ReadHdets attribute (required input  of this command)
        /// Note that the same ReadHdets array should be used for both normalize and measurement sweeps. 
        /// </summary>
        [TestCommandInput]
        public byte[] ReadHdets { get; set; }

        /// <summary>
        /// Gets or sets the RxActions attribute (required input  of this command - should be RESTORE_RX for normalize sweep)
        /// Note that the same RxActions array should be used for both normalize and measurement sweeps. 
        /// </summary>
        [TestCommandInput]
        public RxActionType[] RxActions { get; set; }

        /// <summary>
        /// Gets or sets the RxPowerModes attribute (required input  of this command)
        /// Note that the same RxPowerModes array should be used for both normalize and measurement sweeps. 
        /// </summary>
        [TestCommandInput]
        public RxPowerModeType[] RxPowerModes { get; set; }

        /// <summary>
        /// Gets the DataLength attribute, which is automatically calculated in the Build method
        /// </summary>
        [TestCommandInput]
        public ushort DataLength
        {
            get
            {
                // The total is 6 header bytes, 2 bytes per channel and 8 bytes per power-step row,
                // including the extra normalization row.
                // For example, 3 channels and 4 steps give 6 + 6 + 40 = 52. The count comes from
                // fields set in Build, so it reads 0 for the counts before Build runs.
                return (ushort)(
                    6 +
                    2 * this.numberOfChannels + // ushort 2 bytes for each channel
                    8 * (this.numberOfPowerSteps + 1)); // 8 bytes for each power step row, plus the extra normalization row
            }
        }

        public ushort ResponseErrorCode { get; internal set; }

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
            if (this.Channels == null || this.TxGains == null || this.ExpectedRxAgcs == null ||
                this.PaRanges == null || this.ReadHdets == null || this.RxActions == null || this.RxPowerModes == null)
            {
                throw new TestCommandException(TestCommandErrorCode.TxRxFreqCalSweepCalSetupErrorBecauseOneSendListIsNull, this, "", TraceEventType.Critical);
            }

            // Counts are cast to byte, so an array longer than 255 entries wraps around silently.
            this.numberOfChannels = (byte)Channels.Length;
            this.numberOfPowerSteps = (byte)TxGains.Length;

            // Every per-step array has to be the same length as TxGains; otherwise the rows in the
            // packet would be misaligned.
            if (this.ExpectedRxAgcs.Length != this.numberOfPowerSteps ||
                this.PaRanges.Length != this.numberOfPowerSteps ||
                this.ReadHdets.Length != this.numberOfPowerSteps ||
                this.RxActions.Length != this.numberOfPowerSteps ||
                this.RxPowerModes.Length != this.numberOfPowerSteps)
            {
                throw new TestCommandException(TestCommandErrorCode.TxRxFreqCalSweepCalSetupErrorBecauseMismatchInNumberOfElementsInSendLists, this, "", TraceEventType.Critical);
            }

            this.SendDataBytes.Add(this.DataLength);
            this.SendDataBytes.Add((ushort)12);

            // When RxChain is not Primary, Diversity or SimultaneousVoice, no chain word is
            // written and every later field shifts by two bytes.
            if (this.RxChain == RxPath.Primary)
            {
                this.SendDataBytes.Add((ushort)0);
            }

            if (this.RxChain == RxPath.Diversity)
            {
                this.SendDataBytes.Add((ushort)1);
            }

            if (this.RxChain == RxPath.SimultaneousVoice)
            {
                this.SendDataBytes.Add((ushort)2);
            }

            this.SendDataBytes.Add(this.numberOfChannels);
            // The step count sent includes one extra row, because each per-step list below gets
            // one extra entry appended.
            this.SendDataBytes.Add((byte)(this.numberOfPowerSteps + 1));
            // The step length is sent as a tick count: milliseconds times 32.75, truncated. For
            // example, 100 ms gives 3275. Above 2001 ms the result no longer fits in a ushort.
            this.SendDataBytes.Add((ushort)(this.StepLengthMsec * 32.75));
            this.SendDataBytes.AddRange(this.Channels);

            this.SendDataBytes.AddRange(this.TxGains);

            // This is the TxGain of the extra step row.
            this.SendDataBytes.Add((ushort)0);

            this.SendDataBytes.AddRange(this.ExpectedRxAgcs);
            this.SendDataBytes.Add((short)0);

            this.SendDataBytes.AddRange(this.PaRanges);
            this.SendDataBytes.Add(0xFF); // To account for the extra normalization entry

            this.SendDataBytes.AddRange(this.ReadHdets);
            this.SendDataBytes.Add(0);

            foreach (RxActionType rxAction in this.RxActions)
            {
                byte rxActionByte = (byte)rxAction;
                this.SendDataBytes.Add(rxActionByte);
            }

            this.SendDataBytes.Add(0xFF); // To account for the extra normalization entry

            foreach (RxPowerModeType rxPower in this.RxPowerModes)
            {
                byte rxPowerByte = (byte)rxPower;
                this.SendDataBytes.Add(rxPowerByte);
            }

            // Per the existing comment, this trailing byte is padding for the structure's
            // alignment.
            this.SendDataBytes.Add(0); // To account for the alignment of this almost 4 byte structure

            return 0;
        }

        protected override void ParseResponseData()
        {
            // The status is the ushort at byte 10 of the response. Only 0 returns normally; every
            // other value throws.
            this.ResponseErrorCode = this.ReceivedDataBytes.ToUInt16(10);

            switch (ResponseErrorCode)
            {
                case 1:
                    throw new TestCommandException(TestCommandErrorCode.TxRxFreqCalSweepCalPowerStepsInvalid, this, "", TraceEventType.Error);
                case 2:
                    throw new TestCommandException(TestCommandErrorCode.TxRxFreqCalSweepCalChannelsInvalid, this, "", TraceEventType.Error);
                case 4:
                    throw new TestCommandException(TestCommandErrorCode.TxRxFreqCalSweepCalStepLengthInvalid, this, "", TraceEventType.Error);
                case 0:
                    // This is the no error case, do nothing
                    break;
                default:
                    throw new TestCommandException(TestCommandErrorCode.UnrecognizedStatusErrorCode, this, "TxRxFreqCalSweepCal response failed with unrecognized error code of " + ResponseErrorCode.ToString(), TraceEventType.Error);
            }
        }

        public enum RxPowerModeType : byte
        {
            HighPowerMode = 0,
            MidPowerMode = 1,
            LowPowerMode = 2,
        }
    }
}
