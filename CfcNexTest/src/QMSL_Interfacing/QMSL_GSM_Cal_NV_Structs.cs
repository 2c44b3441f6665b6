using System;
using System.Runtime.InteropServices;

namespace QMSL_Interfacing
{
    /// <summary>
    /// One Tx gain state of the DA calibration NV: the RGI list and the power list, each with its
    /// NV item (same order as the flat QMSL_GSM_DA_Cal_NV_Unmanaged_struct).
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U1)]
        public byte[] aiRGI;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oRGINVitem;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.I2)]
        public short[] aiPower;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oPowerNVitem;

        public QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct(int value)
        {
            this.aiRGI = new byte[32];
            this.oRGINVitem = new QMSL_RFCAL_NV_Item(0);
            this.aiPower = new short[32];
            this.oPowerNVitem = new QMSL_RFCAL_NV_Item(0);
        }
    }

    /// <summary>
    /// DA calibration NV of one channel: four EDGE and four GSM gain states, then the channel.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_DA_Cal_NV_struct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct[] aEDGERgiPmeasNV;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct[] aGSMRgiPmeasNV;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iChannel;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oChannelNVitem;

        public QMSL_GSM_DA_Cal_NV_struct(int value)
        {
            this.aEDGERgiPmeasNV = new QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct[4];
            this.aGSMRgiPmeasNV = new QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct[4];
            for (int i = 0; i < 4; i++)
            {
                this.aEDGERgiPmeasNV[i] = new QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct(0);
                this.aGSMRgiPmeasNV[i] = new QMSL_GSM_DA_Cal_RGI_Pmeas_NV_struct(0);
            }
            this.iChannel = 0;
            this.oChannelNVitem = new QMSL_RFCAL_NV_Item(0);
        }
    }

    /// <summary>
    /// AMAM table of one predistortion NV.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_PreDist_Cal_AMAM_NV_struct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public ushort[] AMAM;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oNVitem;

        public QMSL_GSM_PreDist_Cal_AMAM_NV_struct(int value)
        {
            this.AMAM = new ushort[64];
            this.oNVitem = new QMSL_RFCAL_NV_Item(0);
        }
    }

    /// <summary>
    /// AMPM table of one predistortion NV.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_PreDist_Cal_AMPM_NV_struct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.I2)]
        public short[] AMPM;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_RFCAL_NV_Item oNVitem;

        public QMSL_GSM_PreDist_Cal_AMPM_NV_struct(int value)
        {
            this.AMPM = new short[64];
            this.oNVitem = new QMSL_RFCAL_NV_Item(0);
        }
    }

    /// <summary>
    /// The two AMAM tables, then the two AMPM tables of one channel.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_PreDist_Cal_AMAM_AMPM_NV_struct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_PreDist_Cal_AMAM_NV_struct[] aAMAM_NV;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_PreDist_Cal_AMPM_NV_struct[] aAMPM_NV;

        public QMSL_GSM_PreDist_Cal_AMAM_AMPM_NV_struct(int value)
        {
            this.aAMAM_NV = new QMSL_GSM_PreDist_Cal_AMAM_NV_struct[2];
            this.aAMPM_NV = new QMSL_GSM_PreDist_Cal_AMPM_NV_struct[2];
            for (int i = 0; i < 2; i++)
            {
                this.aAMAM_NV[i] = new QMSL_GSM_PreDist_Cal_AMAM_NV_struct(0);
                this.aAMPM_NV[i] = new QMSL_GSM_PreDist_Cal_AMPM_NV_struct(0);
            }
        }
    }

    /// <summary>
    /// Predistortion calibration NV of the three channels. Field for field the same layout as
    /// the flat QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct, so both have the same size.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_PreDist_Cal_NV_Chan_struct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.Struct)]
        public QMSL_GSM_PreDist_Cal_AMAM_AMPM_NV_struct[] aAMAM_AMPM_NV;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_GSM_Polar_Cal_AMAM_DynamicRange_NV_struct aDyanmicRange;
        [MarshalAs(UnmanagedType.Struct)]
        public QMSL_GSM_Predistortion_Cal_RGI_NV_struct aCalRGI;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.R4)]
        public float[] afreqErrEstimate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.I4)]
        public int[] aDelayEstimate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.R4)]
        public float[] aMinPowerInEdgeDuration;
        [MarshalAs(UnmanagedType.I4)]
        public int iHasValidData;

        public QMSL_GSM_PreDist_Cal_NV_Chan_struct(int value)
        {
            this.aAMAM_AMPM_NV = new QMSL_GSM_PreDist_Cal_AMAM_AMPM_NV_struct[3];
            for (int i = 0; i < 3; i++)
            {
                this.aAMAM_AMPM_NV[i] = new QMSL_GSM_PreDist_Cal_AMAM_AMPM_NV_struct(0);
            }
            this.aDyanmicRange = new QMSL_GSM_Polar_Cal_AMAM_DynamicRange_NV_struct(0);
            this.aCalRGI = new QMSL_GSM_Predistortion_Cal_RGI_NV_struct(0);
            this.afreqErrEstimate = new float[3];
            this.aDelayEstimate = new int[3];
            this.aMinPowerInEdgeDuration = new float[3];
            this.iHasValidData = 0;
        }
    }

    /// <summary>
    /// IQ predistortion estimates per channel that go with the Tx calibration NV.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.R4)]
        public float[] afreqErrEstimate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.I4)]
        public int[] aDelayEstimate;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.R4)]
        public float[] aMinPowerInEdgeDuration;

        public QMSL_GSM_Tx_IQ_Predist_Cal_Ancillary_Data(int value)
        {
            this.afreqErrEstimate = new float[3];
            this.aDelayEstimate = new int[3];
            this.aMinPowerInEdgeDuration = new float[3];
        }
    }

    /// <summary>
    /// PCL power backoff of the MIN_APC, NOM_APC and MAX_APC levels per channel, and each
    /// channel's frequency in MHz.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_V4_PCL_Cal_Result
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint iNumChannels;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.R8)]
        public double[] adFrequencyMHz;
        [MarshalAs(UnmanagedType.U2)]
        public ushort iNumPclSteps;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3 * 16, ArraySubType = UnmanagedType.R4)]
        public float[,] aMinApcPowerBackoff;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3 * 16, ArraySubType = UnmanagedType.R4)]
        public float[,] aNomApcPowerBackoff;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3 * 16, ArraySubType = UnmanagedType.R4)]
        public float[,] aMaxApcPowerBackoff;

        public QMSL_GSM_V4_PCL_Cal_Result(int value)
        {
            this.iNumChannels = 0;
            this.adFrequencyMHz = new double[3];
            this.iNumPclSteps = 0;
            this.aMinApcPowerBackoff = new float[3, 16];
            this.aNomApcPowerBackoff = new float[3, 16];
            this.aMaxApcPowerBackoff = new float[3, 16];
        }
    }

    /// <summary>
    /// Characterized Tx curve of one channel: output power per DAC code.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_EnhLinTx_Cal_CharCurve
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort iNumPoints;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public ushort[] aiDac;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.R4)]
        public float[] adPower;

        public QMSL_GSM_EnhLinTx_Cal_CharCurve(int value)
        {
            this.iNumPoints = 0;
            this.aiDac = new ushort[64];
            this.adPower = new float[64];
        }
    }

    /// <summary>
    /// Digital gain table of one channel.
    /// </summary>
    [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_EnhLinTx_Cal_DigGainTable
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public ushort[] aiDigGain;

        public QMSL_GSM_EnhLinTx_Cal_DigGainTable(int value)
        {
            this.aiDigGain = new ushort[64];
        }
    }
}
