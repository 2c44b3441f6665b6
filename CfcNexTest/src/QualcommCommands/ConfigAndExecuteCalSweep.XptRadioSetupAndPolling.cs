/*
 * Builds the byte payloads for the actions of an enhanced calibration sweep segment: XPT
 * sub-operations, radio setup, Tx override, polling and data processing. RadioSetup, TxOverride,
 * Polling and Data each set opcodeBit in their constructor and return one opcode from getOpCode
 * equal to 1 shifted left by that bit; for example, bit 0x8 gives 0x0100. Each action's getData
 * starts from the base class bytes and appends its own fields in a fixed order. It then appends
 * nested payload objects, chosen by a version, a type value, a mask or a bit array. Values wider
 * than a byte go through Add overloads for List<byte> that take the wider type. A selector and its
 * payload object must be set together, because only selected payloads are written.
 */
using System;
using System.Collections;
using Pritatro.DraleBex.Conversions;
using System.Collections.Generic;
using static System.Math;
using System.Linq;

namespace QualcommCommands
{
	public partial class ConfigAndExecuteCalSweep : RfCommand
	{
		public partial class EnhSweepSegment
		{
            public partial class XptOnly : SegmentAction
            {
                /// <summary>
                /// Starts with an all-false 32-bit SubOpCode and an empty PayloadData map keyed by
                /// sub-opcode, so nothing is selected until the caller fills both.
                /// </summary>
                public XptOnly() : base()
                {
                    this.opcodeBit = 7;
                    this.SubOpCode = new BitArray(32);
                    this.PayloadData = new Dictionary<SubOpcodes, XptSubOpCode>();
                }

                /// <summary>
                /// Each value is one distinct bit (bits 0 through 4), so values can be OR-combined
                /// into a mask; for example, XptConfig with FbConfig gives 0x9.
                /// </summary>
                public enum SubOpcodes : uint
                {
                    XptConfig = 0x1,
                    XptCaptureIq = 0x2,
                    XptApplyDpd = 0x4,
                    FbConfig = 0x8,
                    TxPathGain = 0x10
                }
            }

            /// <summary>
            /// Common header of every XPT sub-operation payload; each derived class appends its own
            /// fields after these three.
            /// </summary>
            public class XptSubOpCode
            {
                public byte Version
                {
                    get;
                    internal set;
                }
                public ushort Flag
                {
                    get;
                    internal set;
                }
                public byte PrimaryDevice
                {
                    get;
                    internal set;
                }

                /// <summary>
                /// Writes Version, then Flag through the ushort Add overload, then PrimaryDevice;
                /// every override calls this first, so the header always leads the payload.
                /// </summary>
                public virtual List<byte> getData()
                {
                    List<byte> retval = new List<byte>()
                    {
                        this.Version
                    };
                    retval.Add(this.Flag);
                    retval.Add(this.PrimaryDevice);
                    return retval;
                }
            }

            /// <summary>
            /// Header followed by a single feedback device byte.
            /// </summary>
            public class XptConfig : XptSubOpCode
            {
                
                public byte FeedbackDevice
                {
                    get;
                    internal set;
                }

                public override List<byte> getData()
                {
                    List<byte> retval = base.getData();
                    retval.Add(this.FeedbackDevice);
                    return retval;
                }
            }

            public class XptCaptureIq : XptSubOpCode
            {
                public byte FeedbackDevice
                {
                    get;
                    internal set;
                }
                public ushort NumberOfSamples
                {
                    get;
                    internal set;
                }
                public byte FirstTrigger
                {
                    get;
                    internal set;
                }
                public byte LastTrigger
                {
                    get;
                    internal set;
                }
                public ushort DpdIndex
                {
                    get;
                    internal set;
                }

                /// <summary>
                /// Order after the header is FeedbackDevice, NumberOfSamples, FirstTrigger,
                /// LastTrigger, DpdIndex. The two ushort fields use the wider Add overload, and
                /// reordering these calls changes the bytes sent.
                /// </summary>
                public override List<byte> getData()
                {
                    List<byte> retval = base.getData();
                    retval.Add(this.FeedbackDevice);
                    retval.Add(this.NumberOfSamples);
                    retval.Add(this.FirstTrigger);
                    retval.Add(this.LastTrigger);
                    retval.Add(this.DpdIndex);
                    return retval;
                }
            }

