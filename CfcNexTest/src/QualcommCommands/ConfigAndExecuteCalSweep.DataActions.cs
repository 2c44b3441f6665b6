using Pritatro.DraleBex.Conversions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QualcommCommands
{
    public partial class ConfigAndExecuteCalSweep : RfCommand
    {
        /// <summary>
        /// Use this class to push data to the phone for the command mcTxDispatcher(309).
        /// </summary>
        public partial class EnhSweepSegment
        {
            // Command 309 'EnhSweepSegment' subclasses (class) START - - - - - - - - - - - - - - - - 
            #region
            // 'Data' (data type class) START - - - - 
            #region
            /// <summary>
            /// Class for Data commands to mcTxDispatcher fn in CAL
            /// </summary>
            public partial class Data : SegmentAction
            {
                /// <summary>
                /// Returns the expected response length for this Data action. It starts from a
                /// fixed 7-byte base and adds an amount that depends on DataActionByte. An action
                /// value not listed below adds nothing, so the expected size stays at 7.
                /// </summary>
                protected override ushort getResponseSize()
                {
                    ushort tempResponseSize = 7;

                    // The case labels are single bits: 8, 16, 32, 256, 1024, 2048 and 4096. Only
                    // an exact match adds bytes. If more than one bit is set, no case matches and
                    // the size stays at the 7-byte base.
                    UInt32 actionByte = DataActionByte;
                    // The response size depends on the data action
                    switch (actionByte)
                    {
                        case 8:
                            // Action 8 has a fixed 12-byte payload, so the total is 19.
                            tempResponseSize += 12;
                            break;
                        case 16:
                            // The response holds 2 bytes plus 74 bytes per measured power in
                            // DpdResProcessing. Calculated powers do not affect it. For example, 3
                            // measured powers gives 7 + 2 + 3 * 74 = 231. NumSwp2MeasPwrs is a
                            // byte, so the largest possible value is 7 + 2 + 255 * 74 = 18879,
                            // which still fits in a ushort.
                            tempResponseSize += (ushort)(2 + DpdResProcessing.NumSwp2MeasPwrs * 74);
                            break;
                        case 32:
                            // Any nonzero LoadAction adds only a single status byte, whatever the
                            // table lengths are. For example, the total is then 7 + 1 = 8.
                            if (LoadCalcTable.LoadAction != 0)
                                tempResponseSize += 1;
                            else
                                tempResponseSize += (ushort)(3 + LoadCalcTable.MeasPwrs.Count * 258 + LoadCalcTable.CalcPwrs.Count * 258);
                            break;
                        case 256:
                            // Action 256 has a fixed 10-byte payload, so the total is 17.
                            tempResponseSize += 10;
                            break;
                        case 1024:
                            // ExtendedPinProcessing always reports 15, so this action totals 22.
                            tempResponseSize += (ushort)ExtPinValueProc.getResponseSize();
                            break;
                        case 2048:
                            // PushFbGainCal reports 3 or 13 bytes depending on its DataTypeMask.
                            // This action therefore totals either 10 or 20.
                            tempResponseSize += (ushort)FbGainCal.getResponseSize();
                            break;
                        case 4096:
                            // This size comes from LogAndCommitToNV. The cast to ushort wraps the
                            // value if it exceeds 65535.
                            tempResponseSize += (ushort)LogAndCommitToNV.getResponseSize();
                            break;
                    }

                    return tempResponseSize;
                }
            }
            #endregion 
            // 'Data' END 
            //*********************************************


            // 'DataPushRgiVsPwr' (data type) START 
            #region
            /// <summary>
            /// Pushes the raw RGI value v/s power
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class DataPushRgiVsPwr
            {
                /// <summary>
                /// This count is always derived from RgiPwrPairs. The empty setter ignores any
                /// value written to it. Above 255 pairs, the cast keeps only the low byte, so the
                /// count wraps while every pair is still serialized.
                /// </summary>
                public Byte NumRgiPwrPairs
                {
                    get
                    {
                        return (Byte)RgiPwrPairs.Count;
                    }
                    private set { }
                }
                // Array of RGI/Power values 
                public List<RgiPwrPair> RgiPwrPairs { get; set; }

                /// <summary>
                /// The layout is a one-byte pair count followed by each pair's bytes, in list
                /// order. An empty list produces only the single count byte, which is 0.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    data.Add(NumRgiPwrPairs);

                    // Add the rgi/Power pairs
                    foreach (var rp in RgiPwrPairs)
                    {
                        data.AddRange(rp.getData());
                    }
                    return data;
                }

                public DataPushRgiVsPwr()
                {
                    RgiPwrPairs = new List<RgiPwrPair>();
                }
            }
            #endregion 
            // DataPushRgiVsPwr END 
            //*********************************************


            // RgiPwrPair data type START 
            #region
            public class RgiPwrPair
            {
                public Byte Rgi { get; set; }

                public Int16 Pwr { get; set; }

                public List<Byte> getData()
                {
                    // Rgi is written first, then Pwr. The receiver depends on this field order.
                    List<Byte> data = new List<Byte>{ Rgi };

                    data.Add(Pwr);
                    
                    return data;
                }
            }
            #endregion
            // RgiPwrPair END 
            //*********************************************


            // 'LoadNominalDpdTable' (data type) START 
            #region
            /// <summary>
            /// The LoadNominalDpdTables message is used to select different predistortion 
            /// tables to allow the firmware to configure the cross point for a sweep
            /// mcEnhSweepSegmentTaskExecReq..   Assumption is that 
            /// the Qualcomm TX  will be configured to the nominal gain for the channel and
            /// the DPD tables will be loaded using the tables provide from the calibration
            /// operation.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class LoadNominalDpdTable
            {
                public LoadDpdXptModes XptMode { get; set; }

                /// <summary>
                /// As with the other derived counts in this file, the value is taken from the list
                /// length and cast to a byte. The empty setter ignores writes.
                /// </summary>
                public Byte NumAmAm { get { return (Byte)AMAMList.Count; } private set { } }
                public List<UInt16> AMAMList { get; set; }

                public Byte NumAmPm { get { return (Byte)AMPMList.Count; } private set { } }
                public List<UInt16> AMPMList { get; set; }

                public Byte NumDet { get { return (Byte)DETList.Count; } private set { } }
                public List<UInt16> DETList { get; set; }

                public LoadNominalDpdTable()
                {
                    AMAMList = new List<UInt16>();
                    AMPMList = new List<UInt16>();
                    DETList = new List<UInt16>();
                }

                /// <summary>
                /// The layout is the mode byte, then three sections in this order: AM-AM, AM-PM and
                /// detector. Each section is its count byte followed by its entries. An empty list
                /// still writes its zero count byte.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    data.Add((Byte)XptMode);

                    data.Add(NumAmAm);
                    foreach (UInt16 temp in AMAMList)
                    {
                        // Each UInt16 entry is reinterpreted as Int16 so that it goes through the
                        // same Add overload used for signed values. Values above 32767 become
                        // negative, but the bit pattern is unchanged.
                        Int16 tempInt16 = (Int16)temp;
                        data.Add(tempInt16);
                    }

                    data.Add(NumAmPm);
                    foreach (UInt16 temp in AMPMList)
                    {
                        Int16 tempInt16 = (Int16)temp;
                        data.Add(tempInt16);
                    }

                    data.Add(NumDet);
                    foreach (UInt16 temp in DETList)
                    {
                        Int16 tempInt16 = (Int16)temp;
                        data.Add(tempInt16);
                    }

                    return data;
                }
            }
            #endregion 
            // 'LoadNominalDpdTable' (data type) END 
            //*********************************************


            // 'MLineCalculation' (data type) START 
            #region
            /// <summary>
            /// The ConfigMline message is used to send Qualcomm the M-line calculation
            /// constants for this calibration cycle.  For details, see the document ‘M-Line
            /// Calibration’ on the CDMA Technologies intranet.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class MLineCalculation
            {
                public ushort LinearRegionPercentage { get; set; }
                public ushort EPTCompressionPoint { get; set; }
                public ushort ETCompressionPoint { get; set; }
                public byte PAforEPT { get; set; }
                public byte PAforET { get; set; }
                public byte CurveFitType { get; set; }
                public Int32 vdMaxEPT { get; set; }
                public Int32 vdMaxET { get; set; }
                public byte mLineBiasOption { get; set; }
                public byte NumSwp1 { get { return (Byte)Swp1.Count; } private set { } }
                public byte NumSwp2EPTMeas { get { return (Byte)Swp2EPTMeas.Count; } private set { } }
                public byte NumSwp2EPTCalc { get { return (Byte)Swp2EPTCalc.Count; } private set { } }
                public byte NumSwp2ETMeas { get { return (Byte)Swp2ETMeas.Count; } private set { } }
                public byte NumSwp2ETCalc { get { return (Byte)Swp2ETCalc.Count; } private set { } }
                
                public List<stepData> Swp1 { get; set; }
                public List<Int16> Swp2EPTMeas { get; set; }
                public List<Int16> Swp2EPTCalc { get; set; }
                public List<Int16> Swp2ETMeas { get; set; }
                public List<Int16> Swp2ETCalc { get; set; }


                public MLineCalculation()
                {
                    Swp1 = new List<stepData>();
                    Swp2EPTMeas = new List<Int16>();
                    Swp2EPTCalc = new List<Int16>();
                    Swp2ETMeas = new List<Int16>();
                    Swp2ETCalc = new List<Int16>();
                }

                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    // All scalar fields come first, in this fixed order. After them come the five
                    // count bytes, and then the five lists. Reordering any of these shifts every
                    // field the receiver reads.
                    data.Add(LinearRegionPercentage);
                    data.Add(EPTCompressionPoint);
                    data.Add(ETCompressionPoint);
                    data.Add(PAforEPT);
                    data.Add(PAforET);
                    data.Add(CurveFitType);
                    data.Add(vdMaxEPT);
                    data.Add(vdMaxET);
                    data.Add(mLineBiasOption);
                    // All counts are written before any list content. Each count must therefore
                    // describe the list written in the same position further down.
                    data.Add(NumSwp1);
                    data.Add(NumSwp2EPTMeas);
                    data.Add(NumSwp2EPTCalc);
                    data.Add(NumSwp2ETMeas);
                    data.Add(NumSwp2ETCalc);

                    // The lists must follow the same order as the count bytes above: Swp1, EPT
                    // measured, EPT calculated, ET measured, ET calculated.
                    foreach (stepData tempStep in Swp1)
                    {
                        data.AddRange(tempStep.getData());
                    }

                    foreach (var tempPwr in Swp2EPTMeas)
                    {
                        data.Add(tempPwr);
                    }

                    foreach (var tempPwr in Swp2EPTCalc)
                    {
                        data.Add(tempPwr);
                    }

                    foreach (var tempPwr in Swp2ETMeas)
                    {
                        data.Add(tempPwr);
                    }

                    foreach (var tempPwr in Swp2ETCalc)
                    {
                        data.Add(tempPwr);
                    }

                    return data;
                }
            }
            #endregion 
            // 'MLineCalculation' (data type) END 
            //*********************************************



            // 'stepData' data type class START 
            #region
            public class stepData
            {
                public Byte paState { get; set; }
                public byte rgi { get; set; }
                public UInt32 Bias { get; set; }
                public Int16 measPwr { get; set; }

                public List<byte> getData()
                {
                    // The order is PA state, then RGI, then Bias, then measured power.
                    var data = new List<byte> { paState, rgi };

                    data.Add(Bias);

                    data.Add(measPwr);
                    
                    return data;
                }
            }
            #endregion 
            // 'stepData' data type class END 
            //******************************************

            // 'DataProcessDelay' (data type) START 
            #region
            /// <summary>
            /// Enhanced WCDMA calibration sweep command to be used when data needs 
            /// to be processed without changing the transmit state. Most importantly, 
            /// this command is used to process synchronization or downlink frequency 
            /// correction burst captures.
            /// Before using this command, the settle mode must be configured using
            /// ConfigureSettleMode  
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq PUSH protype"/>
            public class DataProcessDelay
            {
                public UInt32 UpperBoundChannel { get; set; }

                public List<byte> getData()
                {
                    var data = new List<byte>();

                    data.Add(UpperBoundChannel);

                    return data;
                }
            }
            #endregion 
            // 'DataProcessDelay' (data type) END 
            //******************************************


            // 'DpdResultProcessing' (data type) START 
            #region
            /// <summary>
            /// The LoadCalDpdTable message is used to provide QUALComm with the data
            /// points required for calculating APT power levels in all 3GPP radio configurations.
            /// The message also allows the phone to update its internal APT power to Icq tables.
            /// Note: It is imperative that the APT Icq numbers match the SW_Table numbers.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class DpdResultProcessing
            {
                public DpdResultXptModes XptMode { get; set; }

                /// <summary>
                /// The setter is internal but ignores its value. The count always reflects
                /// MeasPwrs.
                /// </summary>
                public Byte NumSwp2MeasPwrs { get { return (Byte)MeasPwrs.Count; } internal set { } }

                public Byte NumSwp2CalcPwrs { get { return (Byte)CalcPwrs.Count; } internal set { } }

                public List<Int16> MeasPwrs { get; set; }
                public List<Int16> CalcPwrs { get; set; }

                public DpdResultProcessing()
                {
                    MeasPwrs = new List<Int16>();
                    CalcPwrs = new List<Int16>();
                }
                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    // The two count bytes come before both lists. The measured list is written
                    // first, then the calculated list.
                    data.Add((Byte)XptMode);
                    data.Add(NumSwp2MeasPwrs);
                    data.Add(NumSwp2CalcPwrs);

                    foreach (var tempPwr in MeasPwrs)
                    {
                        data.Add(tempPwr);
                    }

                    foreach (var tempPwr in CalcPwrs)
                    {
                        data.Add(tempPwr);
                    }

                    return data;
                }
            }
            #endregion 
            // 'DpdResultProcessing' (data type) END 
            //*********************************************


            // 'LoadCalcDpdTable' (data type) START 
            #region
            /// <summary>
            /// The LoadCalDpdTable message is used to provide QUALComm with the data
            /// points required for calculating APT power levels in all 3GPP radio
            /// configurations.  The message also allows the phone to update its internal
            /// APT power to Icq tables.  Note: It is imperative that the APT Icq numbers
            /// match the SW_Table numbers.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class LoadCalcDpdTable
            {
                /// <summary>
                /// A nonzero LoadAction makes the response a single byte (see getResponseSize
                /// above), but the message body still carries all of these fields.
                /// </summary>
                public byte LoadAction { get; set; }
                public XptModes XptMode { get; set; }
                public Int16 QpoetMinVolt { get; set; }
                public Int16 QpoetMaxVolt { get; set; }
                public Int16 ETMinVd { get; set; }

                public Byte NumSwp2MeasPwrs { get { return (Byte)MeasPwrs.Count; } internal set { } }

                public Byte NumSwp2CalcPwrs { get { return (Byte)CalcPwrs.Count; } internal set { } }

                public List<Int16> MeasPwrs { get; set; }
                public List<Int16> CalcPwrs { get; set; }

                public LoadCalcDpdTable()
                {
                    MeasPwrs = new List<Int16>();
                    CalcPwrs = new List<Int16>();
                }
                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    // The field order is LoadAction, mode, the three voltages, the two counts,
                    // then the measured list followed by the calculated list.
                    data.Add(LoadAction);
                    data.Add((Byte)XptMode);
                    data.Add(QpoetMinVolt);
                    data.Add(QpoetMaxVolt);
                    data.Add(ETMinVd);

                    data.Add(NumSwp2MeasPwrs);
                    data.Add(NumSwp2CalcPwrs);

                    foreach (var tempPwr in MeasPwrs)
                    {
                        data.Add(tempPwr);
                    }

                    foreach (var tempPwr in CalcPwrs)
                    {
                        data.Add(tempPwr);
                    }

                    return data;
                }
            }
            #endregion 
            // 'LoadCalcDpdTable' (data type) END 
            //*********************************************


            // 'ReturnMLineResults' (data type) START 
            #region
            /// <summary>
            /// The ReturnMLineResults message is used to obtain result data and store its 
            /// responses in GPIE variables available via a ConfigMLine command. 
            /// The result action is specified in the ReturnMLineResults message body.  
            /// The following table describes the ReturnMLineResults 
            /// message body parameters.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class ReturnMLineResults
            {
                public BitArray EptMlineResultsActionMask { get; set; }

                public UInt16 EptMlineResultsActionUInt16
                {
                    get
                    {
                        int[] myInt = new int[1];
                        EptMlineResultsActionMask.CopyTo(myInt, 0);
                        return (UInt16)myInt[0];
                    }
                    private set { EptMlineResultsActionMask = new BitArray(BitConverter.GetBytes(value)); }
                }

                public BitArray EtMlineResultsActionMask { get; set; }
                public UInt16 EtMlineResultsActionUInt16
                {
                    get
                    {
                        int[] myInt = new int[1];
                        EtMlineResultsActionMask.CopyTo(myInt, 0);
                        return (UInt16)myInt[0];
                    }
                    private set { EtMlineResultsActionMask = new BitArray(BitConverter.GetBytes(value)); }
                }

                
                /// <summary>
                /// Unlike the other message classes, these counts are stored independently of their
                /// lists. The caller must keep each count equal to its list length so that the
                /// receiver reads the right number of entries.
                /// </summary>
                public Byte NumEptSwp2MeasuredPowers { get; set; }

                public Byte NumEptSwp2CalculatedPowers { get; set; }
                
                public List<Int16> Swp2EptMeasPowerList { get; set; }

                public List<Int16> Swp2EptCalcPowerList { get; set; }

                public Byte EptNumberOfCompressionPoints { get; set; }

                public List<Byte> EptCompressionPointRgi { get; set; }

                public List<UInt32> EptCompressionPointBias { get; set; }

                public Byte EptNumberOfAmamRmsValues { get; set; }


                //***************************

                public Byte NumEtSwp2MeasuredPowers { get; set; }
                public List<Int16> Swp2EtMeasPowerList { get; set; }

                public Byte EtNumberOfCompressionPoints { get; set; }

                public List<byte> EtCompressionPointRgi { get; set; }

                public List<UInt32> EtCompressionPointBias { get; set; }

                public Byte EtNumberOfAmamRmsValues { get; set; }

                public ReturnMLineResults()
                {
                    // Both masks start as 16 cleared bits. With no bits set, getData writes only
                    // the two mask values.
                    EptMlineResultsActionMask = new BitArray(16);
                    EtMlineResultsActionMask = new BitArray(16);

                    Swp2EptMeasPowerList = new List<short>();
                    Swp2EptCalcPowerList = new List<short>();
                    EptCompressionPointRgi = new List<byte>();
                    EptCompressionPointBias = new List<uint>();

                    Swp2EtMeasPowerList = new List<short>();
                    EtCompressionPointRgi = new List<byte>();
                    EtCompressionPointBias = new List<uint>();
                }

                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    // Both masks are always written first. The optional sections that follow
                    // depend on bits 1, 3 and 5 of each mask, so the mask values tell the receiver
                    // which sections are present.
                    data.Add(EptMlineResultsActionUInt16);
                    data.Add(EtMlineResultsActionUInt16);

                    // Bit 1 adds the sweep-2 power section. For EPT this section has both a
                    // measured and a calculated list.
                    if (EptMlineResultsActionMask[1])
                    {
                        data.Add(NumEptSwp2MeasuredPowers);
                        data.Add(NumEptSwp2CalculatedPowers);
                        foreach (Int16 pwr in Swp2EptMeasPowerList)
                        {
                            data.Add(pwr);
                        }
                        foreach (Int16 pwr in Swp2EptCalcPowerList)
                        {
                            data.Add(pwr);
                        }
                    }
                    // Bit 3 adds the compression points: a count, then all RGIs, then all biases.
                    // The two lists are not interleaved.
                    if (EptMlineResultsActionMask[3])
                    {
                        data.Add(EptNumberOfCompressionPoints);
                        foreach (Byte rgi in EptCompressionPointRgi)
                        {
                            data.Add(rgi);
                        }
                        // Each UInt32 bias is cast to Int32 before being added. Values above
                        // int.MaxValue become negative, but the bit pattern is unchanged.
                        foreach (Int32 bias in EptCompressionPointBias)
                        {
                            data.Add(bias);
                        }
                    }
                    // Bit 5 adds only a single count byte, with no list after it.
                    if (EptMlineResultsActionMask[5])
                    {
                        data.Add(EptNumberOfAmamRmsValues);
                    }

                    // The ET sweep-2 section carries only measured powers. There is no calculated
                    // count or calculated list here.
                    if (EtMlineResultsActionMask[1])
                    {
                        data.Add(NumEtSwp2MeasuredPowers);
                        foreach (Int16 pwr in Swp2EtMeasPowerList)
                        {
                            data.Add(pwr);
                        }
                    }
                    if (EtMlineResultsActionMask[3])
                    {
                        data.Add(EtNumberOfCompressionPoints);
                        foreach (Byte rgi in EtCompressionPointRgi)
                        {
                            data.Add(rgi);
                        }
                        foreach (Int32 bias in EtCompressionPointBias)
                        {
                            data.Add(bias);
                        }
                    }
                    if (EtMlineResultsActionMask[5])
                    {
                        data.Add(EtNumberOfAmamRmsValues);
                    }
                    
                    return data;
                }
            }
            #endregion 
            // 'ReturnMLineResults' (data type) END 
            //*********************************************
            
            // 'DataProcessXptCaptureResults' (data type) START 
            #region
            /// <summary>
            /// The DataProcessXptCaptureResults message is used to process the X-Ptracker 
            /// capture as indicated by the XptMode in the message.The use of this message
            /// is required to enable data collection if MlineCalculationAction 
            /// is not “Perform EPT-mline calculation” or “Perform ET-mline calculation”
            /// in the ConfigMline mssage.  If MlineCalculationAction
            /// is not “NO action”, it disables transmitter data collection
            /// and the result from the EPT XpT/PA current capture will be provided
            /// to the ET_Sweep subcommand.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class DataProcessXptCaptureResults
            {
                /// <summary>
                /// The mask starts as 32 cleared bits.
                /// </summary>
                public BitArray ResultMask { get; set; }

                public UInt32 ResultUInt32
                {
                    get
                    {
                        int[] myInt = new int[1];
                        ResultMask.CopyTo(myInt, 0);
                        return (UInt32)myInt[0];
                    }
                    private set { ResultMask = new BitArray(BitConverter.GetBytes(value)); }
                }

                public UInt32 NumberOfResults { get; set; }

                public DataProcessXptCaptureResults()
                {
                    ResultMask = new BitArray(32);
                }

                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    // The mask value is written before the result count.
                    data.Add(ResultUInt32);
                    data.Add(NumberOfResults);

                    return data;
                }
            }
            #endregion 
            // 'DataProcessXptCaptureResults' (data type) END 
            //*********************************************

            
            // 'PinValueProcessing' class START 
            #region
            public class PinValueProcessing
            {
                public Byte TargetCompressionPoint { get; set; }
                public UInt32 CurrentChannel { get; set; }
                public Byte PaState { get; set; }

                public PinValueProcessing()
                {

                }

                public List<byte> getData()
                {
                    // The order is compression point, then channel, then PA state.
                    List<byte> data = new List<byte> { TargetCompressionPoint };

                    data.Add(CurrentChannel);
                    data.Add(PaState);

                    return data;
                }
            }
            #endregion
            // 'PinValueProcessing' class END 
            //***************************************



            // 'DataPushRgiVsPwrsVsPaState' class START 
            #region
            /// <summary>
            /// Pushes the raw RGI value with intended Power and PA State
            /// This is 1 block of pin value push.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class DataPushRgiVsPwrsVsPaState
            {
                // - - - - - -
                // NOTE: Based on testing, when sending DataPushRgiVsPwr with 5 RGI/Pwr pairs, the NumRgiPwrPairs is set to 6
                //         This behavior is undocumented.  When sending a TEST CAL command using Qcomm software (Gpie), 2 blocks of pin values were sent.
                //         Each block had 6 RGI/Power pairs, NumRgis was set to 6, the last RGI/Pwr pair was  0xff (null RGI).  I'll assume this is occuring.
                //         So set the NumRgiPairs variable to 1 more then the actual and leave it at that.
                public Byte NumRgiPwrPairs { get; set; }

                public Byte PaState { get; set; }
                
                public XptModes XptMode { get; set; }

                public List<byte> Rgis { get; set; }
                public List<Int16> Powers { get; set; }

                public DataPushRgiVsPwrsVsPaState()
                {
                    Rgis = new List<byte>();
                    Powers = new List<short>();
                }

                public List<byte> getData()
                {
                    List<byte> data = new List<byte>();

                    // The count byte drives the loop below. Rgis and Powers must each hold at
                    // least NumRgiPwrPairs entries, or indexing throws. Entries beyond that count
                    // are never sent.
                    data.Add(NumRgiPwrPairs);
                    data.Add(PaState);
                    data.Add((Byte)XptMode);

                    // Add the rgi/Power pairs
                    for (int i = 0; i < NumRgiPwrPairs; i++)
                    {
                        // Each RGI is immediately followed by its power, so the pairs are
                        // interleaved on the wire.
                        data.Add(Rgis[i]);
                        data.Add(Powers[i]);
                    }

                    return data;
                }

            }

            #endregion
            // 'DataPushRgiVsPwrsVsPaState' class END 
            //***********************************************************


            // 'ExtendedPinProcessing' class START 
            #region
            public class ExtendedPinProcessing
            {
                public Byte TargetCompressionPoint { get; set; }
                public UInt32 PaStateRgiDeltaTable { get; set; }
                public Byte CurrentChannel { get; set; }
                public Byte PaStatePinProcessing { get; set; }

                public ExtendedPinProcessing()
                {
                }

                /// <summary>
                /// The order is compression point, then RGI delta table, then channel, then
                /// PA-state byte.
                /// </summary>
                public List<byte> getData()
                {
                    List<byte> data = new List<byte> { TargetCompressionPoint };

                    data.Add(PaStateRgiDeltaTable);
                    data.Add(CurrentChannel);
                    data.Add(PaStatePinProcessing);

                    return data;
                }

                /// <summary>
                /// The response size is fixed, whatever the field values are.
                /// </summary>
                public int getResponseSize()
                {
                    return 15;
                }

            }
            #endregion
            // 'ExtendedPinProcessing' class END 
            //******************************************


            // 'PushFbGainCal' data type class START 
            #region
            /// <summary>
            /// Used to push RGI and power values with intended PA State,
            /// or RGI delta table for FB gain calculation.
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class PushFbGainCal
            {
                /// <summary>
                /// 1 byte, code for type of msg that follows
                /// 0x01 = Transmitter gain estimate calculation message (see FbGainCalGainEstimate)
                /// 0x02, 0x03 = Feedback path gain estimate calculation message (see PushFbrxGainCal)
                /// </summary>
                public byte DataTypeMask { get; set; }
                public FbGainCalGainEstimate Payload0 { get; set; }
                public PushFbrxGainCal Payload2 { get; set; }

                public PushFbGainCal()
                {
                    Payload0 = new FbGainCalGainEstimate();
                    Payload2 = new PushFbrxGainCal();
                }

                /// <summary>
                /// Only one payload is appended, and which one is chosen by the mask. 0x01 selects
                /// Payload0, and 0x02 or 0x03 selects Payload2. Any other value sends only the mask
                /// byte.
                /// </summary>
                public List<byte> getData()
                {
                    var data = new List<Byte>();
                    data.Add(DataTypeMask);
                    if (DataTypeMask == 0x01)
                    {
                        data.AddRange(Payload0.getData());
                    }
                    if (DataTypeMask == 0x02 || 
                        DataTypeMask == 0x03)
                    {
                        data.AddRange(Payload2.getData());
                    }

                    return data;
                }

                /// <summary>
                /// The base size is 3. The feedback-path variants (0x02 and 0x03) add 10, giving
                /// 13. Any other mask, including 0x01, stays at 3.
                /// </summary>
                public int getResponseSize()
                {
                    int tempResponseSize = 3;
                    if (DataTypeMask == 0x02 ||
                        DataTypeMask == 0x03)
                    {
                        tempResponseSize += 10;
                    }
                    return tempResponseSize;
                }
            }
            #endregion
            // 'PushFbGainCal' data type class END 
            //***********************************************


            // 'FbGainCalGainEstimate' data type class START 
            #region
            /// <summary>
            /// Command for TX gain estimator command, sent to phone
            /// TX gain estimator computes FB path channel gain and pushes it into RFGPIE
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class FbGainCalGainEstimate
            {
                /// <summary>
                /// [Tx Power dBm: (0.125)]= number of Tx rgi or power pair to be sent to RFGPIE
                /// </summary>
                public byte NumFbGainElements { get; set; }

                /// <summary>
                /// [ARFCN: 32 bits], Channel num for which FB gain is to be computed. 
                /// When TxCal is RF only(sub comand action 3 for FbGainData_1), the capture is done
                /// for this channel(center frequency of sweep)
                /// </summary>
                public List<int> Channels { get; set; }

                /// <summary>
                /// [FBRx Mode: 8 bits], FB Mode = 1, for 2.1GHz band tech, = 0 for 850 band    
                /// tech (8: for this field). If a specific fbmode is specified, the phone will 
                /// override the value for all RGI/power pairs. If this field is set to 
                /// 0xFF, the phone will use each pair’s specific fbmode 
                /// </summary>
                public List<byte> FBRxModes { get; set; }

                /// <summary>
                /// [FB Gain State: 0-6§ 8 bits]. This is the Feedback receiver gain state to be
                /// programmed for this FB gain estimate measurement. 
                /// </summary>
                public List<byte> FBGainStates { get; set; }

                /// <summary>
                /// [Gain Word: (1/4096) 16 bits] Gain word from the Router XPC. 
                /// This gain word should be the gain at the ouput of the router object (not including a normalization to 2^14)
                ///The phone will use this gain value (defined by phone team) to look up 
                ///the rest of the phone’s transmit settings to execute the subcommand. 
                /// </summary>
                /// <value>UInt16 (16 bits)</value>
                public List<ushort> Gains { get; set; }

                /// <summary>
                /// [Power: (H12.3 representation)]. This is the intended output power value 
                /// in dBm and H12.3 format. 
                /// </summary>
                /// <value>Int16 (16 bits)</value>
                public List<Int16> Powers { get; set; }

                /// <summary>
                /// [UBias: (1/15) 8 bits] UBias value corresponding to the XPT mode (EPT or ET)
                /// This gain word should be the gain at the ouput of the router object 
                /// (not including a normalization to 2^14)
                /// UBias is ranged from 0x0 (= 0 Q-PAr) to 0xF (= 15 Q-PAr)	
                /// </summary>
                /// <value>Byte (8 bits)</value>
                public List<byte> UBiases { get; set; }

                /// <summary>
                /// [Rx Scale Factor: (1/2048) 16 bits] Rx scale factor from Router XPC. 
                /// This is used to adjust Tx channel gain estimate by the normalized Rx datapath gain
                /// RF team will provide default values for all gain states
                /// </summary>
                public List<UInt16> RxScales { get; set; }

                public FbGainCalGainEstimate()
                {
                    NumFbGainElements = 0;
                    Channels = new List<int>();
                    FBRxModes = new List<byte>();
                    FBGainStates = new List<byte>();
                    Gains = new List<ushort>();
                    Powers = new List<short>();
                    UBiases = new List<byte>();
                    RxScales = new List<ushort>();
                }

                /// <summary>
                /// This resets the count together with all seven lists so that they stay the same
                /// length.
                /// </summary>
                public void ClearData()
                {
                    NumFbGainElements = 0;
                    Channels.Clear();
                    FBRxModes.Clear();
                    FBGainStates.Clear();
                    Gains.Clear();
                    Powers.Clear();
                    UBiases.Clear();
                    RxScales.Clear();
                }

                /// <summary>
                /// Adding through this method keeps all seven lists and NumFbGainElements in step.
                /// Adding to the lists directly leaves the count unchanged. Because the count is a
                /// byte, the 256th add wraps it to 0.
                /// </summary>
                public void addItem(int channel, byte fBRxMode, byte fBGainState, ushort gain, short power, byte uBias, ushort rxScale)
                {
                    Channels.Add(channel);
                    FBRxModes.Add(fBRxMode);
                    FBGainStates.Add(fBGainState);
                    Gains.Add(gain);
                    Powers.Add(power);
                    UBiases.Add(uBias);
                    RxScales.Add(rxScale);
                    NumFbGainElements++;
                }


                public List<byte> getData()
                {
                    var data = new List<byte>();

                    data.Add(NumFbGainElements);
                    // The loop is driven by NumFbGainElements, not by the list lengths. Each list
                    // must hold at least that many entries, or indexing throws.
                    for (int i = 0; i < NumFbGainElements; i++)
                    {
                        // Every field of one element is written before the next element begins, so
                        // each row is interleaved as channel, mode, gain state, gain, power, bias,
                        // Rx scale.
                        data.Add(Channels[i]);
                        data.Add(FBRxModes[i]);
                        data.Add(FBGainStates[i]);
                        data.Add(Gains[i]);
                        data.Add(Powers[i]);
                        data.Add(UBiases[i]);
                        data.Add(RxScales[i]);
                    }

                    return data;
                }
            }
            #endregion
            // 'FbGainCalGainEstimate' data type class END 
            //***************************************************


            // 'PushFbrxGainCal' data type class START 
            #region
            /// <summary>
            /// Command format for Feedback path gain estimator command
            /// </summary>
            /// <seealso cref="mcEnhSweepSegmentTaskExecReq"/>
            public class PushFbrxGainCal
            {
                public Byte NvGeneration { get; set; }
                public UInt16 Band { get; set; }
                public Byte SubBand { get; set; }

                public Byte NumRfmPaths { get { return (Byte)PushFbrxGainCalPaths.Count; } private set { } }
                public List<PushFbrxGainCalPath> PushFbrxGainCalPaths { get; set; }

                public PushFbrxGainCal()
                {
                    PushFbrxGainCalPaths = new List<PushFbrxGainCalPath>();
                }

                public List<byte> getData()
                {
                    var data = new List<byte>();

                    // The header is generation, band, sub-band and path count. It is followed by
                    // each path's nested bytes, in list order.
                    data.Add(NvGeneration);
                    data.Add(Band);
                    data.Add(SubBand);
                    data.Add(NumRfmPaths);

                    foreach (var tempPushFbrxGainCalPath in PushFbrxGainCalPaths)
                    {
                        data.AddRange(tempPushFbrxGainCalPath.getData());
                    }
                    return data;
                }
            }
            #endregion
            // 'PushFbrxGainCal' data type class END 
            //*********************************************


            // 'PushFbrxGainCalPath' data type class START 
            #region
            public class PushFbrxGainCalPath
            {
                public Byte NvContainerIndex { get; set; }
                public UInt16 RfmDevices { get; set; }
                public UInt32 SignalPaths { get; set; }
                public UInt16 AntennaPaths { get; set; }
                public UInt16 Reserved { get; set; }
                public UInt16 ThermAdcs { get; set; }

                public Byte NumFbrxModes { get { return (Byte)PushFbrxGainCalFbrxModes.Count; } private set { } }
                public List<PushFbrxGainCalFbrxMode> PushFbrxGainCalFbrxModes { get; set; }

                public PushFbrxGainCalPath()
                {
                    PushFbrxGainCalFbrxModes = new List<PushFbrxGainCalFbrxMode>();
                }

                public List<byte> getData()
                {
                    var data = new List<byte>();

                    // The path header is written in this order, followed by the mode count and
                    // then each mode's bytes.
                    data.Add(NvContainerIndex);
                    data.Add(RfmDevices);
                    data.Add(SignalPaths);
                    data.Add(AntennaPaths);
                    data.Add(Reserved);
                    data.Add(ThermAdcs);
                    data.Add(NumFbrxModes);

                    foreach (var tempPushFbrxGainCalFbrxMode in PushFbrxGainCalFbrxModes)
                    {
                        data.AddRange(tempPushFbrxGainCalFbrxMode.getData());
                    }

                    return data;
                }
            }
            #endregion
            // 'PushFbrxGainCalPath' data type class END 
            //*************************************************


            // 'PushFbrxGainCalFbrxMode' data type class START 
            #region
            public class PushFbrxGainCalFbrxMode
            {
                public Byte FbrxMode { get; set; }

                public Byte NumChannels { get { return (Byte)PushFbrxGainCalChans.Count; } private set { } }
                public List<PushFbrxGainCalChan> PushFbrxGainCalChans { get; set; }

                public PushFbrxGainCalFbrxMode()
                {
                    PushFbrxGainCalChans = new List<PushFbrxGainCalChan>();
                }

                public List<byte> getData()
                {
                    var data = new List<byte>();

                    // The mode byte and channel count come first, then each channel's bytes, in
                    // list order.
                    data.Add(FbrxMode);
                    data.Add(NumChannels);

                    foreach (var tempPushFbrxGainCalChan in PushFbrxGainCalChans)
                    {
                        data.AddRange(tempPushFbrxGainCalChan.getData());
                    }

                    return data;
                }
            }
            #endregion
            // 'PushFbrxGainCalFbrxMode' data type class END 
            //*****************************************************


            // 'PushFbrxGainCalChan' data type class START 
            #region
            public partial class PushFbrxGainCalChan
            {
                public Int32 Channel { get; set; }

                /// <summary>
                /// This count is always derived from PushFbrxGainCalGainStates. The empty setter
                /// ignores writes, and the cast wraps above 255.
                /// </summary>
                public Byte NumFBRxGainStates { get { return (Byte)PushFbrxGainCalGainStates.Count; } private set { } }
                public List<PushFbrxGainCalGainState> PushFbrxGainCalGainStates { get; set; }

                public PushFbrxGainCalChan()
                {
                    PushFbrxGainCalGainStates = new List<PushFbrxGainCalGainState>();
                }
            }
            #endregion
            // 'PushFbrxGainCalChan' data type class END
            //**************************************************

        }
        #endregion 
        // 'EnhSweepSegment' class (command 309) branch END - - - - - - - - - - - - - - - - - - - - - - - - 
    }
}
