/*
 * Describes one fixed-size block of memory that is passed between managed code and a native
 * library, holding twelve lookup tables of 64 entries each, a dynamic-range record, a record with
 * one minimum-power value, three 3-element arrays and a final integer flag. Sequential layout with
 * Pack = 1 keeps the fields in declaration order with no padding, so each MarshalAs size decides a
 * byte offset that the native side must share exactly. Each table and each record is followed by
 * the same six item fields: an enum, a 50-byte name, a 128-byte data array, a one-byte field, a
 * 3800-byte data array and a short. The int constructor is the one path that allocates every array
 * at its declared length before the struct is handed to the marshaler.
 */
using System;
using System.Runtime.InteropServices; //unmanaged interfacing

namespace QMSL_Interfacing
{
    //Structures
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct
    {
        //This structure corresponds to QMSL_GSM_PreDist_Cal_NV in QMSL_Interface.h
        //Variables must have [MarshalAs()] attributes WITH SIZES for string and array sizes

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] AmamAmpmNV0AmamNv0Amam;

        /// <summary>
        /// With Pack = 1 the first group's offsets are: the 64-entry ushort table at 0 to 127 (64 ×
        /// 2 bytes), this short at 128, the name at 130, the 128-byte data at 180, the one-byte
        /// field at 308, the 3800-byte data at 309 and the closing short at 4109.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmamNv0AmamNVItemEnum;
        
        /// <summary>
        /// The name is 50 raw bytes rather than a string, so the marshaler performs no text
        /// conversion or terminator handling; whoever fills or reads it decides the encoding and
        /// where the text ends.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmamNv0AmamNVItemName;
        
        /// <summary>
        /// The 128-byte data array and the one-byte field after it are copied as they are; nothing
        /// in this struct relates the two or checks either one.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmamNv0AmamNVItemItemData;
        
        /// <summary>
        /// Because this is a single byte, it can only hold 0 to 255, and under Pack = 1 it takes
        /// exactly one byte, so the 3800-byte array after it starts at the odd offset 309 in the
        /// first group.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV0AmamNv0AmamNVItemNOBytes;
        
        /// <summary>
        /// At 3800 bytes, this array accounts for most of each group's size, and the same length
        /// appears in all fourteen item sets, so changing it here without changing the native
        /// definition shifts every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmamNv0AmamNVItemRFNVItemData;
        