            public class XptApplyDpd : XptSubOpCode
            {
                
                public byte FeedbackDevice
                {
                    get;
                    internal set;
                }
                public ushort DpdIndex
                {
                    get;
                    internal set;
                }

                /// <summary>
                /// Header, then FeedbackDevice, then DpdIndex through the ushort overload.
                /// </summary>
                public override List<byte> getData()
                {
                    List<byte> retval = base.getData();
                    retval.Add(this.FeedbackDevice);
                    retval.Add(this.DpdIndex);
                    return retval;
                }
            }

            public class FbConfig : XptSubOpCode
            {
                public byte FeedbackDevice
                {
                    get;
                    internal set;
                }
                public ushort FeedbackPathComponent
                {
                    get;
                    internal set;
                }
                public ushort FeedbackPathComponentState
                {
                    get;
                    internal set;
                }

                /// <summary>
                /// Header, then FeedbackDevice, then the component and its state, each through the
                /// ushort overload.
                /// </summary>
                public override List<byte> getData()
                {
                    List<byte> retval = base.getData();
                    retval.Add(this.FeedbackDevice);
                    retval.Add(this.FeedbackPathComponent);
                    retval.Add(this.FeedbackPathComponentState);
                    return retval;
                }
            }

            /// <summary>
            /// TxComponent is a bit mask; bit n selects whether TxCompnGain is written.
            /// </summary>
            public class TxPathGain : XptSubOpCode
            {
                public byte TxComponent
                {
                    get;
                    internal set;
                }
                public uint TxComp0Gain
                {
                    get;
                    internal set;
                }
                public uint TxComp1Gain
                {
                    get;
                    internal set;
                }
                public uint TxComp2Gain
                {
                    get;
                    internal set;
                }
                public uint TxComp3Gain
                {
                    get;
                    internal set;
                }
                public uint TxComp4Gain
                {
                    get;
                    internal set;
                }
                public uint TxComp5Gain
                {
                    get;
                    internal set;
                }
                public uint TxComp6Gain
                {
                    get;
                    internal set;
                }

                public uint TxComp7Gain
                {
                    get;
                    internal set;
                }

                /// <summary>
                /// After the header and the TxComponent byte, appends the uint gain for each set
                /// bit in ascending order, bit 0 to bit 7, so the length varies with the mask.
                /// Example: TxComponent 0x05 appends TxComp0Gain then TxComp2Gain; 0x00 appends no
                /// gains.
                /// </summary>
                public override List<byte> getData()
                {
                    List<byte> retval = base.getData();
                    retval.Add(this.TxComponent);
                    if ((this.TxComponent & 0x01) == 0x01)
                    {
                        retval.Add(this.TxComp0Gain);
                    }
                    if ((this.TxComponent & 0x02) == 0x02)
                    {
                        retval.Add(this.TxComp1Gain);
                    }
                    if ((this.TxComponent & 0x4) == 0x04)
                    {
                        retval.Add(this.TxComp2Gain);
                    }
                    if ((this.TxComponent & 0x08) == 0x08)
                    {
                        retval.Add(this.TxComp3Gain);
                    }
                    if ((this.TxComponent & 0x10) == 0x10)
                    {
                        retval.Add(this.TxComp4Gain);
                    }
                    if ((this.TxComponent & 0x20) == 0x20)
                    {
                        retval.Add(this.TxComp5Gain);
                    }
                    if ((this.TxComponent & 0x40) == 0x40)
                    {
                        retval.Add(this.TxComp6Gain);
                    }
                    if ((this.TxComponent & 0x80) == 0x80)
                    {
                        retval.Add(this.TxComp7Gain);
                    }
                    return retval;
                }
            }

