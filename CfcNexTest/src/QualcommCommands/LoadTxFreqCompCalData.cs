/*
 * Carries TX frequency-compensation calibration data (PA range mapping, calibration channels, and
 * per-range PDM and power lists) in an RF command, then checks the status in the reply.
 * AddPhasingData checks the caller's lists, scales power values by 100 into ushorts and pads the
 * data to exactly four PA ranges. Build then writes the fields in a fixed order. Build reads
 * indexes 0 to 3 of both per-range lists, so AddPhasingData must run first, or Build throws on an
 * empty list. ParseResponseData turns any nonzero status word into a TestCommandException.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using testcommandsharp;

namespace QualcommCommands
{
    /// <summary>
    /// Command to send calibration data from the PC to load data for TX Freqcomp calibration
    /// </summary>
    public class LoadTxFreqCompCalData : RfCommand
    {
        /// <summary>
        /// One byte per PA range, four in all after AddPhasingData; unused ranges hold 0xFF.
        /// </summary>
        public List<byte> PaRangeMapping { get; internal set; }
        public List<ushort> TxCalChannelList { get; internal set; }
        public List<List<byte>> TxFreqCompPdmList { get; internal set; }
        public List<List<ushort>> TxFreqCompPowerList { get; internal set; }
        /// <summary>
        /// Taken from the channel count cast to byte, so 256 channels would wrap to 0.
        /// </summary>
        public byte NumberOfCalChannels { get; internal set; }
        public ushort ResponseErrorCode { get; set; }

        public LoadTxFreqCompCalData()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_LOAD_TX_FREQCOMP_CAL_DATA;
            PaRangeMapping = new List<byte>();
            TxCalChannelList = new List<ushort>();
            TxFreqCompPdmList = new List<List<byte>>();
            TxFreqCompPowerList = new List<List<ushort>>();
        }

        /// <summary>
        /// Payload order is two zero words, the four mapping bytes, the channel list, four PDM
        /// lists, four power lists, and finally the channel count.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add((ushort)0);  //not used by AMSS
            SendDataBytes.Add((ushort)0);  //not used by AMSS
            SendDataBytes.AddRange(PaRangeMapping);
            SendDataBytes.AddRange(TxCalChannelList.ToArray());
            for (int i = 0; i < 4; i++)
            {
                SendDataBytes.AddRange(TxFreqCompPdmList[i].ToArray());
            }
            for (int i = 0; i < 4; i++)
            {
                SendDataBytes.AddRange(TxFreqCompPowerList[i].ToArray());
            }
            SendDataBytes.Add(NumberOfCalChannels);
            return 0;
        }

        protected override void ParseResponseData()
        {
            // The status word sits at offset 10 of the reply. Value 1 gets its own error code, and
            // any other nonzero value falls to the generic branch.
            ResponseErrorCode = ReceivedDataBytes.ToUInt16(10);
            if (ResponseErrorCode == 1)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.LoadTxFreqcompCalDataCommandFailure,
                    this,
                    "Preliminary sweep must be run first before enabling APT", TraceEventType.Error);
            }
            else if (ResponseErrorCode != 0x0000)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.UnrecognizedStatusErrorCode,
                    this,
                    "TxRxFreqCalSweepCal response failed with unrecognized error code of " + ResponseErrorCode.ToString(), TraceEventType.Error);
            }
        }

        /// <summary>
        /// Clearing comes before validation, so a rejected call leaves every list empty rather than
        /// holding the previous data. Example: two ranges with three channels gives two real
        /// entries, then ranges 2 and 3 with mapping 0xFF and three zero PDMs and powers each.
        /// </summary>
        public void AddPhasingData(int numberOfPaRanges,
            List<ushort> paRangeMapping,
            List<ushort> txCalChannelList,
            List<List<byte>> txFreqCompPdmList,
            List<List<double>> txFreqCompPowerList)
        {
            PaRangeMapping.Clear();
            TxCalChannelList.Clear();
            TxFreqCompPdmList.Clear();
            TxFreqCompPowerList.Clear();
            // The channel list itself is not counted here; its length instead fixes the required
            // length of each range's lists below. With more than four ranges the padding loop
            // never runs, and Build sends only the first four.
            if (numberOfPaRanges != paRangeMapping.Count || numberOfPaRanges != txFreqCompPdmList.Count || numberOfPaRanges != txFreqCompPowerList.Count)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.LoadTxFreqcompCalDataCommandFormatError,
                    this,
                    "Incorrect data sent to AddPhasingData command, numberOfPaRanges = " + numberOfPaRanges.ToString()
                    + " number of PDM Lists = " + txFreqCompPdmList.Count.ToString() + " number of Power lists = " + txFreqCompPowerList.Count.ToString(),
                    TraceEventType.Error);
            }
            TxCalChannelList.AddRange(txCalChannelList);
            NumberOfCalChannels = (byte)TxCalChannelList.Count;

            for (int i = 0; i < numberOfPaRanges; i++)
            {
                if ((txFreqCompPdmList[i].Count != NumberOfCalChannels) || (txFreqCompPowerList[i].Count != NumberOfCalChannels))
                {
                    throw new TestCommandException(
                        TestCommandErrorCode.LoadTxFreqcompCalDataCommandFormatError,
                        this,
                        "Incorrect data sent to AddPhasingData command, Power List and PDM list for range index " + i.ToString()
                        + " do not equal the number of channels (" + NumberOfCalChannels.ToString() +
                        ", PDM length = " + txFreqCompPdmList[i].Count.ToString() + " power length = " + txFreqCompPowerList[i].Count.ToString(),
                        TraceEventType.Error);
                }
                // Mapping values arrive as ushort and only the low 8 bits are kept.
                PaRangeMapping.Add((byte)paRangeMapping[i]);
                // Stores the caller's inner list itself, so later changes to it by the caller show
                // up in Build.
                TxFreqCompPdmList.Add(txFreqCompPdmList[i]);
                TxFreqCompPowerList.Add(new List<ushort>());
                foreach (double item in txFreqCompPowerList[i])
                {
                    // Power in dB-style units becomes hundredths, for example 7.25 becomes 725.
                    TxFreqCompPowerList[i].Add((ushort)(Math.Round((100 * item), 0)));
                }
            }
            // Fills ranges up to index 3 so that Build's fixed four-iteration loops always find
            // data.
            for (int i = numberOfPaRanges; i < 4; i++)
            {
                PaRangeMapping.Add(0xFF);
                TxFreqCompPdmList.Add(new List<byte>());
                for (int j = 0; j < NumberOfCalChannels; j++)
                {
                    TxFreqCompPdmList[i].Add((byte)0);
                }
                TxFreqCompPowerList.Add(new List<ushort>());
                for (int j = 0; j < NumberOfCalChannels; j++)
                {
                    TxFreqCompPowerList[i].Add((ushort)0);
                }
            }
        }
    }
}
