/*
 * Defines the value types that carry GSM transmit calibration data between managed code and the
 * QMSL library through interop marshaling: DA sweep results, IQ and non-IQ predistortion results,
 * and the NV groupings built from them. Every struct uses sequential layout with Pack = 1, so
 * fields sit in declared order with no padding, and changing a field's order, type or array size
 * moves every later offset. Each struct has a one-argument constructor that ignores its argument
 * and allocates each array at the length its SizeConst declares. The struct's default value would
 * leave those arrays null. The nested structs are built through the same constructors.
 */
using System;
using System.Runtime.InteropServices;

namespace QMSL_Interfacing
{
    /// <summary>
    /// Holds the results of a DA calibration sweep. The first index of each 3-D array matches the
    /// three entries of iChannel and iFreqMapping, and the middle dimension of 8 matches the eight
    /// entries of aiTxMeasToNVMapping.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_DA_Cal_Result
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte iTxNvContainer;
        [MarshalAs(UnmanagedType.U1)]
        public byte iTxSigPath;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.U2)]
        public ushort[] iChannel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.I8)]
        public QMSL_GSM_Polar_Cal_Frequency[] iFreqMapping;
        /// <summary>
        /// SizeConst is the flattened element count of the 3-D array, 3 * 8 * 32 = 768 doubles. The
        /// allocation in the constructor has to keep the same dimensions.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3 * 8 * 32), ArraySubType = UnmanagedType.R8)]
        public double[,,] aiGSMTxPowerMeas;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3 * 8 * 32), ArraySubType = UnmanagedType.R8)]
        public double[,,] aiEDGETxPowerMeas;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3 * 8 * 32), ArraySubType = UnmanagedType.U2)]
        public ushort[,,] aiGSMTxRGI;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (3 * 8 * 32), ArraySubType = UnmanagedType.U2)]
        public ushort[,,] aiEDGETxRGI;
        /// <summary>
        /// The array lengths are fixed capacities. These counts and the two that follow record how
        /// much of that capacity a result actually uses.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint iNumChannels;
        [MarshalAs(UnmanagedType.U4)]
        public uint iNumMeasuredTxGainStates;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iNumTxPowerMeasurementsPerRange;
        [MarshalAs(UnmanagedType.R8)]
        public double iSaturationDetectionWindow;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U2)]
        public ushort[] aiTxMeasToNVMapping;

        /// <summary>
        /// The value argument is never read. It exists only so the arrays can be allocated through
        /// a struct constructor.
        /// </summary>
        public QMSL_GSM_DA_Cal_Result(int value)
        {
            this.iTxNvContainer = 0x0;
            this.iTxNvContainer = 0;
            this.iTxSigPath = 0x0;
            this.iTxSigPath = 0;
            // Each length here equals the matching SizeConst. The arrays must exist at full length
            // so the fixed-size layout is filled. For example, new double[3, 8, 32] holds exactly
            // 768 elements.
            this.iChannel = new ushort[3];
            this.iFreqMapping = new QMSL_GSM_Polar_Cal_Frequency[3];
            this.aiGSMTxPowerMeas = new double[3, 8, 32];
            this.aiEDGETxPowerMeas = new double[3, 8, 32];
            this.aiGSMTxRGI = new ushort[3, 8, 32];
            this.aiEDGETxRGI = new ushort[3, 8, 32];
            this.iNumChannels = 0x0;
            this.iNumMeasuredTxGainStates = 0x0;
            this.iNumTxPowerMeasurementsPerRange = 0x0;
            this.iSaturationDetectionWindow = 0;
            this.aiTxMeasToNVMapping = new ushort[8];
        }
    }

    // NV structure definition
    // 
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_DA_Cal_NV_Chan_struct
    {
        /// <summary>
        /// An inline array of exactly three nested structs. It is marshaled by value, so each
        /// element's full layout is embedded in this struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_DA_Cal_NV_struct[] aDaCalChanNV;
        [MarshalAs(UnmanagedType.I4)]
        public int iHasValidData;

        public QMSL_GSM_DA_Cal_NV_Chan_struct(int value)
        {
            this.aDaCalChanNV = new QMSL_GSM_DA_Cal_NV_struct[3];
            // new QMSL_GSM_DA_Cal_NV_struct[3] gives three default elements whose reference fields
            // are null. Calling each element's own constructor allocates their inner arrays as
            // well.
            for (int i = 0; i < 3; i++)
            {
                this.aDaCalChanNV[i] = new QMSL_GSM_DA_Cal_NV_struct(0);
            }
            // Starts at 0, the integer form of a false flag. A new instance therefore carries no
            // data marked as valid.
            this.iHasValidData = 0;
        }
    }

    /// <summary>
    /// Holds non-IQ predistortion measurements. Phase and amplitude are stored per channel, with
    /// 512 samples for each of the three channels.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_NonIQ_PreDist_Cal_Result
    {
        // GSM NON-IQ Predistortion meas result
        // 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.I4)]
        public QMSL_GSM_Polar_Cal_Frequency[] iFreqMapping;

        // = (3*512)
        //
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1536, ArraySubType = UnmanagedType.R4)]
        public float[,] adTxPhaseArr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1536, ArraySubType = UnmanagedType.R4)]
        public float[,] adTxAmpl;

        // carrier to DAC Mapping
        // = (8 * 64)
        //
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512, ArraySubType = UnmanagedType.U2)]
        public ushort[] aiDac;

        [MarshalAs(UnmanagedType.U4)]
        public uint iNumChannels;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iPredistortionMeasurementSize;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iCalRgi;

        // offset that needs to-be-subtracted away from segments in a frame
        // for reducing trailing noise
        //
        [MarshalAs(UnmanagedType.R4)]
        public float dWarmupLossCorrection;
        [MarshalAs(UnmanagedType.R4)]
        public float dAMPMSlopeCompensation;
        [MarshalAs(UnmanagedType.R4)]
        public float dAMAMSlopeCompensation;
        [MarshalAs(UnmanagedType.R4)]
        public float dAMAMKnot;
        [MarshalAs(UnmanagedType.R4)]
        public float dAMPMKnot;

        /// <summary>
        /// Stored as a single byte, so with Pack = 1 the float that follows starts at the very next
        /// byte.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte iOverRideModemConstants;
        [MarshalAs(UnmanagedType.R4)]
        public float dDacScale;

        /// <summary>
        /// The value argument is ignored. The 3 x 512 arrays give 1536 floats each, matching
        /// SizeConst. Every scalar starts at zero.
        /// </summary>
        public QMSL_GSM_NonIQ_PreDist_Cal_Result(int value)
        {
            this.iFreqMapping = new QMSL_GSM_Polar_Cal_Frequency[3];
            this.adTxPhaseArr = new float[3, 512];
            this.adTxAmpl = new float[3, 512];
            this.aiDac = new ushort[512];
            this.iNumChannels = 0x0;
            this.iPredistortionMeasurementSize = 0x0;
            this.iCalRgi = 0x0;
            this.dWarmupLossCorrection = 0x0;
            this.dAMPMSlopeCompensation = 0x0;
            this.dAMAMSlopeCompensation = 0x0;
            this.dAMAMKnot = 0x0;
            this.dAMPMKnot = 0x0;
            this.iOverRideModemConstants = 0x0;
            this.dDacScale = 0x0;
        }
    }

    /// <summary>
    /// Holds IQ predistortion capture results. With two arrays of 192000 floats, this is a large
    /// struct of about 1.5 MB.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_PreDist_Cal_Result
    {
        // GSM Predistortion meas result
        // 
        [MarshalAs(UnmanagedType.U1)]
        public byte iTxNvContainer;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.I4)]
        public QMSL_GSM_Polar_Cal_Frequency[] iFreqMapping;

        // = (3*64000)
        //
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192000, ArraySubType = UnmanagedType.R4)]
        public float[,] adTxPhaseArr;
        /// <summary>
        /// Each of the two arrays holds 3 * 64000 = 192000 floats, which is 768000 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 192000, ArraySubType = UnmanagedType.R4)]
        public float[,] adTxAmpl;

        [MarshalAs(UnmanagedType.U4)]
        public uint iNumChannels;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iNumPredistortionWaveformSamples;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iCalRgi;
        [MarshalAs(UnmanagedType.U4)]
        public uint iSamplingRateHz;
        [MarshalAs(UnmanagedType.U4)]
        public uint iDcSamples;
        [MarshalAs(UnmanagedType.U4)]
        public uint iEdgeSamples;
        [MarshalAs(UnmanagedType.U4)]
        public uint iNoiseSamples;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iEDGETxGainParam;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iEDGETxCalScale;
        [MarshalAs(UnmanagedType.R4)]
        public float iDCTransientPercent;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iEDGETransientSymbols;

        // Set this so one can over-ride the constants inside of the modem layer
        //
        [MarshalAs(UnmanagedType.U1)]
        public byte iOverRideModemConstants;
        [MarshalAs(UnmanagedType.R4)]
        public float dDigGainUnity;
        [MarshalAs(UnmanagedType.R4)]
        public float dRampUnity;
        [MarshalAs(UnmanagedType.R4)]
        public float dExtensionFloor;
        [MarshalAs(UnmanagedType.R4)]
        public float dDacScale;

        /// <summary>
        /// These smoothing fields are zeroed first and then assigned again at the end of the
        /// constructor, so the later values are the ones that stick.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public byte iOverrideSmooothingDefaults;
        [MarshalAs(UnmanagedType.U1)]
        public byte iEnableAmAmSmoothing;
        [MarshalAs(UnmanagedType.R4)]
        public float dAmAmKnot;
        [MarshalAs(UnmanagedType.R4)]
        public float dAmPmKnot;

        /// <summary>
        /// The argument is unused. Every array is allocated at its marshaled length before any
        /// other field is set.
        /// </summary>
        public QMSL_GSM_PreDist_Cal_Result(int value)
        {
            this.iTxNvContainer = 0x0;
            this.iTxNvContainer = 0x0;
            this.iFreqMapping = new QMSL_GSM_Polar_Cal_Frequency[3];
            this.adTxPhaseArr = new float[3, 64000];
            this.adTxAmpl = new float[3, 64000];
            this.iNumChannels = 0x0;
            this.iNumPredistortionWaveformSamples = 0x0;
            this.iCalRgi = 0x0;
            this.iSamplingRateHz = 0x0;
            this.iDcSamples = 0x0;
            this.iEdgeSamples = 0x0;
            this.iNoiseSamples = 0x0;
            this.iEDGETxGainParam = 0x0;
            this.iEDGETxCalScale = 0x0;
            this.iDCTransientPercent = 0x0;
            this.iEDGETransientSymbols = 0x0;
            this.iOverRideModemConstants = 0x0;
            this.dDigGainUnity = 0x0;
            this.dRampUnity = 0x0;
            this.dExtensionFloor = 0x0;
            this.dDacScale = 0x0;

            this.iOverrideSmooothingDefaults = 0x0;
            this.iEnableAmAmSmoothing = 0x0;
            this.dAmAmKnot = 0x0;
            this.dAmPmKnot = 0x0;

            // These lines run after the zeroing above, so a new instance has
            // iOverrideSmooothingDefaults = 1, AM-AM smoothing left at 0, and both knots at 2.0f.
            this.iOverrideSmooothingDefaults = 1;
            this.iEnableAmAmSmoothing = 0x0;
            this.dAmAmKnot = 2.0f;
            this.dAmPmKnot = 2.0f;
        }
    }

    // Only QMSL dll uses and this struct holds non-IQ predistortion data.
    //
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_Predistortion_Cal_RGI_NV_struct
    {
        /// <summary>
        /// Pairs an RGI value with the NV item it belongs to. The RGI is a 4-byte signed integer
        /// that sits immediately before the embedded item.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int iPredistRGI;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oNVitem;

        /// <summary>
        /// Builds the embedded NV item through its own constructor with argument 0, rather than
        /// leaving it as a default value.
        /// </summary>
        public QMSL_GSM_Predistortion_Cal_RGI_NV_struct(int value)
        {
            this.iPredistRGI = 0;
            this.oNVitem = new QMSL_RFCAL_NV_Item(0x0);
        }
    }

    // Only QMSL dll uses and this struct holds non-IQ predistortion data.
    //
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_Polar_Cal_AMAM_DynamicRange_NV_struct
    {
        /// <summary>
        /// Max and min power are stored as 4-byte signed integers that come before the embedded NV
        /// item. Both start at 0.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int iMaxPower;
        [MarshalAs(UnmanagedType.I4)]
        public int iMinPower;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oNVitem;

        /// <summary>
        /// This constructor takes a byte rather than an int, and, like the others, it never reads
        /// its argument.
        /// </summary>
        public QMSL_GSM_Polar_Cal_AMAM_DynamicRange_NV_struct(byte value)
        {
            this.iMaxPower = 0;
            this.iMinPower = 0;
            this.oNVitem = new QMSL_RFCAL_NV_Item(0x0);
        }
    }
}