			/// <summary>
			/// Radio setup action: device, state, tech and band fields, a counted channel list,
			/// waveform-specific extras and an optional setup-action block.
			/// </summary>
			public class RadioSetup:SegmentAction
			{
				/// <summary>
				/// Written in list order, and its Count also supplies the NumberOfChannels byte, so
				/// the two can never disagree.
				/// </summary>
				public List<RadioSetupChannelData> ChannelList;
				private RadioSetupActionData _RadioSetupAction;
				/// <summary>
				/// Private, and set only together with RadioSetupAction: 1 when an action block is
				/// present, 0 when it is not.
				/// </summary>
				private byte Version { get; set; }
				public byte DebugMode { get; set; }
				public ushort Flag { get; set; }
				public byte MasterDevice { get; set; }
				public byte SlaveDevice { get; set; }
				public MasterRadioStates MasterRadioState { get; set; }
				public SlaveRadioStates SlaveRadioState { get; set; }
				public Techs Tech { get; set; }
				public ushort Band { get; set; }
				/// <summary>
				/// Recomputed from ChannelList on every read; the setter discards its value. The
				/// byte cast keeps only the low 8 bits, so 256 channels would read as 0.
				/// </summary>
				public byte NumberOfChannels { get { return (byte)(this.ChannelList.Count); } private set { } }
				public TxWaveformTypes TxWaveform { get; set; }
				public int Offset { get; set; }
				public byte NumOfRBs { get; set; }
				public byte StartRB { get; set; }
                public ushort SubTest { get; set; }
                /// <summary>
                /// Assigning a non-null value sets Version to 1 and assigning null sets it to 0,
                /// which decides whether getData appends the action block.
                /// </summary>
                public RadioSetupActionData RadioSetupAction
                {
                    get
                    {
                        return this._RadioSetupAction;
                    }
                    set
                    {
                        if (value != null)
                        {
                            this._RadioSetupAction = value;
                            this.Version = 1;
                        }
                        else
                        {
                            this._RadioSetupAction = null;
                            this.Version = 0;
                        }
                    }
                }

				/// <summary>
				/// Layout after the base bytes: Version, DebugMode, Flag, both devices, both radio
				/// states and Tech as single bytes, Band, the channel count, each channel entry,
				/// and the waveform byte. The waveform extras and the optional action block follow.
				/// </summary>
				protected override List<byte> getData()
				{
					List<byte> outlist = base.getData();
					outlist.Add(this.Version);
					outlist.Add(this.DebugMode);
					outlist.Add(this.Flag);
					outlist.Add(this.MasterDevice);
					outlist.Add(this.SlaveDevice);
					outlist.Add((byte)this.MasterRadioState);
					outlist.Add((byte)this.SlaveRadioState);
					outlist.Add((byte)this.Tech);
					outlist.Add(this.Band);
					outlist.Add(this.NumberOfChannels);
					foreach (RadioSetupChannelData chanEntry in this.ChannelList)
					{
						outlist.AddRange(chanEntry.getData());
					}
					outlist.Add((byte)this.TxWaveform);
					// The three waveform checks compare against one value, so at most one set of
					// extras is appended: Offset for OffsetContinuous, the RB count and start RB
					// for LTE_PUSCH, or SubTest for Enhanced_UL. Other waveforms add nothing.
					if (this.TxWaveform == TxWaveformTypes.OffsetContinuous)
					{
						outlist.Add(this.Offset);
					}
					if (this.TxWaveform == TxWaveformTypes.LTE_PUSCH)
					{
						outlist.Add(this.NumOfRBs);
						outlist.Add(this.StartRB);
					}
                    if (this.TxWaveform == TxWaveformTypes.Enhanced_UL)
                    {
                        outlist.Add(this.SubTest);
                    }
                    // Version is 1 only while RadioSetupAction is non-null, so the dereference
                    // here cannot see null.
                    if (this.Version == 1)
                    {
                        outlist.AddRange(this.RadioSetupAction.getData());
                    }
					return outlist;
				}

