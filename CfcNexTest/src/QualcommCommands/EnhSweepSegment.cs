/*
 * Builds the byte payloads, opcode words and expected response sizes for the actions and pushed
 * tables of an enhanced calibration sweep segment. Each getData assembles a List<byte> in a fixed
 * field order, and optional blocks are appended only when a flag, mask bit or version selects
 * them. The SegmentAction subclasses start from the base class's getData and override getOpCode
 * and, in most cases, getResponseSize. The Rx and Tx measure actions nest three levels: a device
 * mask picks entries of a device-indexed payload dictionary, and each payload holds actions keyed
 * by their bit flag, from which its action mask is rebuilt on every read, so adding or removing an
 * action changes the mask and the bytes together. ResultLoggingAndCommitToNv computes its response
 * size from sweep settings that its add...Params methods record, so those calls must come before
 * getResponseSize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pritatro.DraleBex;
using testcommandsharp;
using Pritatro.DraleBex.Conversions;

namespace QualcommCommands
{
    public partial class ConfigAndExecuteCalSweep : RfCommand
    {
        public partial class EnhSweepSegment
        {
            public partial class PushFbrxGainCalChan
            {
                /// <summary>
                /// Writes Channel, then NumFBRxGainStates as stored (it is not recomputed from the
                /// list length), then each gain state's own bytes in list order; a gain state built
                /// with DC data contributes its two extra DC fields.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>();

                    dataOut.Add(Channel);
                    dataOut.Add(NumFBRxGainStates);
                    foreach (PushFbrxGainCalGainState state in PushFbrxGainCalGainStates)
                    {
                        dataOut.AddRange(state.getData());
                    }
                    return dataOut;
                }

            }
            /// <summary>
            /// One feedback-Rx gain-state entry of a pushed gain-cal table; whether its DC I/Q
            /// values are serialized is fixed when the object is constructed, since only the
            /// constructors assign FBRxDcData.
            /// </summary>
            public class PushFbrxGainCalGainState
            {

                public byte FBRxGainState { get; set; }
                public byte PredetIdx { get; set; }
                public byte TruncBits { get; set; }
                public UInt16 FBRxHwGain { get; set; }
                public UInt16 FBRxSwGain { get; set; }
                public Int16 TxPower100dBm { get; set; }
                public int LsError { get; set; }
                public Int16 Dc_I { get; set; }
                public Int16 Dc_Q { get; set; }
                private bool FBRxDcData;

                /// <summary>
                /// The parameterless form leaves the DC pair out of getData.
                /// </summary>
                public PushFbrxGainCalGainState()
                {
                    FBRxDcData = false;
                }
                public PushFbrxGainCalGainState(bool fBRxDcData)
                {
                    FBRxDcData = fBRxDcData;
                }

                /// <summary>
                /// Emits the three single-byte fields first, then the hardware gain, software gain,
                /// Tx power and LsError through the Add overloads for their wider types, and the DC
                /// pair last only when DC data was enabled, so the entry length depends on the
                /// constructor used.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>();
                    dataOut.Add(FBRxGainState);
                    dataOut.Add(PredetIdx);
                    dataOut.Add(TruncBits);

                    dataOut.Add(FBRxHwGain);
                    dataOut.Add(FBRxSwGain);
                    dataOut.Add(TxPower100dBm);
                    dataOut.Add(LsError);
                    if (FBRxDcData)
                    {
                        dataOut.Add(Dc_I);
                        dataOut.Add(Dc_Q);
                    }

                    return dataOut;
                }
            }
            /// <summary>
            /// Data opcode for result logging and NV commit; it serializes its request and also
            /// predicts how many bytes the response will hold, the latter from sweep settings
            /// passed in by the add...Params methods.
            /// </summary>
            public class ResultLoggingAndCommitToNv
            {
                /// <summary>
                /// Sent when Version is not 1; version 1 sends ResultMask32 and NvWrite32 instead,
                /// so only one of the two pairs is serialized at a time.
                /// </summary>
                public byte ResultMask { get;  set; }
                public byte NvWrite { get; set; }
                public UInt32 ResultMask32 { get; set; }
                public UInt32 NvWrite32 { get; set; }
                public UInt16 Band { get; set; }
                public byte Subband { get; set; }
                private bool ConnSweep;
                private bool unConnSweep;
                private bool rsbConnSweep;
                private bool ip2UconnSweep;
                /// <summary>
                /// Set only by the constructor; 1 selects the UInt32 mask fields and the trailing
                /// NumOfAdditionalPayloads byte, and is required for IP2 responses.
                /// </summary>
                private byte Version;
                private bool Xpt; // different versions of the data opcode command have to be handled because data response size is dependent on settings in previous command. 
                                  // data can only be executed on the same task as previous command, therefore, this command's data version is dependent on previous command
                                  // see 80-Y5700-1--.....--x_ICD_RevA_LargeSignalModel_RH4_localized.pdf
                private int NumRxPaths;
                private int NumChannels;
                private int NumRxGainStates;
                private int NumFBRxGainStates;
                /// <summary>
                /// One step count per PA state; getResponseSize indexes it from 0 to NumPaStates -
                /// 1, so it needs at least NumPaStates entries.
                /// </summary>
                private List<int> NumSteps;
                private int NumPaStates;
                private int NumBandwidths;
                private int NumFreqOffsets;
                public byte NumOfAdditionalPayloads { get; set; } //used only for Version 1


                /// <summary>
                /// Defaults to version 0, the one-byte mask layout.
                /// </summary>
                public ResultLoggingAndCommitToNv() : this(0){}

                public ResultLoggingAndCommitToNv(byte version)
                {
                    Version = version;
                    ConnSweep = false;
                    unConnSweep = false;
                    rsbConnSweep = false;
                    ip2UconnSweep = false;
                    Xpt = false;
                }
                /// <summary>
                /// Version 1 layout: ResultMask32, NvWrite32, Band, Subband,
                /// NumOfAdditionalPayloads; any other version: one-byte ResultMask and NvWrite,
                /// then Band and Subband. Band goes through the UInt16 Add overload.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>();
                    if (Version == 1)
                    {
                        dataOut.Add(ResultMask32);
                        dataOut.Add(NvWrite32);
                    }
                    else
                    {
                        dataOut.Add(ResultMask);
                        dataOut.Add(NvWrite);
                    }
                    dataOut.Add(Band);
                    dataOut.Add(Subband);

                    if (Version == 1)
                    {
                        dataOut.Add(NumOfAdditionalPayloads);
                    }

                    return dataOut;
                }

                /// <summary>
                /// Sums header and per-item byte counts. Connected, unconnected and RSB sweeps form
                /// one if/else chain, so when more than one was registered only the first of these
                /// in that order counts; the IP2 part is tested separately and added on top. With
                /// nothing registered the result is 0.
                /// </summary>
                public int getResponseSize()
                {
                   // numbers from 80-Y5700-1--.....--x_ICD_RevA_LargeSignalModel_RH4_localized.pdf
                    int responseSize = 0;
                    if (ConnSweep)
                    {
                        responseSize += 3; //response header
                        responseSize += 5;// command header
                        // Each Rx path adds 28 + 7 + 4 per channel + 5 + 2 per channel and gain
                        // state; for 1 path, 2 channels and 3 gain states that is 28 + 7 + 8 + 5 +
                        // 12 = 60, giving 3 + 5 + 60 + 10 = 78 when there are no FBRx states.
                        for (int pathIdx = 0; pathIdx < NumRxPaths; pathIdx++)
                        {
                            responseSize += 28;
                            responseSize += 7; // unsorted Pwr per channel 
                            responseSize += 4 * NumChannels; // multiple by num channels
                            responseSize += 5;
                            responseSize += 2 * NumChannels * NumRxGainStates; // multiple by num channels and rxGainStates
                        }
                        // Adds 42 fixed bytes plus, per channel, 5 and then 23 per FBRx gain
                        // state; continuing the example with 2 FBRx states gives 42 + 2 × (5 + 46)
                        // = 144, for a total of 222. A count of 0 skips the block.
                        if (NumFBRxGainStates > 0) // if push FBRx is being used
                        {
                            responseSize += 5;//command header
                            responseSize += 30;//response header
                            responseSize += 7; // unsorted Pwr per channel
                            for (int chanIdx = 0; chanIdx < NumChannels; chanIdx++) // multiple by num channels
                            {
                                responseSize += 5;//command header
                                for (int fbRxGainStateIdx = 0; fbRxGainStateIdx < NumFBRxGainStates; fbRxGainStateIdx++)
                                {
                                    responseSize += 23;
                                }
                            }
                        }
                        responseSize += 10; // status header
                        
                    }
                    else if (unConnSweep)
                    {
                        // Unconnected sweep: 38 fixed bytes, then for each PA state twice (19 + 13
                        // per step), then 10. For 2 PA states with 4 and 1 steps: 38 + 2 × 71 + 2
                        // × 32 + 10 = 254.
                        responseSize += 3;
                        responseSize += 5;
                        responseSize += 24;
                        responseSize += 6;
                        for (int paStateIdx = 0; paStateIdx < NumPaStates; paStateIdx++)
                        {
                            responseSize += 2 * (19 + NumSteps[paStateIdx] * 13); // xpt enabled or disabled  (next slide)
                        }
                        responseSize += 10;

                        // With Xpt set the example above grows by 1335 to 1589.
                        if (Xpt) // for this version of the data opcode (Result logging and Commit Nv), xpt means that if calsweep was done with xpt enabled
                                 // then this version of the data response must be used
                        {
                            responseSize += (1260 + 75); // = 2x bias arrary (40b x 32lut x 2samples x 2(iqdata) + 2 + 32lutx2byte) + 37 (future use) 
                        }

                    }
                    else if (rsbConnSweep)
                    {
                        // RSB sweep: 8 header bytes, then per Rx path 28 bytes plus the size that
                        // fdRxRsbData.sizeOf returns for the registered bandwidth and
                        // frequency-offset counts, then 10.
                        responseSize += 3;
                        responseSize += 5;
                        for (int pathIdx = 0; pathIdx < NumRxPaths; pathIdx++)
                        {
                            responseSize += 28;
                            responseSize += GetCalSweepResultsV4.fdRxRsbData.sizeOf(NumBandwidths, NumFreqOffsets); 
                        }
                        responseSize += 10;
                    }

                    // Checked independently of the chain above, so an IP2 part is added to
                    // whatever that chain produced.
                    if (ip2UconnSweep)
                    {
                        // The IP2 part is only allowed for version 1 of this opcode; any other
                        // version raises a TestCommandException instead of returning a size.
                        if (Version != 1)
                        {
                            throw new testcommandsharp.TestCommandException(testcommandsharp.TestCommandErrorCode.EscCommandBuiltIncorrectly, "IP2 response must be version 1 of Data opcode (Result Logging and commit to NV)");
                        }
                        responseSize += 9; // 5 header + calsdktstatus + 2 ip2rx transitionSkew
                        responseSize += 3;//response header
                        responseSize += 2;// cal sdk status
                        // Per Rx path 28 bytes plus 17 per bandwidth; with the 14 leading bytes
                        // and 10 trailing ones, 2 paths and 3 bandwidths give 14 + 2 × (28 + 51) +
                        // 10 = 182.
                        for (int pathIdx = 0; pathIdx < NumRxPaths; pathIdx++)
                        {
                            responseSize += 28;
                            for (int bwIdx = 0; bwIdx < NumBandwidths; bwIdx++)
                            {
                                responseSize += 17; // bw (2b), ip2 phase (2b), ip2 coarse(2b), ip2 fine(1b), band start(2), band end(2), channel(2), ip2result(1b), error code (1b)
                            }
                        }
                        responseSize += 10;
                        
                    }
                    return responseSize;
                }

                /// <summary>
                /// Registers a connected sweep. NumRxPaths is shared with the RSB and IP2
                /// registrations, so whichever of those is called last sets the path count used by
                /// every part of getResponseSize. The mode flags set here and in the methods below
                /// are never cleared.
                /// </summary>
                public void addConnSweepParams(int numRxPaths, int numChannels, int numRxGainStates, int numFBRxGainStates)
                {
                    this.ConnSweep = true;
                    this.NumRxPaths = numRxPaths;
                    this.NumChannels = numChannels;
                    this.NumRxGainStates = numRxGainStates;
                    this.NumFBRxGainStates = numFBRxGainStates;
                }
                /// <summary>
                /// Registers an unconnected sweep; the numSteps list is stored by reference, so
                /// later changes to it change the computed size.
                /// </summary>
                public void addUConnSweepParams(int numPaStates, List<int> numSteps, bool xpt)
                {
                    this.unConnSweep = true;
                    this.Xpt = xpt;
                    this.NumPaStates = numPaStates;
                    this.NumSteps = numSteps;
                }
                
                /// <summary>
                /// Shares NumRxPaths with the connected and IP2 registrations and NumBandwidths
                /// with the IP2 one.
                /// </summary>
                public void addRsbSweepParams(int numRxPaths, int numBandwidths, int numFreqOffsets)
                {
                    this.rsbConnSweep = true;
                    this.NumRxPaths = numRxPaths;
                    this.NumBandwidths = numBandwidths;
                    this.NumFreqOffsets = numFreqOffsets;
                }
                /// <summary>
                /// Sets only the IP2 flag and its counts; the instance must have been built with
                /// version 1 or getResponseSize throws.
                /// </summary>
                public void addIp2UconnSweepParams(int numRxPaths, int numBandwidths )
                {
                    this.NumRxPaths = numRxPaths;
                    this.NumBandwidths = numBandwidths;
                    this.ip2UconnSweep = true;

                }
            }

            /// <summary>
            /// Pushed table of (PA state, RGI, bias, power) entries kept in four parallel lists
            /// that add and clear keep in step with the entry count; the lists are private, so
            /// these two methods are the only way to change the table.
            /// </summary>
            public class PushRgiBiasVsPower
            {
                private List<byte> PaStates { get; set; }
                private List<byte> Rgis { get; set; }
                private List<UInt16> Biases { get; set; }
                private List<Int16> Powers { get; set; }
                /// <summary>
                /// Count byte written ahead of the entries; getData loops over this value, not over
                /// the list lengths.
                /// </summary>
                byte NumRgiBiasPwrPairs { get; set; }

                public PushRgiBiasVsPower()
                {
                    NumRgiBiasPwrPairs = 0;
                    PaStates = new List<byte>();
                    Rgis = new List<byte>();
                    Biases = new List<ushort>();
                    Powers = new List<short>();
                }
                /// <summary>
                /// Writes the count, then each entry interleaved as PA state, RGI, bias (UInt16)
                /// and power (Int16), so the fields of one entry stay together.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> Output = new List<byte>();
                    Output.Add(NumRgiBiasPwrPairs);
                    for(int i = 0; i < NumRgiBiasPwrPairs; i++)
                    {
                        Output.Add(PaStates[i]);
                        Output.Add(Rgis[i]);
                        Output.Add(Biases[i]);
                        Output.Add(Powers[i]);
                    }
                    

                    return Output;

                }

                public void clear()
                {
                    NumRgiBiasPwrPairs = 0;
                    PaStates.Clear();
                    Rgis.Clear();
                    Biases.Clear();
                    Powers.Clear();
                }
                /// <summary>
                /// Appends to all four lists at the same index and bumps the count, keeping entry i
                /// aligned across them.
                /// </summary>
                public void add(byte PaState, byte Rgi, UInt16 Bias, Int16 Power)
                {
                    NumRgiBiasPwrPairs += 1;
                    PaStates.Add(PaState);
                    Rgis.Add(Rgi);
                    Biases.Add(Bias);
                    Powers.Add(Power);
                }
            }

            /// <summary>
            /// Sync ISR segment action; opcodeBit 0x0c and opcode word 0x1000 (1 shifted left by
            /// 12) name the same bit position.
            /// </summary>
            public class SyncIsr : SegmentAction // opcode 12
            {
                public byte Version { get; set; }
                public byte DebugMode { get; set; }
                public UInt16 Flag { get; set; }
                public UInt16 Event { get; set; } 
                public byte Device { get; set; }  
                public SyncIsr() : base()
                {
                    this.opcodeBit = 0x0c;
                }

                protected override List<byte> getData()
                {
                    List<byte> dataOut = base.getData();
                    dataOut.Add(Version);
                    dataOut.Add(DebugMode);
                    dataOut.Add(Flag);
                    dataOut.Add(Event);
                    // Device is appended only when Event is 0, so any nonzero event gives a
                    // payload one field shorter.
                    if(Event == 0)
                    {
                        dataOut.Add(Device);
                    }

                    return dataOut;
                }

                protected override List<UInt16> getOpCode()
                {
                    return new List<ushort>() { 0x1000 };
                }
            }

            /// <summary>
            /// XPT segment action whose action mask decides which sub-blocks follow the header: bit
            /// 0 the cal config, bit 1 the IQ capture.
            /// </summary>
            public class Xpt2 : SegmentAction // opcode 13
            {
                public byte Version { get; set; }
                public byte DebugMode { get; set; }
                public UInt16 Flag { get; set; }
                public BitArray XptAction { get; set; }
                public CalConfig calConfig { get; set; }
                public IqCapture iqCapture{ get; set; }
                

                public Xpt2() : base()
                {
                    // 32 bits so the mask fills exactly one int in getData; calConfig and
                    // iqCapture are created up front so their getData can run as soon as a mask
                    // bit is set.
                    this.XptAction = new BitArray(32);
                    this.calConfig = new CalConfig();
                    this.iqCapture = new IqCapture();

                    this.opcodeBit = 13;
                    
                    
                }
                protected override List<byte> getData()
                {
                    List<byte> dataOut = base.getData();
                    // Rounds the bit count up to whole ints; for the default 32 bits that is one
                    // int, and only that first int is sent, as a UInt32.
                    int[] XptActBuffer = new int[(XptAction.Length + 31) / 32];
                    XptAction.CopyTo(XptActBuffer, 0);
                    dataOut.Add(Version);
                    dataOut.Add(DebugMode);
                    dataOut.Add(Flag);
                    dataOut.Add((UInt32)XptActBuffer[0]);

                    // Cal config precedes IQ capture when both bits are set; each block's bytes
                    // are appended whole.
                    if (XptAction[0])
                    {
                        dataOut.AddRange(calConfig.getData());
                    }

                    if (XptAction[1])
                    {
                        dataOut.AddRange(iqCapture.getData());
                    }

                    return dataOut;


                }

                protected override List<UInt16> getOpCode()
                {
                    return new List<UInt16>() { 0x2000 };
                }

                /// <summary>
                /// Fixed response size, the same whichever XPT actions are set.
                /// </summary>
                protected override UInt16 getResponseSize()
                {
                    return 17;
                }
            }

            /// <summary>
            /// Three-byte cal-config block; the XPT mode enum is narrowed to a single byte by the
            /// cast.
            /// </summary>
            public class CalConfig
            {
                public byte PrimaryDevice { get; set; }
                public byte FeedbackDevice { get; set; }
                public XptModes XptMode { get; set; }

                public List<byte> getData()
                {
                    return new List<byte>() { PrimaryDevice, FeedbackDevice, (byte)XptMode };

                }
            }

            public class IqCapture
            {
                public byte PrimaryDevice { get; set; }
                public byte FeedbackDevice { get; set; }
                public CaptureTypes captureType { get; set; }
                public UInt16 NumOfSamples { get; set; }
                public byte FirstTrigger { get; set; }
                public byte LastTrigger { get; set; }
                public ProcessingFlags ProcessingFlag { get; set; }

                /// <summary>
                /// Serialized in the order primary device, feedback device, capture type, sample
                /// count through the UInt16 overload, first trigger, last trigger, processing flag;
                /// both enums are narrowed to one byte.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>() { PrimaryDevice, FeedbackDevice, (byte)captureType };
                    dataOut.Add(NumOfSamples);
                    dataOut.Add(FirstTrigger);
                    dataOut.Add(LastTrigger);
                    dataOut.Add((byte)ProcessingFlag);
                    return dataOut;

                }
            }

            /// <summary>
            /// Rx measure segment action: an 8-bit device mask selects which entries of
            /// devicePayloads follow the header, lowest device bit first.
            /// </summary>
            public class RxMeasure : SegmentAction // opcode 14
            {
                public byte Version { get; set; }
                public byte DebugMode { get; set; }
                public UInt16 Flag { get; set; }
                public BitArray DeviceMask { get; set; }
                

                /// <summary>
                /// Packs DeviceMask into one byte, bit i of the mask becoming bit i of the byte;
                /// BitArray.CopyTo throws when the array is too small, so the mask must stay at
                /// most 8 bits long.
                /// </summary>
                public byte DeviceMaskByte
                {
                    get
                    {
                        byte[] deviceMaskBuffer = new byte[1];
                        DeviceMask.CopyTo(deviceMaskBuffer, 0);
                        return deviceMaskBuffer[0];
                    }
                    private set { }
                }
                /// <summary>
                /// Keyed by device index 0 to 7; every set bit in DeviceMask needs an entry, or
                /// getData and getResponseSize throw KeyNotFoundException.
                /// </summary>
                public Dictionary<int,RxPayload> devicePayloads { get; set; }

                public RxMeasure() : base()
                {
                    DeviceMask = new BitArray(8);
                    devicePayloads = new Dictionary<int, RxPayload>();

                    this.opcodeBit = 14;
                }

                protected override List<byte> getData()
                {
                    List<byte> dataOut = base.getData();
                    dataOut.Add(Version);
                    dataOut.Add(DebugMode);
                    dataOut.Add(Flag);
                    dataOut.Add(DeviceMaskByte);
                    for (int i = 0; i < 8; i++)
                    {
                        if (DeviceMask[i])
                        {
                            dataOut.AddRange(devicePayloads[i].getData());
                        }
                    }
                    return dataOut;
                }

                /// <summary>
                /// Four opcode words; only the first carries a bit, 0x4000 being 1 shifted left by
                /// 14 to match opcodeBit.
                /// </summary>
                protected override List<UInt16> getOpCode()
                {
                    return new List<UInt16>() { 0x4000, 0x0000, 0x0000, 0x0000 };
                }

                /// <summary>
                /// 6 bytes plus each selected device's payload response size; for device 0 carrying
                /// an LNA offset (4) and a raw Rx AGC read (2), the payload gives 2 + 4 + 2 = 8 and
                /// the total is 14.
                /// </summary>
                protected override UInt16 getResponseSize()
                {
                    UInt16 responseSize = 6;
                    for (int i = 0; i < 8; i++)
                    {
                        if (DeviceMask[i])
                        {
                            responseSize += devicePayloads[i].getResponseSize();
                        }
                    }
                    return responseSize;
                }
            }

            /// <summary>
            /// Per-device Rx payload: actions are stored by their bit flag, and both the action
            /// mask and the serialized data are derived from that dictionary.
            /// </summary>
            public class RxPayload
            {
                /// <summary>
                /// Built fresh on each read: bit i is set exactly when an action with flag i is
                /// present, for flags 0 to 15; other flags do not reach the mask.
                /// </summary>
                public BitArray RxMeasActionMask
                {
                    get
                    {
                        BitArray RxMeasurementMask = new BitArray(16);
                        for (int i = 0; i < RxMeasurementMask.Count; i++)
                        {
                            if (RxActions.ContainsKey(i))
                            {
                                RxMeasurementMask[i] = true;
                            }
                            else
                            {
                                RxMeasurementMask[i] = false;
                            }
                        }
                        return RxMeasurementMask;
                    }
                    private set { }
                }
                /// <summary>
                /// The 16-bit mask as a number; actions with flags 0 and 2 give binary 101, which
                /// is 5.
                /// </summary>
                public UInt16 RxMeasAction
                {
                    get
                    {
                        int[] RxMeasurementActionBuffer = new int[1];
                        RxMeasActionMask.CopyTo(RxMeasurementActionBuffer, 0);
                        return (UInt16)RxMeasurementActionBuffer[0];
                    }
                    private set { }
                }
                private Dictionary<int, RxAction> RxActions { get; set; }

                public RxPayload()
                {
                    RxActions = new Dictionary<int, RxAction>();
                }
                /// <summary>
                /// Dictionary.Add throws ArgumentException when an action with the same bit flag is
                /// already present, so a payload holds at most one action per flag; remove it first
                /// to replace it.
                /// </summary>
                public void AddAction(RxAction action)
                {
                    if (this.RxActions == null)
                    {
                        RxActions = new Dictionary<int, RxAction>();
                    }
                    this.RxActions.Add(action.getBitFlag(), action);

                }
                /// <summary>
                /// Removing a flag that is not present leaves the dictionary unchanged.
                /// </summary>
                public void RemoveAction(int bitFlag)
                {
                    RxActions.Remove(bitFlag);
                }

                /// <summary>
                /// Writes the action word, then the data of each present action in ascending bit
                /// order, whatever order the actions were added in.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>();
                    dataOut.Add(RxMeasAction);
                    for (int i = 0; i < 16; i++)
                    {
                        if (RxMeasActionMask[i])
                        {
                            dataOut.AddRange(RxActions[i].getData());
                        }
                    }
                    return dataOut;
                }
                /// <summary>
                /// 2 for the action word plus the response size of each stored action.
                /// </summary>
                public UInt16 getResponseSize()
                {
                    UInt16 responseSize = 0;
                    responseSize += 2; //RxMeasAction
                    foreach(RxAction action in RxActions.Values)
                    {
                        responseSize += action.getResponseSize();
                    }
                    return responseSize;
                }
            }
            /// <summary>
            /// Rx measurement action; getBitFlag is both the key under which a payload stores it
            /// and its bit in the payload's action mask.
            /// </summary>
            public abstract class RxAction
            {

                public abstract UInt16 getResponseSize();
                public abstract List<byte> getData();

                public abstract UInt16 getBitFlag();

            }

            
            /// <summary>
            /// Bit 0 action: LNA state and power mode as single bytes, then the expected Rx AGC as
            /// an Int16.
            /// </summary>
            public class LnaOffsetMeasurement : RxAction
            {
                public RxActionType LnaState { get; set; }
                public byte PowerMode { get; set; }
                public Int16 ExpRxAgc { get; set; }

                public override List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>() { (byte)LnaState, PowerMode };
                    dataOut.Add(ExpRxAgc);
                    return dataOut;
                }

                public override UInt16 getResponseSize()
                {
                    return 0 + 4; // 2.0	2	LNA Offset
                }

                public override UInt16 getBitFlag()
                {
                    return 0;
                }
            }

            /// <summary>
            /// Bit 1; same request layout and response size as the bit 0 LNA offset action.
            /// </summary>
            public class DcLnaOffsetMeasurement : RxAction
            {
                public RxActionType LnaState { get; set; }
                public byte PowerMode { get; set; }
                public Int16 ExpRxAgc { get; set; }
                public override List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>() { (byte)LnaState, PowerMode };
                    dataOut.Add(ExpRxAgc);
                    return dataOut;
                }

                public override UInt16 getResponseSize()
                {
                    return 0 + 4; // 2.0	2	DC LNA Offset
                }

                public override UInt16 getBitFlag()
                {
                    return 1;
                }
            }

            /// <summary>
            /// Bit 2; sends only the LNA state and power mode bytes.
            /// </summary>
            public class RawRxAgcMeasurement : RxAction
            {
                public RxActionType LnaState { get; set; }
                public byte PowerMode { get; set; }
                public override List<byte> getData()
                {
                    return new List<byte>() { (byte)LnaState, PowerMode};
                }

                public override UInt16 getResponseSize()
                {
                    return 0 + 2; // 2.0	2	Raw Rx AGC Value
                }

                public override UInt16 getBitFlag()
                {
                    return 2;
                }
            }

            /// <summary>
            /// Bit 3; sends the LNA state without a power mode, then the expected Rx AGC.
            /// </summary>
            public class Lna3cOffsetMeasurement : RxAction
            {
                public RxActionType LnaState { get; set; }
                public Int16 ExpRxAgc { get; set; }
                public override List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>() { (byte)LnaState};
                    dataOut.Add(ExpRxAgc);
                    return dataOut;
                }

                public override UInt16 getResponseSize()
                {
                    return 0 + 3; // 2.0	2	LNA-3C Offset
                }

                public override UInt16 getBitFlag()
                {
                    return 3;
                }
            }


            /// <summary>
            /// Tx measure segment action, laid out like RxMeasure: header, one mask byte for up to
            /// 8 devices, then the selected devices' payloads in ascending device order. Its opcode
            /// word 0x8000 is 1 shifted left by 15, matching opcodeBit.
            /// </summary>
            public class TxMeasure : SegmentAction // opcode 15
            {
                /// <summary>
                /// Tx measurement actions by their bit in a Tx measure action mask (the getBitFlag
                /// value of each TxAction); Max is the number of actions.
                /// </summary>
                public enum MeasAction
                {
                    HdetMeasurement = 0,
                    LpmHdetMeasurement = 1,
                    ThermMeasurement = 2,
                    FbGainMeasurement = 3,
                    FbPowerMeasurement = 4,
                    FbGainAgcMeasurement = 5,
                    Max = 6,
                }

                public byte Version { get; set; }
                public byte DebugMode { get; set; }
                public UInt16 Flag { get; set; }
                public BitArray DeviceMask { get; set; }
                public Dictionary<int, TxPayload> devicePayloads { get; set; }

                public TxMeasure() : base()
                {
                    DeviceMask = new BitArray(8);
                    devicePayloads = new Dictionary<int, TxPayload>();
                    this.opcodeBit = 15;
                    

                   
                }

                

                protected override List<byte> getData()
                {
                    List<byte> dataOut = base.getData();
                    // CopyTo needs DeviceMask to be at most 8 bits long to fit this one-byte
                    // buffer.
                    byte[] DeviceMaskBuffer = new byte[1];
                    DeviceMask.CopyTo(DeviceMaskBuffer, 0);
                    dataOut.Add(Version);
                    dataOut.Add(DebugMode);
                    dataOut.Add(Flag);
                    dataOut.Add(DeviceMaskBuffer[0]);
                    for (int i = 0; i < 8; i++)
                    {
                        if (DeviceMask[i])
                        {
                            dataOut.AddRange(devicePayloads[i].getData());
                        }
                    }
                    return dataOut;
                }

                protected override List<UInt16> getOpCode()
                {
                    return new List<UInt16>() { 0x8000, 0x0000, 0x0000, 0x0000 };
                }

                /// <summary>
                /// Same 6-byte base as RxMeasure, but each device contributes its payload's
                /// getDataSize, which already includes the 2-byte action word. One device with an
                /// HDET read (2) and an FB gain measurement (85) gives 6 + 2 + 2 + 85 = 95.
                /// </summary>
                protected override UInt16 getResponseSize()
                {
                    UInt16 responseSize = 6;
                    for (int i = 0; i < 8; i++)
                    {
                        if (DeviceMask[i])
                        {
                            responseSize += devicePayloads[i].getDataSize();
                        }
                    }
                    return responseSize;
                }
            }

            /// <summary>
            /// Per-device Tx payload; mask, action word and data are all derived from TxActions
            /// keyed by each action's bit flag, as in RxPayload.
            /// </summary>
            public class TxPayload
            {
                public BitArray TxMeasActionMask
                {
                    get
                    {
                        BitArray TxMeasurementMask = new BitArray(16);
                        for(int i = 0; i < TxMeasurementMask.Count; i++)
                        {
                            if (TxActions.ContainsKey(i))
                            {
                                TxMeasurementMask[i] = true;
                            }
                            else
                            {
                                TxMeasurementMask[i] = false;
                            }
                        }
                        return TxMeasurementMask;
                    }
                    private set { }
                }
                public UInt16 TxMeasAction
                {
                    get
                    {
                        int[] TxMeasurementActionBuffer = new int[1];
                        TxMeasActionMask.CopyTo(TxMeasurementActionBuffer, 0);
                        return (UInt16)TxMeasurementActionBuffer[0];
                    }
                    private set { }
                }
                public Dictionary<int, TxAction> TxActions { get; private set; }

                public TxPayload()
                {
                    TxActions = new Dictionary<int, TxAction>();
                }
                /// <summary>
                /// Throws on a duplicate bit flag, so each MeasAction appears at most once per
                /// payload.
                /// </summary>
                public void AddAction(TxAction action)
                {
                    if (this.TxActions == null)
                    {
                        TxActions = new Dictionary<int, TxAction>();
                    }
                    this.TxActions.Add(action.getBitFlag(), action);

                }
                public void RemoveAction(int bitFlag)
                {
                    TxActions.Remove(bitFlag);
                }

                /// <summary>
                /// Action word first, then each present action's data in ascending bit order;
                /// LinearizerThermMeasurement adds no bytes beyond its bit in the word.
                /// </summary>
                public List<byte> getData()
                {

                    List<byte> dataOut = new List<byte>();
                    dataOut.Add(TxMeasAction);

                    for (int i = 0; i < 16; i++)
                    {
                        if (TxMeasActionMask[i])
                        {
                            dataOut.AddRange(TxActions[i].getData());
                        }
                    }
                    return dataOut;
                }

                /// <summary>
                /// Totals expected response bytes: 2 for the action word plus getResponseSize of
                /// each action whose bit is set among flags 0 to 15.
                /// </summary>
                public UInt16 getDataSize()
                {
                    UInt16 responseSize = 2; // txMeas action

                    for (int i = 0; i < 16; i++)
                    {
                        if (TxMeasActionMask[i])
                        {
                           responseSize += TxActions[i].getResponseSize(); 
                        }
                    }
                    return responseSize;
                }
            }
            
            /// <summary>
            /// Tx measurement action; getBitFlag gives its key in TxPayload.TxActions and its bit
            /// in the action word, matching MeasAction.
            /// </summary>
            public abstract class TxAction
            {
                public abstract UInt16 getResponseSize();
                public abstract List<byte> getData();

                public abstract UInt16 getBitFlag();

            }
            
            /// <summary>
            /// Bit 0; sends the sample count and expects 2 response bytes.
            /// </summary>
            public class HdetMeasurement : TxAction
            {
                public byte NumHdetSamples { get; set; }

                public override List<byte> getData()
                {
                    return new List<byte>() { NumHdetSamples };
                }

                public override UInt16 getResponseSize()
                {
                    return 2;
                }

                public override UInt16 getBitFlag()
                {
                    return 0;
                }
            }

            /// <summary>
            /// Bit 1; the low-power counterpart, with the same one-byte request and 2-byte
            /// response.
            /// </summary>
            public class LpmHdetMeasurement : TxAction
            {
                public byte NumLpmHdetSamples { get; set; }

                public override List<byte> getData()
                {
                    return new List<byte>() { NumLpmHdetSamples };
                }

                public override UInt16 getResponseSize()
                {
                    return 2;
                }
                public override UInt16 getBitFlag()
                {
                    return 1;
                }
            }

            /// <summary>
            /// Bit 2; sends no parameters, so its presence is carried only by the mask bit, and
            /// expects 2 response bytes.
            /// </summary>
            public class LinearizerThermMeasurement : TxAction
            {
                public override List<byte> getData()
                {
                    return new List<byte>();
                }

                public override UInt16 getResponseSize()
                {
                    return 2;
                }

                public override UInt16 getBitFlag()
                {
                    return 2;
                }
            }

            /// <summary>
            /// Bit 3 feedback gain measurement; the request order is XPT mode byte, gain
            /// compensation, FBRx gain state, bias, Rx scale and debug flag.
            /// </summary>
            public class FbGainMeasurement : TxAction
            {
                public XptModes XptMode { get; set; }
                public Int16 GainComp { get; set; }
                public byte FbrxGainState { get; set; }
                public byte UBias { get; set; }
                public UInt16 RxScale { get; set; }
                public byte DebugModeEnable { get; set; }

                public override List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>() { (byte)XptMode };
                    dataOut.Add(GainComp);
                    dataOut.Add(FbrxGainState);
                    dataOut.Add(UBias);
                    dataOut.Add(RxScale);
                    dataOut.Add(DebugModeEnable);
                    return dataOut;
                }

                public override UInt16 getResponseSize()
                {
                    UInt16 respSize = 0;
                    respSize += 1; // XpT Mode
                    respSize += 1; // CapType
                    respSize += 1; // Sts 
                    respSize += 2; // PA_State
                    respSize += 4; // ExpRxVga
                    respSize += 4; // RxAgcVal
                    respSize += 2; // FbrxGainState
                    respSize += 2; // GainComp
                    respSize += 4; // AvgLoopGain
                    // 21 bytes of fields plus 32 two-byte data samples: 21 + 64 = 85, whatever the
                    // request values.
                    for (int i = 0; i < 32; i++)
                    {
                        respSize += 2; // Data
                    }
                    return respSize;
                }

                public override UInt16 getBitFlag()
                {
                    return 0x03;
                }
            }

           

            

            /// <summary>
            /// Bit 4; two request bytes and a 2-byte response.
            /// </summary>
            public class FbPower : TxAction
            {
                public byte FbGainState { get; set; }
                public byte NumSamples { get; set; }
               
                public FbPower() { }
                public override List<byte> getData()
                {
                    return new List<byte>() { FbGainState, NumSamples};
                }

                public override UInt16 getResponseSize()
                {
                    return 2;
                }

                public override UInt16 getBitFlag()
                {
                    return 0x04;
                }
            }

            public class FbGainAgcMeasurement : TxAction
            {
                public byte FbGainState { get; set; }
                public Int16 ExpectedPower { get; set; }
                public byte FbrxAction { get; set; }
                public byte DebugModeEnable { get; set; }

                public FbGainAgcMeasurement() { }
                public override List<byte> getData()
                {
                    List<byte> dataOut = new List<byte>() { FbGainState };
                    dataOut.Add(ExpectedPower);
                    dataOut.Add(FbrxAction);
                    dataOut.Add(DebugModeEnable);
                    return dataOut;
                }

                /// <summary>
                /// Any nonzero DebugModeEnable selects the longer 129-byte response; only 0 gives
                /// 25.
                /// </summary>
                public override UInt16 getResponseSize()
                {
                    if(DebugModeEnable == 0)
                    {
                        return 25;
                    }
                    else
                    {
                        return 129;
                    }
                }

                public override UInt16 getBitFlag()
                {
                    return 0x05;
                }
            }

           
            /// <summary>
            /// Feedback setup segment action: a 16-bit action mask follows the device bytes, and
            /// its bits 0 to 3 each append optional settings in that order.
            /// </summary>
            public class FeedbackSetup : SegmentAction // opcode 16
            {
                public byte Version { get; set; }
                public byte DebugMode { get; set; }
                public UInt16 Flag { get; set; }
                public byte PrimaryDevice { get; set; }
                public byte FeedbackDevice { get; set; }
                public BitArray FBAction { get; set; }
                public byte WtrEnableMode { get; set; }
                public byte WtrFbState { get; set; }
                public byte RxLmXptEnableMode { get; set; }
                public byte RxLmFbAgcEnableMode { get; set; }
                public byte ConfigureCoupler { get; set; }


                public FeedbackSetup() : base()
                {
                    this.opcodeBit = 16; 
                    this.FBAction = new BitArray(16);



                }

                protected override List<byte> getData()
                {
                    List<byte> dataOut = base.getData();
                    int[] FBActionBuffer = new int[1];
                    this.FBAction.CopyTo(FBActionBuffer, 0);
                    // The local FBAction shadows the BitArray property, which is reached as
                    // this.FBAction below; copying into one int requires the mask to be at most 32
                    // bits, and the cast keeps the low 16.
                    UInt16 FBAction = (UInt16)FBActionBuffer[0];

                    dataOut.Add(Version);
                    dataOut.Add(DebugMode);
                    dataOut.Add(Flag);
                    dataOut.Add(PrimaryDevice);
                    dataOut.Add(FeedbackDevice);
                    dataOut.Add(FBAction);
                    // Bit 0 appends two bytes, bits 1 to 3 one each; with bits 0 and 3 set the
                    // action word is 9 and WtrEnableMode, WtrFbState and ConfigureCoupler follow
                    // it.
                    if (this.FBAction[0])
                    {
                        dataOut.Add(WtrEnableMode);
                        dataOut.Add(WtrFbState);
                    }
                    if (this.FBAction[1])
                    {
                        dataOut.Add(RxLmXptEnableMode);
                    }
                    if (this.FBAction[2])
                    {
                        dataOut.Add(RxLmFbAgcEnableMode);
                    }
                    if (this.FBAction[3])
                    {
                        dataOut.Add(ConfigureCoupler);
                    }

                    return dataOut;
                }

                /// <summary>
                /// Opcode bit 16 lies past the first 16-bit word, so the only set bit here is bit 0
                /// of the second word.
                /// </summary>
                protected override List<UInt16> getOpCode()
                {
                    return new List<UInt16>() { 0x0000, 0x0001, 0x0000, 0x0000 }; // default setting
                }

                
            }

            public partial class EnhInternalDevCal : SegmentAction
            {
                /// <summary>
                /// Header values of this segment action; Tech takes a Techs value and Band a 16-bit
                /// band number.
                /// </summary>
                public byte Version { get; set; }
                public byte ResRevisionForEnhancedCal { get; set; }
                public byte DebugMode { get; set; }
                public UInt16 Flag { get; set; }
                public Techs Tech { get; set; }
                public UInt16 Band { get; set; }
            }


            

            


            

        }
    }
}
