/*
 * Converts the payloads of a calibration sweep command to and from byte lists, and defines the
 * enums that give their wire values. Each payload class pairs getData, which appends fields in a
 * fixed order, with setData, which reads them back in that same order and returns the offset just
 * past the last byte it consumed. Derived classes begin from the base class's bytes or offset and
 * continue after them, so the two methods must stay in step field for field. Arrays are preceded
 * by a count byte or word. The FBRx gain payload instead uses a per-entry bitmask to decide which
 * optional fields are on the wire. The IP2 payload holds typed sub-blocks that a factory builds
 * from their leading type byte.
 */
using IMoto;
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using testcommandsharp;

namespace QualcommCommands
{
    public partial class ConfigAndExecuteCalSweep : RfCommand
    {
        public partial class EnhSweepSegment
        {
            public partial class XptFirstSweep : XptCalParamPayload
            {
                public override int setData(List<byte> data)
                {
                    // The base header is consumed first, and the returned offset is where this
                    // class's fields begin.
                    int offset = base.setData(data);

                    // After the base header come five fixed bytes: count, mode, PA state and a
                    // two-byte Icq. Then come six bytes per capture, so NumCaptures = 3 occupies 5
                    // + 18 = 23 bytes.
                    NumCaptures = data[offset++];
                    XptMode = (XptModes)data[offset++];
                    PaState = data[offset++];
                    Icq = data.ToUInt16(offset);
                    offset += 2;

                    // The three lists are parallel, with one entry per capture. Clearing them
                    // first makes repeated setData calls replace earlier contents instead of
                    // appending to them.
                    Rgi.Clear();
                    Bias.Clear();
                    ExpectedPwr.Clear();

                    for (int i = 0; i < NumCaptures; i++)
                    {
                        Rgi.Add(data.ToUInt16(offset));
                        offset += 2;
                        Bias.Add(data.ToUInt16(offset));
                        offset += 2;
                        ExpectedPwr.Add(data.ToInt16(offset));
                        offset += 2;
                    }

                    return offset;
                }
            }

            /// <summary>
            /// M-line parameters with one array of measured target powers, prefixed by its count
            /// byte.
            /// </summary>
            public class XptMLineParamsWithoutCalcPowers : XptCalParamPayload
            {
                public UInt16 MLineReservedFlag { get; set; }
                public Int16 CompdB { get; set; }
                public byte CurveFitType { get; set; }
                public UInt16 VdMax { get; set; }
                public byte NumTargetMeasPowers { get; set; }
                public List<Int16> TargetMeasPowers { get; set; }

                public XptMLineParamsWithoutCalcPowers() : base()
                {
                    TypeId = TypeIds.MLineParamsWithoutCalcPowers;
                    TargetMeasPowers = new List<short>();
                }

                /// <summary>
                /// Fields are appended after the base bytes in the same order that setData reads
                /// them. TargetMeasPowers must hold at least NumTargetMeasPowers entries or the
                /// indexer throws. Entries beyond that count are not written.
                /// </summary>
                public override List<byte> getData()
                {
                    List<byte> data = base.getData();
                    data.Add(MLineReservedFlag);
                    data.Add(CompdB);
                    data.Add(CurveFitType);
                    data.Add(VdMax);
                    data.Add(NumTargetMeasPowers);
                    for (int i = 0; i < NumTargetMeasPowers; i++)
                    {
                        data.Add(TargetMeasPowers[i]);
                    }
                    return data;
                }


                public override int setData(List<byte> data)
                {
                    // The fixed part after the base header is 2+2+1+2+1 = 8 bytes, followed by two
                    // bytes per target power. For example, three powers take 8 + 6 = 14 bytes.
                    int offset = base.setData(data);
                    MLineReservedFlag = data.ToUInt16(offset);
                    offset += 2;
                    CompdB = data.ToInt16(offset);
                    offset += 2;
                    CurveFitType = data[offset++];
                    VdMax = data.ToUInt16(offset);
                    offset += 2;
                    NumTargetMeasPowers = data[offset++];

                    TargetMeasPowers.Clear();
                    for (int i = 0; i < NumTargetMeasPowers; i++)
                    {
                        TargetMeasPowers.Add(data.ToInt16(offset));
                        offset += 2;
                    }

                    return offset;
                }
            }