				/// <summary>
				/// 0x0100 is 1 shifted left by opcodeBit 8.
				/// </summary>
				protected override List<ushort> getOpCode()
				{
					return new List<ushort>() { 0x0100 };
				} //.256

				/// <summary>
				/// Assigning null through the property, rather than the field, keeps Version and
				/// the action block consistent from the start.
				/// </summary>
				public RadioSetup() : base()
				{
					this.Version = 0;
					this.ChannelList = new List<RadioSetupChannelData>();
					this.opcodeBit = 0x08;
					this.RadioSetupAction = null;
				}
			}

			public class RadioSetupChannelData
			{
				public uint Channel { get; set; }
				public Bandwidth RxBW { get; set; }
				public Bandwidth TxBW { get; set; }

				/// <summary>
				/// Channel, then RxBW and TxBW each widened to uint, so both bandwidths take the
				/// same width as Channel whatever the enum's underlying type is.
				/// </summary>
				public List<byte> getData()
				{
					List<byte> retval = new List<byte>();
					retval.Add(this.Channel);
					retval.Add((uint)this.RxBW);
					retval.Add((uint)this.TxBW);
					return retval;
				}
			}

			public class RadioSetupActionData
			{
				public uint RadioSetupAction {get;set;}
				public byte SplitBandMasterPathIndex { get; set; }
				public byte SplitBandSlavePathIndex { get; set; }
				public byte AlternatePathMasterPathIndex { get; set; }
				public byte AlternatePathSlavePathIndex { get; set; }

				/// <summary>
				/// RadioSetupAction is always written. A value of 1 adds the split-band master and
				/// slave path indices, 2 adds the alternate-path pair, and any other value adds
				/// nothing more.
				/// </summary>
				public List<byte> getData()
				{
					List<byte> retval = new List<byte>();
					retval.Add(this.RadioSetupAction);
					if(this.RadioSetupAction == 1u)
					{
						retval.Add(this.SplitBandMasterPathIndex);
						retval.Add(this.SplitBandSlavePathIndex);
					}
					if(this.RadioSetupAction == 2u)
					{
						retval.Add(this.AlternatePathMasterPathIndex);
						retval.Add(this.AlternatePathSlavePathIndex);
					}
					return retval;
				}
			}
            #region Tx Override
            /// <summary>
            /// Tx override action: a header and a device mask, followed by one OverridePayload for
            /// each device selected in the mask.
            /// </summary>
            public class TxOverride : SegmentAction
            {
                public byte Version { get; set; }//1 byte
                public byte DebugMode { get; set; }//1 byte
                public ushort Flag { get; set; } //2 bytes
                public byte DeviceMask { get; set; } //1byte
                /// <summary>
                /// Keyed by the device's bit value (1, 2, 4 … 128), not by bit position, because
                /// getData looks entries up by that value.
                /// </summary>
                public Dictionary<int, OverridePayload> devicePayloads { get; set; }
                public TxOverride() : base()
                {
                    devicePayloads = new Dictionary<int, OverridePayload>();
                    this.opcodeBit = 0x9;
                }
                protected override List<byte> getData()
                {
                    List<byte> outlist = base.getData();
                    outlist.Add(this.Version);
                    outlist.Add(this.DebugMode);
                    outlist.Add(this.Flag);
                    outlist.Add(this.DeviceMask);
                    // Walks bits 0 to 7 and, for each set bit, appends the payload stored under
                    // that bit's value. Example: DeviceMask 0x05 writes the payloads keyed 1 and
                    // then 4. A set bit with no matching key makes the dictionary throw
                    // KeyNotFoundException.
                    for (int i = 0; i < 8; i++)
                    {
                        if ((this.DeviceMask & (byte)(Math.Pow(2, i))) == ((byte)Math.Pow(2, i)))
                        {
                            outlist.AddRange(devicePayloads[(int)Math.Pow(2, i)].getData());
                        }
                    }
                    return outlist;
                }

                /// <summary>
                /// 0x0200 is 1 shifted left by opcodeBit 9.
                /// </summary>
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort>() { 0x0200 };//0x200
                }
            }

