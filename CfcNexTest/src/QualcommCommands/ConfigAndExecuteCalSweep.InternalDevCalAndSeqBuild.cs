using Pritatro.DraleBex.Conversions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QualcommCommands
{
    /// <summary>
    /// opcode for command which will apply tuning configs and execute specific calibration tasks.
    /// </summary>
    public partial class ConfigAndExecuteCalSweep : RfCommand
    {
         #region Enhanced Sweep SubClass

        public partial class EnhSweepSegment
        {

            public partial class EnhInternalDevCal : SegmentAction
            {
                #region Properties

                /// <summary>
                /// Reference carrier channel for the band supplied
                /// </summary>
                public uint RefChannel { get; set; }

                /// <summary>
                /// Bit Mask indication for which Internal Device Cal to run. These bits come from c++ uint 1 = TX DC, 2 = RX DC,
                /// 3 = FB DC, 4 = RSB Tx, 5 = RSB Rx, 6 = FB DELAY, 7 = IQMC Calibration
                /// </summary>
                public BitArray InternalCalTypeMask 
                { 
                    get; 
                    set; 
                }

                /// <summary>
                /// Bit Mask indication for which Internal Device Cal to run. NOTE Only the Lower 7 bits are used.
                /// </summary>
                public uint InternalCalTypeUInt32
                {
                    // The mask is built from a 4-byte uint, so it holds 32 bits, and only the
                    // first int of the array is filled. Reading it assumes the mask was set
                    // through this property or otherwise holds at least 32 bits.
                    get
                    {
                        int[] array = new int[2];
                        InternalCalTypeMask.CopyTo(array, 0);
                        return (uint)array[0];
                    }
                    set
                    {
                        uint val = value;
                        // BitConverter orders the bytes by platform endianness. On little-endian
                        // Windows, bit 0 of the value becomes mask index 0, so value 0x08 sets
                        // InternalCalTypeMask[3].
                        InternalCalTypeMask = new System.Collections.BitArray(System.BitConverter.GetBytes(val));
                    }
                }

                /// <summary>
                /// Bit Mask for the device mask used for the calibrations
                /// </summary>
                public BitArray DeviceMask { get; set; }

                /// <summary>
                /// The first 9 bits are used to for the device mask bit and the tenth (index 9) is used to run an abbreviated internal device cal. 
                /// The abbreviated cal supports a faster cal for limited channels to support factory timing. The control 
                /// flags used by this feature are defined as follows
                /// 1: Abbreviated internal device cal
                /// </summary>
                public ushort DeviceMaskUInt16
                {

                    // DeviceMask built from a ushort holds 16 bits, which fits into one int. A
                    // mask assigned directly with more than 32 bits would make CopyTo throw
                    // because the array is too small.
                    get
                    {
                        int[] array = new int[1];
                        DeviceMask.CopyTo(array, 0);
                        return (ushort)array[0];
                    }

                    set
                    {
                        ushort val = value;
                        // Two bytes give a 16-bit mask, so bit indexes 0 to 15 are valid for the
                        // tests on this mask.
                        DeviceMask = new System.Collections.BitArray(System.BitConverter.GetBytes(val));
                    }

                }

                /// <summary>
                /// Number of valid Signal Bandwidths, used above. SignalBandwidth is of size NumOfSignalBandwidth. if this array is not used or NumOfSignalBandwith is 0, the sweep will be run for default IQMC bandwidth, which is 10MHz for CA8.2.2p1, this behavior will change for new drops.
                /// </summary>
                public byte NumOfSignalBandwidth { get; set; }

                /// <summary>
                /// Array of signal bandwidth used for IQMC, only used of InternalCalType bit7 is set. NumOfSignalBandwidth is the size of this array.
                /// </summary>
                public List<byte> SignalBandwidths { get; set; } 

                /// <summary>
                /// Feedback DC specific parameterization
                /// </summary>
                public EnhSweepSegment.EnhIntDevCalFBDC FeedbackDcBlock { get; set; }

                /// <summary>
                /// RSB specific parameterization
                /// </summary>
                public EnhSweepSegment.EnhIntDevCalRSB RsbBlock { get; set; }
                
                /// <summary>
                /// RSB Results Specific parameterization
                /// </summary>
                public EnhSweepSegment.EnhIntDevCalRSBGetResult RsbResultBlock { get; set; }

                #endregion

                #region Constructors

                /// <summary>
                /// Default Constructor
                /// </summary>
                public EnhInternalDevCal()
                {
                    // opcodeBit selects this action within the sweep segment. CalSeqBuild uses 18,
                    // so each action type must keep a distinct value.
                    this.opcodeBit = 17;

                    // The sub-blocks and list are created up front so getData and getResponseSize
                    // can run without null checks whatever mask bits are set later.
                    this.SignalBandwidths = new List<byte>();

                    this.FeedbackDcBlock = new EnhIntDevCalFBDC();

                    this.RsbBlock = new EnhIntDevCalRSB();

                    this.RsbResultBlock = new EnhIntDevCalRSBGetResult();
                }

                #endregion

                #region inherited from Qualcomm

                 /// <summary>
                 /// Payload order is fixed: the base fields first, then the header fields, the
                 /// bandwidth list, the device mask and finally the optional blocks. The device
                 /// parses by position, so reordering or skipping a field shifts every later field.
                 /// </summary>
                 protected override List<byte> getData()
                {
                    List<byte> data = base.getData();

                    //Fill in the sequences for payload building..
                    data.Add(this.Version);
                    data.Add(this.ResRevisionForEnhancedCal);
                    data.Add(this.DebugMode);

                    data.Add(this.Flag);
                    data.Add((byte)this.Tech);
                    data.Add(this.Band);
                    data.Add(this.RefChannel);
                    data.Add(this.InternalCalTypeUInt32);

                    // The count is written as given and is not derived from
                    // SignalBandwidths.Count. The two must agree, or the device will read a
                    // different number of bandwidth bytes than were sent.
                    data.Add(NumOfSignalBandwidth);

                    foreach (byte b in this.SignalBandwidths)
                    {
                        data.Add(b);
                    }

                    // The device mask follows the bandwidth list, so its position moves with the
                    // number of bandwidth bytes.
                    data.Add(this.DeviceMaskUInt16);

                    // Bit 3 of the type mask appends the feedback DC block. For example,
                    // InternalCalTypeUInt32 = 0x18 sets bits 3 and 4, so this block and the RSB
                    // block are both appended, in that order.
                    if (this.InternalCalTypeMask[3] == true)
                    {
                        data.AddRange(this.FeedbackDcBlock.getData());
                    }


                    if (this.InternalCalTypeMask[4] == true)
                    {
                        data.AddRange(this.RsbBlock.getData());
                    }

                    // Bit 8 appends the RSB result block. It is tested the same way as bits 3 and
                    // 4, so a mask of 0x100 appends only this block.
                    if (this.InternalCalTypeMask[8] == true)
                    {
                        data.AddRange(this.RsbResultBlock.getData());
                    }

                    return data;
                }

                protected override List<ushort> getOpCode()
                {
                    return new List<ushort>() { 0x0000, 0x0002, 0x00, 0x00 };
                }

                /// <summary>
                /// The expected response size must use the same mask bits as getData, because each
                /// appended request block adds its own response part. For example, a mask of 0x18
                /// with two feedback gain states gives 6 + (5 + 2 * 9) + 4 = 33 bytes.
                /// </summary>
                protected override ushort getResponseSize() 
                {
                    ushort respSize = 6; // version, ResRevForEnhCal, returnSTatus, NumOfStatus.

                    if (this.InternalCalTypeMask[3] == true)
                    {
                        respSize += this.FeedbackDcBlock.getResponseSize();
                    }
                    if (this.InternalCalTypeMask[4] == true)
                    {
                        respSize += this.RsbBlock.getResponseSize();
                    }
                    if (this.InternalCalTypeMask[8] == true)
                    {
                        // The result block's size depends on Flag and Tech, not on its own fields,
                        // so changing Flag changes the expected response even when the request
                        // bytes stay the same.
                        respSize += this.RsbResultBlock.getResponseSize(this.Flag, this.Tech);
                    }
                    return respSize;

                }
                #endregion
            }

            /// <summary>
            /// Feedback DC parameters, appended only when bit 3 of the internal cal type mask is
            /// set.
            /// </summary>
            public class EnhIntDevCalFBDC
            {

                public byte NumberOfGainStates { get; set; }

                public List<byte> FBRxGainStates { get; set; }

                public UInt16 NumberOfIqSamples { get; set; }

                /// <summary>
                /// Default Constructor
                /// </summary>
                public EnhIntDevCalFBDC()
                {
                    this.FBRxGainStates = new List<byte>();
                }

                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    // As with NumOfSignalBandwidth, the count is written separately from the list.
                    // NumberOfGainStates must match FBRxGainStates.Count, or the device will
                    // misread the following sample count.
                    data.Add(this.NumberOfGainStates);

                    foreach (byte b in this.FBRxGainStates)
                    {
                        data.Add(b);
                    }

                    data.Add(this.NumberOfIqSamples);

                    return data;
                }

                /// <summary>
                /// The response is 5 fixed bytes plus 9 bytes per gain state. For example, 3 gain
                /// states give 5 + 27 = 32 bytes. It uses NumberOfGainStates, not the list length.
                /// </summary>
                public ushort getResponseSize()
                {
                    ushort resp = 5;
                    for (int i = 0; i < this.NumberOfGainStates; i++)
                    {
                        resp += 9; // size per gain state
                    }
                    return resp;
                }

            }

            /// <summary>
            /// RSB parameters, appended only when bit 4 of the internal cal type mask is set. Its
            /// expected response is a fixed 4 bytes, whatever gain states are listed.
            /// </summary>
            public class EnhIntDevCalRSB
            {

                public byte RsbType
                {
                    get;
                    set;
                }
                public byte RsbCalAlg
                {
                    get;
                    set;
                }
                public Int32 OffsetInKhz
                {
                    get;
                    set;
                }
                public byte NumberOfGainStates
                {
                    get;
                    set;
                }
                public List<byte> GainStates
                {
                    get;
                    set;
                }
                public byte IqCaptureType
                {
                    get;
                    set;
                }
                public UInt32 IqSampleSize
                {
                    get;
                    set;
                }
                public byte Carrier
                {
                    get;
                    set;
                }
                public UInt16 PcellBandForScell
                {
                    get;
                    set;
                }
                public UInt32 PcellRefChanForScell
                {
                    get;
                    set;
                }

                /// <summary>
                /// Default Constructor
                /// </summary>
                public EnhIntDevCalRSB()
                {
                    this.GainStates = new List<byte>();
                }

                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();
                    data.Add(this.RsbType);
                    data.Add(this.RsbCalAlg);
                    // OffsetInKhz is an Int32, so it is written with its full signed width, and
                    // negative offsets are allowed.
                    data.Add(this.OffsetInKhz);
                    // The count precedes the list and must equal GainStates.Count for the fields
                    // after it to line up.
                    data.Add(this.NumberOfGainStates);
                    foreach (byte b in this.GainStates)
                    {
                        data.Add(b);
                    }
                    data.Add(this.IqCaptureType);
                    data.Add(this.IqSampleSize);
                    data.Add(this.Carrier);
                    data.Add(this.PcellBandForScell);
                    data.Add(this.PcellRefChanForScell);

                    return data;
                }

                public ushort getResponseSize()
                {
                    return 4;
                }
            }

            /// <summary>
            /// The request layout is the same as EnhIntDevCalRSB. Only the response size differs,
            /// and that size depends on the caller's flag and technology.
            /// </summary>
            public class EnhIntDevCalRSBGetResult
            {
                public byte RsbType
                {
                    get;
                    set;
                }

                public byte RsbCalAlg
                {
                    get;
                    set;
                }
                public Int32 OffsetInKhz
                {
                    get;
                    set;
                }
                public byte NumberOfGainStates
                {
                    get;
                    set;
                }
                public List<byte> GainStates
                {
                    get;
                    set;
                }
                public byte IqCaptureType
                {
                    get;
                    set;
                }
                public UInt32 IqSampleSize
                {
                    get;
                    set;
                }
                public byte Carrier
                {
                    get;
                    set;
                }
                public UInt16 PcellBandForScell
                {
                    get;
                    set;
                }
                public UInt32 PcellRefChanForScell
                {
                    get;
                    set;
                }

                /// <summary>
                /// Default Constructor
                /// </summary>
                public EnhIntDevCalRSBGetResult()
                {
                    this.GainStates = new List<byte>();
                }

                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();
                    data.Add(this.RsbType);
                    data.Add(this.RsbCalAlg);
                    data.Add(this.OffsetInKhz);
                    data.Add(this.NumberOfGainStates);
                    foreach (byte b in this.GainStates)
                    {
                        data.Add(b);
                    }
                    data.Add(this.IqCaptureType);
                    data.Add(this.IqSampleSize);
                    data.Add(this.Carrier);
                    data.Add(this.PcellBandForScell);
                    data.Add(this.PcellRefChanForScell);

                    return data;
                }

                /// <summary>
                /// Flags 0 to 2 add the per-gain-state result data, and flags 2 and 3 add the
                /// stored coefficients. Flag 2 adds both. For example, flag 2 with WCDMA gives 6 +
                /// 10 + 960 + 2 + 516 = 1494 bytes, and flag 3 with LTE gives 6 + 3000 = 3006. Any
                /// other flag value leaves only the 6 base bytes.
                /// </summary>
                public ushort getResponseSize(ushort flag, Techs tech)
                {
                    ushort resp = 6;
                    if (flag == 0 || flag == 1 || flag == 2)
                    {
                        resp += 10; // header
                        resp += 960; //68 data points per gain state.  14 different gain states.  240 per reg element
                    }
                    if (flag == 2 || flag == 3)
                    {
                        if (tech == Techs.WCDMA)
                        {
                            resp += 2;
                            resp += 516; // 512 = WCDMA Coefs.  + payload size + Calc Type
                        }
                        else if (tech == Techs.LTE)
                        {
                            resp += 3000;
                        }
                        else
                        {
                            // This shows a modal dialog during size calculation, which blocks the
                            // calling thread until it is dismissed. The LTE size is then assumed
                            // for the unlisted technology.
                            System.Windows.Forms.MessageBox.Show("Have not tested RSB Store Results for the " + tech + " technology.  Please confirm against QSPR");
                            resp += 3000; //4 radios * 750 bytes per LTE radio
                        }
                    }
                    return resp;
                }
            }

            /// <summary>
            /// Sequence builder action. The header is followed by a payload chosen by SequenceType.
            /// </summary>
            public class CalSeqBuild : SegmentAction
            {
                public byte Version
                {
                    get;
                    set;
                }

                public byte DebugMode
                {
                    get;
                    set;
                }

                public ushort Reserved
                {
                    get;
                    set;
                }

                public SequenceTypes SequenceType
                {
                    get;
                    set;
                }

                public uint Handle
                {
                    get;
                    set;
                }

                public SeqBuildPayload payload { get; set; }


                /// <summary>
                /// Default Constructor.  
                /// 
                /// Required opcodeBit to be defined.
                /// </summary>
                public CalSeqBuild()
                {
                    // opcodeBit 18 distinguishes this action from the internal device cal (17).
                    this.opcodeBit = 18;
                }

                /// <summary>
                /// Code specific to building up the payload of the command into a byte array for delivery.
                /// </summary>
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte>() { Version, DebugMode };
                    data.Add(Reserved);
                    // The sequence type is written as a 16-bit value after the 16-bit reserved
                    // field, so the header is 1 + 1 + 2 + 2 + 4 = 10 bytes before the payload.
                    data.Add((ushort)SequenceType);

                    data.Add(Handle);

                    // payload must be assigned before building. A null payload here raises a
                    // NullReferenceException. CreateNew can return null for types it does not
                    // list.
                    data.AddRange(payload.getData());

                    return data;
                }

                /// <summary>
                /// Op code associated with the "Sequence Builder" class
                /// </summary>
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort>() {0x0000, 0x0004, 0x00, 0x00 };
                }

                protected override ushort getResponseSize()
                {
                    //This should be radio and device status of xx bytes

                    return 16;
                }

            }

            /// <summary>
            /// Base for the sequence builder payloads. setData returns the number of bytes it
            /// consumed, so a parent can advance its index past nested payloads.
            /// </summary>
            public abstract class SeqBuildPayload
            {
                public abstract List<byte> getData();

                public abstract int setData(List<byte> data);

                public abstract int getResponseSize();

                /// <summary>
                /// Creates a new object for enhanced sweep segments based on the segment type
                /// </summary>
                public static SeqBuildPayload CreateNew(SequenceTypes seqType)
                {
                    // Only the listed sequence types map to a payload. Any other type yields null,
                    // which callers must check before use.
                    switch (seqType)
                    {
                        case SequenceTypes.RadioSetup:
                            return new SeqBuildRadioSetup();
                        case SequenceTypes.MultiRxConfigAndMeas:
                            return new SeqBuildMultiRxConfigAndMeas();
                        case SequenceTypes.FdRxRsb:
                            return new SeqBuildFdRsb();
                        case SequenceTypes.AptCal:
                            return new SeqBuildAptCal();
                        case SequenceTypes.XptCal:
                            return new SeqBuildXptCal();
                        case SequenceTypes.FbrxGainCal:
                            return new SeqBuildFbrxGainCal();
                        case SequenceTypes.IP2:
                            return new SeqBuildIP2();
                        default:
                            return null;
                    }
                }
            }

            /// <summary>
            /// Radio setup payload. A teardown request carries only the version, technology and
            /// teardown flag.
            /// </summary>
            public class SeqBuildRadioSetup : SeqBuildPayload
            {
                public enum RadioSetupTypes : byte
                {
                    TECH_BAND_RFMPATH_CHAN = 0,
                    BAND_RFMPATH_CHAN = 1,
                    RFMPATH_CHAN = 2,
                    CHAN = 3,
                    BANDWIDTH = 4,
                    ANTENNA_SWITCH = 5,
                }

                public byte Version
                {
                    get;
                    set;
                }

                public ushort Technology
                {
                    get;
                    set;
                }

                public byte IsTearDown
                {
                    get;
                    set;
                }

                public RadioSetupTypes RadioSetupType
                {
                    get;
                    set;
                }

                public byte NumberOfRfmPathsToBeConfigured
                {
                    get;
                    set;
                }

                public List<SeqBuildRadioSetupDevice> SeqBuildRadioSetupDevices
                {
                    get;
                    set;
                }

                public SeqBuildRadioSetup()
                {
                    SeqBuildRadioSetupDevices = new List<SeqBuildRadioSetupDevice>();
                }

                public override List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    data.Add(this.Version);
                    // Technology is written as two bytes, matching the 2-byte read in setData.
                    data.Add(this.Technology);
                    data.Add(this.IsTearDown);

                    // On teardown, the setup type, path count and device list are left out of the
                    // payload, even if they are set.
                    if (this.IsTearDown == 1) return data;

                    data.Add((byte)this.RadioSetupType);
                    // The path count is written as given. It must equal
                    // SeqBuildRadioSetupDevices.Count, because setData reads back exactly this
                    // many devices.
                    data.Add(this.NumberOfRfmPathsToBeConfigured);

                    foreach (var device in SeqBuildRadioSetupDevices)
                    {
                        data.AddRange(device.getData());
                    }

                    return data;
                }

                public override int setData(List<byte> data)
                {
                    int index = 0;
                    this.Version = data[index++];
                    this.Technology = ByteListExtension.ToUInt16(data, index);
                    index += 2;
                    this.IsTearDown = data[index++];

                    // Mirrors getData: a teardown payload ends after the flag, and the devices
                    // list is left untouched.
                    if (this.IsTearDown == 1) return index;

                    this.RadioSetupType = (ConfigAndExecuteCalSweep.EnhSweepSegment.SeqBuildRadioSetup.RadioSetupTypes)data[index++];
                    this.NumberOfRfmPathsToBeConfigured = data[index++];
                    for (int i = 0; i < NumberOfRfmPathsToBeConfigured; i++)
                    {
                        ConfigAndExecuteCalSweep.EnhSweepSegment.SeqBuildRadioSetupDevice dev = new SeqBuildRadioSetupDevice();
                        // Each device receives the rest of the buffer and reports how many bytes
                        // it read, so devices of different lengths can follow one another.
                        index += dev.setData(data.GetRange(index, data.Count - index));
                        this.SeqBuildRadioSetupDevices.Add(dev);
                    }

                    return index;
                }

                /// <summary>
                /// Sums the device sizes. SeqBuildRadioSetupDevice reports 0, so this is currently
                /// 0 whatever devices are listed.
                /// </summary>
                public override int getResponseSize()
                {
                    int size = 0;

                    foreach (SeqBuildRadioSetupDevice dev in SeqBuildRadioSetupDevices)
                    {
                        size += dev.getResponseSize();
                    }

                    return size;
                }

            }

            /// <summary>
            /// One device entry of a radio setup. The fixed part is 16 bytes, then 4 bytes per
            /// channel, 1 NV container byte, and waveform fields only for RfmPathType 0. For
            /// example, 2 channels with waveform 3 give 16 + 8 + 1 + 1 + 2 = 28 bytes.
            /// </summary>
            public class SeqBuildRadioSetupDevice : SeqBuildPayload
            {
                public ushort Band
                {
                    get;
                    set;
                }

                public byte SubBand
                {
                    get;
                    set;
                }

                public ushort RfmDevice
                {
                    get;
                    set;
                }

                public uint SignalPath
                {
                    get;
                    set;
                }

                public ushort AntennaSwitchPath
                {
                    get;
                    set;
                }

                public ushort Reserved
                {
                    get;
                    set;
                }

                public byte RfmPathType
                {
                    get;
                    set;
                }

                public byte Bandwidth
                {
                    get;
                    set;
                }

                public byte NumChannels
                {
                    get;
                    set;
                }

                public List<uint> Channel
                {
                    get;
                    set;
                }

                public byte NvContainerId
                {
                    get;
                    set;
                }

                public byte TxWaveformType
                {
                    get;
                    set;
                }

                public int CwOffset
                {
                    get;
                    set;
                }

                public byte NumRbs
                {
                    get;
                    set;
                }

                public byte StartRbIndex
                {
                    get;
                    set;
                }

                public SeqBuildRadioSetupDevice()
                {
                    Channel = new List<uint>();
                }

                public override List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    data.Add(this.Band);
                    data.Add(this.SubBand);
                    data.Add(this.RfmDevice);
                    data.Add(this.SignalPath);
                    data.Add(this.AntennaSwitchPath);
                    data.Add(this.Reserved);
                    data.Add(this.RfmPathType);
                    data.Add(this.Bandwidth);
                    // NumChannels is written separately from Channel. The two must agree, because
                    // setData reads exactly NumChannels 4-byte entries.
                    data.Add(this.NumChannels);
                    foreach (uint chan in Channel)
                        data.Add(chan);

                    data.Add(this.NvContainerId);
                    // Waveform fields are sent only when RfmPathType is 0. Type 2 adds a 4-byte CW
                    // offset, type 3 adds the resource block count and start index, and other
                    // types add nothing more.
                    if (this.RfmPathType == 0)
                    {
                        data.Add(this.TxWaveformType);
                        if (this.TxWaveformType == 2)
                        {
                            data.Add(this.CwOffset);
                        }
                        else if (this.TxWaveformType == 3)
                        {
                            data.Add(this.NumRbs);
                            data.Add(this.StartRbIndex);
                        }
                    }

                    return data;
                }

                public override int setData(List<byte> data)
                {
                    int index = 0;
                    this.Band = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.SubBand = data[index++];
                    this.RfmDevice = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.SignalPath = ByteListExtension.ToUInt32(data, index); index += 4;
                    this.AntennaSwitchPath = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.Reserved = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.RfmPathType = data[index++];
                    this.Bandwidth = data[index++];
                    this.NumChannels = data[index++];

                    // Channel is cleared so that parsing into a reused object does not keep
                    // earlier entries.
                    Channel.Clear();
                    for (int i = 0; i < NumChannels; i++)
                    {
                        Channel.Add(ByteListExtension.ToUInt32(data, index)); index += 4;
                    }

                    this.NvContainerId = data[index++];

                    if (this.RfmPathType == 0)
                    {
                        this.TxWaveformType = data[index++];
                        if (this.TxWaveformType == 2)
                        {
                            this.CwOffset = ByteListExtension.ToInt32(data, index);
                            index += 4;
                        }
                        else
                            this.CwOffset = 0;
                        if (this.TxWaveformType == 3)
                        {
                            this.NumRbs = data[index++];
                            this.StartRbIndex = data[index++];
                        }
                        else
                        {
                            this.NumRbs = 0;
                            this.StartRbIndex = 0;
                        }
                    }

                    return index;
                }

                public override int getResponseSize()
                {
                    return 0;
                }
            }

            /// <summary>
            /// Multi-receiver config and measure payload. The version byte selects the layout of
            /// MultiConfigVersionObject.
            /// </summary>
            public class SeqBuildMultiRxConfigAndMeas : SeqBuildPayload
            {
                public byte Version
                {
                    get;
                    set;
                }

                public MultiRxConfigAndMeasVersion_Base MultiConfigVersionObject
                {
                    get;
                    set;
                }

                public SeqBuildMultiRxConfigAndMeas()
                {
                    MultiConfigVersionObject = null;
                }

                public override List<byte> getData()
                {
                    // Building without a version object fails here with a command error instead of
                    // producing a payload with only the version byte.
                    if (MultiConfigVersionObject == null)
                    {
                        throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EscCommandBuiltIncorrectly, "Must add MultiConfigVersionObject to Multi RX Config and Meas opcode object");
                    }

                    List<byte> data = new List<byte>() { this.Version };

                    data.AddRange(MultiConfigVersionObject.getData());

                    return data;
                }

                public override int setData(List<byte> data)
                {
                    int index = 0;
                    this.Version = data[index++];
                    // Only versions 0 and 1 are parsed. Any other version consumes just the
                    // version byte and leaves MultiConfigVersionObject as it was.
                    if (this.Version == 0)
                    {
                        MultiRxConfigAndMeasVersion0 aver = new MultiRxConfigAndMeasVersion0();
                        index += aver.setData(data.GetRange(index, data.Count - index));
                        MultiConfigVersionObject = aver;
                    }
                    else if (this.Version == 1)
                    {
                        MultiRxConfigAndMeasVersion1 aver = new MultiRxConfigAndMeasVersion1();
                        index += aver.setData(data.GetRange(index, data.Count - index));
                        MultiConfigVersionObject = aver;
                    }

                    return index;
                }

                public override int getResponseSize()
                {
                    return 0;
                }
            }

            public abstract class MultiRxConfigAndMeasVersion_Base : SeqBuildPayload
            {
            }

            /// <summary>
            /// Version 0 layout: band, subband and path count, then 10 bytes per path (4-byte
            /// signal path and three 2-byte fields), then the gain state fields.
            /// </summary>
            public class MultiRxConfigAndMeasVersion0 : MultiRxConfigAndMeasVersion_Base
            {
                public ushort Band
                {
                    get;
                    set;
                }

                public byte SubBand
                {
                    get;
                    set;
                }

                public ushort NumOfPaths
                {
                    get;
                    set;
                }

                public List<uint> SignalPaths
                {
                    get;
                    set;
                }

                public List<ushort> RfmDevices
                {
                    get;
                    set;
                }

                public List<ushort> AntennaPorts
                {
                    get;
                    set;
                }

                public List<ushort> Reserved
                {
                    get;
                    set;
                }

                public byte MeasurementType
                {
                    get;
                    set;
                }

                public byte MeasurementPurpose
                {
                    get;
                    set;
                }

                public BitArray GainStateBitmask
                {
                    get;
                    set;
                }

                public ushort GainStateBitmaskUShort
                {
                    // The 16-bit mask fits in one int. The setter always builds it from 2 bytes,
                    // so indexes 0 to 15 exist.
                    get
                    {
                        int[] array = new int[1];
                        GainStateBitmask.CopyTo(array, 0);
                        return (ushort)array[0];
                    }
                    set
                    {
                        ushort[] byteArray = new ushort[1];
                        byteArray[0] = value;

                        GainStateBitmask = new System.Collections.BitArray(System.BitConverter.GetBytes(byteArray[0]));
                    }
                }

                public List<byte> PwrMode
                {
                    get;
                    set;
                }

                public List<short> ExpectedRxAgc
                {
                    get;
                    set;
                }

                public byte FlushToNvFlag
                {
                    get;
                    set;
                }

                public byte LimitType
                {
                    get;
                    set;
                }

                public List<short> MaxLimit
                {
                    get;
                    set;
                }

                public List<short> MinLimit
                {
                    get;
                    set;
                }

                public ushort AgcSettingTime
                {
                    get;
                    set;
                }

                public ushort AccumulationTime
                {
                    get;
                    set;
                }

                public ushort PayloadSize
                {
                    get;
                    set;
                }

                public MultiRxConfigAndMeasVersion0()
                {
                    SignalPaths = new List<uint>();
                    RfmDevices = new List<ushort>();
                    AntennaPorts = new List<ushort>();
                    Reserved = new List<ushort>();
                    PwrMode = new List<byte>();
                    ExpectedRxAgc = new List<short>();
                    MaxLimit = new List<short>();
                    MinLimit = new List<short>();
                }

                public override List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    data.Add(this.Band);
                    data.Add(this.SubBand);
                    data.Add(this.NumOfPaths);
                    // Each list must hold at least NumOfPaths entries, or indexing throws
                    // ArgumentOutOfRangeException. Entries beyond NumOfPaths are not sent.
                    for (int i = 0; i < this.NumOfPaths; i++)
                    {
                        data.Add(this.SignalPaths[i]);
                        data.Add(this.RfmDevices[i]);
                        data.Add(this.AntennaPorts[i]);
                        data.Add(this.Reserved[i]);
                    }
                    data.Add(this.MeasurementType);
                    data.Add(this.MeasurementPurpose);
                    // Only bits 0 to 7 of the 16-bit gain state mask select entries. For example,
                    // 0x05 (bits 0 and 2) requires two PwrMode values, two ExpectedRxAgc values
                    // and, when limits are on, two max/min pairs.
                    data.Add(this.GainStateBitmaskUShort);
                    int j = 0;
                    // j advances only on set bits, so PwrMode is a packed list holding one entry
                    // per enabled gain state, not one per bit position.
                    for (int i = 0; i < 8; i++)
                    {
                        if (this.GainStateBitmask[i] == true)
                        {
                            data.Add(this.PwrMode[j]);
                            j++;
                        }
                    }
                    j = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        if (this.GainStateBitmask[i] == true)
                        {
                            data.Add(this.ExpectedRxAgc[j]);
                            j++;
                        }
                    }
                    data.Add(this.FlushToNvFlag);
                    data.Add(this.LimitType);
                    j = 0;
                    // LimitType 0 leaves the limit pairs out entirely. Otherwise each enabled gain
                    // state sends its max then its min value, interleaved.
                    if (this.LimitType != 0)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            if (this.GainStateBitmask[i] == true)
                            {
                                data.Add(this.MaxLimit[j]);
                                data.Add(this.MinLimit[j]);
                                j++;
                            }
                        }
                    }
                    data.Add(this.AgcSettingTime);
                    data.Add(this.AccumulationTime);
                    data.Add(this.PayloadSize);

                    return data;
                }

                public override int setData(List<byte> data)
                {
                    int index = 0;

                    this.Band = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.SubBand = data[index++];
                    this.NumOfPaths = ByteListExtension.ToUInt16(data, index); index += 2;
                    // SignalPaths and RfmDevices are cleared before parsing so repeated parsing
                    // does not accumulate entries.
                    SignalPaths.Clear();
                    RfmDevices.Clear();
                    for (int i = 0; i < NumOfPaths; i++)
                    {
                        SignalPaths.Add(ByteListExtension.ToUInt32(data, index)); index += 4;
                        RfmDevices.Add(ByteListExtension.ToUInt16(data, index)); index += 2;
                        AntennaPorts.Add(ByteListExtension.ToUInt16(data, index)); index += 2;
                        Reserved.Add(ByteListExtension.ToUInt16(data, index)); index += 2;
                    }
                    this.MeasurementType = data[index++];
                    this.MeasurementPurpose = data[index++];
                    // The mask is parsed before the per-gain-state lists because it decides how
                    // many PwrMode and ExpectedRxAgc entries follow.
                    this.GainStateBitmaskUShort = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.PwrMode.Clear();
                    for (int i = 0; i < 8; i++)
                    {
                        if (GainStateBitmask[i] == true)
                        {
                            this.PwrMode.Add(data[index++]);
                        }
                    }
                    this.ExpectedRxAgc.Clear();
                    for (int i = 0; i < 8; i++)
                    {
                        if (GainStateBitmask[i] == true)
                        {
                            this.ExpectedRxAgc.Add(ByteListExtension.ToInt16(data, index)); index += 2;
                        }
                    }
                    this.FlushToNvFlag = data[index++];
                    this.LimitType = data[index++];
                    this.MaxLimit.Clear();
                    this.MinLimit.Clear();
                    if (this.LimitType != 0)
                    {
                        // The limit pairs are read only for gain states enabled in the mask,
                        // matching the layout written by getData.
                        for (int i = 0; i < 8; i++)
                        {
                            if (GainStateBitmask[i] == true)
                            {
                                this.MaxLimit.Add(ByteListExtension.ToInt16(data, index)); index += 2; 
                                this.MinLimit.Add(ByteListExtension.ToInt16(data, index)); index += 2; 
                            }
                        }
                    }
                    this.AgcSettingTime = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.AccumulationTime = ByteListExtension.ToUInt16(data, index); index += 2;
                    this.PayloadSize = ByteListExtension.ToUInt16(data, index); index += 2;

                    return index;
                }

                public override int getResponseSize()
                {
                    return 0;
                }
            }

            public partial class MultiRxConfigAndMeasVersion1 : MultiRxConfigAndMeasVersion_Base
            {
                #region Properties

                /// <summary>
                /// This parameter is used to specify technology and band 
                /// information. INT32 format is as follows: Byte0 - Reserved 
                /// / set to 0 Byte1 - Lower 8-Bits of RFM_TECH_BAND_T 
                /// enum Byte2 - Upper 8-Bits of RFM_TECH_BAND_T enum 
                /// Byte3 - Reserved/ set to 0 To achieve proper overloading, 
                /// NO explicit negative values should be assigned to the 
                /// enums used in this generic command.
                /// </summary>
                public ushort Band
                {
                    get;
                    set;
                }

                /// <summary>
                /// This parameter is used to specify the Subband number. 
                /// </summary>
                public byte SubBand
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey the type of Rx measurement to be 
                /// done. The types currently supported are: 
                /// 
                /// 0 ZIF_ADC 
                /// 1 VCO_ADC 
                /// 2 LOW_SAMPLE_SIZE 
                /// 3 1xEVDO ADC 
                /// 4 1xEVDO Present 
                /// 5 WCDMA AGC 
                /// 6 WCDMA Gain Ranges 
                /// 7 Reserved
                /// 8 XPT Tracking ADC 
                /// 9 WCDMA AGC Extended
                /// </summary>
                public byte MeasurementType
                {
                    get;
                    set;
                }

                /// <summary>
                /// Indicates purpose of measurement 
                /// 0 "Configure Only" - Configure Radio, but do not run the 
                /// measurement. This allows compatibility with autopin and 
                /// the current legacy host control structure. 
                /// 1 "Configure and Measure" - Configure Radio, and run 
                /// the measurement. 
                /// 2 "Measure Only" - Run the measurement only. This is to 
                /// be used after a Radio Setup command and a "Configure 
                /// Only" command.
                /// </summary>
                public byte MeasurementPurpose
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey the number of valid Signal Path, 
                /// RFM Device, RFM Antenna Port, and reserved items in 
                /// their respective arrays. This field also determines a 
                /// number of valid maximum and minimum entities. Each 
                /// element of each array contains the respective limit_type values for the signal path paired with those 
                /// parameters in the question. For example, if the following are true:
                /// number of paths = 2;
                /// limit_type = 1 
                /// signal path = {c, ff} 
                /// rfm device = {a, b} 
                /// antenna port = {d, e} 
                /// gain state = 3 
                /// max limit = {-69, 0} 
                /// min limit = {-70, -40} 
                /// then signal path c has device a on antenna port d, and the limits are -70 dB to -69 dB.Also, 
                /// signal path ff has device b on antenna port e, and the limits are -40 dB(since no upper limit is 
                /// explicitly defined) to 0dB.
                /// </summary>
                public ushort NumberOfPaths
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey the signal path numbers or identifiers for the radio path parameters in the array. Each 
                /// element in this array is the signal path paired with those parameters in the question. For example, consider 
                /// the array positions 3 for two arrays. The element in this position of the signal path array is the signal path 
                /// value that indicates that the radio path is paired with those parameters in the position three in the other 
                /// array.
                /// </summary>
                public List<uint> SignalPaths
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey the rfm_device_enum_type values for the array. Each element in this array is the rfm 
                /// device paired with those parameters in the question. For example, consider the array positions 3 for two 
                /// arrays. The element in this position of the rfm_device array is the rfm device value that indicates that the 
                /// radio path is paired with those parameters in the position three in the other array.
                /// </summary>
                public List<ushort> RfmDevices
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey the port identifier for rfm_antenna_port_type for NLP antenna switches used for passing 
                /// to tx_nlpm_config_port. Values range from 0b0000 - 0b1111, with 0b0000 meaning the antenna ports have 
                /// not been used for switching. Each element in this array is the port paired with those parameters in the 
                /// question. For example, consider the array positions 3 for two arrays. The element in this position of the 
                /// antenna port array is the antenna port value that indicates that the radio path is paired with those 
                /// parameters in the position three in the other array.
                /// </summary>
                public List<ushort> AntennaPorts
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey a port to which RFM device is switched off of (if AMPM Antenna Switch is being used)
                /// Old port, separate from AntennaPort
                /// </summary>
                public List<ushort> Reserved
                {
                    get;
                    set;
                }

                public System.Collections.BitArray GainStateBitmask
                {
                    get;
                    set;
                }

                /// <summary>
                /// Same packing as version 0: the value is split into two bytes in platform order,
                /// so bit 0 of the value becomes GainStateBitmask[0].
                /// </summary>
                public ushort GainStateBitmaskUShort
                {
                    get
                    {
                        int[] array = new int[1];
                        GainStateBitmask.CopyTo(array, 0);
                        return (ushort)array[0];
                    }
                    set
                    {
                        ushort[] byteArray = new ushort[1];
                        byteArray[0] = value;

                        GainStateBitmask = new System.Collections.BitArray(System.BitConverter.GetBytes(byteArray[0]));
                    }
                }

                /// <summary>
                /// List of Power Modes for Each enabled GainState
                /// Mode that Power Amplifier needs to be placed into. The PA mode passed is a dummy parameter for Agera and 
                /// Dispatch ready signal are used to find the frame to apply for that particular PA mode. The number of valid 
                /// parameters are dictated by the SizeOfGainState param above. The ith power mode element corresponds with the 
                /// ith gain state of the same array. 
                /// 
                /// The PA mode values are the same as the gain state values.  
                /// 
                /// It Is Valid for this to be empty...
                /// </summary>
                public List<byte> PwrModes
                {
                    get;
                    set;
                }

                /// <summary>
                /// List of Expected Rx AGC Values.
                /// RX AGC in 1/10 dB resolution. returned by execute phase. The ith element of the EXPECTACTED_RX_AGC 
                /// array contains the RX_AGC value during the ith measurement. The number of valid parameters are dictated 
                /// by the SizeOfGainState parameter above.
                /// </summary>
                public List<short> ExpectedRxAgcs
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey whether the measurement data will be written to the nv container. Values are as follows: 
                /// 
                /// 0 flush disabled 
                /// 1 flush enabled
                /// </summary>
                public byte FlushToNv
                {
                    get;
                    set;
                }

                /// <summary>
                /// Parameter to convey whether limits are to be used and what type. Values are as follows: 
                /// 
                /// 0 no limit to be applied, the MaxLimit and MinLimit array data will not be populated and shall be omitted from the payload regardless of the SizeOfGainStateParameter. 
                /// 1 limit is absolute 
                /// 2 limit is delta, from the value stored in the container
                /// </summary>
                public byte LimitType
                {
                    get;
                    set;
                }

                /// <summary>
                /// List of Max Limits.
                /// Valid if LIMIT_TYPE parameter is set to 1 or 2.  
                /// 
                /// The upper limit to be used if the LIMIT_TYPE parameter is not set to zero. The ith element of the MAX_LIMIT array contains the maximum limit to 
                /// be used for the ith measurement in units of 1 /10 dB resolution (both for measured values or deltas). The number of valid parameters are dictated by 
                /// the SizeOfGainState parameter above.
                /// </summary>
                public List<List<short>> MaxLimits
                {
                    get;
                    set;
                }

                /// <summary>
                /// List of Min Limits.
                /// Valid if LIMIT_TYPE parameter is set to 1 or 2.  
                /// 
                /// The lower limit to be used if the LIMIT_TYPE parameter 
                /// is not set to zero. The ith element of the MIN_LIMIT 
                /// array contains the minimum limit to be used for the ith 
                /// measurement as follows: 
                /// 
                /// 1 if the max is defined, this defines the lower limit in 
                /// units of 1 /10 dB resolution (both for measured values or 
                /// deltas). 
                /// 
                /// 2 if the max is not defined, this defines the upper limit in 
                /// units of 1 /10 dB resolution (both for measured values or 
                /// deltas). 
                /// 
                /// The number of valid parameters are dictated by the 
                /// SizeOfGainState parameter above.
                /// </summary>
                public List<List<short>> MinLimits
                {
                    get;
                    set;
                }

                /// <summary>
                /// Amount of time in microseconds for which the device driver will wait 
                /// after changing gain states before it takes the measurement.
                /// </summary>
                public ushort AgcSettingTime
                {
                    get;
                    set;
                }
                #endregion
            }


        #endregion
    }
}
}