            /// <summary>
            /// Like the variant without calculated powers, but it has two count bytes and two
            /// arrays. Both counts come before both arrays.
            /// </summary>
            public class XptMLineParamsWithCalcPowers : XptCalParamPayload
            {
                public UInt16 MLineReservedFlag { get; set; }
                public Int16 CompdB { get; set; }
                public byte CurveFitType { get; set; }
                public UInt16 VdMax { get; set; }
                public byte NumTargetMeasPowers { get; set; }
                public byte NumTargetCalcPowers { get; set; }
                public List<Int16> TargetMeasPowers { get; set; }
                public List<Int16> TargetCalcPowers { get; set; }

                // Set the value of the base class enum value and allocate memory for the list.
                public XptMLineParamsWithCalcPowers() : base()
                {
                    TypeId = TypeIds.MLineParamsWithCalcPowers;
                    TargetMeasPowers = new List<short>();
                    TargetCalcPowers = new List<short>();
                }

                /// <summary>
                /// Both counts are written before either array, so a reader must know both counts
                /// before it can find where the calculated powers start. Each list must hold at
                /// least as many entries as its count.
                /// </summary>
                public override List<byte> getData()
                {
                    List<byte> data = base.getData();
                    data.Add(MLineReservedFlag);
                    data.Add(CompdB);
                    data.Add(CurveFitType);
                    data.Add(VdMax);
                    data.Add(NumTargetMeasPowers);
                    data.Add(NumTargetCalcPowers);
                    for (int i = 0; i < NumTargetMeasPowers; i++)
                    {
                        data.Add(TargetMeasPowers[i]);
                    }
                    for (int i = 0; i < NumTargetCalcPowers; i++)
                    {
                        data.Add(TargetCalcPowers[i]);
                    }
                    return data;
                }

                public override int setData(List<byte> data)
                {
                    // The fixed part is 9 bytes. The measured powers follow, then the calculated
                    // powers. With 2 measured and 3 calculated, the arrays take 4 + 6 bytes, and
                    // the calculated array starts 4 bytes after the fixed part.
                    int offset = base.setData(data);
                    MLineReservedFlag = data.ToUInt16(offset);
                    offset += 2;
                    CompdB = data.ToInt16(offset);
                    offset += 2;
                    CurveFitType = data[offset++];
                    VdMax = data.ToUInt16(offset);
                    offset += 2;
                    NumTargetMeasPowers = data[offset++];
                    NumTargetCalcPowers = data[offset++];

                    TargetMeasPowers.Clear();
                    TargetCalcPowers.Clear();
                    for (int i = 0; i < NumTargetMeasPowers; i++)
                    {
                        TargetMeasPowers.Add(data.ToInt16(offset));
                        offset += 2;
                    }

                    for (int i = 0; i < NumTargetCalcPowers; i++)
                    {
                        TargetCalcPowers.Add(data.ToInt16(offset));
                        offset += 2;
                    }

                    return offset;
                }
            }

            /// <summary>
            /// ET-specific payload: a count-prefixed list of minimum Vd values followed by a
            /// detrough table of exactly 128 two-byte entries.
            /// </summary>
            public class XptEtSpecific : XptCalParamPayload
            {
                /// <summary>
                /// The count comes from the list, and its setter ignores writes, so the count can
                /// never disagree with Vd_Min. The cast to byte truncates: 256 entries would report
                /// 0.
                /// </summary>
                public byte NumEtVMin
                {
                    get
                    {
                        return (byte)Vd_Min.Count;
                    }
                    private set { } // don't change the value
                }
                public List<UInt16> Vd_Min { get; set; }
                public List<UInt16> DetroughTable { get; set; }

                public XptEtSpecific() : base()
                {
                    TypeId = TypeIds.EtSpecific;
                    Vd_Min = new List<UInt16>();
                    DetroughTable = new List<UInt16>();
                }