            public class OverridePayload
            {
                public XptModes XptMode { get; set; }//1 byte
                public uint TxOverrideTypeMask { get; set; } // 4 bytes
                public OutputPowerPayload OutputPower { get; set; }
                public ushort DpdIndex { get; set; } // 2 bytes
                public OverridePayload()
                {
                    // Pre-created so that setting mask bit 0 never serializes a null OutputPower.
                    this.OutputPower = new OutputPowerPayload();
                }
                /// <summary>
                /// XptMode as a byte and the uint type mask are always written. Mask bit 0 appends
                /// the output-power block and bit 1 appends DpdIndex, in that order; other bits add
                /// no data.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> outlist = new List<byte>();
                    outlist.Add((byte)this.XptMode);
                    outlist.Add(this.TxOverrideTypeMask);
                    if ((this.TxOverrideTypeMask & 0x01) == 0x1)
                    {
                        outlist.AddRange(this.OutputPower.getData());
                    }
                    if ((this.TxOverrideTypeMask & 0x02) == 0x02)
                    {
                        outlist.Add(this.DpdIndex);
                    }
                    return outlist;
                }
            }

            public class OutputPowerPayload
            {
                public byte PowerOverridetype { get; set; }
                public uint PowerParamMask { get; set; }
                public byte PaState { get; set; }
                public byte Rgi { get; set; }
                public uint Bias { get; set; }
                public byte IqGainAction { get; set; }
                public int IqGain { get; set; }
                public byte EnvelopeScaleAction { get; set; }
                public int EnvelopeScale { get; set; }
                public uint PaQCurrent { get; set; }
                public byte DelayAction { get; set; }
                public uint Delay { get; set; }
                public short Power_dBm10 { get; set; }
                public uint RefChannel { get; set; }

