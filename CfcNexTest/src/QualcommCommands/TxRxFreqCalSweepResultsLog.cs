/*
 * Decodes a combined transmit/receive frequency calibration sweep log into per-channel receive AGC
 * and power detector tables, along with per-power-step settings. ParseResponseData reads a header
 * at bytes 18–21 holding the receive chain, channel count and power-step count. It then walks a
 * cursor through blocks whose sizes come from those two counts. Every per-power-step block
 * reserves NumberOfPowerSteps entries, but only the first NumberOfPowerSteps − 1 are read. The
 * cursor always advances by the full reserved size, so each later block starts at the right place.
 */
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    public class TxRxFreqCalSweepResultsLog : FtmLog
    {
        /// <summary>
        /// Raw two-byte chain value from byte 18, which RxPath exposes as an enum.
        /// </summary>
        private ushort rxChain;

        public RxPath RxPath { get; private set; }
        public byte NumberOfChannels { get; private set; }
        public byte NumberOfPowerSteps { get; private set; }
        public ushort[] Channels { get; set; }
        public ushort[] TxGains { get; set; }
        public short[] ExpectedRxAgcs { get; set; }
        public short[,] RxAgcResults { get; private set; }
        public byte[] PaRanges { get; set; }
        public byte[] ReadHdets { get; set; }
        public ushort[,] HdetResults { get; set; }
        public byte[] RxActions { get; set; }
        public byte[] RxPowerModes { get; set; }

        public TxRxFreqCalSweepResultsLog()
        {
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_TX_RX_SWEEP;
        }

        protected override void ParseResponseData()
        {
            int offset = 0;
            int indexer = 0;

            base.ParseResponseData();

            // Only the 4-byte header is length-checked here. The later reads depend on the two
            // counts it contains.
            if (ReceivedDataBytes.Count >= 22)
            {
                this.rxChain = ReceivedDataBytes.ToUInt16(18);
                // The cast accepts any 16-bit value, including ones with no named RxPath member.
                this.RxPath = (RxPath)this.rxChain;
                this.NumberOfChannels = ReceivedDataBytes[20];
                this.NumberOfPowerSteps = ReceivedDataBytes[21];
            } 
            else
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseLthInvalid, this, "FTM log '" + FtmLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }

            Channels = new ushort[NumberOfChannels];

            for (int channelIndex = 0; channelIndex < NumberOfChannels; channelIndex++)
            {
                Channels[channelIndex] = ReceivedDataBytes.ToUInt16(22 + (channelIndex * 2));
            }

            TxGains = new ushort[NumberOfPowerSteps - 1];
            // Example with 2 channels and 4 power steps: channels occupy 22–25, so TxGains are
            // read at 26, 28 and 30, and the cursor then moves 8 bytes to 34 for ExpectedRxAgcs.
            offset = 22 + (NumberOfChannels * 2);

            for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
            {
                TxGains[powerStepIndex] = ReceivedDataBytes.ToUInt16(offset + (powerStepIndex * 2));
            }

            ExpectedRxAgcs = new short[NumberOfPowerSteps - 1];
            offset += NumberOfPowerSteps * 2;

            for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
            {
                ExpectedRxAgcs[powerStepIndex] = ReceivedDataBytes.ToInt16(offset + (powerStepIndex * 2));
            }

            RxAgcResults = new short[NumberOfChannels, NumberOfPowerSteps - 1];
            offset += NumberOfPowerSteps * 2;
            // indexer walks the 2-D table while offset stays at the table start, so offset can
            // jump past the whole table afterwards.
            indexer = offset;

            for (int channelIndex = 0; channelIndex < NumberOfChannels; channelIndex++)
            {
                for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
                {
                    RxAgcResults[channelIndex, powerStepIndex] = ReceivedDataBytes.ToInt16(indexer);
                    indexer += 2;
                }

                // Skips the unread final entry of each row. In the example, row 0 reads 42, 44 and
                // 46, skips 48, and row 1 starts at 50.
                indexer += 2;
            }

            PaRanges = new byte[NumberOfPowerSteps - 1];
            // Moves past channels × steps × 2 bytes. In the example, 42 + 16 = 58, where PaRanges
            // begins.
            offset += NumberOfChannels * NumberOfPowerSteps * 2;

            for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
            {
                PaRanges[powerStepIndex] = ReceivedDataBytes[offset + powerStepIndex];
            }

            ReadHdets = new byte[NumberOfPowerSteps - 1];
            // One-byte blocks advance by NumberOfPowerSteps bytes. In the example, ReadHdets
            // starts at 62 and HdetResults at 66.
            offset += NumberOfPowerSteps;

            for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
            {
                ReadHdets[powerStepIndex] = ReceivedDataBytes[offset + powerStepIndex];
            }

            HdetResults = new ushort[NumberOfChannels, NumberOfPowerSteps - 1];
            offset += NumberOfPowerSteps;
            indexer = offset;

            for (int channelIndex = 0; channelIndex < NumberOfChannels; channelIndex++)
            {
                for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
                {
                    HdetResults[channelIndex, powerStepIndex] = ReceivedDataBytes.ToUInt16(indexer);
                    indexer += 2;
                }

                // Same row stride as the AGC table, so each row's last reserved entry is skipped.
                indexer += 2;
            }

            RxActions = new byte[NumberOfPowerSteps - 1];
            // In the example, 66 + 16 = 82 for RxActions, and RxPowerModes follows at 86.
            offset += NumberOfChannels * NumberOfPowerSteps * 2;

            for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
            {
                RxActions[powerStepIndex] = ReceivedDataBytes[offset + powerStepIndex];
            }

            RxPowerModes = new byte[NumberOfPowerSteps - 1];
            offset += NumberOfPowerSteps;

            for (int powerStepIndex = 0; powerStepIndex < NumberOfPowerSteps - 1; powerStepIndex++)
            {
                RxPowerModes[powerStepIndex] = ReceivedDataBytes[offset + powerStepIndex];
            }
        }

        /// <summary>
        /// Returns an empty string, so the sweep tables are available only through the properties.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }
}