                /// <summary>
                /// Get a serialized list of data fields for this class. This will call the base class getData method to get the current values, then it will append the concrete
                /// classes' fields to the list to serialize all of them.
                /// </summary>
                /// <returns>The serialized list for this class.</returns>
                public override List<byte> getData()
                {
                    // The loops rely on the derived count. DetroughTable must hold at least 128
                    // entries, or indexing throws. Any entries past 128 are dropped.
                    List<byte> data = base.getData();
                    data.Add(NumEtVMin);
                    for (int i = 0; i < NumEtVMin; i++)
                    {
                        data.Add(Vd_Min[i]);
                    }
                    for (int i = 0; i < 128; i++)
                    {
                        data.Add(DetroughTable[i]);
                    }
                    return data;
                }

                /// <summary>
                /// De-serialize the passed in data list and store the values in the object's properties. Return the offset after processing.
                /// </summary>
                public override int setData(List<byte> data)
                {
                    int offset = base.setData(data);
                    // The count goes into a local because NumEtVMin's setter discards assignments.
                    // The bytes consumed after the base header are 1 + 2n + 256; n = 2 gives 261.
                    byte numVmin = data[offset++];
                    Vd_Min.Clear();
                    for (int i = 0; i < numVmin; i++)
                    {
                        Vd_Min.Add(data.ToUInt16(offset));
                        offset += 2;
                    }

                    // Always 128 for ET Specific
                    DetroughTable.Clear();
                    for (int i = 0; i < 128; i++)
                    {
                        DetroughTable.Add(data.ToUInt16(offset));
                        offset += 2;
                    }

                    return offset;
                }
            }

            public class XptLimit : XptCalParamPayload
            {
                List<short> Stg1HighLimit { get; set; }
                List<short> Stg1LowLimit { get; set; }
                /// <summary>
                /// Construct a new object.
                /// </summary>
                public XptLimit() : base()
                {
                    TypeId = TypeIds.LimitParams;
                    Stg1HighLimit = new List<short>();
                    Stg1LowLimit = new List<short>();
                }
            }

            /// <summary>
            /// FBRx gain calibration payload. Each of NumOverrides entries has fixed fields plus
            /// optional Tx override fields. Only the fields whose bits are set in that entry's
            /// override byte are present on the wire.
            /// </summary>
            public class SeqBuildFbrxGainCal : SeqBuildPayload
            {

                public byte Version { get; set; }
                public byte PurposeType { get; set; }
                public UInt16 NumOverrides { get; set; }

                public List<byte> FBRxGainState { get; set; }
                public List<Int16> ExpectedPower { get; set; }
                public List<XptModes> XptMode { get; set; }

                /// <summary>
                /// Rebuilt from TxOverrideByte on every read, with one BitArray per entry. A
                /// BitArray built from one byte puts the least significant bit at index 0, so 0x05
                /// sets the PaStateBit and BiasBit indices. Each indexed access in the loops below
                /// rebuilds the whole list.
                /// </summary>
                public List<BitArray> TxOverrideMask
                {
                    get
                    {
                        var bits = new List<BitArray>();
                        foreach (var b in TxOverrideByte)
                        {
                            var local = new byte[1];
                            local[0] = b;
                            bits.Add(new BitArray(local));
                        }
                        return bits;
                    }
                    private set { } // don't change the value
                }
                public List<byte> TxOverrideByte { get; set; }


                public List<byte> PaState { get; set; }
                public List<UInt16> Rgi { get; set; }
                public List<UInt16> Bias { get; set; }
                /// <summary>
                /// The action and value lists below are read and written in pairs: a single mask
                /// bit governs both the action byte and its value.
                /// </summary>
                public List<byte> IqGainAction { get; set; }  /* Enum - 0x0 : Reset 0x1 : Override 0x2 : No action 0x3 : Reset to default */
                public List<UInt32> IqGainValue { get; set; }
                public List<byte> EnvScaleAction { get; set; } /* Enum - 0x0 : Reset 0x1 : Override 0x2 : No action 0x3 : Reset to default */
                public List<UInt32> EnvScaleValue { get; set; }
                public List<UInt16> PaCurrent { get; set; }
                public List<byte> DelayAction { get; set; }   /* Enum - 0x0 : Reset 0x1 : Override 0x2 : No action 0x3 : Reset to default */
                public List<Int32> DelayValue { get; set; }

