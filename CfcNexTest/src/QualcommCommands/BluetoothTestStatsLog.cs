/*
 * Parses a Bluetooth test statistics log covering five hopping channels.
 * ParseResponseHeaderAndValidate first checks that the response is long enough and that its event
 * code and op code match the HCI constants, then ParseResponseData fills the per-channel arrays.
 * From those arrays it derives totals, an average RSSI and a bit error rate. The same arrays are
 * reused on every parse, while the totals are reset before each read and each parse. AverageRssi
 * and BER stay NaN whenever they cannot be computed.
 */
namespace QualcommCommands
{
    using Pritatro.DraleBex.Conversions;
    using System;
    using testcommandsharp;

    public class BluetoothTestStatsLog : DiagnosticLog
    {
        #region Constants
        /// <summary>
        /// Each channel has a 32-byte record in the response, so this constant sets both the array
        /// sizes and the number of records read.
        /// </summary>
        public const int TotalHoppingChannels = 5;
        #endregion Constants

        #region Properties
        public byte EventCode { get; private set; }

        public byte CommandOpCode { get; private set; }

        public byte ParameterTotalLength { get; private set; }

        public ushort ReceivedPacketsLength { get; private set; }
         
        public UInt32[] PacketsReceived { get; private set; }
         
        public UInt32[] NumberOfRxPacketsWithAccessErrors { get; private set; }
         
        public UInt32[] NumberOfRxPacketsWithHecErrors { get; private set; }
         
        public UInt32[] NumberOfRxPacketsWithCrcErrors { get; private set; }
         
        public UInt32[] TotalRxPacketBitErrors { get; private set; }
         
        public UInt32[] TotalRxPacketBitErrorsInFirstHalfOfPayload { get; private set; }
         
        public UInt32[] TotalRxPacketBitErrorsInLastHalfOfPayload { get; private set; }
         
        public Int32[] Rssi { get; private set; }
         
        public UInt32 TotalPacketsReceived { get; private set; }
         
        public UInt32 TotalBitsReceived { get; private set; }
         
        public UInt32 TotalBitErrors { get; private set; }

        public Double AverageRssi { get; private set; }

