/*
 * Builds and sends an enhanced calibration sweep request from an ordered list of sweep segments,
 * and splits it over several requests when it is too large. Each EnhSweepSegment holds at most one
 * action per opcodeBit. Its opcode words are the sum of its actions' opcode words, and its bytes
 * are those words highest first, then Interval, then each action's payload in opcodeBit order.
 * Build writes into SendDataBytes a header, the bytes of the segments from startSegment to
 * stopSegment (ZLib-compressed when EnableCompressedMode is set), the summed expected response
 * size and an end marker. Execute picks ranges whose estimated size stays within 3800 bytes,
 * stores each one through setStartAndStopSegment before calling base.Execute, and at the end sets
 * both range fields back to -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LoggingLibrary;

using testcommandsharp;

using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public partial class ConfigAndExecuteCalSweep : RfCommand
    {

        /// <summary>
        /// Backing field for EnableCompressedMode, whose setter also picks the matching
        /// RfSubCommand.
        /// </summary>
        bool compressed;

        public partial class EnhSweepSegment
        {
            /// <summary>
            /// Sent as one value right after the opcode words in segmentData.
            /// </summary>
            public ushort Interval;
            /// <summary>
            /// The constructor sets this and MultiSweepIndex to -1, while SweepStepIndex keeps its
            /// default of 0.
            /// </summary>
            public int SubSweepIndex;
            public int MultiSweepIndex;
            public int SweepStepIndex;

            /// <summary>
            /// Static, so one logger is shared by every EnhSweepSegment.
            /// </summary>
            private static readonly LoggingProxy logger = LoggingProxy.CreateLoggingProxy();

            /// <summary>
            /// Logs under the category EnhSweepSegment, with a group made of the runtime type name
            /// and logGroup joined by "::".
            /// </summary>
            protected void Log(string logGroup, string message, System.Diagnostics.TraceEventType logLevel)
            {
                logger.LogMessage("EnhSweepSegment", string.Format("{0}::{1}", GetType().Name, logGroup), message, logLevel);
            }

            /// <summary>
            /// Base for one action within a segment. Its public properties only read the virtual
            /// getters, and their setters discard any value. Each subclass therefore defines its
            /// payload, opcode words and expected response size by overriding getData, getOpCode
            /// and getResponseSize.
            /// </summary>
            public class SegmentAction
            {
                public ushort ResponseSize
                {
                    get { return getResponseSize(); }
                    private set { }
                }

                public List<byte> actionData
                {
                    get { return getData(); }
                    internal set { }
                }
                public List<ushort> OpCode
                {
                    get { return getOpCode(); }
                    internal set { }
                }
                /// <summary>
                /// Defaults: an action that does not override these sends no payload, adds a single
                /// zero opcode word and expects no response bytes.
                /// </summary>
                protected virtual List<byte> getData()
                {
                    return new List<byte>();
                }
                protected virtual List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0000 };
                }
                protected virtual ushort getResponseSize()
                {
                    return 0;
                }

                /// <summary>
                /// Key of the action in segmentActions and the sort key for payload order; the
                /// subclasses from RfConfigOnly to RxMeasOnly set 0 to 6 in their constructors.
                /// </summary>
                public int opcodeBit = -1;
            }

            /// <summary>
            /// Combines the opcode words of all actions word by word, and yields a single 0 word
            /// when there are no actions. The result is padded with zero words to the longest
            /// action's length, then word i of each action is added at position i. Example:
            /// RfConfigOnly (0x0001) plus TxConfigOnly (0x0008) gives [0x0009].
            /// </summary>
            public List<ushort> Opcode
            {
                get
                {
                    List<ushort> opcodes = new List<ushort>();
                    if (segmentActions.Count == 0)
                    {
                        opcodes.Add(0);
                        return opcodes;
                    }
                    foreach (SegmentAction action in segmentActions.Values)
                    {
                        while (action.OpCode.Count > opcodes.Count)
                        {
                            opcodes.Add((ushort)0);
                        }
                        for (int i = 0; i < opcodes.Count; i++)
                        {
                            if (i < action.OpCode.Count)
                            {
                                // Every shown action sets a different single bit, so adding here
                                // has the same effect as OR; two actions with the same key cannot
                                // both be present in segmentActions.
                                opcodes[i] += action.OpCode[i];
                            }
                        }
                    }
                    //set extension bits
                    if (opcodes.Count == 4)
                    {
                        // The top two bits of the last word mark the word count: 0x4000 for 4
                        // words, 0x8000 for 8 and 0xC000 for 16; any other count, including 1,
                        // gets no mark.
                        opcodes[3] += 0x4000;
                    }
                    else if (opcodes.Count == 8)
                    {
                        opcodes[7] += 0x8000;
                    }
                    else if (opcodes.Count == 16)
                    {
                        opcodes[15] += 0xC000;
                    }

                    return opcodes;
                }
                private set { }
            }
            public int OpcodeLength
            {
                // Byte length of the opcode at two bytes per word; one word gives 2.
                get { return (2 * Opcode.Count); }
                private set { }
            }
            /// <summary>
            /// Hex text of the opcode with the last word first, since each word is prepended: words
            /// [0x0009, 0x4000] give "0x40000009".
            /// </summary>
            public string OpcodeString
            {
                get {
                    string retVal = "";
                    foreach (ushort x in Opcode)
                    {
                        retVal = string.Format("{0:x4}", x) + retVal;
                    }
                    retVal = "0x" + retVal;
                    return retVal;
                }
                private set { }
            }

            /// <summary>
            /// True when the opcode has more than one word or its first word is 0x80 or higher,
            /// which the XptOnly opcode 0x0080 reaches on its own; [0x0009] gives false.
            /// </summary>
            public bool IsSegmentV4
            {
                get {
                    if (Opcode.Count > 1)
                    {
                        return true;
                    }
                    if (Opcode[0] >= 0x80)
                    {
                        return true;
                    }
                    return false;
                }
                private set { }
            }
            /// <summary>
            /// Sum of every action's expected response bytes. Example: HdetMeasureOnly with HdetAvg
            /// 1 and LpmHdetAvg 0 (5) plus RxMeasOnly (5) gives 10.
            /// </summary>
            public ushort ResponseSize
            {
                get {
                    ushort retVal = 0;
                    foreach (SegmentAction action in segmentActions.Values)
                    {
                        retVal += action.ResponseSize;
                    }
                    return retVal;
                }
                private set { }
            }

            /// <summary>
            /// Actions keyed by opcodeBit; Dictionary.Add in the add methods throws
            /// ArgumentException when the segment already holds an action with that key.
            /// </summary>
            public Dictionary<int, SegmentAction> segmentActions;
            /// <summary>
            /// Raw bytes of the segment: opcode words from last to first, then Interval, then each
            /// action's payload sorted by opcodeBit, so the byte order does not depend on the order
            /// in which actions were added. Values wider than a byte go through Add overloads for
            /// List&lt;byte&gt; that take those types, and those overloads set the byte layout.
            /// </summary>
            public List<byte> segmentData
            {
                get {
                    
                    List<byte> data = new List<byte>();
                    foreach(ushort op in Opcode.AsEnumerable().Reverse())
                    {
                        data.Add(op);
                    }
                    data.Add(Interval);
                    foreach (SegmentAction action in segmentActions.Values.OrderBy(o => o.opcodeBit).ToList())
                    {
                        data.AddRange(action.actionData);
                    }
                    return data;
                }
                internal set { }
            }

            /// <summary>
            /// Starts with no actions; a segment left empty still produces a 0 opcode word plus
            /// Interval in segmentData.
            /// </summary>
            public EnhSweepSegment(ushort interval)
            {
                Interval = interval;
                segmentActions = new Dictionary<int, SegmentAction>();
                SubSweepIndex = -1;
                MultiSweepIndex = -1;
            }

            /// <summary>
            /// Adds an RfConfigOnly action. slaveDeviceId must hold exactly 8 entries, with entry i
            /// going with masterDeviceMask bit i; only the low 4 bits of each entry are kept and
            /// packed into one uint.
            /// </summary>
            public void addConfigOnly(byte masterDeviceMask, List<sbyte> slaveDeviceId, byte rfMode, ushort channel, ushort txBandwidth, ushort rxBandwidth, short dcChannelOffset)
            {
                RfConfigOnly action = new RfConfigOnly();
                action.MasterDeviceMask = masterDeviceMask;
                // Cleared first because the loop below adds each nibble into it.
                action.SlaveDeviceId = 0;
                if (slaveDeviceId.Count != 8)
                {
                    throw new TestCommandException(TestCommandErrorCode.QualcommEscV4ParameterError, "slaveDeviceId parameter must be a list of 8 values corresponding to masterDeviceMask bits 0-7 (first item in list is for materDeviceMask bit 0).  Unused values should be FF");
                }
                for (int i = 0; i < 8; i++)
                {
                    // Entry i lands in bits 4i to 4i+3. Example: {0, 1, -1, -1, -1, -1, -1, -1}
                    // (FF as an sbyte is -1) packs to 0xFFFFFF10.
                    action.SlaveDeviceId += (uint)((0x0F & slaveDeviceId[i]) << (i * 4));
                }
                action.RfMode = rfMode;
                action.Channel = channel;
                action.TxBandwidth = txBandwidth;
                action.RxBandwidth = rxBandwidth;
                action.DcChannelOffset = dcChannelOffset;
                // Any validation error above throws before this line, so a rejected call leaves
                // the segment unchanged.
                segmentActions.Add(action.opcodeBit, action);
            }

            /// <summary>
            /// Adds a RetuneOnly action, which carries only the device mask, the channel and the DC
            /// channel offset.
            /// </summary>
            public void addRetuneOnly(byte masterDeviceMask, ushort channel, short dcChannelOffset)
            {
                RetuneOnly action = new RetuneOnly();
                action.MasterDeviceMask = masterDeviceMask;
                action.Channel = channel;
                action.DcChannelOffset = dcChannelOffset;
                segmentActions.Add(action.opcodeBit, action);
            }

            public void addWaveformConfigOnly(byte txWaveform, byte numRbs, byte startRb)
            {
                WaveFormConfigOnly action = new WaveFormConfigOnly();
                action.TxWaveform = txWaveform;
                action.NumRbs = numRbs;
                action.StartRbs = startRb;
                segmentActions.Add(action.opcodeBit, action);
            }

            /// <summary>
            /// Adds a TxConfigOnly action; txAction and txFlag are accepted only from 0 to 7, and a
            /// larger value throws before the action is stored.
            /// </summary>
            public void addTxMeasOnly(byte txAction, byte paState, byte rgi, uint paBias, byte txFlag)
            {
                TxConfigOnly action = new TxConfigOnly();
                if (txAction > 7)
                {
                    throw new TestCommandException(TestCommandErrorCode.QualcommEscV4ParameterError, "txAction in TX_MEAS_ONLY opcode cannot have bits 4-7 enabled");
                }
                action.TxAction = txAction;
                action.PaState = paState;
                action.PaBias = paBias;
                action.Rgi = rgi;
                if (txFlag > 7)
                {
                    throw new TestCommandException(TestCommandErrorCode.QualcommEscV4ParameterError, "txFlag in TX_MEAS_ONLY opcode cannot have bits 4-7 enabled");
                }
                action.TxFlag = txFlag;
                segmentActions.Add(action.opcodeBit, action);
            }

            /// <summary>
            /// Adds an HdetMeasureOnly action; hdetFlag must be 0 to 7, and each nonzero averaging
            /// count makes the expected response larger.
            /// </summary>
            public void addHdetMeasOnly(byte hdetAvg, byte lpmHdetAvg, byte hdetFlag)
            {
                HdetMeasureOnly action = new HdetMeasureOnly();
                action.HdetAvg = hdetAvg;
                action.LpmHdetAvg = lpmHdetAvg;
                if (hdetFlag > 7)
                {
                    throw new TestCommandException(TestCommandErrorCode.QualcommEscV4ParameterError, "hdetFlag in HDET_MEAS_ONLY opcode cannot have bits 4-7 enabled");
                }
                action.HdetFlag = hdetFlag;
                segmentActions.Add(action.opcodeBit, action);
            }

            /// <summary>
            /// Adds an RxConfigOnly action; rxFlag is accepted from 0 to 63, and rxPwrMode is sent
            /// as its byte value.
            /// </summary>
            public void addRxConfOnly(ushort rxCalAction, EnhSweepRxPwrModes rxPwrMode, byte rxFlag)
            {
                RxConfigOnly action = new RxConfigOnly();
                action.RxCalAction = rxCalAction;
                action.RxPwrMode = (byte)rxPwrMode;
                if (rxFlag > 63)
                {
                    throw new TestCommandException(TestCommandErrorCode.QualcommEscV4ParameterError, "rxFlag in RX_CONF_ONLY opcode cannot have bits 5-7 enabled");
                }
                action.RxFlag = rxFlag;
                segmentActions.Add(action.opcodeBit, action);
            }

            /// <summary>
            /// Adds an RxMeasOnly action; here rxFlag is accepted only from 0 to 31, a tighter
            /// range than in addRxConfOnly.
            /// </summary>
            public void addRxMeasOnly(ushort rxCalAction, EnhSweepRxPwrModes rxPwrMode, short expRxAgc, byte rxFlag)
            {
                RxMeasOnly action = new RxMeasOnly();
                action.RxCalAction = rxCalAction;
                action.RxPwrMode = (byte)rxPwrMode;
                action.ExpRxAgc = expRxAgc;
                if (rxFlag > 31)
                {
                    throw new TestCommandException(TestCommandErrorCode.QualcommEscV4ParameterError, "rxFlag in RX_CONF_ONLY opcode cannot have bits 5-7 enabled");
                }
                action.RxFlag = rxFlag;
                segmentActions.Add(action.opcodeBit, action);
            }

            /// <summary>
            /// Opcode 0x0001 with key 0; the payload order is mask, packed slave IDs, mode,
            /// channel, TX bandwidth, RX bandwidth and DC offset.
            /// </summary>
            public class RfConfigOnly : SegmentAction
            {
                public byte MasterDeviceMask { get; internal set; }
                public uint SlaveDeviceId { get; internal set; }
                public byte RfMode { get; internal set; }
                public UInt16 Channel { get; internal set; }
                public UInt16 TxBandwidth { get; internal set; }
                public UInt16 RxBandwidth { get; internal set; }
                public short DcChannelOffset { get; internal set; }
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte> { MasterDeviceMask };
                    data.Add(SlaveDeviceId);
                    data.Add(RfMode);
                    data.Add(Channel);
                    data.Add(TxBandwidth);
                    data.Add(RxBandwidth);
                    data.Add(DcChannelOffset);
                    return data;
                }
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0001 };
                }
                public RfConfigOnly() : base() { opcodeBit = 0; }

            }
            /// <summary>
            /// Opcode 0x0002 with key 1; the payload is mask, channel and DC offset.
            /// </summary>
            public class RetuneOnly : SegmentAction
            {
                public byte MasterDeviceMask { get; internal set; }
                public UInt16 Channel { get; internal set; }
                public short DcChannelOffset { get; internal set; }
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte> { MasterDeviceMask };

                    data.Add(Channel);
                    data.Add(DcChannelOffset);
                    return data;
                }
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0002 };
                }

                public RetuneOnly() : base() { opcodeBit = 1;}
            }
            /// <summary>
            /// Opcode 0x0004 with key 2; three single-byte fields in the order shown.
            /// </summary>
            public class WaveFormConfigOnly : SegmentAction
            {
                public byte TxWaveform { get; internal set; }
                public byte NumRbs { get; internal set; }
                public byte StartRbs { get; internal set; }
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte> { TxWaveform, NumRbs, StartRbs };
                    return data;
                }
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0004 };
                }
                public WaveFormConfigOnly() : base() { opcodeBit = 2;}
            }
            /// <summary>
            /// Opcode 0x0008 with key 3; the payload is action, PA state, RGI, the uint PA bias,
            /// then the flag.
            /// </summary>
            public class TxConfigOnly : SegmentAction
            {
                public byte TxAction { get; internal set; }
                public byte PaState { get; internal set; }
                public byte Rgi { get; internal set; }
                public uint PaBias { get; internal set; }
                public byte TxFlag { get; internal set; }
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte> { this.TxAction, PaState, Rgi };
                    data.Add(PaBias);
                    data.Add(TxFlag);
                    return data;
                }
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0008 };
                }
                public TxConfigOnly() : base() { opcodeBit = 3;}
            }
            
            /// <summary>
            /// Opcode 0x0010 with key 4; the payload is the two averaging counts and the flag.
            /// </summary>
            public class HdetMeasureOnly : SegmentAction
            {
                public byte HdetAvg { get; internal set; }
                public byte LpmHdetAvg { get; internal set; }
                public byte HdetFlag { get; internal set; }
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte> { HdetAvg, LpmHdetAvg, HdetFlag };
                    return data;
                }
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0010 };
                }
                /// <summary>
                /// Expects 3 bytes plus 2 for each averaging count above zero: HdetAvg 4 with
                /// LpmHdetAvg 0 gives 5, and both nonzero gives 7.
                /// </summary>
                protected override ushort getResponseSize()
                {
                    ushort responseSize = 3;
                    if (HdetAvg > 0)
                    {
                        responseSize += 2;
                    }
                    if (LpmHdetAvg > 0)
                    {
                        responseSize += 2;
                    }
                    return responseSize;
                }
                public HdetMeasureOnly() : base() { opcodeBit = 4;}
            }
            
            /// <summary>
            /// Opcode 0x0020 with key 5; the payload is the 16-bit cal action, the power mode and
            /// the flag, and no response bytes are expected.
            /// </summary>
            public class RxConfigOnly : SegmentAction
            {
                public UInt16 RxCalAction { get; internal set; }
                public byte RxPwrMode { get; internal set; }
                public byte RxFlag { get; internal set; }
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte>();
                    data.Add((ushort)RxCalAction);
                    data.Add(RxPwrMode);
                    data.Add(RxFlag);
                    return data;
                }
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0020 };
                }
                public RxConfigOnly() : base() { opcodeBit = 5;}
            }
            /// <summary>
            /// Opcode 0x0040 with key 6; it adds the expected AGC before the flag and always
            /// expects 5 response bytes.
            /// </summary>
            public class RxMeasOnly : SegmentAction
            {
                public UInt16 RxCalAction { get; internal set; }
                public byte RxPwrMode { get; internal set; }
                public short ExpRxAgc { get; internal set; }
                public byte RxFlag { get; internal set; }
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte>();
                    data.Add((ushort)this.RxCalAction);
                    data.Add(RxPwrMode);
                    data.Add(this.ExpRxAgc);
                    data.Add(this.RxFlag);
                    return data;
                }
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0040 };
                }
                protected override ushort getResponseSize()
                {
                    return 5;
                }
                public RxMeasOnly() : base() { opcodeBit = 6; }
            }

            public partial class XptOnly : SegmentAction
            {
                /// <summary>
                /// Sub-payloads by sub-opcode; each bit set in SubOpCode needs a matching entry
                /// here.
                /// </summary>
                public Dictionary<SubOpcodes, XptSubOpCode> PayloadData;
                public byte DebugMode { get; internal set; }
                /// <summary>
                /// Bit set that selects which sub-opcodes run; getData and getResponseSize index it
                /// by SubOpcodes value.
                /// </summary>
                public BitArray SubOpCode { get; internal set; }
                
                /// <summary>
                /// Payload: DebugMode, the packed SubOpCode mask, then the payloads of the selected
                /// sub-opcodes in a fixed order (XptConfig, XptCaptureIq, XptApplyDpd, FbConfig,
                /// TxPathGain). A selected sub-opcode with no PayloadData entry throws, and this
                /// shows up whenever segmentData is read, such as during Build or Execute.
                /// </summary>
                protected override List<byte> getData()
                {
                    List<byte> data = new List<byte>();
                    int[] temp = new int[1];
                    // BitArray.CopyTo into a single int needs SubOpCode to be no longer than 32
                    // bits. The packed mask follows DebugMode in the payload.
                    SubOpCode.CopyTo(temp, 0);
                    data.Add(DebugMode);
                    data.Add((uint)temp[0]);
                    if (SubOpCode[(int)SubOpcodes.XptConfig] == true)
                    {
                        if (PayloadData.ContainsKey(SubOpcodes.XptConfig))
                        {
                            data.AddRange(PayloadData[SubOpcodes.XptConfig].getData());
                        }
                        else
                        {
                            throw new TestCommandException(TestCommandErrorCode.ConfigAndExecSweepPacketSetupError, new ConfigAndExecuteCalSweep(), "XPT Config payload not configured", System.Diagnostics.TraceEventType.Critical);
                        }
                    }
                    if (SubOpCode[(int)SubOpcodes.XptCaptureIq] == true)
                    {
                        if (PayloadData.ContainsKey(SubOpcodes.XptCaptureIq))
                        {
                            data.AddRange(PayloadData[SubOpcodes.XptCaptureIq].getData());
                        }
                        else
                        {
                            throw new TestCommandException(TestCommandErrorCode.ConfigAndExecSweepPacketSetupError, new ConfigAndExecuteCalSweep(), "XPT Capture IQ payload not configured", System.Diagnostics.TraceEventType.Critical);
                        }
                    }
                    if (SubOpCode[(int)SubOpcodes.XptApplyDpd] == true)
                    {
                        if (PayloadData.ContainsKey(SubOpcodes.XptApplyDpd))
                        {
                            data.AddRange(PayloadData[SubOpcodes.XptApplyDpd].getData());
                        }
                        else
                        {
                            throw new TestCommandException(TestCommandErrorCode.ConfigAndExecSweepPacketSetupError, new ConfigAndExecuteCalSweep(), "XPT Apply DPD payload not configured", System.Diagnostics.TraceEventType.Critical);
                        }
                    }
                    if (SubOpCode[(int)SubOpcodes.FbConfig] == true)
                    {
                        if (PayloadData.ContainsKey(SubOpcodes.FbConfig))
                        {
                            data.AddRange(PayloadData[SubOpcodes.FbConfig].getData());
                        }
                        else
                        {
                            throw new TestCommandException(TestCommandErrorCode.ConfigAndExecSweepPacketSetupError, new ConfigAndExecuteCalSweep(), "FB Config payload not configured", System.Diagnostics.TraceEventType.Critical);
                        }
                    }
                    if (SubOpCode[(int)SubOpcodes.TxPathGain] == true)
                    {
                        if (PayloadData.ContainsKey(SubOpcodes.TxPathGain))
                        {
                            data.AddRange(PayloadData[SubOpcodes.TxPathGain].getData());
                        }
                        else
                        {
                            throw new TestCommandException(TestCommandErrorCode.ConfigAndExecSweepPacketSetupError, new ConfigAndExecuteCalSweep(), "TX Path Gain payload not configured", System.Diagnostics.TraceEventType.Critical);
                        }
                    }
                    return data;
                }
                /// <summary>
                /// Opcode 0x0080, which on its own makes IsSegmentV4 true for the segment.
                /// </summary>
                protected override List<ushort> getOpCode()
                {
                    return new List<ushort> { 0x0080 };
                }
                /// <summary>
                /// Expects 8 bytes, plus 1 for each selected sub-opcode except XptApplyDpd, which
                /// adds 773.
                /// </summary>
                protected override ushort getResponseSize()
                {
                    ushort retVal = 8;
                    if(SubOpCode[(int)SubOpcodes.XptConfig]==true)
                    {
                        retVal += 1;
                    }
                    if(SubOpCode[(int)SubOpcodes.XptCaptureIq]==true)
                    {
                        retVal += 1;
                    }
                    if(SubOpCode[(int)SubOpcodes.XptApplyDpd]==true)
                    {
                        // 2 + 1 + 256 + 1 + 256 + 1 + 256 = 773; with all five sub-opcodes set,
                        // the total is 8 + 1 + 1 + 773 + 1 + 1 = 785.
                        retVal += 2;
                        retVal += 1;
                        retVal += 256;
                        retVal += 1;
                        retVal += 256;
                        retVal += 1;
                        retVal += 256;
                    }
                    if(SubOpCode[(int)SubOpcodes.FbConfig]==true)
                    {
                        retVal += 1;
                    }
                    if(SubOpCode[(int)SubOpcodes.TxPathGain]==true)
                    {
                        retVal += 1;
                    }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Ordered segments; Build and Execute index it by startSegment and stopSegment, and Reset
        /// clears it.
        /// </summary>
        public List<EnhSweepSegment> SegmentList;

        #region Sweep Variables

        /// <summary>
        /// Sent as the first two header values; the constructor sets both to 0.
        /// </summary>
        ushort ReqLength { get; set; }

        ushort RspLength { get; set; }

        /// <summary>
        /// Set by Build to 1 only for the range that ends at the last segment.
        /// </summary>
        byte StartCalSweep { get; set; }

        /// <summary>
        /// Sent unchanged in every request; the constructor sets it to 1.
        /// </summary>
        public byte LastSweepFlag { get; set; }

        /// <summary>
        /// Sent only in the request whose range ends at the last segment; earlier requests send 0
        /// in its place.
        /// </summary>
        public byte EnableDebugFlag { get; set; }

        /// <summary>
        /// Setting this also switches RfSubCommand between the compressed and the plain sweep
        /// command ID, so the command ID matches the payload format that Build produces.
        /// </summary>
        public bool EnableCompressedMode
        {
            get { return compressed; }
            set
            {
                compressed = value;
                if (compressed)
                {
                    RfSubCommand = FTM_Command_ID_Type._FTM_CALIBRATION_SWEEP_COMPRESSED;
                }
                else
                {
                    RfSubCommand = FTM_Command_ID_Type._FTM_CFG_AND_EXEC_CAL_SWEEP;
                }
            }
        }

        public ushort ResultsSize { get; set; }

        /// <summary>
        /// Raw, uncompressed byte total of all segments in SegmentList, whatever startSegment and
        /// stopSegment are.
        /// </summary>
        public int SegmentListSize
        {
            get
            {
                int size = 0;
                foreach (EnhSweepSegment segment in SegmentList)
                {
                    size += segment.segmentData.Count();
                }
                return size;
            }
            internal set { }
        }
        #endregion

        /// <summary>
        /// Setting EnableCompressedMode through the property selects the plain sweep command ID; -1
        /// in both range fields means the whole list.
        /// </summary>
        public ConfigAndExecuteCalSweep()
        {

            EnableCompressedMode = false;

            ReqLength = 0;
            RspLength = 0;
            LastSweepFlag = 1;
            EnableDebugFlag = 0x00;

            SegmentList = new List<EnhSweepSegment>();
            startSegment = -1;
            stopSegment = -1;
        }

        protected override FTM_Mode_Id_Enum RfModeId
        {
            get { return FTM_Mode_Id_Enum.FTM_MODE_RF_COMMON; }
        }

        /// <summary>
        /// Range of SegmentList for the next Build, inclusive at both ends; -1 means the default,
        /// which is the first or the last segment.
        /// </summary>
        int startSegment;
        int stopSegment;
        /// <summary>
        /// Rejects a negative start, a stop above SegmentList.Count, or a stop below start. With an
        /// empty SegmentList, Execute passes start 0 and stop -1, so this throws.
        /// </summary>
        void setStartAndStopSegment(int start, int stop)
        {
            if (start < 0 || stop > SegmentList.Count)
            {
                throw new TestCommandException(TestCommandErrorCode.ConfigAndExecSweepPacketSetupError,this, "the setStartAndStopPacket function cannot take a stop value less than the start value (unless stop = -1)",System.Diagnostics.TraceEventType.Error);
            }
            if(stop < start)
            {
                throw new TestCommandException(TestCommandErrorCode.ConfigAndExecSweepPacketSetupError, this, "the setStartAndStopPacket function cannot take a stop value less than the start value (unless stop = -1)",System.Diagnostics.TraceEventType.Error);
            }
            startSegment = start;
            stopSegment = stop;
        }

        /// <summary>
        /// Appends one request to SendDataBytes: ReqLength, RspLength, start flag, LastSweepFlag,
        /// debug flag, segment count, payload length, expected results length, the payload, then
        /// 0xDADF. The defaults are written back into the range fields, so a second direct Build
        /// keeps the earlier range until Execute or Reset puts -1 back.
        /// </summary>
        public override int Build()
        {
            if (startSegment == -1)
            {
                startSegment = 0;
            }
            if (stopSegment == -1)
            {
                stopSegment = SegmentList.Count - 1;
            }

            SendDataBytes.Add(ReqLength);
            SendDataBytes.Add(RspLength);

            // The start flag is 1 only for the range that ends at the last segment: with 3
            // segments sent as 0..1 and then 2..2, the first request sends 0 and the second sends
            // 1.
            if (stopSegment != (SegmentList.Count - 1))
            {
                StartCalSweep = 0x00;
            }
            else
            {
                StartCalSweep = 0x01;
            }
            SendDataBytes.Add(StartCalSweep);
            SendDataBytes.Add(LastSweepFlag);
            if (stopSegment != (SegmentList.Count - 1))
            {
                SendDataBytes.Add(0x00);
            }
            else
            {
                SendDataBytes.Add(EnableDebugFlag);
            }
            // Number of segments in the range; 0..1 gives 2.
            SendDataBytes.Add((ushort)(stopSegment - startSegment + 1));

            //Construct segment data without headers


            ushort commandPayloadLength = 0;
            List<byte> commandPayload = new List<byte>();
            List<byte> temp = new List<byte>();

            ushort commandResultsLength = 0;

            // Segment bytes are joined with no per-segment header or length between them.
            for (int i = startSegment; i <= stopSegment; i++)
            {
                commandPayload.AddRange(SegmentList[i].segmentData);
            }
            //Perform compressed mode actions if enabled
            if (EnableCompressedMode)
            {
                Log("ConfigAndExecuteCalSweep", "Compressing command payload.", System.Diagnostics.TraceEventType.Information);
                // The length field below then carries the compressed size, not the raw size.
                temp = Compression.compressString(commandPayload.GetRange(0, commandPayload.Count()), Compression.compressionType.ZLib);
                commandPayload.Clear();
                commandPayload.AddRange(temp.GetRange(0, temp.Count()));
                commandPayloadLength = (ushort)commandPayload.Count();
            }
            else
            {
                commandPayloadLength = (ushort)commandPayload.Count();
            }

            SendDataBytes.Add(commandPayloadLength);
            commandResultsLength = 0;
            // Expected results come from the actions themselves, so compression does not change
            // this value.
            for (int i = startSegment; i <= stopSegment; i++)
            {
                commandResultsLength += SegmentList[i].ResponseSize;
            }
            SendDataBytes.Add(commandResultsLength);
            
            SendDataBytes.AddRange(commandPayload.GetRange(0,commandPayload.Count()));

            SendDataBytes.Add((ushort)0xDADF); //end of packet
            return 0;
        }
        /// <summary>
        /// Sends SegmentList in consecutive ranges. Each pass adds segments from startSegment while
        /// the estimated size stays within 3800 bytes, then stores the range and calls
        /// base.Execute; when a segment does not fit, the next pass starts at that segment. Example
        /// without compression or escapes: three segments of 1500 bytes give 1500, 3000, then 4500
        /// &gt; 3800, so 0..1 is sent and then 2..2.
        /// </summary>
        public override int Execute()
        {
            Log("ConfigAndExecuteCalSweep", "Executing Enhanced Sweep Command.  First must properly construct it.", System.Diagnostics.TraceEventType.Information);
            // These locals hide the fields of the same names; the fields change only through
            // setStartAndStopSegment and the reset at the end.
            int startSegment = 0;
            int stopSegment = SegmentList.Count - 1;

            int requestLength = 0;
            bool sendFlag = true;

            do
            {
                requestLength = 0;
                int escapeCharCount = 0;
                for (int i = startSegment; i <= stopSegment; i++)
                {
                    sendFlag = true;
                    // Each byte equal to EscapeCharacter or StopFlag adds 2 to the estimate, and
                    // this count builds up over the whole range.
                    escapeCharCount += 2 * SegmentList[i].segmentData.Count(x => x==EscapeCharacter || x==StopFlag);

                    // In compressed mode, requestLength is the raw running total, so this test
                    // fires once the raw size plus escapes exceeds 3800. The range is then
                    // compressed to get its real size.
                    if (requestLength + escapeCharCount + SegmentList[i].segmentData.Count > 3800)
                    {
                        // Here the raw total only triggers a check: segments startSegment..i are
                        // compressed, and the range stops only if the compressed size plus the
                        // escape count is over 3800. Once the raw total has passed the limit,
                        // every further segment recompresses the whole range.
                        if (EnableCompressedMode)
                        {
                            List<byte> compressedCheckList = new List<byte>();
                            List<byte> tempList = new List<byte>();
                            for (int j = startSegment; j <= i; j++)
                            {
                                compressedCheckList.AddRange(SegmentList[j].segmentData);
                            }

                            tempList = Compression.compressString(compressedCheckList.GetRange(0, compressedCheckList.Count()), Compression.compressionType.ZLib);
                            compressedCheckList.Clear();
                            compressedCheckList.AddRange(tempList.GetRange(0, tempList.Count()));

                            if (tempList.Count + escapeCharCount > 3800)
                            {
                                // Ends the range before segment i; if i is the first segment of
                                // its range, stop falls below start and setStartAndStopSegment
                                // throws.
                                sendFlag = false;
                                stopSegment = i - 1;
                                break;
                            }
                            requestLength += SegmentList[i].segmentData.Count;
                        }
                        else
                        {
                            // Without compression, the raw estimate alone decides where the range
                            // ends.
                            sendFlag = false;
                            stopSegment = i - 1;
                            break;
                        }
                    }
                    else
                    //add to length before next test. If compressed, the real length is recalculated from the compressed payload once the raw total exceeds the limit
                    {
                        // Segments add their raw size here, after the check, so the next
                        // iteration tests the running total.
                        requestLength += SegmentList[i].segmentData.Count;
                    }
                }

                Log("ConfigAndExecuteCalSweep", "Sending sweep command from segment index "+startSegment.ToString()+ " to index " + stopSegment.ToString(), System.Diagnostics.TraceEventType.Information);

                // Stores the range in the fields that Build reads.
                setStartAndStopSegment(startSegment, stopSegment);
                base.Execute();
                //break out if sends < limit
                if (!sendFlag)
                {
                    // The next range begins at the segment that did not fit and again reaches to
                    // the end of the list.
                    startSegment = (stopSegment + 1);
                    stopSegment = SegmentList.Count - 1;
                }
            } while (sendFlag == false);

            // Putting -1 back makes a later Build use the whole list.
            this.startSegment = -1;
            this.stopSegment = -1;
            return 0;
        }
        /// <summary>
        /// Empties the list and the range for a new sweep; EnableCompressedMode and the flags keep
        /// their values.
        /// </summary>
        public void Reset()
        {
            SegmentList.Clear();
            startSegment = -1;
            stopSegment = -1;
        }
        protected override void ParseResponseData()
        {
        }
    }
}