                public SeqBuildFbrxGainCal() : base()
                {
                    FBRxGainState = new List<byte>();
                    ExpectedPower = new List<short>();
                    XptMode = new List<XptModes>();
                    TxOverrideByte = new List<byte>();
                    PaState = new List<byte>();
                    Rgi = new List<UInt16>();
                    Bias = new List<UInt16>();
                    IqGainAction = new List<byte>();
                    IqGainValue = new List<UInt32>();
                    EnvScaleAction = new List<byte>();
                    EnvScaleValue = new List<UInt32>();
                    PaCurrent = new List<UInt16>();
                    DelayAction = new List<byte>();
                    DelayValue = new List<Int32>();
                }

                public override List<byte> getData()
                {
                    // No base bytes are used: the payload starts with Version, PurposeType and the
                    // override count.
                    var data = new List<byte>();
                    data.Add(Version);
                    data.Add(PurposeType);
                    data.Add(NumOverrides);
                    // FBRxGainState, ExpectedPower, XptMode and TxOverrideByte need at least
                    // NumOverrides entries. An optional list is indexed only for entries whose
                    // mask bit is set, so it may be shorter if no later entry sets that bit.
                    for (int i = 0; i < NumOverrides; i++)
                    {
                        data.Add(FBRxGainState[i]);
                        data.Add(ExpectedPower[i]);
                        data.Add((byte)XptMode[i]);
                        data.Add(TxOverrideByte[i]);
                        // The order of these checks fixes the wire order of the optional fields
                        // and must match setData exactly.
                        if (TxOverrideMask[i][(int)TxOverrideTypes.PaStateBit]) data.Add(PaState[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.RgiBit]) data.Add(Rgi[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.BiasBit]) data.Add(Bias[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.IqGainBit]) data.Add(IqGainAction[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.IqGainBit]) data.Add(IqGainValue[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.EnvScaleBit]) data.Add(EnvScaleAction[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.EnvScaleBit]) data.Add(EnvScaleValue[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.PaCurrentBit]) data.Add(PaCurrent[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.DelayBit]) data.Add(DelayAction[i]);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.DelayBit]) data.Add(DelayValue[i]);
                    }
                    return data;
                }