        public Double BER { get; private set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// The arrays are allocated once here, and ParseResponseData overwrites their elements in
        /// place on every parse. NaN marks AverageRssi and BER as not yet computed.
        /// </summary>
        public BluetoothTestStatsLog()
            : base()
        {

            this.LogCode = (int)QualcommCommands.Constants.LogCodes.QC_LOG_BT_LMP;

            this.PacketsReceived = new UInt32[TotalHoppingChannels];
            this.NumberOfRxPacketsWithAccessErrors = new UInt32[TotalHoppingChannels];
            this.NumberOfRxPacketsWithHecErrors = new UInt32[TotalHoppingChannels];
            this.NumberOfRxPacketsWithCrcErrors = new UInt32[TotalHoppingChannels];
            this.TotalRxPacketBitErrors = new UInt32[TotalHoppingChannels];
            this.TotalRxPacketBitErrorsInFirstHalfOfPayload = new UInt32[TotalHoppingChannels];
            this.TotalRxPacketBitErrorsInLastHalfOfPayload = new UInt32[TotalHoppingChannels];

            this.TotalPacketsReceived = 0;
            this.TotalBitsReceived = 0;
            this.TotalBitErrors = 0;

            this.Rssi = new Int32[TotalHoppingChannels];
            this.AverageRssi = Double.NaN;
            this.BER = Double.NaN;
         }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Clears the results before a new read so that a read that does not reach parsing leaves
        /// NaN instead of the previous figures.
        /// </summary>
        public override int ExecuteAsynchronousRead(int portNumber1, int timeout)
        {
            this.TotalPacketsReceived = 0;
            this.TotalBitsReceived = 0;
            this.TotalBitErrors = 0;

            this.AverageRssi = Double.NaN;
            this.BER = Double.NaN;

            return base.ExecuteAsynchronousRead(portNumber1, timeout);
        }

        protected override void ParseResponseHeaderAndValidate()
        {
            base.ParseResponseHeaderAndValidate();

            // Nineteen bytes are the minimum needed to reach the header bytes at indexes 16 to 18.
            // If the event code or the op code differs from its constant, parsing stops with an
            // exception.
            if (this.ReceivedDataBytes.Count >= 19)
            {
                this.EventCode = this.ReceivedDataBytes[16];
                this.ParameterTotalLength = this.ReceivedDataBytes[17];
                this.CommandOpCode = this.ReceivedDataBytes[18];

                if (EventCode != (byte)QualcommCommands.Constants.BluetoothHci.HCI_EVENT)
                {
                    throw new TestCommandException(TestCommandErrorCode.BluetoothDiagnosticLogEventCodeOrCommandOpCodeMismatch, this, "Bluetooth diagnostic log event code 0x" + this.EventCode.ToString("X4") + "' does not match expected event code of 0xFF.", System.Diagnostics.TraceEventType.Error);
                }

                if (CommandOpCode != (int)QualcommCommands.Constants.BluetoothHci.HCI_TEST)
                {
                    throw new TestCommandException(TestCommandErrorCode.BluetoothDiagnosticLogEventCodeOrCommandOpCodeMismatch, this, "Bluetooth diagnostic log command op code 0x" + this.CommandOpCode.ToString("X4") + "' does not match expected command op code of 0x04.", System.Diagnostics.TraceEventType.Error);
                }
            }
            else
            {
                // Any response too short to hold the header is rejected here as a bad parameter.
                throw new TestCommandException(TestCommandResponseCode.BadParameter, this,
                    "Diagnostc log '" + this.LogCode.ToString() + "' response length of " + this.ReceivedDataBytes.Count.ToString() + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }
        }

        protected override void ParseResponseData()
        {
            base.ParseResponseData();

            // These values are reset again because the loop below adds to them with +=.
            this.TotalPacketsReceived = 0;
            this.TotalBitsReceived = 0;
            this.TotalBitErrors = 0;

            this.AverageRssi = Double.NaN;
            this.BER = Double.NaN;

            int validChannels = 0;

            // The layout is a 16-bit length at byte 19, followed by one 32-byte record per channel
            // starting at byte 21. Each record holds seven unsigned 32-bit counters and a signed
            // RSSI. For example, channel 2 starts at 21 + 64 = 85 and its RSSI is at 49 + 64 =
            // 113. The last RSSI, at 177, means a full response spans 181 bytes.
            this.ReceivedPacketsLength = this.ReceivedDataBytes.ToUInt16(19);
            for (int channel = 0; channel < TotalHoppingChannels; ++channel)
            {
                this.PacketsReceived[channel] = this.ReceivedDataBytes.ToUInt32(21 + (channel * 32));
                this.NumberOfRxPacketsWithAccessErrors[channel] = this.ReceivedDataBytes.ToUInt32(25 + (channel * 32));
                this.NumberOfRxPacketsWithHecErrors[channel] = this.ReceivedDataBytes.ToUInt32(29 + (channel * 32));
                this.NumberOfRxPacketsWithCrcErrors[channel] = this.ReceivedDataBytes.ToUInt32(33 + (channel * 32));
                this.TotalRxPacketBitErrors[channel] = this.ReceivedDataBytes.ToUInt32(37 + (channel * 32));
                this.TotalRxPacketBitErrorsInFirstHalfOfPayload[channel] = this.ReceivedDataBytes.ToUInt32(41 + (channel * 32));
                this.TotalRxPacketBitErrorsInLastHalfOfPayload[channel] = this.ReceivedDataBytes.ToUInt32(45 + (channel * 32));
                this.Rssi[channel] = this.ReceivedDataBytes.ToInt32(49 + (channel * 32));
                if (this.PacketsReceived[channel] == 0)
                {
                    // Remote companion device returned a channel measurement count of zero
                    // indicating that this channel did not complete.  Therefore set
                    // the RSSI to the UNVMT value of -32768.
                    this.Rssi[channel] = -32768;
                }

                this.TotalPacketsReceived += this.PacketsReceived[channel];
                // This is recomputed from the running total on each pass, so after the loop it
                // equals all packets times 2745. For example, 1000 packets give 2,745,000 bits.
                this.TotalBitsReceived = this.TotalPacketsReceived * 2745;
                this.TotalBitErrors += this.TotalRxPacketBitErrors[channel];

                // Compute the overall average RSSI value, excluding those hopping channels for which a measurement was not received
                if (this.Rssi[channel] > -32768)
                {
                    // Handle the first reported RSSI value
                    if (Double.IsNaN(this.AverageRssi))
                    {
                        this.AverageRssi = 0;
                    }

                    this.AverageRssi += this.Rssi[channel];
                    ++validChannels;
                }
            }

            // Compute the overall average RSSI value, excluding those hopping channels for which a measurement was not received
            if (this.TotalPacketsReceived > 0)
            {
                // Divides the RSSI sum by the number of valid channels only. For example, readings
                // of -60, -62 and -64 with two channels at zero packets give -186 / 3 = -62.
                this.AverageRssi = this.AverageRssi / (double) validChannels;
            }

            // Compute the overall BER using the aggregate test
            if (this.TotalBitsReceived > 0)
            {
                // BER is expressed as a percentage. For example, 549 bit errors over 2,745,000
                // bits give 0.0002 × 100 = 0.02. With no bits received it stays NaN.
                this.BER = this.TotalBitErrors / (double) this.TotalBitsReceived * 100;
            }
        }
        #endregion Methods
    }
}
