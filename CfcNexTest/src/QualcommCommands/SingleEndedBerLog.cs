/*
 * Decodes a single-ended BER log into per-sample bit and bit-error counts, then keeps running
 * totals for an overall error percentage. ParseResponseData reads a sample count at byte 19,
 * followed by that many 10-byte records from byte 20. It fills DataBlockBerResults and adds each
 * record into TotalBits and TotalBitErrors. BerPercentage and ToString read those totals, and
 * ToString(int) formats one parsed record, so all three are meaningful only after a successful
 * parse.
 */
using Pritatro.DraleBex.Conversions;
using System;
using testcommandsharp;

namespace QualcommCommands
{
    public class SingleEndedBerLog : FtmLog
    {
        public byte NumberOfSamples { get; private set; }
        public SingleEndedBerDataBlockResults[] DataBlockBerResults { get; private set; }
        public int TotalBits { get; private set; }
        public int TotalBitErrors { get; private set; }

        /// <summary>
        /// Example: 3 errors in 1000 bits gives 0.3. With no bits counted, for instance zero
        /// samples, it returns double.MaxValue instead of dividing by zero.
        /// </summary>
        public double BerPercentage
        {
            get
            {
                double berPercentage = double.MaxValue;
                
                if (TotalBits > 0)
                {
                    berPercentage = ((((double)TotalBitErrors) / ((double)TotalBits)) * 100);
                }

                return berPercentage;
            }
        }

        public SingleEndedBerLog()
        {
            FtmLogId = log_FTM2_id_enum.LOG_FTM2_LOG_SE_BER;
            TotalBits = 0;
            TotalBitErrors = 0;
        }

        protected override void ParseResponseData()
        {
            int offset = 0;

            // The totals are reset before parsing, so parsing a second log does not add onto the
            // first.
            TotalBits = 0;
            TotalBitErrors = 0;

            base.ParseResponseData();

            if (ReceivedDataBytes.Count >= 20)
            {
                NumberOfSamples = ReceivedDataBytes[19];
                // The array is allocated before the second length check. If that check throws, the
                // array stays filled with null entries.
                DataBlockBerResults = new SingleEndedBerDataBlockResults[NumberOfSamples];

                // Each record is 10 bytes: a 4-byte frame at +0, slot at +4, PN state at +5, a
                // 2-byte bit count at +6 and a 2-byte error count at +8. For example, 3 samples
                // need at least 50 bytes.
                if (ReceivedDataBytes.Count >= (20 + (NumberOfSamples * 10)))
                {
                    offset = 20;
                    for (int sampleIndex = 0; sampleIndex < NumberOfSamples; sampleIndex++)
                    {
                        DataBlockBerResults[sampleIndex] = new SingleEndedBerDataBlockResults();
                        DataBlockBerResults[sampleIndex].FrameNumber = ReceivedDataBytes.ToUInt32(offset);
                        DataBlockBerResults[sampleIndex].SlotNumber = ReceivedDataBytes[offset + 4];
                        // The block number is the record's position in the log, not a value read
                        // from the bytes.
                        DataBlockBerResults[sampleIndex].DataBlockNumber = sampleIndex;
                        DataBlockBerResults[sampleIndex].PnState = (SingleEndedBerDataBlockResults.PnStateType)ReceivedDataBytes[offset + 5];
                        DataBlockBerResults[sampleIndex].TotalBits = ReceivedDataBytes.ToUInt16(offset + 6);
                        DataBlockBerResults[sampleIndex].TotalBitErrors = ReceivedDataBytes.ToUInt16(offset + 8);

                        TotalBits += DataBlockBerResults[sampleIndex].TotalBits;
                        TotalBitErrors += DataBlockBerResults[sampleIndex].TotalBitErrors;

                        offset += 10;
                    }
                } 
                else
                {
                    throw new TestCommandException(TestCommandResponseCode.ResponseLthInvalid, this, "FTM log '" + FtmLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
                }
            }
            else
            {
                throw new TestCommandException(TestCommandResponseCode.ResponseLthInvalid, this, "FTM log '" + FtmLogId.ToString() + "' response length of " + ReceivedDataBytes.Count.ToString() + " bytes is invalid.", System.Diagnostics.TraceEventType.Error);
            }
        }

        public override string ToString()
        {
            string displayString = null;

            displayString = String.Format("BER = {0:0.00}% | TotalBitErrors = {1} | TotalBits = {2}", this.BerPercentage, this.TotalBitErrors, this.TotalBits);

            return displayString;
        }

        /// <summary>
        /// dataBlock must be from 0 to NumberOfSamples − 1 of a parsed log. Otherwise the array
        /// index throws.
        /// </summary>
        public string ToString(int dataBlock)
        {
            return DataBlockBerResults[dataBlock].ToString();
        }
    }
}
