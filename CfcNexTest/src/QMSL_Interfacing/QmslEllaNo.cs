/*
 * Lays out a native calibration record as a byte-packed sequential struct so it can be marshaled
 * to and from unmanaged code, with every array copied inline at a fixed length. Each array field
 * must hold its SizeConst count of elements before marshaling. The int constructor allocates all
 * arrays at those counts and zeroes the scalars, while default(...) leaves the arrays null.
 */
using System.Runtime.InteropServices;

namespace QMSL_Interfacing
{
    /// <summary>
    /// Pack = 1 removes alignment padding, so AmamMaxPowerDbm100 starts at offset 7, right after
    /// the 1-byte count and the three 2-byte ChannelList entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte ChannelListSize;

        /// <summary>
        /// The data is stored inline as three ushorts (6 bytes), not as a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U2, SizeConst = 3)]
        public ushort[] ChannelList;

        [MarshalAs(UnmanagedType.I2)]
        public short AmamMaxPowerDbm100;

        [MarshalAs(UnmanagedType.U1)]
        public byte PredistortionRgi;

        [MarshalAs(UnmanagedType.U2)]
        public ushort VariantMarkerVersion;

        [MarshalAs(UnmanagedType.U2)]
        public ushort VariantMarkerNumElements;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 5680)]
        public byte[] Payload;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.R4, SizeConst = 3)]
        public float[] FreqErrEstimate;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I4, SizeConst = 3)]
        public int[] DelayEstimate;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.R4, SizeConst = 3)]
        public float[] MinPowerInEdgeDuration;

        [MarshalAs(UnmanagedType.I2)]
        public short NVItemEnum;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 50)]
        public byte[] NVItemName;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 128)]
        public byte[] NVItemItemData;

        [MarshalAs(UnmanagedType.U1)]
        public byte NVItemNOBytes;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 3800)]
        public byte[] NVItemRFNVItemData;

        [MarshalAs(UnmanagedType.I2)]
        public short NVItemNumOfValidBytesInRFItemData;

        [MarshalAs(UnmanagedType.I4)]
        public int iHasValidData;

        /// <summary>
        /// The value argument is unused; calling this constructor instead of default(...) is what
        /// gives each array its marshaled length.
        /// </summary>
        public QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct(int value)
        {
            ChannelListSize = 0;
            ChannelList = new ushort[3];
            AmamMaxPowerDbm100 = 0;
            PredistortionRgi = 0;
            VariantMarkerVersion = 0;
            VariantMarkerNumElements = 0;
            Payload = new byte[5680];
            NVItemEnum = 0;
            NVItemName = new byte[50];
            NVItemItemData = new byte[128];
            NVItemNOBytes = 0;
            // These lengths must equal the SizeConst values declared above, such as 3800 here, for
            // the struct to fill its native layout.
            NVItemRFNVItemData = new byte[3800];
            NVItemNumOfValidBytesInRFItemData = 0;
            FreqErrEstimate = new float[3];
            DelayEstimate = new int[3];
            MinPowerInEdgeDuration = new float[3];
            iHasValidData = 0;
        }  // QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct

    } // QMSL_GSM_Tx_Cx_Cal_Rev0_NV_Unmanaged_struct

} // QMSL_Interfacing namespace