                /// <summary>
                /// PowerOverridetype 1 writes PowerParamMask, then the fields for its set bits in
                /// order 0 to 6. Bits 3, 4 and 6 each write an action byte before the value. Type 2
                /// writes Power_dBm10 and RefChannel, and any other type writes only the type byte.
                /// Example: type 1 with mask 0x03 gives the type, the mask, PaState and Rgi.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> outlist = new List<byte>();
                    outlist.Add(this.PowerOverridetype);
                    if (this.PowerOverridetype == 0x01)
                    {
                        outlist.Add(this.PowerParamMask);
                        if ((this.PowerParamMask & 0x01) == 0x01)
                        {
                            outlist.Add(this.PaState);
                        }
                        if ((this.PowerParamMask & 0x02) == 0x02)
                        {
                            outlist.Add(this.Rgi);
                        }
                        if ((this.PowerParamMask & 0x04) == 0x04)
                        {
                            outlist.Add(this.Bias);
                        }
                        if ((this.PowerParamMask & 0x08) == 0x08)
                        {
                            outlist.Add(this.IqGainAction);
                            outlist.Add(this.IqGain);
                        }
                        if ((this.PowerParamMask & 0x10) == 0x10)
                        {
                            outlist.Add(this.EnvelopeScaleAction);
                            outlist.Add(this.EnvelopeScale);
                        }
                        if ((this.PowerParamMask & 0x20) == 0x20)
                        {
                            outlist.Add(this.PaQCurrent);
                        }
                        if ((this.PowerParamMask & 0x40) == 0x40)
                        {
                            outlist.Add(this.DelayAction);
                            outlist.Add(this.Delay);
                        }
                    }
                    else if (this.PowerOverridetype == 0x02)
                    {
                        outlist.Add(this.Power_dBm10);
                        outlist.Add(this.RefChannel);
                    }
                    return outlist;
                }
            }
            #endregion
            /// <summary>
            /// Polling action: a header, a timeout and a 64-bit event mask, followed by one payload
            /// for each supported event bit that is set.
            /// </summary>
            public class Polling : SegmentAction
            {
                public byte Version { get; set; }
                public byte DebugMode { get; set; }
                public ushort Flag { get; set; }
                /// <summary>
                /// //Timeout value in ms
                /// </summary>
                public uint Timeout { get; set; }
                /// <summary>
                /// Must hold at most 64 bits for the CopyTo into int[2] in getData, and at least 5
                /// so that Event[4] can be read.
                /// </summary>
                public BitArray Event { get; set; }
                public EptExpansion EptPayload { get; set; }
                public RxWait RxPayload { get; set; }
                public SeqBuildDone SeqBuildPayload { get; set; }
                public SeqExecDone SeqExecPayload { get; set; }
                public Polling() : base()
                {
                    this.Event = new BitArray(64);
                    this.EptPayload = new EptExpansion();
                    this.RxPayload = new RxWait();
                    this.SeqBuildPayload = new SeqBuildDone();
                    this.SeqExecPayload = new SeqExecDone();
                    this.opcodeBit = 0xA;
                }

                protected override List<byte> getData()
                {
                    List<byte> outlist = base.getData();
                    int[] bits = new int[2];
                    this.Event.CopyTo(bits, 0);
                    // Joins the two 32-bit words into one 64-bit mask: bits[0] is the low half and
                    // bits[1] the high half. Casting through uint first prevents sign extension;
                    // if only bit 31 is set, bits[0] is negative, yet the result is 0x80000000
                    // rather than 0xFFFFFFFF80000000.
                    ulong wHistoryStatus = (ulong)(uint)bits[0] + ((ulong)(uint)bits[1] << 32);

                    outlist.Add(this.Version);
                    outlist.Add(this.DebugMode);
                    outlist.Add(this.Flag);
                    outlist.Add(this.Timeout);
                    outlist.Add(wHistoryStatus);
                    // Only event bits 0, 1, 3 and 4 carry payloads, written in that order. Bit 2
                    // and all higher bits appear only in the mask.
                    if(this.Event[0])
                    {
                        outlist.AddRange(this.EptPayload.getData());
                    }
                    if(this.Event[1])
                    {
                        outlist.AddRange(this.RxPayload.getData());
                    }
                    if(this.Event[3])
                    {
                        outlist.AddRange(this.SeqBuildPayload.getData());
                    }
                    if(this.Event[4])
                    {
                        outlist.AddRange(this.SeqExecPayload.getData());
                    }
                    return outlist;
                }

                /// <summary>
                /// 0x0400 is 1 shifted left by opcodeBit 10.
                /// </summary>
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort>() { 0x0400 };
                }
            }

            public class EptExpansion
            {
                public byte PrimaryDevice { get; internal set; }
                public byte FeedbackDevice { get; internal set; }

                public List<byte> getData()
                {
                    // Two bytes: primary device, then feedback device.
                    return new List<byte>() { this.PrimaryDevice, this.FeedbackDevice };
                }
            }

            public class RxWait
            {
                public byte Device { get; internal set; }
                public byte Direction { get; internal set; }
                public short Threshold { get; internal set; }

                /// <summary>
                /// Device and Direction bytes, then the signed Threshold through the short Add
                /// overload.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> retval = new List<byte>() { this.Device, this.Direction };
                    retval.Add(this.Threshold);
                    return retval;
                }
            }

            public class SeqBuildDone
            {
                public SequenceTypes SeqType { get; set; }
                public uint HandleId { get; set; }

                /// <summary>
                /// Defaults mark the entry as unset: an invalid sequence type and a handle of 65535
                /// (ushort.MaxValue), even though HandleId itself is a uint.
                /// </summary>
                public SeqBuildDone()
                {
                    this.SeqType = SequenceTypes.InvalidSequenceType;
                    this.HandleId = ushort.MaxValue;
                }

                /// <summary>
                /// SeqType widened to uint, then HandleId written at uint width.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> retval = new List<byte>();
                    retval.Add((uint)this.SeqType);
                    retval.Add(this.HandleId);
                    return retval;
                }
            }

            public class SeqExecDone
            {
                public SequenceTypes SeqType { get; set; }
                public ushort HandleId { get; set; }

                /// <summary>
                /// Same unset defaults as SeqBuildDone; here 65535 is the largest value HandleId
                /// can hold.
                /// </summary>
                public SeqExecDone()
                {
                    this.SeqType = SequenceTypes.InvalidSequenceType;
                    this.HandleId = ushort.MaxValue;
                }

                /// <summary>
                /// SeqType widened to uint, then HandleId written at ushort width, unlike
                /// SeqBuildDone's uint handle.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> retval = new List<byte>();
                    retval.Add((uint)this.SeqType);
                    retval.Add(this.HandleId);
                    return retval;
                }
            }

            /// <summary>
            /// Data Payload Structure
            /// </summary>
            public partial class Data:SegmentAction
			{
				private Techs _Tech;
				private ushort _V5_Tech;
				/// <summary>
				/// Records which of Tech or V5_Tech was assigned last, and getData writes only that
				/// one; it starts false, so an untouched instance writes Tech.
				/// </summary>
				private bool Use_V5_Tech;
				public byte Version { get; set; } //1 byte
				public byte DebugMode { get; set; } //1 byte
				public ushort Flag { get; set; }    //2 bytes
				public Techs Tech { 
				    get{
				        return this._Tech;
				    }
				    // Assigning Tech switches serialization back to Tech even after V5_Tech has
				    // been set.
				    set{
				        this.Use_V5_Tech = false;
				        this._Tech = value;
				    }
				}                //1 Byte
				public ushort V5_Tech {
				    get{
				        return this._V5_Tech;
				    }
				    // Assigning V5_Tech makes it the value written, though only its low 8 bits go
				    // into the one-byte tech field.
				    set{
				        this.Use_V5_Tech = true;
				        this._V5_Tech = value;
				    }
				}
				public int RefChan { get; set; } //4 bytes
				public byte Device { get; set; } //1 byte
				public BitArray DataAction { get; set; }
				/// <summary>
				/// Views the first 32 DataAction bits as one uint. The getter's CopyTo into int[1]
				/// needs DataAction to hold 32 bits or fewer. The setter builds a 32-bit BitArray
				/// from the value's bytes, so DataAction[n] follows bit n of the value on a
				/// little-endian host; for example, 0x5 selects RgiPwr and MLineCalc.
				/// </summary>
				public uint DataActionByte {
				    get{
				        int[] bits = new int[1];
    					this.DataAction.CopyTo(bits, 0);
    					return (uint)bits[0];
				    }
				    set{
				        uint[] value_as_uint = new uint[1];
    					value_as_uint[0] = value;
    					this.DataAction = new BitArray(BitConverter.GetBytes(value_as_uint[0]));
        			}
    			}
				/// <summary>
				/// Each payload object below is serialized only when its DataAction bit is set, at
				/// bits 0 through 13 in declaration order.
				/// </summary>
				public DataPushRgiVsPwr RgiPwr { get; set; }
				public LoadNominalDpdTable DpdTable { get; set; }
				public MLineCalculation MLineCalc { get; set; }
				public DataProcessDelay DataProcDly { get; set; }
				public DpdResultProcessing DpdResProcessing { get; set; }
				public LoadCalcDpdTable LoadCalcTable { get; set; }
				public ReturnMLineResults ReturnMLineRes { get; set; }
				public DataProcessXptCaptureResults DataProcXptCaptureRes { get; set; }
				public PinValueProcessing PinValueProc { get; set; }
				public DataPushRgiVsPwrsVsPaState RgiPwrPaState { get; set; }
				public ExtendedPinProcessing ExtPinValueProc { get; set; }
				public PushFbGainCal FbGainCal { get; set; }
				public ResultLoggingAndCommitToNv LogAndCommitToNV { get; set; }
				public PushRgiBiasVsPower RgiBiasVsPower { get; set; }

                /// <summary>
                /// Defaults to version 0.
                /// </summary>
                public Data() : this(0) { }

				/// <summary>
				/// Creates every payload object up front, so any DataAction bit can be set without
				/// a null payload. The version is passed on to the result-logging payload.
				/// </summary>
				public Data(byte version):base()
				{
					this.opcodeBit = 0xB;
					this.Version = version;
					this.DataAction = new BitArray(32);
					this.RgiPwr = new DataPushRgiVsPwr();
					this.DpdTable = new LoadNominalDpdTable();
					this.MLineCalc = new MLineCalculation();
					this.DataProcDly = new DataProcessDelay();
					this.DpdResProcessing = new DpdResultProcessing();
					this.LoadCalcTable = new LoadCalcDpdTable();
					this.ReturnMLineRes = new ReturnMLineResults();
					this.DataProcXptCaptureRes = new DataProcessXptCaptureResults();
					this.PinValueProc = new PinValueProcessing();
					this.RgiPwrPaState = new DataPushRgiVsPwrsVsPaState();
					this.ExtPinValueProc = new ExtendedPinProcessing();
					this.FbGainCal = new PushFbGainCal();
					this.LogAndCommitToNV = new ResultLoggingAndCommitToNv(version);
					this.RgiBiasVsPower = new PushRgiBiasVsPower();
				}

				/// <summary>
				/// Header layout: Version, DebugMode, Flag, one tech byte, RefChan, Device and the
				/// 32-bit action mask. Then come the payloads for set bits 0 to 13 in ascending
				/// order.
				/// </summary>
				protected override List<byte> getData()
				{
					List<byte> outlist = base.getData();
					// Rounds the bit count up to whole 32-bit words, so CopyTo fits any length; 32
					// bits need one int and 40 need two. Only the first word is written.
					int[] bits = new int[(this.DataAction.Length + 31) / 32];
					this.DataAction.CopyTo(bits, 0);
					
					outlist.Add(this.Version);
					outlist.Add(this.DebugMode);
					outlist.Add(this.Flag);
					
					// Chooses the tech value by whichever property was assigned last, through the
					// Use_V5_Tech flag.
					if(this.Use_V5_Tech)
					    outlist.Add((byte)this.V5_Tech);
					else
					    outlist.Add((byte)this.Tech);
					    
					outlist.Add(this.RefChan);
					outlist.Add(this.Device);
					outlist.Add((uint)bits[0]);
					// Reading DataAction[13] below requires DataAction to hold at least 14 bits.
					if (this.DataAction[0])
					{
						outlist.AddRange(this.RgiPwr.getData());
					}
					if (this.DataAction[1])
					{
						outlist.AddRange(this.DpdTable.getData());
					}
					if (this.DataAction[2])
					{
						outlist.AddRange(this.MLineCalc.getData());
					}
					if (this.DataAction[3])
					{
						outlist.AddRange(this.DataProcDly.getData());
					}
					if (this.DataAction[4])
					{
						outlist.AddRange(this.DpdResProcessing.getData());
					}
					if (this.DataAction[5])
					{
						outlist.AddRange(this.LoadCalcTable.getData());
					}
					if (this.DataAction[6])
					{
						outlist.AddRange(this.ReturnMLineRes.getData());
					}
					if (this.DataAction[7])
					{
						outlist.AddRange(this.DataProcXptCaptureRes.getData());
					}
					if (this.DataAction[8])
					{
						outlist.AddRange(this.PinValueProc.getData());
					}
					if (this.DataAction[9])
					{
						outlist.AddRange(this.RgiPwrPaState.getData());
					}
					if (this.DataAction[10])
					{
						outlist.AddRange(this.ExtPinValueProc.getData());
					}
					if (this.DataAction[11])
					{
						outlist.AddRange(this.FbGainCal.getData());
					}
					if (this.DataAction[12])
					{
						outlist.AddRange(this.LogAndCommitToNV.getData());
					}
					if (this.DataAction[13])
					{
						outlist.AddRange(this.RgiBiasVsPower.getData());
					}
					return outlist;
				}

				/// <summary>
				/// 0x0800 is 1 shifted left by opcodeBit 11.
				/// </summary>
				protected override List<ushort> getOpCode()
				{
					return new List<ushort>() { 0x0800 };
				}
			}
		}
	}
}
