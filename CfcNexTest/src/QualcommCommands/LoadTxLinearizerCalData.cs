/*
 * Carries TX linearizer sweep data (reference channel, PA range mapping, step counts, and
 * per-range PDM and power tables) in an RF command, then checks the reply status.
 * TxReferenceChannel is set directly. AddPhasingData fills the rest, padding each table to 128
 * entries and the range set to four. Build must come after AddPhasingData, since it reads four
 * entries from each table list. A nonzero status at reply offset 10 raises a TestCommandException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Pritatro.DraleBex.Conversions;
using testcommandsharp;

namespace QualcommCommands
{
    public class LoadTxLinearizerCalData : RfCommand
    {
        public ushort TxReferenceChannel { get; set; }//R
        public List<byte> PaRangeMapping { get; internal set; } //R
        /// <summary>
        /// Holds the real number of sweep points per range before padding; unused ranges hold 0xFF.
        /// </summary>
        public List<byte> NumberOfSweepPowerSteps { get; internal set; } //R
        public List<List<byte>> TxLinPdmList { get; internal set; } //R
        public List<List<ushort>> TxLinPowerList { get; internal set; } //R
        public ushort ResponseErrorCode { get; set; }
        public LoadTxLinearizerCalData()
        {
            RfSubCommand = FTM_Command_ID_Type._FTM_LOAD_TX_LINEARIZER_CAL_DATA;
            PaRangeMapping = new List<byte>();
            NumberOfSweepPowerSteps = new List<byte>();
            TxLinPdmList = new List<List<byte>>();
            TxLinPowerList = new List<List<ushort>>();
        }


        /// <summary>
        /// Order is two zero words, the reference channel, four mapping bytes, four step counts,
        /// then four 128-entry PDM tables and four 128-entry power tables.
        /// </summary>
        public override int Build()
        {
            SendDataBytes.Add((ushort)0);  //not used by AMSS
            SendDataBytes.Add((ushort)0);  //not used by AMSS
            SendDataBytes.Add(TxReferenceChannel);
            SendDataBytes.AddRange(PaRangeMapping);
            SendDataBytes.AddRange(NumberOfSweepPowerSteps);
            for (int i = 0; i < 4; i++)
            {
                SendDataBytes.AddRange(TxLinPdmList[i]);
            }
            for (int i = 0; i < 4; i++)
            {
                SendDataBytes.AddRange(TxLinPowerList[i].ToArray());
            }
            return 0;
        }

        /// <summary>
        /// Lists are cleared before the count check, so a failed call leaves them empty.
        /// </summary>
        public void AddPhasingData(int numberOfPaRanges,
            List<ushort> paRangeMapping,
            List<List<byte>> txLinPdmList,
            List<List<double>> txLinPowerList)
        {
            PaRangeMapping.Clear();
            NumberOfSweepPowerSteps.Clear();
            TxLinPdmList.Clear();
            TxLinPowerList.Clear();
            if (numberOfPaRanges != paRangeMapping.Count || numberOfPaRanges != txLinPdmList.Count || numberOfPaRanges != txLinPowerList.Count)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.LoadTxLinearizerCalDataCommandFormatError,
                    this,
                    "Incorrect data sent to AddPhasingData command, numberOfPaRanges = " + numberOfPaRanges.ToString()
                    + " number of PDM Lists = " + txLinPdmList.Count.ToString() + " number of Power lists = " + txLinPowerList.Count.ToString(),
                    TraceEventType.Error);
            }
            for (int i = 0; i < numberOfPaRanges; i++)
            {
                // Each range needs equal PDM and power lengths, but unlike frequency compensation
                // the length is not tied to a channel count.
                if (txLinPowerList[i].Count != txLinPdmList[i].Count)
                {
                    throw new TestCommandException(
                        TestCommandErrorCode.LoadTxLinearizerCalDataCommandFormatError,
                        this,
                        "Incorrect data sent to AddPhasingData command, Power List and PDM list for range index " + i.ToString()
                        + " are not equal, PDM length = " + txLinPdmList[i].Count.ToString() + " power length = " + txLinPowerList[i].Count.ToString(),
                        TraceEventType.Error);
                }
                PaRangeMapping.Add((byte)paRangeMapping[i]);
                // The step count is recorded before padding; a count above 255 wraps in the byte
                // cast.
                NumberOfSweepPowerSteps.Add((byte)txLinPdmList[i].Count);
                TxLinPdmList.Add(txLinPdmList[i]);
                // Because the caller's list was stored, the zero padding lands in that same list;
                // 40 steps gain 88 zeros. A list already 128 or longer is left as it is.
                for (int j = TxLinPdmList[i].Count; j < 128; j++)
                {
                    TxLinPdmList[i].Add(0);
                }
                TxLinPowerList.Add(new List<ushort>());
                foreach (double item in txLinPowerList[i])
                {
                    // Scaled to hundredths and rounded, so 3.5 is sent as 350.
                    TxLinPowerList[i].Add((ushort)Math.Round((100 * item), 0));
                }
                for (int k = TxLinPowerList[i].Count; k < 128; k++)
                {
                    TxLinPowerList[i].Add(0);
                }
            }
            // Unused ranges get 0xFF markers and all-zero 128-entry tables.
            for (int i = numberOfPaRanges; i < 4; i++)
            {
                PaRangeMapping.Add(0xFF);
                NumberOfSweepPowerSteps.Add(0xFF);
                TxLinPdmList.Add(new List<byte>());
                for (int j = 0; j < 128; j++)
                {
                    TxLinPdmList[i].Add(0);
                }
                TxLinPowerList.Add(new List<ushort>());
                for (int j = 0; j < 128; j++)
                {
                    TxLinPowerList[i].Add(0);
                }
            }
        }

        protected override void ParseResponseData()
        {
            // Status word at offset 10; 1 means the preliminary sweep has not been run.
            ResponseErrorCode = ReceivedDataBytes.ToUInt16(10);
            if (ResponseErrorCode == 1)
            {
                throw new TestCommandException(
                    TestCommandErrorCode.FirstSweepDataIsMissingBeforeEnablingApt,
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
    }
}