                public override int setData(List<byte> data)
                {
                    // The offset starts at zero because this payload does not call the base
                    // setData.
                    int offset = 0;
                    Version = data[offset++];
                    PurposeType = data[offset++];
                    NumOverrides = data.ToUInt16(offset);
                    offset += 2;

                    // Every list is cleared so that after parsing, all fourteen lists hold exactly
                    // NumOverrides entries, aligned by index.
                    FBRxGainState.Clear();
                    ExpectedPower.Clear();
                    XptMode.Clear();
                    TxOverrideByte.Clear();
                    PaState.Clear();
                    Rgi.Clear();
                    Bias.Clear();
                    IqGainAction.Clear();
                    IqGainValue.Clear();
                    EnvScaleAction.Clear();
                    EnvScaleValue.Clear();
                    PaCurrent.Clear();
                    DelayAction.Clear();
                    DelayValue.Clear();

                    for (int i = 0; i < NumOverrides; i++)
                    {
                        FBRxGainState.Add(data[offset++]);
                        ExpectedPower.Add(data.ToInt16(offset));
                        offset += 2;
                        XptMode.Add((XptModes)data[offset++]);
                        // The override byte must be appended before TxOverrideMask[i] is read,
                        // because the mask is derived from TxOverrideByte. Reading it earlier
                        // would index past the end.
                        TxOverrideByte.Add(data[offset++]);
                        // Absent fields get a 0 placeholder so the lists stay parallel. Example:
                        // override byte 0x03 reads 1+2+1+1 fixed bytes plus PaState (1) and Rgi
                        // (2), which is 8 bytes for that entry.
                        if (TxOverrideMask[i][(int)TxOverrideTypes.PaStateBit]) PaState.Add(data[offset++]);
                        else PaState.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.RgiBit])
                        {
                            Rgi.Add(data.ToUInt16(offset));
                            offset += 2;
                        }
                        else Rgi.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.BiasBit])
                        {
                            Bias.Add(data.ToUInt16(offset));
                            offset += 2;
                        }
                        else Bias.Add(0);
                        // IqGain, EnvScale and Delay each consume a one-byte action plus a
                        // four-byte value when their bit is set.
                        if (TxOverrideMask[i][(int)TxOverrideTypes.IqGainBit]) IqGainAction.Add(data[offset++]);
                        else IqGainAction.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.IqGainBit])
                        {
                            IqGainValue.Add(data.ToUInt32(offset));
                            offset += 4;
                        }
                        else IqGainValue.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.EnvScaleBit]) EnvScaleAction.Add(data[offset++]);
                        else EnvScaleAction.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.EnvScaleBit])
                        {
                            EnvScaleValue.Add(data.ToUInt32(offset));
                            offset += 4;
                        }
                        else EnvScaleValue.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.PaCurrentBit])
                        {
                            PaCurrent.Add(data.ToUInt16(offset));
                            offset += 2;
                        }
                        else PaCurrent.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.DelayBit]) DelayAction.Add(data[offset++]);
                        else DelayAction.Add(0);
                        if (TxOverrideMask[i][(int)TxOverrideTypes.DelayBit])
                        {
                            DelayValue.Add(data.ToInt32(offset));
                            offset += 4;
                        }
                        else DelayValue.Add(0);
                    }

                    return offset;
                }

                public override int getResponseSize()
                {
                    // No response bytes are expected for this payload.
                    return 0;
                }
            }
            
            /// <summary>
            /// IP2 payload: a count byte followed by that many typed sub-blocks. Each sub-block
            /// serializes itself through its own getData and setData.
            /// </summary>
            public class SeqBuildIP2 : SeqBuildPayload
            {
                public List<SeqBuildIP2Type> DataTypes;

                /// <summary>
                /// Derived from DataTypes, and its setter ignores writes, so the written count
                /// always matches the list. The byte cast truncates counts above 255.
                /// </summary>
                public byte NumOfTypes
                {
                    get
                    {
                        return (byte)DataTypes.Count;
                    }
                    private set { } // don't change the value
                }

                public SeqBuildIP2() : base()
                {
                    DataTypes = new List<SeqBuildIP2Type>();
                }

                public override List<byte> getData()
                {
                    var data = new List<byte>();
                    data.Add(NumOfTypes);
                    foreach (var t in DataTypes)
                    {
                        data.AddRange(t.getData());
                    }
                    return data;
                }

                public override int setData(List<byte> data)
                {
                    int offset = 0;
                    // The count goes into a local because NumOfTypes is read-only in practice.
                    byte numTypes = data[offset++];
                    DataTypes.Clear();
                    for (int i = 0; i < numTypes; i++)
                    {
                        // The type byte is only peeked at here, not consumed. The sub-block's own
                        // setData reads it again through SeqBuildIP2Type.setData. Create throws
                        // for any type other than DEFAULT_PARAMS.
                        var type = SeqBuildIP2Type.Create((SeqBuildIP2Type.ip2DataTypes)data[offset]);
                        // The sub-block receives a copy of the remaining bytes, so its offsets
                        // start at 0. Its return value is the number of bytes it consumed, and
                        // that count advances the outer offset.
                        offset += type.setData(data.GetRange(offset, data.Count - offset));
                        DataTypes.Add(type);
                    }
                    return offset;
                }

                public override int getResponseSize()
                {
                    // One byte for the count, plus each sub-block's own response size. With a
                    // single default-params block this is 1 + 14 = 15.
                    int size = 1;
                    foreach (var t in DataTypes)
                    {
                        size += t.getResponseSize();
                    }
                    return size;
                }
            }

            # region IP2 Data types

            /// <summary>
            /// Base of IP2 sub-blocks. Each one starts with a one-byte type and a two-byte size of
            /// the body that follows.
            /// </summary>
            public class SeqBuildIP2Type : SeqBuildPayload
            {
                public ip2DataTypes DataType { get; set; }
                /// <summary>
                /// The size is computed by the virtual getDataTypeSize, so it tracks the current
                /// field values. Its setter ignores writes.
                /// </summary>
                public ushort DataSize
                {
                    get
                    {
                        return getDataTypeSize();
                    }
                    private set { } // don't change the value
                }
                protected virtual ushort getDataTypeSize()
                {
                    // The base class has no body, so its size is 0.
                    return 0;
                }
                public SeqBuildIP2Type() : base() { }

                public override List<byte> getData()
                {
                    List<byte> data = new List<byte>{
                        (byte)DataType
                    };
                    // DataSize comes right after the type byte, and the derived class appends its
                    // body after that.
                    data.Add(DataSize);
                    return data;
                }

                public override int setData(List<byte> data)
                {
                    int offset = 0;
                    DataType = (ip2DataTypes)data[offset++];
                    // The two-byte size field is skipped without being read. The returned offset
                    // is 3, and derived setData continues from there.
                    offset += sizeof(ushort);
                    return offset;
                }

                public override int getResponseSize()
                {
                    // The type byte plus the two-byte size field.
                    return 1 + sizeof(ushort); // DataType size
                }

                /// <summary>
                /// Maps a wire type byte to the sub-block class that parses it. An unknown value
                /// raises TestCommandException with a parameter-error code instead of returning
                /// null.
                /// </summary>
                public static SeqBuildIP2Type Create(ip2DataTypes type)
                {
                    if (type == ip2DataTypes.DEFAULT_PARAMS)
                    {
                        return new SeqBuildIP2DefaultParams();
                    }

                    throw new TestCommandException(TestCommandErrorCode.QualcommEscV4ParameterError, "IP2 cal does not support data type " + type);
                }
                public enum ip2DataTypes : byte
                {
                    DEFAULT_PARAMS,
                }
            }

            /// <summary>
            /// This class is used to specify default parameters. All fields are fixed - the current sequence builders will not accept any other configurations at this time
            /// </summary>
            public class SeqBuildIP2DefaultParams : SeqBuildIP2Type
            {
                public byte MeasMask { get; set; } // Fixed mask - 0x03 big and small signal measurement
                public byte NumBWs { get; set; } // Fixed to zero - use autocal band to determine the BW
                public List<byte> BW { get; set; }
                public Int16 OIP2DeltaMinLimitdB10 { get; set; } // not changeable from TCL - default is 150 - 15 dBm
                public uint Reserved { get; set; } // Manadtory - 0x00000000

                public SeqBuildIP2DefaultParams() : base()
                {
                    MeasMask = 0x00;
                    NumBWs = 0x00; // Fixed to zero - use autocal band to determine the BW
                    BW = new List<byte>();
                    OIP2DeltaMinLimitdB10 = 0x00;// not changeable from TCL - default is 150 - 15 dBm
                    Reserved = 0x00000000; // Manadtory - 0x00000000
                }

                public override List<byte> getData()
                {
                    // The body is appended after the type and size header. The BW loop writes
                    // every entry in the list, while DataSize counts NumBWs bytes, so the list
                    // length must equal NumBWs for the header to describe the body.
                    List<byte> data = base.getData();
                    data.Add(MeasMask);
                    data.Add(NumBWs);
                    foreach (byte b in BW)
                    {
                        data.Add(b);
                    }
                    data.Add(OIP2DeltaMinLimitdB10);
                    data.Add(Reserved);
                    return data;
                }

                public override int setData(List<byte> data)
                {
                    // The base consumes the 3-byte header. The body then takes 1 + 1 + NumBWs + 2
                    // + 4 bytes.
                    int offset = base.setData(data);
                    BW.Clear();
                    MeasMask = data[offset++];
                    NumBWs = data[offset++];
                    for (int i = 0; i < NumBWs; i++)
                    {
                        BW.Add(data[offset++]);
                    }
                    OIP2DeltaMinLimitdB10 = data.ToInt16(offset);
                    offset += sizeof(Int16);
                    Reserved = data.ToUInt32(offset);
                    offset += sizeof(UInt32);
                    
                    return offset;
                }

                public override int getResponseSize()
                {
                    return base.getResponseSize() + 1 + 2 + 4 + 4; // MeasMask + NumBW + BW(4)  + OIP2DeltaMinLimitdB10 + Reserved + Passfail*4
                }
                /// <summary>
                /// The body size excludes the 3-byte header. With NumBWs = 0 it is 1 + 1 + 0 + 2 +
                /// 4 = 8, and with 4 bandwidths it is 12.
                /// </summary>
                protected override ushort getDataTypeSize()
                {
                    return (ushort)(sizeof(byte) + // MeasMask
                                    sizeof(byte) + // NumBW
                                    NumBWs + // # of BW
                                    sizeof(Int16) + // OIP2DeltaMinLimitdB10
                                    sizeof(UInt32)); // Reserved
                }

            }

            #endregion

            /// <summary>
            /// Builds the body of the execute-sequence command: a common header followed by a tail
            /// selected by SequenceType.
            /// </summary>
            public class CalSeqExecute : SegmentAction
            {
                public byte Version { get; set; }
                public byte DebugMode { get; set; }
                public ushort Flag { get; set; }
                public SequenceTypes SequenceType { get; set; }
                public uint Handle { get; set; }

                public byte RadioSetupVersion { get; set; }

                public byte AptCalSeqType { get; set; }
                public byte AptCalVersion { get; set; }
                public byte XptCalVersion { get; set; }
                public byte FbrxGainCalVersion { get; set; }
                public ushort FbrxGainCalOverrideIndex { get; set; }

                public CalSeqExecute() : base()
                {
                    // Identifies this action's bit in the segment's action mask, through the
                    // SegmentAction base.
                    opcodeBit = 19;
                }

                protected override List<byte> getData()
                {
                    List<byte> cmdData = new List<byte>();
                    cmdData.Add(Version);
                    cmdData.Add(DebugMode);
                    cmdData.Add(Flag);
                    // SequenceType is a uint enum but is written through a ushort cast. Every
                    // defined value, up to 12, fits in that width.
                    cmdData.Add((ushort)SequenceType);
                    cmdData.Add(Handle);
                    // Only these sequence types add a tail. Any other value, including IP2 and
                    // MultiRxConfigAndMeas, ends the body after Handle, and Reserved4 is listed
                    // explicitly with no tail.
                    switch (SequenceType)
                    {
                        case SequenceTypes.RadioSetup:
                            {
                                cmdData.Add(RadioSetupVersion);
                                break;
                            }
                        case SequenceTypes.AptCal:
                            {
                                cmdData.Add(AptCalSeqType);
                                cmdData.Add(AptCalVersion);
                                break;
                            }
                        case SequenceTypes.XptCal:
                            {
                                cmdData.Add(XptCalVersion);
                                break;
                            }
                        case SequenceTypes.FbrxGainCal:
                            {
                                cmdData.Add(FbrxGainCalVersion);
                                cmdData.Add(FbrxGainCalOverrideIndex);
                                break;
                            }
                        case SequenceTypes.Reserved4:
                            break;
                    }

                    return cmdData;
                }

                protected override List<UInt16> getOpCode()
                {
                    return new List<UInt16>() { 0x0, 0x8, 0, 0 };
                }

                protected override UInt16 getResponseSize()
                {
                    // The response size is fixed at 16 and does not depend on the sequence type.
                    return 16;
                }
            }
        }

        /// <summary>
        /// LTE channel bandwidth codes. The values skip 6, and 7 marks an invalid bandwidth.
        /// </summary>
        public enum Bandwidth : uint
        {
            /// <summary>
            /// 1.4Mhz bandwidth
            /// </summary>
            [Description("1.4 Mhz")]
            _1_4Mhz = 0,

            /// <summary>
            /// 3Mhz bandwidth
            /// </summary>
            [Description("3 Mhz")]
            _3Mhz = 1,

            /// <summary>
            /// 5Mhz bandwidth
            /// </summary>
            [Description("5 Mhz")]
            _5Mhz = 2,

            /// <summary>
            /// 10 Mhz bandwidth
            /// </summary>
            [Description("10 Mhz")]
            _10Mhz = 3,

            /// <summary>
            /// 15 Mhz bandwidth
            /// </summary>
            [Description("15 Mhz")]
            _15Mhz = 4,

            /// <summary>
            /// 20 Mhz bandwidth
            /// </summary>
            [Description("20 Mhz")]
            _20Mhz = 5,

            /// <summary>
            /// Invalid LTE bandwidth
            /// </summary>
            [Description("LTE Invalid BW")]
            LTEInvalid = 7
        }

        public enum CaptureTypes : byte
        {
            /// <summary>
            /// Values run sequentially from 0 to 4.
            /// </summary>
            EptIq = 0,
            EtIq,
            DelayCalIq,
            LeakageCalIq,
            PinCalibrationIq,
        }

        /// <summary>
        /// EPT is numbered from 1 here but from 0 in LoadDpdXptModes and 1 in XptModes, so a value
        /// must not be cast from one of these enums to another.
        /// </summary>
        public enum DpdResultXptModes : byte
        {
            EPT = 1,
            ET,
        }

        public enum EnhSweepRxPwrModes : byte
        {
            lowPowerMode = 0,
            highPowerMode,
        }

        public enum LoadDpdXptModes : byte
        {
            EPT = 0,
            ET
        }

        public enum MasterRadioStates : byte
        {
            NoChange = 0,
            Disabled,
            RxState, // Rx
            RxTxState, // Rx; Tx
            /// <summary>
            /// Implicitly 4.
            /// </summary>
            Retune // Retune to new frequency before executing Rx state
        }

        public enum ProcessingFlags : byte
        {
            [Description("No Processing")]
            NoProcessing = 0,
            // Do not change the value of these enums
            [Description("Process 1 [First Sweep Processing]")]
            FirstSweepProcessing,
            [Description("Process 2 [Second Sweep Processing]")]
            SecondSweepProcessing,
            [Description("Process 3 [Third Sweep Processing]")]
            ThirdSweepProcessing,
        }

        /// <summary>
        /// Wire codes for the sequence to execute. 10 and 11 are unused, and IP2 is 12.
        /// </summary>
        public enum SequenceTypes : uint
        {
            [Description("Invalid sequence type")]
            InvalidSequenceType = 0,
            [Description("Radio Setup")]
            RadioSetup = 1,
            [Description("MultiRX config and Meas ( one set of states)")]
            MultiRxConfigAndMeas = 2,
            [Description("FD Rx RSB")]
            FdRxRsb = 3,
            Reserved2 = 4,
            Reserved3 = 5,
            [Description("APT Cal")]
            AptCal = 6,
            [Description("XPT cal")]
            XptCal = 7,
            Reserved4 = 8,
            [Description("FBRx Gain Cal")]
            FbrxGainCal = 9,
            [Description("IP2 Cal")]
            IP2 = 12
        }

        public enum SlaveRadioStates : byte
        {
            NoChange = 0,
            Disabled,
            RxDivState, // RxDiv
            /// <summary>
            /// The value is set explicitly to 4, leaving 3 unused.
            /// </summary>
            Retune = 4 // Retune to new frequency before executing Rx  state
        }

        public enum Techs : byte
        {
            CDMA = 0,
            WCDMA = 1,
            /// <summary>
            /// 2 is not used.
            /// </summary>
            LTE = 3,
            TDSCDMA = 4,
        }

        /// <summary>
        /// Bit index of each Tx override parameter in an override mask, in the order of the
        /// PowerParamMask bits of OutputPowerPayload.
        /// </summary>
        public enum TxOverrideTypes
        {
            /// <summary>
            /// These values index BitArrays built from one override byte, so they must stay within
            /// 0 to 7. Bit 7 has no meaning in this enum.
            /// </summary>
            PaStateBit = 0,
            RgiBit = 1,
            BiasBit = 2,
            IqGainBit = 3,
            EnvScaleBit = 4,
            PaCurrentBit = 5,
            DelayBit = 6,
        }

        public enum TxWaveformTypes : byte
        {
            Default = 0,
            Continuous,
            [Description("Offset Continuous")]
            OffsetContinuous,
            [Description("LTE PUSCH")]
            LTE_PUSCH,
            [Description("Enhanced UL")]
            Enhanced_UL,
            [Description("DPD Waveform")]
            DpdWaveform,
        }

        /// <summary>
        /// Written as a single byte by the FBRx gain payload and read back with a byte cast, with
        /// APT as 0.
        /// </summary>
        public enum XptModes : byte
        {
            APT = 0,
            EPT,
            ET,
        }
    }
}
