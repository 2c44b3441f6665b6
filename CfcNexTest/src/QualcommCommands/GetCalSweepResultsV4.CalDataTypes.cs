/*
 * Reads and writes the typed calibration sweep result records as flat byte lists. Each
 * DataTypeBase subclass that overrides setData starts at the offset returned by base.setData,
 * reads its fields in a fixed order, advances a running index by each field's width and returns
 * the index just past its last byte; getData starts from base.getData() and appends the same
 * fields in the same order. Variable-length sections are governed by a count read just before
 * them. Nested records receive a GetRange copy of the remaining bytes and return how many they
 * consumed, which the parent adds to its own index.
 */
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QualcommCommands
{
    public partial class GetCalSweepResultsV4 : RfCommand
    {
        public partial class MaxBiasAptLinearizerCalibration : DataTypeBase
        {
            /// <summary>
            /// Reads the linearizer header after the base fields, then NumberOfLinearizerEntries
            /// rows whose layout depends on which flags of LinearizerTableEntry are set. The
            /// returned index points just past the last row byte, so a caller can continue parsing
            /// from there.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                // Field order is fixed: two 4-byte channels, then single-byte PA state and
                // waveform type, then the 4-byte table-entry word and a one-byte row count.
                ReferenceChannel = data.ToUInt32(index);
                index += sizeof(UInt32);

                UpperBoundChannel = data.ToUInt32(index);
                index += sizeof(UInt32);

                PaState = data[index++];
                WaveformType = data[index++];

                // The table-entry word is read before the loop; inside the loop flags 0 to 6 of
                // LinearizerTableEntry decide which columns each row contains.
                _LinearizerTableEntry = data.ToUInt32(index);
                index += sizeof(UInt32);

                NumberOfLinearizerEntries = data[index++];

                // Empties all seven column lists first, so parsing again into the same instance
                // replaces earlier rows instead of appending to them.
                Clear();
                // Columns are interleaved per row, not stored column by column. Example: with only
                // flags 0 and 3 set and 4 entries, each row is a 2-byte RGI followed by a 2-byte
                // signed power, giving 4 bytes per row and 16 in total. A clear flag adds no bytes
                // and leaves its list empty.
                for (int i = 0; i < NumberOfLinearizerEntries; i++)
                {
                    if (LinearizerTableEntry[0])
                    {
                        Rgis.Add(data.ToUInt16(index));
                        index += sizeof(UInt16);
                    }

                    if (LinearizerTableEntry[1])
                    {
                        Biases.Add(data.ToUInt16(index));
                        index += sizeof(UInt16);
                    }

                    if (LinearizerTableEntry[2])
                    {
                        ICQs.Add(data.ToUInt16(index));
                        index += sizeof(UInt16);
                    }

                    if (LinearizerTableEntry[3])
                    {
                        Powers.Add(data.ToInt16(index));
                        index += sizeof(Int16);
                    }

                    if (LinearizerTableEntry[4])
                    {
                        // The IQ offset is the only one-byte column, so index advances by one
                        // rather than by a 16-bit width.
                        IqOffsets.Add(data[index++]);
                    }

                    if (LinearizerTableEntry[5])
                    {
                        FcompIdxs.Add(data.ToUInt16(index));
                        index += sizeof(UInt16);
                    }

                    if (LinearizerTableEntry[6])
                    {
                        DpdIdxs.Add(data.ToUInt16(index));
                        index += sizeof(UInt16);
                    }

                }

                return index;
            }

            /// <summary>
            /// setData calls this before filling the rows; it can also be called on its own to
            /// empty every column list.
            /// </summary>
            public void Clear()
            {
                Rgis.Clear();
                Biases.Clear();
                ICQs.Clear();
                Powers.Clear();
                IqOffsets.Clear();
                FcompIdxs.Clear();
                DpdIdxs.Clear();
            }
        }

        /// <summary>
        /// Holds frequency compensation results where each compensation index carries a fixed block
        /// of 16 signed offsets, one per channel slot.
        /// </summary>
        public class MaxBiasAptFreqCompCalibration : DataTypeBase
        {
            public byte PaState { get; set; }
            public byte WaveFormType { get; set; }
            public byte LinearizerChannelIndex { get; set; }
            public byte FreqCompSweepType { get; set; }
            public UInt16 NumFreqCompIndex { get; set; }
            public List<UInt16> FreqCompIndex { get; set; }
            public List<List<SByte>> FreqCompOffset { get; set; }

            /// <summary>
            /// Every compensation index carries exactly this many offsets in both directions. The
            /// value is not read from the data, so a record with a different count would shift
            /// every field that follows it.
            /// </summary>
            int numChannels = 16;

            public MaxBiasAptFreqCompCalibration(DataResultType.ResultTypes resultType) : base(resultType)
            {
                FreqCompIndex = new List<ushort>();
                FreqCompOffset = new List<List<sbyte>>();
            }

            /// <summary>
            /// Writes the header, then for each of the first NumFreqCompIndex entries its index
            /// value followed by 16 offsets. FreqCompIndex needs at least that many entries and
            /// each FreqCompOffset row at least 16, otherwise indexing throws
            /// ArgumentOutOfRangeException; entries beyond the count are not written.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(PaState);
                data.Add(WaveFormType);
                data.Add(LinearizerChannelIndex);
                data.Add(FreqCompSweepType);
                data.Add(NumFreqCompIndex);   
                for (int i = 0; i < NumFreqCompIndex; i++)
                {
                    data.Add(FreqCompIndex[i]);
                    for (int j = 0; j < numChannels; j++)
                    {
                        // Casting sbyte to byte keeps the bit pattern: -1 is written as 255, and
                        // setData's sbyte cast turns it back into -1.
                        data.Add((byte)FreqCompOffset[i][j]);
                    }
                }
                return data;
            }

            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                PaState = data[index++];
                WaveFormType = data[index++];
                LinearizerChannelIndex = data[index++];
                FreqCompSweepType = data[index++];
                // This count is a 16-bit word, unlike the one-byte counts used by the other
                // records here.
                NumFreqCompIndex = data.ToUInt16(index);
                index += sizeof(UInt16);

                FreqCompIndex.Clear();
                FreqCompOffset.Clear();
                // Each index record is 2 bytes of index plus 16 offset bytes, 18 bytes in all. For
                // example, NumFreqCompIndex of 3 consumes 54 bytes after the header.
                for (int i = 0; i < NumFreqCompIndex; i++)
                {
                    FreqCompIndex.Add(data.ToUInt16(index));
                    index += sizeof(UInt16);


                    FreqCompOffset.Add(new List<sbyte>());
                    for (int j = 0; j < numChannels; j++)
                    {
                        // The cast reinterprets the raw byte as signed, so 200 becomes -56 and
                        // 0x7F stays 127.
                        FreqCompOffset[i].Add((sbyte)data[index++]);
                    }
                }

                return index;
            }
        }

        /// <summary>
        /// Carries a single 16-bit thermistor ADC reading after the base fields.
        /// </summary>
        public class ThermRead : DataTypeBase
        {
            public UInt16 ThermAdcVal { get; set; }

            public ThermRead(DataResultType.ResultTypes resultType) : base(resultType) { }

            public override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(ThermAdcVal);
                return data;
            }

            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                ThermAdcVal = data.ToUInt16(index);
                index += sizeof(UInt16);

                return index;
            }

        }


        /// <summary>
        /// Holds a one-byte channel count followed by that many 32-bit channel numbers.
        /// </summary>
        public class FreqCompChannelList : DataTypeBase
        {
            public byte NumOfChannels { get; set; }
            public List<UInt32> Channels { get; set; }

            public FreqCompChannelList(DataResultType.ResultTypes resultType) : base(resultType) 
            {
                Channels = new List<uint>();
            }

            /// <summary>
            /// Writes NumOfChannels and then every element of Channels. setData reads back exactly
            /// NumOfChannels 32-bit values, so the count and the list length must agree for the
            /// output to parse back correctly.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(NumOfChannels);
                foreach (uint channel in Channels)
                    data.Add(channel);
                return data;
            }

            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumOfChannels = data[index++];

                Channels.Clear();
                for (int i = 0; i < NumOfChannels; i++)
                {
                    Channels.Add(data.ToUInt32(index));
                    // 4 is the width of one UInt32 channel, the same step as sizeof(UInt32) used
                    // elsewhere in this file.
                    index += 4;
                }

                return index;
            }
        }

        /// <summary>
        /// Holds a five-byte header followed by NumDpd nested volterraDpd records, whose size
        /// depends on the record's DataType.
        /// </summary>
        public class xPTVolterraData : DataTypeBase
        {
            public byte PaState { get; set; }
            public byte WaveformType { get; set; }
            public byte ChannelIndex { get; set; }
            public byte XptCalResult { get; set; }
            public byte NumDpd { get; set; }
            public List<volterraDpd> dpds { get; set; }

            public xPTVolterraData(DataResultType.ResultTypes resultType) : base(resultType)
            {
                dpds = new List<volterraDpd>();
            }

            public override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(PaState);
                data.Add(WaveformType);
                data.Add(ChannelIndex);
                data.Add(XptCalResult);
                data.Add(NumDpd);

                foreach (volterraDpd dpd in dpds)
                    data.AddRange(dpd.getData());

                return data;
            }

            /// <summary>
            /// Reads the header, then parses each dpd from the remaining bytes and adds the byte
            /// count it consumed to index.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                PaState = data[index++];
                WaveformType = data[index++];
                ChannelIndex = data[index++];
                XptCalResult = data[index++];
                NumDpd = data[index++];

                dpds.Clear();
                for (int i = 0; i < NumDpd; i++)
                {
                    // DataType from the base class is passed on so that each dpd knows whether a
                    // detrough block follows its taps.
                    volterraDpd dpd = new volterraDpd(DataType);
                    // GetRange copies the remaining bytes into a new list whose position 0 is this
                    // index, and dpd.setData returns the bytes it consumed from that position.
                    // Without detrough, each dpd takes 109 bytes: a 9-byte header (1+4+2+2), 5 I/Q
                    // pairs of 2-byte values (20 bytes) and 20 I/Q pairs (80 bytes).
                    index += dpd.setData(data.GetRange(index,data.Count - index));    
                    dpds.Add(dpd);
                }

                return index;
            }

        }

        /// <summary>
        /// One Volterra DPD kernel set: a header, 5 memoryless I/Q taps, 20 memory I/Q taps and,
        /// for ET data only, 16 detrough values.
        /// </summary>
        public class volterraDpd
        {
            /// <summary>
            /// Fixed at construction; it decides in both getData and setData whether the 16
            /// detrough values are present.
            /// </summary>
            DataTypeBase.DataTypes DataType;
            public byte DpdIndex { get; set; }
            public uint KernelConfig { get; set; }
            public UInt16 MemorylessScaling { get; set; }
            public UInt16 MemoryScaling { get; set; }
            public List<Int16> Memoryless_kw_i { get; set; }
            public List<Int16> Memoryless_kw_q { get; set; }
            public List<Int16> Memory_kw_i { get; set; }
            public List<Int16> Memory_kw_q { get; set; }
            public List<Int16> Detrough { get; set; }

            public volterraDpd(DataTypeBase.DataTypes dataType)
            {
                DataType = dataType;
                Memoryless_kw_i = new List<Int16>();
                Memoryless_kw_q = new List<Int16>();
                Memory_kw_i = new List<Int16>();
                Memory_kw_q = new List<Int16>();
                Detrough = new List<Int16>();
            }

            /// <summary>
            /// Writes the header and then the fixed tap counts. The tap lists need at least 5 and
            /// 20 entries, and Detrough at least 16 for ET data, or indexing throws.
            /// </summary>
            public List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add(DpdIndex);
                data.Add(KernelConfig);
                data.Add(MemorylessScaling);
                data.Add(MemoryScaling);
                for (int i = 0; i < 5; i++)
                {
                    data.Add(Memoryless_kw_i[i]);
                    data.Add(Memoryless_kw_q[i]);
                }
                for (int i = 0; i < 20; i++)
                {
                    data.Add(Memory_kw_i[i]);
                    data.Add(Memory_kw_q[i]);
                }
                // Only TX_ET_VOLTERRA_DATA records carry the detrough block, 16 values of 2 bytes
                // each.
                if (DataType == DataTypeBase.DataTypes.TX_ET_VOLTERRA_DATA)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        data.Add(Detrough[i]);
                    }
                }
                return data;
            }

            /// <summary>
            /// Parses from position 0 of the sub-list handed in by the parent and returns the bytes
            /// consumed, which the caller adds to its own index.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;
                DpdIndex = data[index++];
                KernelConfig = data.ToUInt32(index);
                index += sizeof(UInt32);
                MemorylessScaling = data.ToUInt16(index);
                index += sizeof(UInt16);
                MemoryScaling = data.ToUInt16(index);
                index += sizeof(UInt16);

                Memoryless_kw_i.Clear();
                Memoryless_kw_q.Clear();
                for (int i = 0; i < 5; i++)
                {
                    Memoryless_kw_i.Add(data.ToInt16(index));
                    index += sizeof(Int16);
                    Memoryless_kw_q.Add(data.ToInt16(index));
                    index += sizeof(Int16);
                }

                Memory_kw_i.Clear();
                Memory_kw_q.Clear();
                for (int i = 0; i < 20; i++)
                {
                    Memory_kw_i.Add(data.ToInt16(index));
                    index += sizeof(Int16);
                    Memory_kw_q.Add(data.ToInt16(index));
                    index += sizeof(Int16);
                }

                // With detrough the record grows by 32 bytes, from 109 to 141.
                if (DataType == DataTypeBase.DataTypes.TX_ET_VOLTERRA_DATA)
                {
                    // Detrough is cleared only inside this branch; for other data types it keeps
                    // whatever it already held.
                    Detrough.Clear();
                    for (int i = 0; i < 16; i++)
                    {
                        Detrough.Add(data.ToInt16(index));
                        index += sizeof(Int16);
                    }
                }
                return index;
            }
        }

        /// <summary>
        /// Adds no fields of its own; reading and writing are whatever DataTypeBase does for the
        /// given result type.
        /// </summary>
        public class xptDpdData : DataTypeBase
        {
            public xptDpdData(DataResultType.ResultTypes resultType) : base(resultType) { }

        }


        /// <summary>
        /// Holds FBRx debug results: channel, PA state, waveform, a 32-bit mask and
        /// NumberOfLinearizerEntries pairs of FBRx mode and hardware gain.
        /// </summary>
        public class txFbrxDebugInfo : DataTypeBase
        {
            public uint ReferenceChannel { get; set; }
            public byte PaState { get; set; }
            public byte WaveformType { get; set; }
            /// <summary>
            /// The constructor does not create this BitArray, so it stays null until
            /// _FbrxDebugInfoMask is assigned; reading that packed value, and therefore calling
            /// getData, needs an assignment first.
            /// </summary>
            public BitArray FbrxDebugInfoMask { get; set; }
            /// <summary>
            /// Packed 32-bit view of FbrxDebugInfoMask, converted in both directions through the
            /// BitArray.
            /// </summary>
            public uint _FbrxDebugInfoMask {
                get {
                    int[] pArray = new int[1];
                    // BitArray.CopyTo into an int array packs bit 0 into the least significant
                    // bit, so bits 0 and 2 set give 5.
                    FbrxDebugInfoMask.CopyTo(pArray, 0);
                    return (uint)pArray[0];
                }
                set
                {
                    UInt32[] UInt32Array = new UInt32[1];
                    UInt32Array[0] = value;
                    // BitConverter.GetBytes yields 4 bytes in host byte order, and
                    // BitArray(byte[]) takes bits from the least significant bit of the first byte
                    // upward, giving 32 flags. On a little-endian host bit i of the value becomes
                    // flag i, so the getter returns the value that was set.
                    FbrxDebugInfoMask = new System.Collections.BitArray(System.BitConverter.GetBytes(UInt32Array[0]));
                }
            }

            public byte NumberOfLinearizerEntries { get; set; }
            public List<byte> FbrxModes { get; set; }
            public List<UInt16> FBRxHwGain { get; set; }


            public txFbrxDebugInfo(DataResultType.ResultTypes resultType) : base(resultType)
            {
                FbrxModes = new List<byte>();
                FBRxHwGain = new List<UInt16>();
            }

            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(ReferenceChannel);
                data.Add(PaState);
                data.Add(WaveformType);
                data.Add(_FbrxDebugInfoMask);
                data.Add(NumberOfLinearizerEntries);
                // FbrxModes and FBRxHwGain each need at least NumberOfLinearizerEntries entries.
                // Each entry is written as its mode followed by its gain.
                for (int i = 0; i < NumberOfLinearizerEntries; i++)
                {
                    data.Add(FbrxModes[i]);
                    data.Add(FBRxHwGain[i]);
                }
                return data;
            }

            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                ReferenceChannel = data.ToUInt32(index);
                index += sizeof(UInt32);
                PaState = data[index++];
                WaveformType = data[index++];

                // Assigning through the packed property replaces the whole BitArray with one built
                // from the 32-bit word.
                _FbrxDebugInfoMask = data.ToUInt32(index);
                index += sizeof(UInt32);

                NumberOfLinearizerEntries = data[index++];

                Clear();
                // Each entry is a 1-byte mode plus a 2-byte gain, 3 bytes in all, so 10 entries
                // consume 30 bytes.
                for (int i = 0; i < NumberOfLinearizerEntries; i++)
                {
                    FbrxModes.Add(data[index++]);
                    FBRxHwGain.Add(data.ToUInt16(index));
                    index += sizeof(UInt16);
                }

                return index;
            }

            public void Clear()
            {
                FbrxModes.Clear();
                FBRxHwGain.Clear();
            }
        }

        /// <summary>
        /// Holds RX frequency compensation results: cal type, a channel list, split information, an
        /// LNA state mask and per-state offset lists for each channel.
        /// </summary>
        public class rxFreqComp : DataTypeBase
        {
            public UInt16 CalType { get; set; }
            public byte NumChans { get; set; }
            public List<uint> Channels { get; set; }
            public byte NumSplits {get; set;}
            public byte NumChansForSplit { get; set; }
            public List<uint> ValidChannelsForSplit { get; set; }
            public UInt16 LnaStateMask { get; set; }
            /// <summary>
            /// Derived from LnaStateMask rather than stored: each set bit from 0 to 15 contributes
            /// its bit number, so a mask of 0x0005 yields [0, 2].
            /// </summary>
            public List<byte> LnaStates { get {
                     List<byte> list = new List<byte>();
         
                     for(int i=0; i<16; i++)
                     {
                         if ((LnaStateMask & (int)Math.Pow(2, i)) == (int)Math.Pow(2, i))
                         {
                             list.Add((byte)i);
                         }
                     }
                     return list;
                }
                private set { /*do not allow to be set, it's a derived variable, set the LnaStateMask property */}

            }
            public UInt16 ConcurrentDeviceMask { get; set; }
            /// <summary>
            /// Keyed by LNA state number; each list holds one offset per channel in the order of
            /// Channels, as setData builds it.
            /// </summary>
            public Dictionary<int, List<short>> LnaOffsets { get; set; }

            public rxFreqComp(DataResultType.ResultTypes resultType) : base(resultType)
            {
                Channels = new List<uint>();
                ValidChannelsForSplit = new List<uint>();
                LnaOffsets = new Dictionary<int, List<short>>();
            }

            /// <summary>
            /// The split count byte is always written, but the split channel count and list are
            /// added only when NumSplits is above zero.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(CalType);
                data.Add(NumChans);
                foreach (UInt32 channel in Channels)
                    data.Add(channel);
                data.Add(NumSplits);
                if (NumSplits > 0)
                {
                    data.Add(NumChansForSplit);
                    foreach (UInt32 channel in ValidChannelsForSplit)
                        data.Add(channel);
                }
                data.Add(LnaStateMask);
                data.Add(ConcurrentDeviceMask);
                int index = 0;
                // Only bits 0 to 7 of LnaStateMask select offset lists here, even though LnaStates
                // reports bits up to 15. For each set bit, in ascending order, NumChans values
                // from that state's list are written. Every selected state must exist as a key
                // with at least NumChans entries, or the lookup throws.
                for (int i = 0; i < 8; i++)
                {
                    int power = (int)Math.Pow(2, i);
                    if ((power & LnaStateMask) == power)
                    {
                        for (int j = 0; j < NumChans; j++)
                        {
                            data.Add(LnaOffsets[i][j]);
                        }
                        index++;
                    }
                }
                return data;
            }

            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                CalType = data.ToUInt16(index);
                index += sizeof(UInt16);

                NumChans = data[index++];
                Channels.Clear();
                for (int i = 0; i < NumChans; i++)
                {
                    Channels.Add(data.ToUInt32(index));
                    index += sizeof(UInt32);
                }
                // Any nonzero split count stops parsing with a message box and
                // TestCommandException, so setData never fills NumChansForSplit or
                // ValidChannelsForSplit.
                NumSplits = data[index++];
                if (NumSplits != 0)
                {
                    MessageBox.Show("The FTM_CONFIG_AND_EXEC_CAL_SWEEP command DATA RESPONSE for RX Freq Comp does not support multiple splits currently.  The 80-VA888-1 documentation is not currently complete","CODE UPDATE NEEDED", MessageBoxButtons.OK);
                    throw new testcommandsharp.TestCommandException();
                }
                LnaStateMask = data.ToUInt16(index);
                index += sizeof(UInt16);

                ConcurrentDeviceMask = data.ToUInt16(index);
                index += sizeof(UInt16);

                LnaOffsets.Clear();
                // lnaOffsetsData gets one list per channel. lnaStates records the selected state
                // numbers only while reading the first channel, because every channel uses the
                // same mask.
                List<List<Int16>> lnaOffsetsData = new List<List<short>>();
                List<int> lnaStates = new List<int>();
               
                // The input is read channel by channel: for each channel, one signed 16-bit offset
                // per set bit among bits 0 to 7, in ascending order. Example: NumChans 2 with mask
                // 0x0003 reads ch0/state0, ch0/state1, ch1/state0, ch1/state1, 8 bytes in all.
                for (int i = 0; i < NumChans; i++)
                {
                    lnaOffsetsData.Add(new List<short>());
                    for (int j = 0; j < 8; j++)
                    {
                        int power = (int)Math.Pow(2, j);
                        if ((LnaStateMask & power) == power)
                        {
                            if (i == 0)
                            {
                                lnaStates.Add(j); 
                            }
                            lnaOffsetsData[i].Add(data.ToInt16(index));
                            index += sizeof(Int16);
                        } 
                    }
                }
                // Turns the per-channel lists into per-state lists. In the example, LnaOffsets[0]
                // becomes [ch0/state0, ch1/state0] and LnaOffsets[1] becomes [ch0/state1,
                // ch1/state1]. The loop reads lnaOffsetsData[0], so with NumChans of zero that
                // index throws ArgumentOutOfRangeException.
                for (int i = 0; i < lnaOffsetsData[0].Count; i++)
                {
                    // This local hides the Channels property; it collects one state's offsets
                    // across all channels.
                    List<Int16> Channels = new List<Int16>();
                    for (int j = 0; j < NumChans; j++)
                    {
                        Channels.Add(lnaOffsetsData[j][i]);
                    }
                    LnaOffsets.Add(lnaStates[i],Channels);

                }

                return index;
            }
        }

        /// <summary>
        /// Three-level FBRx gain result tree: modes contain channels, and channels contain gain
        /// states. At each level an order list keeps the sequence read from the data, and a
        /// dictionary gives keyed lookup.
        /// </summary>
        public class fbrxGainCal : DataTypeBase
        {
            public byte NumOfFbrxModes { get; set; }
            /// <summary>
            /// getData writes modes in this list's order, so every number in it must also be a key
            /// in fbrxModes.
            /// </summary>
            public List<byte> fbrxModeOrder { get; set; }
            public Dictionary<byte, fbrxMode> fbrxModes { get; set; }

            public fbrxGainCal(DataResultType.ResultTypes resultType) : base(resultType)
            {
                fbrxModeOrder = new List<byte>();
                fbrxModes = new Dictionary<byte, fbrxMode>();
            }


            public override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(NumOfFbrxModes);
                foreach (byte fbrxModeNumber in fbrxModeOrder)
                    data.AddRange(fbrxModes[fbrxModeNumber].getData());
                return data;
            }

            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumOfFbrxModes = data[index++];

                fbrxModeOrder.Clear();
                fbrxModes.Clear();
                for (int i = 0; i < NumOfFbrxModes; i++)
                {
                    fbrxMode mode = new fbrxMode();
                    // Same nested pattern as the Volterra record: the mode parses a copy of the
                    // remaining bytes and returns its size, which advances index.
                    index += mode.setData(data.GetRange(index, data.Count - index));
                    fbrxModeOrder.Add(mode.FbrxMode);
                    // Dictionary.Add throws ArgumentException if two modes in one record share a
                    // mode number.
                    fbrxModes.Add(mode.FbrxMode, mode);
                }
                return index;
            }
        }

        /// <summary>
        /// One FBRx mode: a mode byte, a channel count and that many fbrxChannel records, kept both
        /// in read order and keyed by channel number.
        /// </summary>
        public class fbrxMode
        {
            public byte FbrxMode { get; set; }
            public byte NumChannels { get; set; }
            public List<uint> ChannelOrder { get; set; }
            public Dictionary<uint, fbrxChannel> fbrxChannels { get; set; }

            public fbrxMode()
            {
                ChannelOrder = new List<uint>();
                fbrxChannels = new Dictionary<uint, fbrxChannel>();
            }

            /// <summary>
            /// Channels are written in ChannelOrder order; each entry must be a key in
            /// fbrxChannels.
            /// </summary>
            public List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add(FbrxMode);
                data.Add(NumChannels);

                foreach (uint channel in ChannelOrder)
                    data.AddRange(fbrxChannels[channel].getData());

                return data;
            }

            /// <summary>
            /// Parses from position 0 of its sub-list and returns the bytes consumed, including
            /// those of every nested channel.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;
                FbrxMode = data[index++];
                NumChannels = data[index++];
                ChannelOrder.Clear();
                fbrxChannels.Clear();
                for (int i = 0; i < NumChannels; i++)
                {
                    fbrxChannel channel = new fbrxChannel();
                    index += channel.setData(data.GetRange(index, data.Count - index));
                    ChannelOrder.Add(channel.Channel);
                    // A repeated channel number within one mode makes Dictionary.Add throw.
                    fbrxChannels.Add(channel.Channel, channel);
                }

                return index;
            }

        }
        /// <summary>
        /// One FBRx channel: a 4-byte channel number, a gain state count and that many
        /// fbrxGainState records.
        /// </summary>
        public class fbrxChannel
        {          
            public uint Channel { get; set; }
            public byte NumGainStates { get; set; }
            public List<byte> fbrxGainStateOrder { get; set; }
            public Dictionary<byte, fbrxGainState> fbrxGainStates { get; set; }

            public fbrxChannel()
            {
                fbrxGainStateOrder = new List<byte>();
                fbrxGainStates = new Dictionary<byte, fbrxGainState>();
            }

            public List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add(Channel);
                data.Add(NumGainStates);
                foreach (byte gainState in fbrxGainStateOrder)
                    data.AddRange(fbrxGainStates[gainState].getData());

                return data;
            }

            /// <summary>
            /// The channel number is read before the gain state count, matching the order in
            /// getData; the return value is this channel's total size.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;

                Channel = data.ToUInt32(index);
                index += sizeof(UInt32);
                NumGainStates = data[index++];
                fbrxGainStateOrder.Clear();
                fbrxGainStates.Clear();
                for (int i = 0; i < NumGainStates; i++)
                {
                    fbrxGainState channel = new fbrxGainState();
                    index += channel.setData(data.GetRange(index, data.Count - index));
                    fbrxGainStateOrder.Add(channel.FbrxGainState);
                    // A repeated gain state number within one channel makes Dictionary.Add throw.
                    fbrxGainStates.Add(channel.FbrxGainState, channel);
                }

                return index;
            }
        }


        /// <summary>
        /// Fixed-size gain state record of 23 bytes: three single bytes, four 16-bit signed values
        /// (8 bytes) and three 32-bit signed values (12 bytes).
        /// </summary>
        public class fbrxGainState
        {
            public byte FbrxGainState { get; set; }
            public byte PredetIndex { get; set; }
            public byte TruncBits { get; set; }
            public Int16 HwGain { get; set; }
            public Int16 SwGain { get; set; }
            public Int16 TxFePower { get; set; }
            public Int16 GainDelta { get; set; }
            public Int32 NominalTxPower { get; set; }
            public Int32 NominalFbrxGain { get; set; }
            public Int32 LsError { get; set; }
            public List<byte> getData()
            {
                
                // The three single-byte fields go in directly through the list initializer; the
                // wider values follow through the Add overloads in the same order setData reads
                // them.
                List<byte> data = new List<byte> { FbrxGainState, PredetIndex, TruncBits };
                data.Add(HwGain);
                data.Add(SwGain);
                data.Add(TxFePower);
                data.Add(GainDelta);
                data.Add(NominalTxPower);
                data.Add(NominalFbrxGain);
                data.Add(LsError);
                return data;
            }

            /// <summary>
            /// Always consumes 23 bytes and returns that count to the enclosing channel.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;

                FbrxGainState = data[index++];
                PredetIndex = data[index++];
                TruncBits = data[index++];
                HwGain = data.ToInt16(index);
                index += sizeof(Int16);
                SwGain = data.ToInt16(index);
                index += sizeof(Int16);
                TxFePower = data.ToInt16(index);
                index += sizeof(Int16);
                GainDelta = data.ToInt16(index);
                index += sizeof(Int16);
                NominalTxPower = data.ToInt32(index);
                index += sizeof(Int32);
                NominalFbrxGain = data.ToInt32(index);
                index += sizeof(Int32);
                LsError = data.ToInt32(index);
                index += sizeof(Int32);

                return index;
            }
        }

        /// <summary>
        /// FBRx DC calibration tree with the same mode, channel and gain state nesting as
        /// fbrxGainCal, stored in public fields.
        /// </summary>
        public class fbrxDcCal : DataTypeBase
        {
            /// <summary>
            /// Plain field set by setData; getData writes it as given, independent of how many
            /// modes FbrxModeOrder holds.
            /// </summary>
            public byte NumFbrxModes;
            public List<byte> FbrxModeOrder { get; set; }

            public Dictionary<byte, FbrxDcModeData> FbrxModeData;

            public fbrxDcCal(DataResultType.ResultTypes resultType) : base(resultType)
            {
                NumFbrxModes = 0;
                FbrxModeOrder = new List<byte>();
                FbrxModeData = new Dictionary<byte, FbrxDcModeData>() ;
            }

            public override List<byte> getData()
            {
                List<byte> retVal = base.getData();
                retVal.Add(NumFbrxModes);
                foreach (byte item in FbrxModeOrder)
                    retVal.AddRange(FbrxModeData[item].getData());
                return retVal;
            }

            /// <summary>
            /// Each mode parses a copy of the remaining bytes; the count it returns advances index,
            /// and its mode byte becomes both an order entry and a dictionary key.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumFbrxModes = data[index++];
                FbrxModeData.Clear();
                FbrxModeOrder.Clear();
                for (int i = 0; i < NumFbrxModes; i++)
                {
                    FbrxDcModeData modeData = new FbrxDcModeData();
                    index += modeData.setData(data.GetRange(index, data.Count - index));
                    FbrxModeOrder.Add(modeData.FbrxMode);
                    // A repeated mode number makes Dictionary.Add throw ArgumentException.
                    FbrxModeData.Add(modeData.FbrxMode, modeData);
                }

                return index;
            }
        }
        /// <summary>
        /// One DC mode: a mode byte, a channel count and that many FbrxDcChannelData records, in
        /// read order and keyed by channel.
        /// </summary>
        public class FbrxDcModeData
        {
            public byte FbrxMode;
            public byte NumChannels;
            public List<uint> FbrxChannelOrder;

            public Dictionary<uint, FbrxDcChannelData> FbrxChannelData;

            public FbrxDcModeData()
            {
                FbrxMode = 0;
                NumChannels = 0;
                FbrxChannelOrder = new List<uint>();
                FbrxChannelData = new Dictionary<uint, FbrxDcChannelData>();
            }

            /// <summary>
            /// Writes channels in FbrxChannelOrder order; each entry must be a key in
            /// FbrxChannelData.
            /// </summary>
            public List<byte> getData()
            {
                List<byte> retVal = new List<byte>();
                retVal.Add(FbrxMode);
                retVal.Add(NumChannels);
                foreach (UInt32 item in FbrxChannelOrder)
                    retVal.AddRange(FbrxChannelData[item].getData());
                return retVal;
            }

            /// <summary>
            /// Parses from position 0 of its sub-list and returns the total bytes consumed, so the
            /// parent can advance past this mode.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;
                FbrxMode = data[index++];
                NumChannels = data[index++];
                FbrxChannelData.Clear();
                FbrxChannelOrder.Clear();
                for (int i = 0; i < NumChannels; i++)
                {
                    FbrxDcChannelData channelData = new FbrxDcChannelData();
                    // The count returned by the channel's setData advances index to the start of
                    // the next channel.
                    index += channelData.setData(data.GetRange(index, data.Count - index));
                    FbrxChannelOrder.Add(channelData.Channel);
                    FbrxChannelData.Add(channelData.Channel, channelData);
                }
                return index;
            }
        }
        public partial class FbrxDcChannelData
        {
            /// <summary>
            /// 32-bit channel number, written first by getData and used as the key in the parent
            /// mode's dictionary.
            /// </summary>
            public UInt32 Channel;
            public byte NumGainStates;
            public List<byte> FbrxGainStateOrder;
            
            public Dictionary<byte,FbrxDcGainStateData> FbrxGainStateData;

            public FbrxDcChannelData()
            {
                Channel = 0;
                NumGainStates = 0;
                FbrxGainStateOrder = new List<byte>();
                FbrxGainStateData = new Dictionary<byte, FbrxDcGainStateData>();
            }

            /// <summary>
            /// Writes the channel number and gain state count, then each gain state's bytes in
            /// FbrxGainStateOrder order; each entry must be a key in FbrxGainStateData.
            /// </summary>
            public List<byte> getData()
            {
                List<byte> retVal = new List<byte>();
                retVal.Add(Channel);
                retVal.Add(NumGainStates);
                foreach (byte item in FbrxGainStateOrder)
                    retVal.AddRange(FbrxGainStateData[item].getData());
                return retVal;
            }
        }

    }
}