        /// <summary>
        /// This short lands at the odd offset 4109. Without Pack = 1, default alignment would add a
        /// padding byte before it and the native side would read shifted data. The group totals 128
        /// + 2 + 50 + 128 + 1 + 3800 + 2 = 4111 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmamNv0AmamNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// The second group starts at offset 4111 and has the same seven-field shape and sizes as
        /// the first. Each of the twelve table groups repeats this shape, so group k starts at k ×
        /// 4111.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] AmamAmpmNV0AmamNv1Amam;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmamNv1AmamNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmamNv1AmamNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmamNv1AmamNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV0AmamNv1AmamNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmamNv1AmamNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmamNv1AmamNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// Tables in the Ampm groups are signed short, while tables in the Amam groups are UInt16.
        /// Both use two bytes per entry, so group sizes stay equal, but changing either element
        /// type changes how values above 32767 or below zero come across.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.I2)]
        public short[] AmamAmpmNV0AmpmNv0Ampm;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmpmNv0AmpmNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmpmNv0AmpmNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmpmNv0AmpmNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmpmNv0AmpmNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// This is the fourth and final group under the NV0 prefix; it begins at 3 × 4111 = 12333.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.I2)]
        public short[] AmamAmpmNV0AmpmNv1Ampm;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmpmNv1AmpmNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmpmNv1AmpmNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmpmNv1AmpmNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV0AmpmNv1AmpmNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV0AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// The NV1 groups follow the same Amam, Amam, Ampm, Ampm order as the NV0 groups. They
        /// begin at 4 × 4111 = 16444.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] AmamAmpmNV1AmamNv0Amam;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmamNv0AmamNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmamNv0AmamNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmamNv0AmamNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV1AmamNv0AmamNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmamNv0AmamNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmamNv0AmamNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// This group begins at 5 × 4111 = 20555.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] AmamAmpmNV1AmamNv1Amam;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmamNv1AmamNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmamNv1AmamNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmamNv1AmamNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV1AmamNv1AmamNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmamNv1AmamNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmamNv1AmamNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// This group begins at 6 × 4111 = 24666.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.I2)]
        public short[] AmamAmpmNV1AmpmNv0Ampm;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmpmNv0AmpmNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmpmNv0AmpmNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmpmNv0AmpmNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmpmNv0AmpmNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// This group begins at 7 × 4111 = 28777.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.I2)]
        public short[] AmamAmpmNV1AmpmNv1Ampm;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmpmNv1AmpmNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmpmNv1AmpmNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmpmNv1AmpmNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV1AmpmNv1AmpmNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV1AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// The NV2 groups begin at 8 × 4111 = 32888. The last table group ends at 12 × 4111 =
        /// 49332.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] AmamAmpmNV2AmamNv0Amam;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmamNv0AmamNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmamNv0AmamNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmamNv0AmamNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV2AmamNv0AmamNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmamNv0AmamNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmamNv0AmamNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// This group begins at 9 × 4111 = 36999.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U2)]
        public UInt16[] AmamAmpmNV2AmamNv1Amam;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmamNv1AmamNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmamNv1AmamNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmamNv1AmamNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV2AmamNv1AmamNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmamNv1AmamNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmamNv1AmamNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// This group begins at 10 × 4111 = 41110.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.I2)]
        public short[] AmamAmpmNV2AmpmNv0Ampm;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmpmNv0AmpmNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmpmNv0AmpmNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmpmNv0AmpmNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmpmNv0AmpmNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// This group begins at 11 × 4111 = 45221.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.I2)]
        public short[] AmamAmpmNV2AmpmNv1Ampm;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmpmNv1AmpmNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmpmNv1AmpmNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmpmNv1AmpmNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] AmamAmpmNV2AmpmNv1AmpmNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short AmamAmpmNV2AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// The DynamicRange record starts at offset 49332. In place of a table, it opens with two
        /// four-byte ints and then has the usual six item fields, for a total of 4 + 4 + 2 + 50 +
        /// 128 + 1 + 3800 + 2 = 3991 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int DynamicRangeMaxPow;
        
        [MarshalAs(UnmanagedType.I4)]
        public int DynamicRangeMinPow;
        
        [MarshalAs(UnmanagedType.I2)]
        public short DynamicRangeNVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] DynamicRangeNVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] DynamicRangeNVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte DynamicRangeNVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] DynamicRangeNVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short DynamicRangeNVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// The CalRGI record starts at 49332 + 3991 = 53323. It has one int and then the six item
        /// fields, for a total of 4 + 2 + 50 + 128 + 1 + 3800 + 2 = 3987 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int CalRGIMinPow;
        
        [MarshalAs(UnmanagedType.I2)]
        public short CalRGINVItemEnum;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = UnmanagedType.U1)]
        public Byte[] CalRGINVItemName;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = UnmanagedType.U1)]
        public Byte[] CalRGINVItemItemData;
        
        [MarshalAs(UnmanagedType.U1)]
        public Byte CalRGINVItemNOBytes;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3800, ArraySubType = UnmanagedType.U1)]
        public Byte[] CalRGINVItemRFNVItemData;
        
        [MarshalAs(UnmanagedType.I2)]
        public short CalRGINVItemNumOfValidBytesInRFItemData;
        
        /// <summary>
        /// The three 3-element arrays start at 53323 + 3987 = 57310. Each one takes 12 bytes (3 ×
        /// 4), so they fill offsets 57310 to 57345.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.R4)]
        public float[] afreqErrEstimate;
        
        /// <summary>
        /// Unlike the two float arrays around it, this array is marshaled as four-byte ints.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.I4)]
        public int[] aDelayEstimate;
        
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3, ArraySubType = UnmanagedType.R4)]
        public float[] aMinPowerInEdgeDuration;
        
        /// <summary>
        /// This final int sits at offset 57346, which makes the whole struct 57350 bytes. That is
        /// the size Marshal.SizeOf should report and the size the native buffer must have.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int iHasValidData;

        /// <summary>
        /// Helper method for initializing array properties in structure
        /// </summary>
        public QMSL_GSM_PreDist_Cal_NV_Unmanaged_struct(int value)
        {
            // A struct made with default or a parameterless new leaves every array field null, and
            // this constructor is what allocates each one at its SizeConst length. Arrays are
            // reference types, so copying the struct copies only the references, and two copies
            // then share and modify the same arrays.
            AmamAmpmNV0AmamNv0Amam = new ushort[64];
            
            // Scalars are set to zero, the same value a default struct holds. Assigning them here
            // means the constructor sets every field.
            AmamAmpmNV0AmamNv0AmamNVItemEnum = 0;
            
            // Each array length must match the SizeConst on its field. When the struct is
            // marshaled to native memory, an embedded array that is too short makes the marshaler
            // throw an ArgumentException instead of writing a partial block.
            AmamAmpmNV0AmamNv0AmamNVItemName = new byte[50];
            AmamAmpmNV0AmamNv0AmamNVItemItemData = new byte[128];
            
            // This single byte and the short set below start at zero, and nothing here fills them
            // from the array contents.
            AmamAmpmNV0AmamNv0AmamNVItemNOBytes = 0;
            
            // All 3800 bytes start as zero, so unused trailing bytes go to the native side as
            // zeros rather than as leftover data.
            AmamAmpmNV0AmamNv0AmamNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV0AmamNv0AmamNVItemNumOfValidBytesInRFItemData = 0;
            
            // The second table group is set up exactly like the first. Every group below repeats
            // the same seven assignments, with lengths 64, 50, 128 and 3800.
            AmamAmpmNV0AmamNv1Amam = new ushort[64];
            
            AmamAmpmNV0AmamNv1AmamNVItemEnum = 0;
            
            AmamAmpmNV0AmamNv1AmamNVItemName = new byte[50];
            AmamAmpmNV0AmamNv1AmamNVItemItemData = new byte[128];
            
            AmamAmpmNV0AmamNv1AmamNVItemNOBytes = 0;
            
            AmamAmpmNV0AmamNv1AmamNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV0AmamNv1AmamNVItemNumOfValidBytesInRFItemData = 0;
            
            // The Ampm tables are allocated as short[], matching their field type and the I2
            // subtype in the layout. A ushort[] would not compile against these fields.
            AmamAmpmNV0AmpmNv0Ampm = new short[64];
            
            AmamAmpmNV0AmpmNv0AmpmNVItemEnum = 0;
            
            AmamAmpmNV0AmpmNv0AmpmNVItemName = new byte[50];
            AmamAmpmNV0AmpmNv0AmpmNVItemItemData = new byte[128];
            
            AmamAmpmNV0AmpmNv0AmpmNVItemNOBytes = 0;
            
            AmamAmpmNV0AmpmNv0AmpmNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV0AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData = 0;
            
            AmamAmpmNV0AmpmNv1Ampm = new short[64];
            
            AmamAmpmNV0AmpmNv1AmpmNVItemEnum = 0;
            
            AmamAmpmNV0AmpmNv1AmpmNVItemName = new byte[50];
            AmamAmpmNV0AmpmNv1AmpmNVItemItemData = new byte[128];
            
            AmamAmpmNV0AmpmNv1AmpmNVItemNOBytes = 0;
            
            AmamAmpmNV0AmpmNv1AmpmNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV0AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData = 0;
            
            // The NV1 groups are set up in the same order as they are declared. The order of the
            // statements has no effect on the layout, which only the field declarations decide.
            AmamAmpmNV1AmamNv0Amam = new ushort[64];
            
            AmamAmpmNV1AmamNv0AmamNVItemEnum = 0;
            
            AmamAmpmNV1AmamNv0AmamNVItemName = new byte[50];
            AmamAmpmNV1AmamNv0AmamNVItemItemData = new byte[128];
            
            AmamAmpmNV1AmamNv0AmamNVItemNOBytes = 0;
            
            AmamAmpmNV1AmamNv0AmamNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV1AmamNv0AmamNVItemNumOfValidBytesInRFItemData = 0;
            
            AmamAmpmNV1AmamNv1Amam = new ushort[64];
            
            AmamAmpmNV1AmamNv1AmamNVItemEnum = 0;
            
            AmamAmpmNV1AmamNv1AmamNVItemName = new byte[50];
            AmamAmpmNV1AmamNv1AmamNVItemItemData = new byte[128];
            
            AmamAmpmNV1AmamNv1AmamNVItemNOBytes = 0;
            
            AmamAmpmNV1AmamNv1AmamNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV1AmamNv1AmamNVItemNumOfValidBytesInRFItemData = 0;
            
            AmamAmpmNV1AmpmNv0Ampm = new short[64];
            
            AmamAmpmNV1AmpmNv0AmpmNVItemEnum = 0;
            
            AmamAmpmNV1AmpmNv0AmpmNVItemName = new byte[50];
            AmamAmpmNV1AmpmNv0AmpmNVItemItemData = new byte[128];
            
            AmamAmpmNV1AmpmNv0AmpmNVItemNOBytes = 0;
            
            AmamAmpmNV1AmpmNv0AmpmNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV1AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData = 0;
            
            AmamAmpmNV1AmpmNv1Ampm = new short[64];
            
            AmamAmpmNV1AmpmNv1AmpmNVItemEnum = 0;
            
            AmamAmpmNV1AmpmNv1AmpmNVItemName = new byte[50];
            AmamAmpmNV1AmpmNv1AmpmNVItemItemData = new byte[128];
            
            AmamAmpmNV1AmpmNv1AmpmNVItemNOBytes = 0;
            
            AmamAmpmNV1AmpmNv1AmpmNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV1AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData = 0;
            
            // The NV2 groups are allocated in the same pattern, which completes all twelve
            // 64-entry tables.
            AmamAmpmNV2AmamNv0Amam = new ushort[64];
            
            AmamAmpmNV2AmamNv0AmamNVItemEnum = 0;
            
            AmamAmpmNV2AmamNv0AmamNVItemName = new byte[50];
            AmamAmpmNV2AmamNv0AmamNVItemItemData = new byte[128];
            
            AmamAmpmNV2AmamNv0AmamNVItemNOBytes = 0;
            
            AmamAmpmNV2AmamNv0AmamNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV2AmamNv0AmamNVItemNumOfValidBytesInRFItemData = 0;
            
            AmamAmpmNV2AmamNv1Amam = new ushort[64];
            
            AmamAmpmNV2AmamNv1AmamNVItemEnum = 0;
            
            AmamAmpmNV2AmamNv1AmamNVItemName = new byte[50];
            AmamAmpmNV2AmamNv1AmamNVItemItemData = new byte[128];
            
            AmamAmpmNV2AmamNv1AmamNVItemNOBytes = 0;
            
            AmamAmpmNV2AmamNv1AmamNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV2AmamNv1AmamNVItemNumOfValidBytesInRFItemData = 0;
            
            AmamAmpmNV2AmpmNv0Ampm = new short[64];
            
            AmamAmpmNV2AmpmNv0AmpmNVItemEnum = 0;
            
            AmamAmpmNV2AmpmNv0AmpmNVItemName = new byte[50];
            AmamAmpmNV2AmpmNv0AmpmNVItemItemData = new byte[128];
            
            AmamAmpmNV2AmpmNv0AmpmNVItemNOBytes = 0;
            
            AmamAmpmNV2AmpmNv0AmpmNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV2AmpmNv0AmpmNVItemNumOfValidBytesInRFItemData = 0;
            
            AmamAmpmNV2AmpmNv1Ampm = new short[64];
            
            AmamAmpmNV2AmpmNv1AmpmNVItemEnum = 0;
            
            AmamAmpmNV2AmpmNv1AmpmNVItemName = new byte[50];
            AmamAmpmNV2AmpmNv1AmpmNVItemItemData = new byte[128];
            
            AmamAmpmNV2AmpmNv1AmpmNVItemNOBytes = 0;
            
            AmamAmpmNV2AmpmNv1AmpmNVItemRFNVItemData = new byte[3800];
            
            AmamAmpmNV2AmpmNv1AmpmNVItemNumOfValidBytesInRFItemData = 0;
            
            // Both DynamicRange ints start at zero, just like the other scalars.
            DynamicRangeMaxPow = 0;
            
            DynamicRangeMinPow = 0;
            
            DynamicRangeNVItemEnum = 0;
            
            // The DynamicRange and CalRGI records need the same three item arrays as the table
            // groups, at the same 50, 128 and 3800 lengths.
            DynamicRangeNVItemName = new byte[50];
            DynamicRangeNVItemItemData = new byte[128];
            
            DynamicRangeNVItemNOBytes = 0;
            
            DynamicRangeNVItemRFNVItemData = new byte[3800];
            
            DynamicRangeNVItemNumOfValidBytesInRFItemData = 0;
            
            // The single CalRGI int starts at zero.
            CalRGIMinPow = 0;
            
            CalRGINVItemEnum = 0;
            
            // These are the last of the fourteen 50/128/3800 item array sets.
            CalRGINVItemName = new byte[50];
            CalRGINVItemItemData = new byte[128];
            
            CalRGINVItemNOBytes = 0;
            
            CalRGINVItemRFNVItemData = new byte[3800];
            
            CalRGINVItemNumOfValidBytesInRFItemData = 0;
            
            // The three small arrays must be exactly 3 long to match their SizeConst, so the final
            // int ends up at offset 57346 as the layout expects.
            afreqErrEstimate=new float[3];
            aDelayEstimate=new int[3];
            aMinPowerInEdgeDuration=new float[3];
            // The final int starts at zero, and the constructor leaves every element of every
            // array at its default of zero.
            iHasValidData = 0;
        }
    }
}
