/*
 * Decodes and re-encodes the byte payloads of calibration sweep results: FBRX DC data per channel
 * and gain state, several XPT result kinds, FD RX RSB and IP2 per-bandwidth data, and the XPT and
 * RX-measure response payloads. Each setData reads fields in a fixed order from a byte list and
 * returns how far it got, and each getData appends the same fields in the same order, so the two
 * must always change together. DataTypeBase subclasses begin after the header that base.setData
 * reads and return an absolute index. The standalone nested records instead receive a GetRange
 * slice that starts at their own first byte, and their parent adds the returned count to its own
 * index. Counts and bit masks read early decide how many nested records follow, so changing one
 * record's width shifts every field after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Pritatro.DraleBex.Conversions;


namespace QualcommCommands
{
    public partial class GetCalSweepResultsV4 : RfCommand
    {
        //Each sweep segment produces results

        //Each payload type has there own defined object

        //FBRX DC results per channel
        public partial class FbrxDcChannelData
        {
            /// <summary>
            /// Layout is a 4-byte channel, a 1-byte gain-state count, then that many 9-byte
            /// gain-state records. For 2 gain states it consumes 4 + 1 + 2*9 = 23 bytes. Offsets
            /// start at zero, so callers pass a slice that begins at this record.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;

                Channel = data.ToUInt32(index);
                index += 4;

                NumGainStates = data[index++];
                // Both collections are cleared so that parsing again replaces earlier results
                // instead of appending to them.
                FbrxGainStateData.Clear();
                FbrxGainStateOrder.Clear();
                for (int i = 0; i < NumGainStates; i++)
                {
                    FbrxDcGainStateData gainState = new FbrxDcGainStateData();

                    // The child sees a slice starting at its own first byte. The count it reports
                    // consumed moves this record's index on to the next gain state.
                    index += gainState.setData(data.GetRange(index, data.Count - index));
                    // The order list keeps gain states in the order they arrived in the payload,
                    // alongside the lookup keyed by gain state.
                    FbrxGainStateOrder.Add(gainState.FbrxGainState);
                    FbrxGainStateData.Add(gainState.FbrxGainState, gainState);
                }

                return index;
            }
        }

        //FBRX DC results per gain state
        public class FbrxDcGainStateData
        {
            public byte FbrxGainState;
            public Int16 Dc_I;
            public Int16 Dc_Q;
            public Int32 Reserved;

            public FbrxDcGainStateData()
            {
                FbrxGainState = 0;
                Dc_I = 0;
                Dc_Q = 0;
                Reserved = 0;
            }

            public List<byte> getData()
            {
                List<byte> data = new List<byte> { FbrxGainState };

                data.Add(Dc_I);
                data.Add(Dc_Q);
                data.Add(Reserved);

                return data;
            }

            /// <summary>
            /// Reads 1 + 2 + 2 + 4 = 9 bytes from offset zero and returns 9, which the channel
            /// record adds to its own index.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;

                FbrxGainState = data[index++];

                Dc_I = data.ToInt16(index);
                index += 2;

                Dc_Q = data.ToInt16(index);
                index += 2;

                Reserved = data.ToInt32(index);
                index += 4;

                return index;
            }
        }

        //XPT Mode command responses
        public class xptMode : DataTypeBase
        {
            public byte XptMode { get; set; }

            public xptMode(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
            }

            /// <summary>
            /// Appends the single mode byte after whatever header base.getData produced.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(this.XptMode);

                return data;
            }

            /// <summary>
            /// base.setData returns the index just past the shared result header, so the mode is
            /// the next byte and the returned index is one past it.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                XptMode = data[index++];

                return index;
            }
        }

        //XPT Stage 1 measurements
        public class xptStg1Pwr : DataTypeBase
        {
            public byte NumOfMeasurements { get; set; }
            public List<Int16> Powers { get; set; }

            public xptStg1Pwr(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                Powers = new List<Int16>();
            }

            /// <summary>
            /// The count byte comes from NumOfMeasurements while the loop writes every element of
            /// Powers, so the two must agree for setData to read the output back.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(this.NumOfMeasurements);

                foreach (var elem in Powers)
                {
                    data.Add(elem);
                }

                return data;
            }

            /// <summary>
            /// Reads a count byte, then that many signed 2-byte powers. For 3 measurements it reads
            /// 1 + 3*2 = 7 bytes after the header.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumOfMeasurements = data[index++];

                // Cleared first so a second parse does not append to the powers from an earlier
                // one.
                Powers.Clear();
                for (int i = 0; i < NumOfMeasurements; i++)
                {
                    Powers.Add(data.ToInt16(index));
                    index +=2;
                }

                return index;
            }
        }

        //XPT Stage 1 DPD results
        public class xptStg1DpdRes : DataTypeBase
        {
            public byte NumOfDpds { get; set; }
            public List<byte> DpdIndex { get; set; }
            public List<ushort> NumOfBytes { get; set; }
            public List<List<byte>> DpdData { get; set; }

            public xptStg1DpdRes(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                DpdIndex = new List<byte>();
                NumOfBytes = new List<ushort>();
                DpdData = new List<List<byte>>();
            }

            /// <summary>
            /// Writes each entry as an index byte, a 2-byte length, then exactly that many data
            /// bytes. DpdIndex, NumOfBytes and DpdData need at least NumOfDpds entries, and each
            /// DpdData list needs at least its stated length, or the indexing throws.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(this.NumOfDpds);
                for (int i = 0; i < NumOfDpds; i++)
                {
                    data.Add(DpdIndex[i]);
                    data.Add(NumOfBytes[i]);
                    for (int j = 0; j < NumOfBytes[i]; j++)	
                    {
                        data.Add(DpdData[i][j]);
                    }
                }

                return data;
            }

            /// <summary>
            /// Each entry takes 3 + N bytes. For an entry with N = 4 data bytes, the index moves by
            /// 1 + 2 + 4 = 7.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumOfDpds = data[index++];

                DpdIndex.Clear();
                NumOfBytes.Clear();
                DpdData.Clear();
                for (int i = 0; i < NumOfDpds; i++)
                {
                    DpdIndex.Add(data[index++]);
                    NumOfBytes.Add(data.ToUInt16(index));
                    index += 2;
                    // The inner list is added before it is filled, so DpdData[i] lines up with
                    // DpdIndex[i] and NumOfBytes[i].
                    DpdData.Add(new List<byte>());
                    for (int j = 0; j < NumOfBytes[i]; j++)
                    {
                        DpdData[i].Add(data[index++]);
                    }
                }

                return index;
            }

        }

        //XPT M-line response
        public class xptMlineResultTable : DataTypeBase
        {
            public byte NumOfRows { get; set; }
            public List<byte> Rgi { get; set; }
            public List<uint> Bias { get; set; }
            public List<Int32> Power { get; set; }
            public List<Int16> IqOffset { get; set; }
            public List<uint> DbgMask { get; set; }

            public xptMlineResultTable(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                Rgi = new List<byte>();
                Bias = new List<uint>();
                Power = new List<Int32>();
                IqOffset = new List<Int16>();
                DbgMask = new List<uint>();
            }

            /// <summary>
            /// Rows are written field by field in the order setData reads them, so every parallel
            /// list needs at least NumOfRows entries.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(this.NumOfRows);

                for (int i = 0; i < NumOfRows; i++)
                {
                    data.Add(Rgi[i]);
                    data.Add(Bias[i]);
                    data.Add(Power[i]);
                    data.Add(IqOffset[i]);
                    data.Add(DbgMask[i]);
                }

                return data;
            }

            /// <summary>
            /// Each row is 1 + 4 + 4 + 2 + 4 = 15 bytes: RGI, bias, power, IQ offset and debug
            /// mask. Three rows consume 1 + 45 = 46 bytes after the header.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumOfRows = data[index++];

                // The five parallel lists are cleared together so that index i refers to the same
                // row in each of them.
                Rgi.Clear();
                Bias.Clear();
                Power.Clear();
                IqOffset.Clear();
                DbgMask.Clear();
                for (int i = 0; i < NumOfRows; i++)
                {
                    Rgi.Add(data[index++]);
                    Bias.Add(data.ToUInt32(index));
                    index += 4;
                    Power.Add(data.ToInt32(index));
                    index += 4;
                    IqOffset.Add(data.ToInt16(index));
                    index += 2;
                    DbgMask.Add(data.ToUInt32(index));
                    index += 4;
                }

                return index;
            }
        }
        
        //XPT Select Calc/Meas results
        public class xptSelectCalcOrMeas : DataTypeBase
        {
            public byte NumRows { get; set; }
            public List<byte> Valid { get; set; }
            public List<byte> Rgi { get; set; }
            public List<Int16> Power { get; set; }
            public List<uint> Bias { get; set; }
            public List<ushort> IqOffset { get; set; }

            public xptSelectCalcOrMeas(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                Valid = new List<byte>();
                Rgi = new List<byte>();
                Power = new List<Int16>();
                Bias = new List<uint>();
                IqOffset = new List<ushort>();
            }

            /// <summary>
            /// As with the M-line table, each parallel list must hold at least NumRows entries,
            /// because every row is written by index.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(this.NumRows);

                for (int i = 0; i < NumRows; i++)
                {
                    data.Add(Valid[i]);
                    data.Add(Rgi[i]);
                    data.Add(Power[i]);
                    data.Add(Bias[i]);
                    data.Add(IqOffset[i]);
                }

                return data;
            }

            /// <summary>
            /// Each row is 1 + 1 + 2 + 4 + 2 = 10 bytes: valid flag, RGI, signed power, bias and IQ
            /// offset. Two rows consume 1 + 20 = 21 bytes after the header. Unlike the M-line
            /// table, the IQ offset here is read as unsigned.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumRows = data[index++];

                Valid.Clear();
                Rgi.Clear();
                Power.Clear();
                Bias.Clear();
                IqOffset.Clear();
                for (int i = 0; i < NumRows; i++)
                {
                    Valid.Add(data[index++]);
                    Rgi.Add(data[index++]);
                    Power.Add(data.ToInt16(index));
                    index += 2;
                    Bias.Add(data.ToUInt32(index));
                    index += 4;
                    IqOffset.Add(data.ToUInt16(index));
                    index += 2;
                }

                return index;
            }
        }

        //Slope results
        public class xptSlope : DataTypeBase
        {
            public Int32 VoutVin_A { get; set; }
            public Int32 VoutVin_B { get; set; }
            public Int32 VoutVin_C { get; set; }
            public Int32 VccVin_D { get; set; }
            public Int32 VccVin_E { get; set; }
            public Int32 VccVin_F { get; set; }

            public xptSlope(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
            }

            /// <summary>
            /// Writes the six values in declared order, which is the order setData reads them.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(VoutVin_A);
                data.Add(VoutVin_B);
                data.Add(VoutVin_C);
                data.Add(VccVin_D);
                data.Add(VccVin_E);
                data.Add(VccVin_F);

                return data;
            }

            /// <summary>
            /// Six signed 4-byte values with no count field, so this payload is always 24 bytes
            /// after the header.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                VoutVin_A = data.ToInt32(index);
                index += 4;
                VoutVin_B = data.ToInt32(index);
                index += 4;
                VoutVin_C = data.ToInt32(index);
                index += 4;
                VccVin_D = data.ToInt32(index);
                index += 4;
                VccVin_E = data.ToInt32(index);
                index += 4;
                VccVin_F = data.ToInt32(index);
                index += 4;

                return index;
            }
        }

        //MLine Debug Mask results
        public class xptMlineDebugMask : DataTypeBase
        {
            public uint MLineDebugMask { get; set; }

            public xptMlineDebugMask(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                
            }

            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(this.MLineDebugMask);

                return data;
            }

            /// <summary>
            /// Reads one 4-byte mask after the header and returns the index past it.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                this.MLineDebugMask = data.ToUInt32(index);
                index += 4;

                return index;
            }
        }

        //Composite Power points
        public class xptCompPts : DataTypeBase
        {
            public byte NumRows { get; set; }
            public List<byte> CompPoints { get; set; }

            public xptCompPts(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                CompPoints = new List<byte>();
            }

            /// <summary>
            /// Each composite point is a single byte. The count byte comes from NumRows while the
            /// loop writes every CompPoints element, so the two must match.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(this.NumRows);

                foreach (var elem in CompPoints)
                {
                    data.Add(elem);
                }

                return data;
            }

            /// <summary>
            /// Reads a count byte, then one byte per point, so 5 points take 6 bytes after the
            /// header.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                NumRows = data[index++];

                CompPoints.Clear();
                for (int i = 0; i < NumRows; i++)
                {
                    CompPoints.Add(data[index++]);
                }

                return index;
            }
        }

        //ET Delay
        public class xptEtDelay : DataTypeBase
        {
            public Int32 ETDelay { get; set; }

            public xptEtDelay(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
            }

            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(ETDelay);

                return data;
            }

            /// <summary>
            /// The delay is one signed 4-byte value read straight after the header.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                ETDelay = data.ToInt32(index);
                index += 4;
                return index;
            }
        }

        public class fdRxRsbData : DataTypeBase
        {
            /// <summary>
            /// Adds 4 channel bytes, 3 more bytes, then each bandwidth's own size. With two
            /// bandwidths of one offset each, this gives 4 + 3 + 22 + 22 = 51.
            /// </summary>
            public int size
            {
                get
                {
                    int size = 4;                                       // Channel                
                    size += 3;                                                                   // Number of BWs + header

                    foreach (rsbBwType bw in BwTypes)
                        size += bw.size;

                    return size;
                }
            }

            /// <summary>
            /// Computes an expected length from counts alone, without an instance: 9, plus
            /// rsbBwType.sizeOf for each bandwidth. It treats every bandwidth as having the same
            /// offset count. For 2 bandwidths with 1 offset each, it gives 9 + 2*22 = 53.
            /// </summary>
            public static int sizeOf(int numBws, int numFreqOffsets) { return 9 + numBws * rsbBwType.sizeOf(numFreqOffsets); }            // .. + resultHeader

            public uint Channel { get; set; }
            public byte NumBW { get; set; }
            public List<rsbBwType> BwTypes { get; set; }

            public fdRxRsbData(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                BwTypes = new List<rsbBwType>();
            }

            /// <summary>
            /// Writes the channel, the bandwidth count, then every BwTypes entry. The count byte
            /// comes from NumBW, not from BwTypes.Count.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(Channel);
                data.Add(NumBW);
                foreach (rsbBwType bw in BwTypes)
                {
                    data.AddRange(bw.getData());
                }

                return data;
            }

            /// <summary>
            /// After the header come a 4-byte channel, a count byte, then that many variable-length
            /// bandwidth records. Each record is parsed from a slice that starts at its own first
            /// byte.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                Channel = data.ToUInt32(index);
                index += 4;

                NumBW = data[index++];
                BwTypes.Clear();
                for (int i = 0; i < NumBW; i++)
                {
                    rsbBwType bw = new rsbBwType();

                    // Each bandwidth's length depends on its own offset count, so only the
                    // consumed count it returns tells where the next one starts.
                    index += bw.setData(data.GetRange(index, data.Count - index));
                    BwTypes.Add(bw);
                }

                return index;
            }
        }

        /// <summary>
        /// One bandwidth record inside the RSB result: a 6-byte head of type, error mask, debug
        /// mask and offset count, followed by 16-byte offset records.
        /// </summary>
        public class rsbBwType 
        {
            public int size
            {
                // Derived from NumLoFreqOffsets rather than from the list, so it matches what
                // setData read. The setter discards any value given to it.
                get { return sizeOf(NumLoFreqOffsets); }
                private set { }
            }

            /// <summary>
            /// 6 head bytes plus 16 per offset, so 3 offsets give 6 + 48 = 54.
            /// </summary>
            public static int sizeOf(int numOffsets) { return 6 + numOffsets * 16; }

            public byte BWType { get; set; } // enum BWDataType

            public UInt16 ErrorTypeMask { get; set; }
            public UInt16 DebugDataMask { get; set; }

            public byte NumLoFreqOffsets { get; set; }
            public List<rsbLoFreqOffset> LoFreqOffsets { get; set; }

            public rsbBwType()
            {
                LoFreqOffsets = new List<rsbLoFreqOffset>();
            }

            /// <summary>
            /// The count byte comes from NumLoFreqOffsets while every list entry is written, so
            /// they must agree for the output to parse back.
            /// </summary>
            public List<byte> getData()
            {
                List<byte> data = new List<byte>();

                data.Add(BWType);
                data.Add(ErrorTypeMask);
                data.Add(DebugDataMask);
                data.Add(NumLoFreqOffsets);
                foreach (rsbLoFreqOffset offset in LoFreqOffsets)
                {
                    data.AddRange(offset.getData());
                }

                return data;
            }

            /// <summary>
            /// Starts at offset zero of the slice its parent passes and returns the bytes consumed,
            /// for example 22 for one offset.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;

                BWType = data[index++];

                ErrorTypeMask = data.ToUInt16(index);
                index += 2;

                DebugDataMask = data.ToUInt16(index);
                index += 2;

                NumLoFreqOffsets = data[index++];
                LoFreqOffsets.Clear();
                for (int i = 0; i < NumLoFreqOffsets; i++)
                {
                    rsbLoFreqOffset offset = new rsbLoFreqOffset();

                    // Each offset record reports 16 consumed bytes, moving the index to the next
                    // offset.
                    index += offset.setData(data.GetRange(index, data.Count - index));
                    LoFreqOffsets.Add(offset);
                }

                return index;
            }
        }

        public class rsbLoFreqOffset
        {
            /// <summary>
            /// Matches the 4 + 4 + 4 + 2 + 2 bytes that setData reads.
            /// </summary>
            public const int sizeOf = 16;

            public Int32 loFreqOffset { get; set; }
            public Int32 BBR { get; set; }
            public Int32 BBI { get; set; }
            public Int16 preCalRsb { get; set; }
            public Int16 postCalRsb { get; set; }

            public List<byte> getData()
            {
                List<byte> data = new List<byte>();

                data.Add(loFreqOffset);
                data.Add(BBR);
                data.Add(BBI);
                data.Add(preCalRsb);
                data.Add(postCalRsb);

                return data;
            }

            /// <summary>
            /// Reads three signed 4-byte values, then two signed 2-byte values, from offset zero
            /// and returns 16 every time.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;

                loFreqOffset = data.ToInt32(index);
                index += 4;

                BBR = data.ToInt32(index);
                index += 4;

                BBI = data.ToInt32(index);
                index += 4;

                preCalRsb = data.ToInt16(index);
                index += 2;

                postCalRsb = data.ToInt16(index);
                index += 2;

                return index;
            }
        }

        //IP2Cal Result
        public class ip2ResultPerBw : DataTypeBase
        {
            /// <summary>
            /// A fixed constant: 4 + 13 = 17, where 13 is the byte count setData reads after the
            /// header (1 + 2 + 2 + 2 + 2 + 4). Size, sizeOf and size all return this same value for
            /// every instance.
            /// </summary>
            public static int Size { get { return unchecked(4 + 13); } }
            public static int sizeOf() { return Size; }
            public int size { get { return Size; } }

            public byte BandwidthType { get; set; }               // Bandwidth Type (enum BWDataType)
            public UInt16 ErrorCode { get; set; }                 // Error Code
            public UInt16 CalibratedICode { get; set; }           // Calibrated I Code
            public UInt16 CalibratedQCode { get; set; }           // Calibrated Q Code
            public Int16 OIP2DeltaDB10 { get; set; }              // OIP2 Delta Avg Power (10*dB)
            public Int32 reserved { get; set; }                   // reserved for future use            

            public ip2ResultPerBw(DataResultType.ResultTypes resultType)
                : base(resultType)
            {
                BandwidthType = 0;
                ErrorCode = 0;
                CalibratedICode = 0;
                CalibratedQCode = 0;
                OIP2DeltaDB10 = 0;
                reserved = 0;
            }
            public override List<byte> getData()
            {
                List<byte> data = base.getData();

                data.Add(BandwidthType);
                data.Add(ErrorCode);
                data.Add(CalibratedICode);
                data.Add(CalibratedQCode);
                data.Add(OIP2DeltaDB10);
                data.Add(reserved);

                return data;
            }

            /// <summary>
            /// Reads the six fields in declared order, 13 bytes after the header, and returns the
            /// index past them.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = base.setData(data);

                BandwidthType = data[index++];
                ErrorCode = data.ToUInt16(index);
                index += 2;
                CalibratedICode = data.ToUInt16(index);
                index += 2;
                CalibratedQCode = data.ToUInt16(index);
                index += 2;
                OIP2DeltaDB10 = data.ToInt16(index);
                index += 2;
                reserved = data.ToInt32(index);
                index += 4;

                return index;
            }
        }


        /// <summary>
        /// Fixed-size XPT response: result type, version, a 4-byte action mask kept as 32 bits, and
        /// an 8-byte error code.
        /// </summary>
        public class bit13_Xpt2Response : ResponsePayload
        {
            /// <summary>
            /// 1 + 1 + 4 + 8 = 14, the bytes that setData reads. setData compares the whole list's
            /// count against this value.
            /// </summary>
            protected override int getDataSize() { return 14; }

            //
            //output properties
            //
            public byte ResultType { get; private set; }
            public byte Version { get; private set; }
            public BitArray XptAction { get; internal set; }
            public UInt64 ErrorCode { get; internal set; }

            public bit13_Xpt2Response(QualcommCommands.ConfigAndExecuteCalSweep.EnhSweepSegment.Xpt2 xpt2SendData)
            {
                XptAction = new BitArray(32);
            }

            protected override List<byte> getData()
            {
                List<byte> data = base.getData();

                // BitArray.CopyTo into an int array needs the 32-bit array made in the
                // constructor. A parsed mask also has exactly 32 bits.
                int[] xptActionInt = new int[1];
                XptAction.CopyTo(xptActionInt, 0);

                data.Add(this.ResultType);
                data.Add(this.Version);
                // The mask's 32 bits, packed into one int, are written as an unsigned 4-byte value
                // so that the layout mirrors setData.
                data.Add((UInt32)xptActionInt[0]);
                data.Add(this.ErrorCode);

                return data;
            }

            /// <summary>
            /// Fields are read from offset zero of the list that is passed in. A size mismatch only
            /// shows a message box, and parsing then goes on with the same reads.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                int dataIndex = 0;
                UInt32 dataInt = 0;

                base.setData(data);

                if (data.Count != getDataSize())
                {
                    MessageBox.Show("Data size is incorrect in bit13_Xpt2Response Object.  This message should only appear during code development, contact engineering (RfCommands.cs, bit13_Xpt2Response class, setData function", "Error parsing response data", MessageBoxButtons.OK);
                }

                ResultType = data[dataIndex++];
                Version = data[dataIndex++];

                dataInt = data.ToUInt32(dataIndex);
                dataIndex += 4;
                // BitConverter.GetBytes gives 4 bytes in machine byte order, so the array has 32
                // bits. On a little-endian machine, a value of 5 sets bits 0 and 2.
                XptAction = new BitArray(System.BitConverter.GetBytes(dataInt));

                ErrorCode = data.ToUInt64(dataIndex);
                dataIndex += 8;
            }
        }

        /// <summary>
        /// Variable-length RX measurement response: a 3-byte header whose device mask selects which
        /// of 8 device records follow. Each record starts with its own 16-bit action mask.
        /// </summary>
        public class bit14_RxMeasureResponse : ResponsePayload
        {
            /// <summary>
            /// Keyed by device bit index 0 to 7 and filled only for the bits set in the received
            /// mask.
            /// </summary>
            public Dictionary<int, RxDeviceData> RxPayloadData;

            /// <summary>
            /// Taken from the request, so the expected size can be computed before any response
            /// bytes are seen.
            /// </summary>
            byte expectedDeviceMask;
            /// <summary>
            /// The requested action mask of each enabled device, keyed by device index.
            /// </summary>
            Dictionary<int, ushort> expectedMeasureAction;

            public bit14_RxMeasureResponse(QualcommCommands.ConfigAndExecuteCalSweep.EnhSweepSegment.RxMeasure rxMeasureSendData)
            {
                Device = new BitArray(8);

                expectedDeviceMask = rxMeasureSendData.DeviceMaskByte;
                expectedMeasureAction = new Dictionary<int, ushort>();
                
                // Only devices enabled in the request get an entry. getDataSize looks these up for
                // each bit of expectedDeviceMask, so the mask byte and the per-device flags must
                // agree or the lookup throws KeyNotFoundException.
                for (int i = 0; i < 8; i++)
                {
                    if (rxMeasureSendData.DeviceMask[i])
                    {
                        expectedMeasureAction.Add(i, rxMeasureSendData.devicePayloads[i].RxMeasAction);
                    }
                }

                RxPayloadData = new Dictionary<int,RxDeviceData>();
            }

            /// <summary>
            /// Adds 3 header bytes, then for each requested device 2 bytes of action mask plus 4,
            /// 4, 2, 3 or 3 bytes for action bits 0 to 4. Device mask 0x01 with action 0x0005 gives
            /// 3 + 2 + 4 + 2 = 11.
            /// </summary>
            protected override int getDataSize()
            {
                int dataSize = 3;

                BitArray bits = new BitArray(new byte[] { expectedDeviceMask });

                for (int i = 0; i < 8; i++)
                {
                    if (bits[i])
                    {
                        // GetBytes of the ushort gives 2 bytes, so measBits holds 16 bits indexed
                        // from the low bit of the first byte.
                        BitArray measBits = new BitArray(System.BitConverter.GetBytes(expectedMeasureAction[i]));
                        dataSize += 2;

                        for (int j = 0; j < 16; j++)
                        {
                            if (j == 0 && measBits[j]) { dataSize += 4; }
                            if (j == 1 && measBits[j]) { dataSize += 4; }
                            if (j == 2 && measBits[j]) { dataSize += 2; }
                            if (j == 3 && measBits[j]) { dataSize += 3; }
                            if (j == 4 && measBits[j]) { dataSize += 3; }
                            if (j > 5) { break; }
                        }
                    }
                }

                return dataSize;
            }

            //
            //output properties
            //
            public byte ResultType { get; private set; }
            public byte Version { get; private set; }
            public BitArray Device { get; private set; }

            /// <summary>
            /// Writes the header, then each set device's record in ascending device order, which is
            /// the order setData reads them. Every set bit needs an entry in RxPayloadData.
            /// </summary>
            protected override List<byte> getData()
            {
                // An 8-bit array fills exactly one byte.
                byte[] temp = new byte[1];
                Device.CopyTo(temp, 0);

                List<byte> data = base.getData();
                data.Add(ResultType);
                data.Add(Version);
                data.Add(temp[0]);

                for (int i = 0; i < 8; i++)
                {
                    if (Device[i])
                    {
                        data.AddRange(RxPayloadData[i].getData());
                    }
                }

                return data;
            }

            /// <summary>
            /// Parses from offset zero of the list: result type, version and device mask, then one
            /// RxDeviceData for each set mask bit from bit 0 upward.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                int dataIndex = 0;
                // This local shadows the Device property; this.Device is assigned from it below.
                byte[] Device = new byte[1];

                base.setData(data);

                ResultType = data[dataIndex++];
                Version = data[dataIndex++];
                Device[0] = data[dataIndex++];
                this.Device = new BitArray(Device);

                // Cleared so that records from an earlier parse do not collide with the new keys.
                RxPayloadData.Clear();

                for (int i = 0; i < 8; i++)
                {
                    if (this.Device[i])
                    {
                        RxPayloadData.Add(i, new RxDeviceData());
                        // Each device record gets a slice beginning at its action mask and reports
                        // how many bytes it used, which moves dataIndex to the next device.
                        dataIndex += RxPayloadData[i].setData(data.GetRange(dataIndex, data.Count - dataIndex));
                    }
                }
            }
        }

        /// <summary>
        /// One device's results: a 16-bit action mask, followed by one payload for each set bit in
        /// ascending bit order.
        /// </summary>
        public class RxDeviceData
        {

            public BitArray RxMeasAction { get; private set; }
            public Dictionary<int, RxMeasPayload> RxPayloadData { get; private set; }

            public RxDeviceData()
            {
                RxMeasAction = new BitArray(16);
                RxPayloadData = new Dictionary<int, RxMeasPayload>();
            }

            /// <summary>
            /// Packs the 16 bits into 2 bytes and writes them back as one ushort, then writes each
            /// set bit's payload.
            /// </summary>
            public List<byte> getData()
            {
                List<byte> data = new List<byte>();
                byte[] RxMeasureAction = new byte[2];
                RxMeasAction.CopyTo(RxMeasureAction, 0);
                data.Add(System.BitConverter.ToUInt16(RxMeasureAction, 0));

                for (int i = 0; i < 16; i++)
                {
                    if (RxMeasAction[i])
                    {
                        data.AddRange(RxPayloadData[i].getData());
                    }
                }

                return data;
            }
            /// <summary>
            /// Action 0x0005 sets bits 0 and 2, so this reads 2 mask bytes, an
            /// LnaOffsetMeasurementPayload, then a RawRxAgcMeasurementPayload, and returns 2 plus
            /// both payload lengths. A set bit above 3 makes CreateNew throw
            /// NotImplementedException.
            /// </summary>
            public int setData(List<byte> data)
            {
                int index = 0;

                ushort RxMeasureAction = data.ToUInt16(index);
                index += 2;
                RxMeasAction = new BitArray(System.BitConverter.GetBytes(RxMeasureAction));
                for (int i = 0; i < 16; i++)
                {
                    if (RxMeasAction[i])
                    {
                        RxPayloadData.Add(i, RxMeasPayload.CreateNew(i));
                        index += RxPayloadData[i].setData(data.GetRange(index, data.Count - index));
                    }
                }

                return index;
            }

            /// <summary>
            /// Sums 2 for the mask plus each present payload's own getDataSize, so it reflects what
            /// was parsed rather than what was requested.
            /// </summary>
            public int getDataSize()
            {
                int dataSize = 2;

                for (int i = 0; i < 16; i++)
                {
                    if (RxMeasAction[i])
                    {
                        dataSize += RxPayloadData[i].getDataSize();
                    }
                }
                return dataSize;
            }
        }

        /// <summary>
        /// Common contract for per-action payloads: setData reads from offset zero and returns the
        /// bytes consumed, getData writes the same layout, and getDataSize gives its length.
        /// </summary>
        public abstract class RxMeasPayload
        {
            public abstract List<byte> getData();
            public abstract int setData(List<byte> data);
            public abstract int getDataSize();

            /// <summary>
            /// Maps an action bit index to its payload type: bit 0 to LNA offset, bit 1 to DC LNA
            /// offset, and bits 2 and 3 both to raw RX AGC. Any other index throws
            /// NotImplementedException.
            /// </summary>
            public static RxMeasPayload CreateNew(int ActionType)
            {
                switch (ActionType)
                {
                    case 0:
                        return new LnaOffsetMeasurementPayload();
                    case 1:
                        return new DcLnaOffsetMeasurementPayload();
                    case 2:
                        return new RawRxAgcMeasurementPayload();
                    case 3:
                        return new RawRxAgcMeasurementPayload();
                    default:
                        throw new NotImplementedException("RX Action Response " + ActionType + " is not implemented in code");
                }
            }
        }

        /// <summary>
        /// Four-byte payload: an LNA state byte, a power mode byte and a signed 2-byte offset.
        /// </summary>
        public class LnaOffsetMeasurementPayload : RxMeasPayload
        {
            public RxActionType LnaState { get; private set; }
            public byte PowerMode { get; private set; }
            public Int16 LnaOffset { get; private set; }

            public override List<byte> getData()
            {
                // LnaState is cast back to a byte so it takes one byte, as it did in setData.
                List<byte> data = new List<byte> { (byte)LnaState, PowerMode };
                data.Add(LnaOffset);
                return data;
            }
            /// <summary>
            /// Any byte value casts to RxActionType. This reads the state, the power mode and then
            /// the offset, and returns 4, matching getDataSize.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int index = 0;

                LnaState = (RxActionType)data[index++];
                PowerMode = data[index++];
                LnaOffset = data.ToInt16(index);
                index += 2;

                return index;
            }

            public override int getDataSize()
            {
                return 4;
            }
        }

        public partial class DcLnaOffsetMeasurementPayload : RxMeasPayload
        {
            /// <summary>
            /// Same three properties as LnaOffsetMeasurementPayload; CreateNew uses this type for
            /// action bit 1.
            /// </summary>
            public RxActionType LnaState { get; private set; }
            public byte PowerMode { get; private set; }
            public Int16 LnaOffset { get; private set; }
        }
    }
}
