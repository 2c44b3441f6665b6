/*
 * Parses and rebuilds the binary result blocks a calibration sweep returns for the enhanced
 * internal calibration segment (0xC0 bit 17) and the TX measure segment (bit 15), plus several RX
 * measurement payloads. Each payload's setData walks a byte list with a running offset and returns
 * how many bytes it consumed, so a parent passes the remainder through GetRange and advances by
 * that count. getData writes the same fields back in the same order. The bit 17 and bit 15
 * responses are built from the request segment that produced them, because the request decides
 * which blocks, devices and action kinds appear. Their getDataSize predicts the reply length from
 * that request state alone, before any reply is parsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public partial class GetCalSweepResultsV4 : RfCommand
    {
// -----------------------------------------------------------------  0XC0 BIT 17 ENH_INT_CAL_RESULT
        public class bit17_EnhancedInternalCalResponse : ResponsePayload
        {
            public byte ResultType { private set; get; }
            public byte Version { private set; get; }
            /// <summary>
            /// Selects the one result block that getData writes and setData reads: 3 for feedback
            /// DC, 4 for the RSB error code, 5 for RSB get-results. Any other value leaves only the
            /// three header bytes.
            /// </summary>
            public byte ResultAction { set; get; }

            // Feedback Dc Block (9 * NumGainStates bytes)
            public FBRxDcResponsePayload FBRxDcRes { set; get; }
            /// <summary>
            /// RSB block, read as a single 4-byte error code.
            /// </summary>
            public FBRxRsbResponsePayload FBRxRsbRes { set; get; }
            // RX RSB GET RESULTS (6 + NV sizes bytes)
            public FBRxRsbGetResultResponsePayload FBRxRsbGetResultRes { set; get; }

            /// <summary>
            /// Copied from the request's internal cal type mask; bits 3, 4 and 8 are the ones
            /// getDataSize tests to decide which blocks the reply should hold.
            /// </summary>
            private BitArray EnhIntCalActionMask { set; get; }
            /// <summary>
            /// The gain-state counts and the flag are taken from the request only when the matching
            /// mask bit is set. Otherwise the counts stay 0 and the flag keeps its default, and
            /// getDataSize never reads them.
            /// </summary>
            private int GainStates_bit3 { set; get; }
            private int GainStates_bit8 { set; get; }
            private UInt16 Flag_bit8 { set; get; }

            /// <summary>
            /// Captures from the request everything getDataSize needs, so the expected reply length
            /// is known before any bytes arrive.
            /// </summary>
            public bit17_EnhancedInternalCalResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.EnhInternalDevCal EnhInternalDevCalData)
            {
                this.EnhIntCalActionMask = EnhInternalDevCalData.InternalCalTypeMask;

                GainStates_bit3 = 0;
                GainStates_bit8 = 0;

                if (EnhIntCalActionMask[3])
                {
                    GainStates_bit3 = EnhInternalDevCalData.FeedbackDcBlock.NumberOfGainStates;
                }
                if (EnhIntCalActionMask[8])
                {
                    GainStates_bit8 = EnhInternalDevCalData.RsbResultBlock.NumberOfGainStates;
                    Flag_bit8 = EnhInternalDevCalData.Flag;
                }
            }

            /// <summary>
            /// Sums the sizes of every block enabled in the request mask, starting from the 3
            /// header bytes (result type, version, action). Example: bit 3 with 2 gain states plus
            /// bit 4 gives 3 + (5 + 18) + 4 = 30.
            /// </summary>
            protected override int getDataSize()
            {
                int size = 3;
                if (EnhIntCalActionMask[3])
                {
                    // The 5 is the 4-byte NV mode plus the 1-byte count. Each gain state adds 1
                    // state byte and two 4-byte DC values, matching FBRxDcResponsePayload.setData.
                    size += 5 + 9 * GainStates_bit3;
                }
                if (EnhIntCalActionMask[4])
                {
                    size += 4; // NV size from qc code
                }
                if (EnhIntCalActionMask[8])
                {
                    // 4-byte error code plus 2-byte RSB flag.
                    size += 6;
                    // Flags 0 to 2 carry a device mask byte, a gain-state count, 8 gain-state
                    // bytes and an 8 by 8 table of 15-byte entries. That adds 10 + 64 * 15 = 970,
                    // making 976 with the 6 above.
                    if (Flag_bit8 == 0 || Flag_bit8 == 1 || Flag_bit8 == 2) //DM cal
                    {
                        size += 1; 
                        size += 1;
                        size += 8;
                        for (int i = 0; i < 8; i++)
                        {
                            for (int j = 0; j < 8; j++)
                            {
                                size += 1;
                                size += 2;
                                size += 2;
                                size += 2;
                                size += 2;
                                size += 2;
                                size += 2;
                                size += 1;
                                size += 1;
                            }
                        }
                    }
                    // Flag 2 gets this on top of the table branch, totalling 6 + 970 + 24 = 1000
                    // bytes for this block; flag 3 totals 6 + 24 = 30.
                    if (Flag_bit8 == 2 || Flag_bit8 == 3)
                    {
                        size += 6 * 4;
                    }
                }

                return size;
            }

            /// <summary>
            /// Writes the header after whatever base.getData returns, then only the block picked by
            /// ResultAction. The chosen block object must already be set, as setData leaves it.
            /// </summary>
            protected override List<byte> getData()
            {
                List<byte> data = base.getData();
                data.Add(ResultType);
                data.Add(Version);
                data.Add(ResultAction);

                if (ResultAction == 3)
                {
                    data.AddRange(FBRxDcRes.getData());
                }
                if (ResultAction == 4)
                {
                    data.AddRange(FBRxRsbRes.getData());
                }
                if (ResultAction == 5)
                {
                    data.AddRange(FBRxRsbGetResultRes.getData());
                }

                return data;
            }

            /// <summary>
            /// All three block objects are replaced first, so no values from an earlier parse
            /// survive and the two blocks not chosen by ResultAction stay empty. The header bytes
            /// are read from index 0 of the same list given to base.setData.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                int offset = 0;
                FBRxDcRes = new FBRxDcResponsePayload();
                FBRxRsbRes = new FBRxRsbResponsePayload();
                FBRxRsbGetResultRes = new FBRxRsbGetResultResponsePayload();

                base.setData(data);
                ResultType = data[offset++];
                Version = data[offset++];
                ResultAction = data[offset++];

                if (ResultAction == 3)
                {
                    // The remainder is handed over so the block parser indexes from 0, and its
                    // returned byte count moves offset past the block.
                    offset += FBRxDcRes.setData(data.GetRange(offset, data.Count - offset));
                }
                if (ResultAction == 4)
                {
                    offset += FBRxRsbRes.setData(data.GetRange(offset, data.Count - offset));
                }
                if (ResultAction == 5)
                {
                    offset += FBRxRsbGetResultRes.setData(data.GetRange(offset, data.Count - offset));
                }
            }
        }

        public class FBRxDcResponsePayload
        {
            public UInt32 FBRxNvMode { set; get; }
            public Byte NumOfGainStates { set; get; }
            public List<byte> GainStates { set; get; }
            public List<Int32> DC_I { set; get; }
            public List<Int32> DC_Q { set; get; }

            public FBRxDcResponsePayload()
            {
                GainStates = new List<byte>();
                DC_I = new List<Int32>();
                DC_Q = new List<Int32>();
            }

            /// <summary>
            /// Emits fields in the order setData reads them. The three lists must each hold at
            /// least NumOfGainStates entries, or indexing throws.
            /// </summary>
            public List<byte> getData()
            {
                List<Byte> data = new List<Byte>();

                data.Add(FBRxNvMode);
                data.Add(NumOfGainStates);

                for (int i = 0; i < NumOfGainStates; i++)
                {
                    data.Add(GainStates[i]);
                    data.Add(DC_I[i]);
                    data.Add(DC_Q[i]);

                }

                return data;
            }

            /// <summary>
            /// Rebuilds the lists from scratch and returns the bytes consumed, 5 plus 9 per gain
            /// state, which the caller adds to its offset.
            /// </summary>
            public int setData(List<byte> data)
            {
                int ptr = 0;

                FBRxNvMode = data.ToUInt32(ptr);
                ptr += sizeof(UInt32);
                NumOfGainStates = data[ptr++];
                GainStates = new List<byte>();
                DC_I = new List<Int32>();
                DC_Q = new List<Int32>();
                for (int i = 0; i < NumOfGainStates; i++)
                {
                    GainStates.Add(data[ptr++]);
                    DC_I.Add(data.ToInt32(ptr));
                    ptr += sizeof(Int32);
                    DC_Q.Add(data.ToInt32(ptr));
                    ptr += sizeof(Int32);
                }

                return ptr;
            }
        }

        /// <summary>
        /// RSB result holding only a 4-byte error code; setData always reports 4 bytes consumed.
        /// </summary>
        public class FBRxRsbResponsePayload
        {
            public UInt32 ErrorCode { get; set; }

            public List<byte> getData()
            {
                List<Byte> data = new List<Byte>();

                data.Add(ErrorCode);

                return data;
            }

            public int setData(List<byte> data)
            {
                int ptr = 0;

                ErrorCode = data.ToUInt32(ptr);
                ptr += sizeof(UInt32);

                return ptr;
            }
        }

        public partial class FBRxRsbGetResultResponsePayload
        {
            /// <summary>
            /// Any non-zero value means getData writes nothing after it.
            /// </summary>
            public UInt32 ErrorCode { get; set; }
            /// <summary>
            /// Picks which sections follow: 0, 1 and 2 carry the per-device table, 2 and 3 the
            /// calibrated-item list, so 2 carries both.
            /// </summary>
            public UInt16 RxRsbFlag { get; set; }
            public BitArray DeviceMask { get; set; }
            /// <summary>
            /// Packs DeviceMask into one byte and back, with bit 0 as the least significant bit, so
            /// 0x05 sets devices 0 and 2. The getter needs DeviceMask set and no longer than 8
            /// bits, since CopyTo into a one-byte array throws otherwise.
            /// </summary>
            public byte DeviceMaskByte
            {
                get
                {
                    byte[] bytes = new byte[1];
                    DeviceMask.CopyTo(bytes, 0);

                    return bytes[0];
                }
                set
                {
                    byte[] bytes = new byte[1];
                    bytes[0] = value;
                    DeviceMask = new BitArray(bytes);
                }
            }
            public Byte NumOfGainStates { get; set; }
            public List<Byte> GainStates { get; set; }
            /// <summary>
            /// Indexed [i][j] with i and j running from 0 to 7; getData expects 8 lists of 8
            /// entries each.
            /// </summary>
            public List<List<RsbData>> RsbDataArray { get; set; }

            /// <summary>
            /// Bands, Devices and GainStates_RsbFlag2_3 are parallel lists with one entry per
            /// calibrated item, read together by index.
            /// </summary>
            public UInt16 NumOfCalibratedItems { get; set; }
            public List<Byte> Bands { get; set; }
            public List<Byte> Devices { get; set; }
            public List<Byte> GainStates_RsbFlag2_3 { get; set; }

            /// <summary>
            /// Writes ErrorCode and, only when it is 0, the flag and the sections the flag selects.
            /// </summary>
            public List<Byte> getData()
            {
                List<Byte> data = new List<Byte>();

                data.Add(ErrorCode);

                
                if (ErrorCode == 0)
                {
                    data.Add(RxRsbFlag);
                    if (RxRsbFlag == 0 || RxRsbFlag == 1 || RxRsbFlag == 2) // FULL_CAL || PARTIAL_CAL || DIAG
                    {
                        data.Add(DeviceMaskByte);
                        data.Add(NumOfGainStates);

                        // Every byte in GainStates is written, regardless of NumOfGainStates.
                        foreach (byte b in GainStates)
                        {
                            data.Add(b);
                        }

                        for (int i = 0; i < 8; i++)
                        {
                            for (int j = 0; j < 8; j++)
                            {
                                data.AddRange(RsbDataArray[i][j].getData());
                            }
                        }
                    }
                    // Not an else: flag 2 writes the table above and then this list.
                    if ( RxRsbFlag == 2 || RxRsbFlag == 3) // DIAG || GET_RSB
                    {
                        data.Add(NumOfCalibratedItems);
                        // Each of the three lists needs at least NumOfCalibratedItems entries.
                        for (int i = 0; i < NumOfCalibratedItems; i++)
                        {
                            data.Add(Bands[i]);
                            data.Add(Devices[i]);
                            data.Add(GainStates_RsbFlag2_3[i]);
                        }
                    }
                }


                return data;
            }
        }

        public partial class DcLnaOffsetMeasurementPayload : RxMeasPayload
        {
            /// <summary>
            /// Writes the LNA state and power mode as single bytes, then the offset, mirroring the
            /// 4-byte layout setData reads.
            /// </summary>
            public override List<byte> getData()
            {
                List<byte> data = new List<byte>() { (byte)LnaState, PowerMode };
                data.Add(LnaOffset);

                return data;
            }

            /// <summary>
            /// Layout is a state byte, a power-mode byte and a 2-byte signed LNA offset, so it
            /// always returns 4.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int offset = 0;
                LnaState = (RxActionType)data[offset++];
                PowerMode = data[offset++];
                LnaOffset = data.ToInt16(offset);
                offset += 2;

                return offset;
            }

            public override int getDataSize()
            {
                return 4;
            }
        }

        /// <summary>
        /// Holds only the LNA state and power-mode bytes; the 2 returned by setData matches
        /// getDataSize.
        /// </summary>
        public class RawRxAgcMeasurementPayload : RxMeasPayload
        {
            public RxActionType LnaState { private set; get; }
            public byte PowerMode { private set; get; }

            public override List<byte> getData()
            {
                return new List<byte>() { (byte)LnaState, PowerMode };
            }

            public override int setData(List<byte> data)
            {
                int offset = 0;
                LnaState = (RxActionType)data[offset++];
                PowerMode = data[offset++];

                return offset;
            }

            public override int getDataSize()
            {
                return 2;
            }
        }

        /// <summary>
        /// One state byte followed by a 2-byte signed offset, 3 bytes in all.
        /// </summary>
        public class Lna3cOffsetmeasurementPayload : RxMeasPayload
        {
            public RxActionType LnaState { private set; get; }
            public short LnaOffset { private set; get; }

            public override List<byte> getData()
            {
                List<byte> data = new List<byte>() { (byte)LnaState };
                data.Add(LnaOffset);

                return data;
            }

            public override int setData(List<byte> data)
            {
                int offset = 0;
                LnaState = (RxActionType)data[offset++];
                LnaOffset = data.ToInt16(offset);
                offset += 2;

                return offset;
            }

            public override int getDataSize()
            {
                return 3;
            }
        }

// -----------------------------------------------------------------  0XC0 BIT 15 ENH_INT_CAL_MEASURE
        public class bit15_TxMeasureResponse : ResponsePayload
        {
            public byte ResultType { private set; get; }
            public byte Version { private set; get; }
            /// <summary>
            /// Device mask the reply actually reported, one bit per device. getData and setData use
            /// it, while getDataSize uses expectedDevice from the request.
            /// </summary>
            public BitArray Device { private set; get; }
            /// <summary>
            /// Keyed by device index, with entries only for devices whose bit is set in Device.
            /// </summary>
            public Dictionary<int,TxMeasDevice> TxPayloadData;

            private BitArray expectedDevice;
            /// <summary>
            /// For each requested device, the bit mask of measurement actions asked for; it is used
            /// only to size the reply.
            /// </summary>
            private Dictionary<int, BitArray> expectedTxAction;

            /// <summary>
            /// Kept so setData can give each reported device its own request payload.
            /// </summary>
            private ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure txMeasData;

            /// <summary>
            /// Devices absent from the request mask get no entry in expectedTxAction; getDataSize
            /// looks up only devices it has checked as set.
            /// </summary>
            public bit15_TxMeasureResponse(ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure TxMeasData)
            {
                txMeasData = TxMeasData;

                Device = new BitArray(8);
                TxPayloadData = new Dictionary<int, TxMeasDevice>();

                expectedDevice = TxMeasData.DeviceMask;
                expectedTxAction = new Dictionary<int, BitArray>();
                for (int i = 0; i < (int)NumOfTxDevices.Max; i++)
                {
                    if (TxMeasData.DeviceMask[i] == true)
                    {
                        expectedTxAction.Add(i, new BitArray(BitConverter.GetBytes(TxMeasData.devicePayloads[i].TxMeasAction)));
                    }
                }
            }

            /// <summary>
            /// Counts 3 header bytes, then for each requested device a 2-byte action mask plus the
            /// fixed size of each requested action. Example: one device asking for HDET and
            /// thermistor reads gives 3 + 2 + 2 + 2 = 9. Action kinds that getResponseSize does not
            /// list add 0.
            /// </summary>
            protected override int getDataSize()
            {
                int size = 3;

                for (int i = 0; i < (int)NumOfTxDevices.Max; i++)
                {
                    if (expectedDevice[i] == true)
                    {
                        size += 2;
                        for (int j = 0; j < (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.Max; j++)
                        {
                            if (expectedTxAction[i][j] == true)
                            {
                                size += TxMeasPayload.getResponseSize(j);
                            }
                        }
                    }
                }

                return size;
            }

            /// <summary>
            /// Device is copied into a single byte, so it must stay at most 8 bits long. Device
            /// blocks follow in ascending index order, the same order setData reads them.
            /// </summary>
            protected override List<byte> getData()
            {
                byte[] TxMask = new byte[1];
                Device.CopyTo(TxMask, 0);

                List<byte> data = base.getData();
                data.Add(ResultType);
                data.Add(Version);
                data.Add(TxMask[0]);

                for (int i = 0; i < (int)NumOfTxDevices.Max; i++)
                {
                    if (Device[i] == true)
                    {
                        data.AddRange(TxPayloadData[i].getData());
                    }
                }

                return data;
            }

            /// <summary>
            /// The device mask comes from the reply, not the request. Each set bit creates a
            /// TxMeasDevice bound to that device's request payload before its block is parsed. The
            /// dictionary is cleared first because Add throws on a key left from an earlier parse.
            /// </summary>
            protected override void setData(List<byte> data)
            {
                int offset = 0;
                byte[] TxMask = new byte[1];

                base.setData(data);
                ResultType = data[offset++];
                Version = data[offset++];
                TxMask[0] = data[offset++];
                Device = new BitArray(TxMask);

                TxPayloadData.Clear();
                for (int i = 0; i < (int)NumOfTxDevices.Max; i++)
                {
                    if (Device[i] == true)
                    {
                        TxPayloadData.Add(i, new TxMeasDevice(txMeasData.devicePayloads[i]));
                        // Each device block reports its own length, so devices are read back to
                        // back.
                        offset += TxPayloadData[i].setData(data.GetRange(offset, data.Count - offset));
                    }
                }
            }
        }

        /// <summary>
        /// One device's block: a 2-byte action mask followed by one payload per set bit, in
        /// ascending action order.
        /// </summary>
        public class TxMeasDevice
        {
            public BitArray TxMeasAction { get; private set; }
            /// <summary>
            /// The getter copies the bits into an int and keeps the low 16. The setter turns the
            /// 2-byte value into a 16-bit BitArray, replacing the one built in the constructor.
            /// </summary>
            public UInt16 TxMeasActionByte
            {
                get
                {
                    int[] bytes = new int[1];
                    TxMeasAction.CopyTo(bytes, 0);

                    return (UInt16)bytes[0];
                }
                private set
                {
                    TxMeasAction = new BitArray(BitConverter.GetBytes(value));
                }
            }
            public Dictionary<int, TxMeasPayload> TxPayloadData { get; private set; }
            
            /// <summary>
            /// Request-side settings for this device; setData passes its per-action entry to
            /// CreateNew.
            /// </summary>
            private ConfigAndExecuteCalSweep.EnhSweepSegment.TxPayload TxPayload;

            /// <summary>
            /// TxMeasAction starts all false with MeasAction.Max bits, so getData and getDataSize
            /// on an unparsed device write or count only the mask.
            /// </summary>
            public TxMeasDevice(ConfigAndExecuteCalSweep.EnhSweepSegment.TxPayload txPayload)
            {
                TxMeasAction = new BitArray((int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.Max);
                TxPayload = txPayload;
                TxPayloadData = new Dictionary<int, TxMeasPayload>();
            }

            /// <summary>
            /// Every set action needs a TxPayloadData entry, normally made by setData.
            /// </summary>
            public List<byte> getData()
            {
                List<byte> payload = new List<byte>();

                payload.Add(TxMeasActionByte);
                for (int i = 0; i < (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.Max; i++)
                {
                    if (TxMeasAction[i] == true)
                    {
                        payload.AddRange(TxPayloadData[i].getData());
                    }
                }

                return payload;
            }

            /// <summary>
            /// Reads the mask, then one payload per set action, and returns the total bytes
            /// consumed. TxPayloadData is not cleared here, so bit15 creates a new device for each
            /// parse to keep Add from meeting a repeated key.
            /// </summary>
            public int setData(List<byte> data)
            {
                int offset = 0;
                TxMeasActionByte = data.ToUInt16(offset);
                offset += 2;

                // Only bits below MeasAction.Max are tested, even though the mask read from the
                // reply has 16.
                for (int i = 0; i < (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.Max; i++)
                {
                    if (TxMeasAction[i] == true)
                    {
                        TxPayloadData.Add(i, TxMeasPayload.CreateNew(i, TxPayload.TxActions[i]));
                        offset += TxPayloadData[i].setData(data.GetRange(offset, data.Count - offset));
                    }
                }

                return offset;
            }

            /// <summary>
            /// Gives 2 for the mask plus each parsed payload's own size. Because it asks the
            /// instances, it covers every action kind, unlike the static getResponseSize.
            /// </summary>
            public int getDataSize()
            {
                int size = 2;
                for (int i = 0; i < (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.Max; i++)
                {
                    if (TxMeasAction[i] == true)
                    {
                        size += TxPayloadData[i].getDataSize();
                    }
                }

                return size;
            }
        }


        /// <summary>
        /// Base for the per-action TX results; CreateNew maps a MeasAction index to its class.
        /// </summary>
        public abstract class TxMeasPayload
        {
            /// <summary>
            /// txAction is used only by the feedback gain-AGC kind, whose layout depends on the
            /// request's debug mode. Any index without a case throws NotImplementedException, which
            /// ends the whole reply parse.
            /// </summary>
            public static TxMeasPayload CreateNew(int ActionType, ConfigAndExecuteCalSweep.EnhSweepSegment.TxAction txAction)
            {
                switch (ActionType)
                {
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.HdetMeasurement:
                        return new HdetMeasurement();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.LpmHdetMeasurement:
                        return new LpmHdetMeasurement();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.ThermMeasurement:
                        return new ThermMeasurement();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.FbGainMeasurement:
                        return new FbGainMeasurement();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.FbPowerMeasurement:
                        return new FbPower();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.FbGainAgcMeasurement:
                        return new FbGainAgcMeasurement(txAction);
                    default:
                        throw new NotImplementedException("TX Measure Action type " + ActionType + " is not currently implemented");

                }
            }

            /// <summary>
            /// Builds a throwaway instance to read its fixed size. Kinds with no case here,
            /// feedback power and feedback gain-AGC among them, return 0.
            /// </summary>
            public static int getResponseSize(int ActionType)
            {
                switch (ActionType)
                {
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.HdetMeasurement:
                        return (new HdetMeasurement()).getDataSize();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.LpmHdetMeasurement:
                        return (new LpmHdetMeasurement()).getDataSize();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.ThermMeasurement:
                        return (new ThermMeasurement()).getDataSize();
                    case (int)ConfigAndExecuteCalSweep.EnhSweepSegment.TxMeasure.MeasAction.FbGainMeasurement:
                        return (new FbGainMeasurement()).getDataSize();
                    default:
                        return 0;
                }
            }

            public abstract List<byte> getData();
            public abstract int setData(List<byte> data);
            public abstract ushort getDataSize();
        }

        /// <summary>
        /// A single 2-byte unsigned HDET reading.
        /// </summary>
        public class HdetMeasurement : TxMeasPayload
        {
            public ushort HdetRead { set; get; }

            public override List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add(HdetRead);

                return data;
            }

            public override int setData(List<byte> data)
            {
                int offset = 0;
                HdetRead = data.ToUInt16(offset);
                offset += 2;

                return offset;
            }

            public override ushort getDataSize()
            {
                return 2;
            }
        }

        /// <summary>
        /// A single 2-byte unsigned low-power HDET reading.
        /// </summary>
        public class LpmHdetMeasurement : TxMeasPayload
        {
            public ushort LpmHdetRead { set; get; }

            public override List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add(LpmHdetRead);

                return data;
            }

            public override int setData(List<byte> data)
            {
                int offset = 0;
                LpmHdetRead = data.ToUInt16(offset);
                offset += 2;

                return offset;
            }

            public override ushort getDataSize()
            {
                return 2;
            }
        }

        /// <summary>
        /// A single 2-byte unsigned thermistor reading.
        /// </summary>
        public class ThermMeasurement : TxMeasPayload
        {
            public ushort LinearizerThermRead { set; get; }

            public override List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add(LinearizerThermRead);

                return data;
            }

            public override int setData(List<byte> data)
            {
                int offset = 0;
                LinearizerThermRead = data.ToUInt16(offset);
                offset += 2;

                return offset;
            }

            public override ushort getDataSize()
            {
                return 2;
            }
        }

        /// <summary>
        /// Feedback gain result of 85 bytes: three single bytes, a 2-byte gain, two 4-byte values,
        /// two 2-byte imbalances, a 4-byte error estimate and 32 2-byte correlation peaks.
        /// </summary>
        public class FbGainMeasurement : TxMeasPayload
        {
            public byte FbGainState { set; get; }
            public byte FbrxMode { set; get; }
            public byte FbrxErrorType { set; get; }
            public ushort Gain { set; get; }
            public Int32 LoFt { set; get; }
            public Int32 Rsb { set; get; }
            public short GainImbalance { set; get; }
            public short PhaseImbalance { set; get; }
            public UInt32 ErrorEstimate { set; get; }
            public short ErrorEstimateHigh { set; get; }
            public short ErrorEstimateLow { set; get; }
            public List<short> CorrelationPeak { set; get; }

            /// <summary>
            /// Derived in setData rather than read from the bytes, and getData does not write them.
            /// </summary>
            public short CorrelationPeakMax { private set; get; }
            public int CorrelationPeakIndex { private set; get; }

            public override List<byte> getData()
            {
                List<byte> data = new List<byte>();

                data.Add(FbGainState);
                data.Add(FbrxMode);
                data.Add(FbrxErrorType);
                data.Add(Gain);
                data.Add(LoFt);
                data.Add(Rsb);
                data.Add(GainImbalance);
                data.Add(PhaseImbalance);
                data.Add(ErrorEstimate);
                // CorrelationPeak must hold 32 entries, as setData leaves it.
                for (int i = 0; i < 32; i++)
                {
                    data.Add(CorrelationPeak[i]);
                }

                return data;
            }

            public override int setData(List<byte> data)
            {
                int offset = 0;

                FbGainState = data[offset++];
                FbrxMode = data[offset++];
                FbrxErrorType = data[offset++];
                Gain = data.ToUInt16(offset);
                offset += 2;
                LoFt = data.ToInt32(offset);
                offset += 4;
                Rsb = data.ToInt32(offset);
                offset += 4;
                GainImbalance = data.ToInt16(offset);
                offset += 2;
                PhaseImbalance = data.ToInt16(offset);
                offset += 2;
                // The same 4 bytes are read once whole and again as two 2-byte halves, so offset
                // moves only after the halves and the total stays 85.
                ErrorEstimate = data.ToUInt32(offset);
                ErrorEstimateHigh = data.ToInt16(offset);
                offset += 2;
                ErrorEstimateLow = data.ToInt16(offset);
                offset += 2;
                CorrelationPeak = new List<short>();
                // Starting at the smallest short means the first peak always becomes the maximum.
                // The strict comparison keeps the earliest index on ties, so peaks 3, 7, 7 give a
                // maximum of 7 at index 1.
                CorrelationPeakMax = Int16.MinValue;
                for (int i = 0; i < 32; i++)
                {
                    CorrelationPeak.Add(data.ToInt16(offset));
                    offset += 2;
                    if (CorrelationPeak[i] > CorrelationPeakMax)
                    {
                        CorrelationPeakMax = CorrelationPeak[i];
                        CorrelationPeakIndex = i;
                    }
                }

                return offset;
            }

            /// <summary>
            /// 3 + 2 + 4 + 4 + 2 + 2 + 4 + 32 * 2 = 85, the number of bytes setData consumes.
            /// </summary>
            public override ushort getDataSize()
            {
                return 85;
            }
        }

        /// <summary>
        /// A single 2-byte signed feedback power reading.
        /// </summary>
        public class FbPower : TxMeasPayload
        {
            public short FbPowerRead { set; get; }

            public override List<byte> getData()
            {
                List<byte> data = new List<byte>();
                data.Add(FbPowerRead);

                return data;
            }

            public override int setData(List<byte> data)
            {
                int offset = 0;
                FbPowerRead = data.ToInt16(offset);
                offset += 2;

                return offset;
            }

            public override ushort getDataSize()
            {
                return 2;
            }
        }

        /// <summary>
        /// Feedback gain-AGC result whose length depends on the request's debug mode: per setData,
        /// 33 bytes with it off and 129 with it on.
        /// </summary>
        public class FbGainAgcMeasurement : TxMeasPayload
        {
            public byte NumberOfCaptures { set; get; }
            public byte FbrxMode { set; get; }
            public byte FbGainState { set; get; }
            public ushort FbrxErrorType { set; get; }
            public ushort Gain { set; get; }
            public byte UBias { set; get; }
            public ushort RxScale { set; get; }
            public Int32 ResidualDc { set; get; }
            public Int32 Rsb { set; get; }
            public ushort GainImbalance { set; get; }
            public ushort PhaseImbalance { set; get; }
            public Int32 TxTxConjCorr { set; get; }
            public Int32 TxTxCorr { set; get; }
            public Int32 TxSum { set; get; }
            public Int32 RxTxConjCorr { set; get; }
            public Int32 RxTxCorr { set; get; }
            public Int32 RxSum { set; get; }
            public Int32 RxRxConjCorr { set; get; }
            public Int32 RxRxCorr { set; get; }
            public Int32 RmsSignalLevel { set; get; }
            public Int32 ErrorEstimate { set; get; }
            public short MaxCorrelationPeak { set; get; }
            public byte MaxCorrelationPeakIndex { set; get; }
            public List<short> CorrelationPeak { set; get; }

            /// <summary>
            /// A non-zero value adds eight 4-byte correlation terms after the imbalances and 32
            /// 2-byte peaks at the end.
            /// </summary>
            private byte debugMode { get; set; }

            /// <summary>
            /// Only a request action of the matching gain-AGC type carries a debug flag; any other
            /// action, null included, yields 0.
            /// </summary>
            public FbGainAgcMeasurement(ConfigAndExecuteCalSweep.EnhSweepSegment.TxAction sendAction)
            {
                if (sendAction is ConfigAndExecuteCalSweep.EnhSweepSegment.FbGainAgcMeasurement)
                    debugMode = ((ConfigAndExecuteCalSweep.EnhSweepSegment.FbGainAgcMeasurement)sendAction).DebugModeEnable;
                else
                    debugMode = 0x00;
                CorrelationPeak = new List<short>();
            }

            public override List<byte> getData()
            {
                List<byte> data = new List<byte>();

                data.Add(NumberOfCaptures);
                data.Add(FbrxMode);
                data.Add(FbGainState);
                data.Add(FbrxErrorType);
                data.Add(Gain);
                data.Add(UBias);
                data.Add(RxScale);
                data.Add(ResidualDc);
                data.Add(Rsb);
                data.Add(GainImbalance);
                data.Add(PhaseImbalance);
                // The debug terms go in the middle, not at the end, matching where setData reads
                // them.
                if (debugMode != 0)
                {
                    data.Add(TxTxConjCorr);
                    data.Add(TxTxCorr);
                    data.Add(TxSum);
                    data.Add(RxTxConjCorr);
                    data.Add(RxTxCorr);
                    data.Add(RxSum);
                    data.Add(RxRxConjCorr);
                    data.Add(RxRxCorr);
                }
                data.Add(RmsSignalLevel);
                data.Add(ErrorEstimate);
                data.Add(MaxCorrelationPeak);
                data.Add(MaxCorrelationPeakIndex);
                if (debugMode != 0)
                {
                    for (int i =0; i < 32; i++)
                    {
                        data.Add(CorrelationPeak[i]);
                    }
                }

                return data;
            }

            /// <summary>
            /// Reads the fixed fields, then the debug block when enabled, then the trailer, then
            /// the optional peaks, and returns 33 or 129.
            /// </summary>
            public override int setData(List<byte> data)
            {
                int offset = 0;

                NumberOfCaptures = data[offset++];
                FbrxMode = data[offset++];
                FbGainState = data[offset++];
                FbrxErrorType = data.ToUInt16(offset);
                offset += 2;
                Gain = data.ToUInt16(offset);
                offset += 2;
                UBias = data[offset++];
                RxScale = data.ToUInt16(offset);
                offset += 2;
                ResidualDc = data.ToInt32(offset);
                offset += 4;
                Rsb = data.ToInt32(offset);
                offset += 4;
                GainImbalance = data.ToUInt16(offset);
                offset += 2;
                PhaseImbalance = data.ToUInt16(offset);
                offset += 2;
                if (debugMode != 0)
                {
                    TxTxConjCorr = data.ToInt32(offset);
                    offset += 4;
                    TxTxCorr = data.ToInt32(offset);
                    offset += 4;
                    TxSum = data.ToInt32(offset);
                    offset += 4;
                    RxTxConjCorr = data.ToInt32(offset);
                    offset += 4;
                    RxTxCorr = data.ToInt32(offset);
                    offset += 4;
                    RxSum = data.ToInt32(offset);
                    offset += 4;
                    RxRxConjCorr = data.ToInt32(offset);
                    offset += 4;
                    RxRxCorr = data.ToInt32(offset);
                    offset += 4;
                }
                RmsSignalLevel = data.ToInt32(offset);
                offset += 4;
                ErrorEstimate = data.ToInt32(offset);
                offset += 4;
                MaxCorrelationPeak = data.ToInt16(offset);
                offset += 2;
                MaxCorrelationPeakIndex = data[offset++];
                CorrelationPeak.Clear(); // must reset the list before adding to it
                if (debugMode != 0)
                {
                    for (int i = 0; i < 32; i++)
                    {
                        CorrelationPeak.Add(data.ToInt16(offset));
                        offset += 2;
                    }
                }

                return offset;
            }

            /// <summary>
            /// Counts the bytes getData emits for the current values, so the result follows
            /// debugMode. With debug on, CorrelationPeak must hold 32 entries or getData throws.
            /// </summary>
            public override ushort getDataSize()
            {
                return (ushort)getData().Count;
            }
        }
    }
}
