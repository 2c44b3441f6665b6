/*
 * Describes one byte-packed block of 256 fields, laid out for the .NET interop marshaler to copy
 * between managed code and native memory. It holds three equal groups, each with eight records
 * built on a 32-entry byte array, eight on a 32-entry short array and one on an unsigned short.
 * Every record adds a signed short, a 50-byte buffer, a 128-byte buffer and one byte, and a 32-bit
 * integer ends the block. Declaration order and array lengths fix every native offset. The
 * constructor allocates each array at its declared length and zeroes the numbers, so an instance
 * can be marshaled without further setup.
 */
using System;
using System.Runtime.InteropServices;


namespace QMSL_Interfacing
{
    /// <summary>
    /// Sequential layout with Pack = 1 makes the native image a plain concatenation of the fields
    /// in declaration order, with no padding. Marshal.SizeOf on this type therefore gives 11,545
    /// bytes: three groups of 3,847 plus the final 4-byte integer. Inserting, removing, reordering
    /// or resizing any field shifts every later offset, so the image no longer matches a native
    /// declaration built for it. Because nothing is padded, the first Pow array starts at odd
    /// offset 213 and native code reads its shorts unaligned. The array fields make the type
    /// non-blittable, so the marshaler copies it rather than pinning it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct QMSL_GSM_DA_Cal_NV_Unmanaged_struct
    {
        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas0RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas0RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas0RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas0RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas0RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0ERgiPmeas0Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas0PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas0PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas0PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas0PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas1RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas1RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas1RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas1RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas1RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0ERgiPmeas1Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas1PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas1PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas1PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas1PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas2RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas2RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas2RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas2RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas2RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0ERgiPmeas2Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas2PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas2PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas2PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas2PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas3RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas3RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas3RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas3RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas3RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0ERgiPmeas3Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ERgiPmeas3PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas3PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ERgiPmeas3PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ERgiPmeas3PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas0RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas0RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas0RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas0RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas0RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0GRgiPmeas0Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas0PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas0PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas0PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas0PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas1RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas1RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas1RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas1RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas1RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0GRgiPmeas1Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas1PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas1PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas1PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas1PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas2RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas2RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas2RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas2RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas2RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0GRgiPmeas2Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas2PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas2PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas2PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas2PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas3RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas3RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas3RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas3RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas3RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV0GRgiPmeas3Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0GRgiPmeas3PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas3PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0GRgiPmeas3PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0GRgiPmeas3PowNVItemNOBytes;

        /// Return Type: unsigned short
        [MarshalAs(UnmanagedType.U2)]
        public ushort DaChNV0Channel;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV0ChannelNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ChannelNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV0ChannelNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV0ChannelNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas0RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas0RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas0RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas0RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas0RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1ERgiPmeas0Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas0PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas0PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas0PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas0PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas1RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas1RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas1RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas1RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas1RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1ERgiPmeas1Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas1PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas1PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas1PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas1PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas2RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas2RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas2RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas2RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas2RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1ERgiPmeas2Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas2PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas2PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas2PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas2PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas3RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas3RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas3RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas3RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas3RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1ERgiPmeas3Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ERgiPmeas3PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas3PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ERgiPmeas3PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ERgiPmeas3PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas0RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas0RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas0RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas0RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas0RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1GRgiPmeas0Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas0PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas0PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas0PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas0PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas1RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas1RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas1RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas1RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas1RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1GRgiPmeas1Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas1PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas1PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas1PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas1PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas2RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas2RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas2RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas2RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas2RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1GRgiPmeas2Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas2PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas2PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas2PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas2PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas3RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas3RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas3RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas3RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas3RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV1GRgiPmeas3Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1GRgiPmeas3PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas3PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1GRgiPmeas3PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1GRgiPmeas3PowNVItemNOBytes;

        /// Return Type: unsigned short
        [MarshalAs(UnmanagedType.U2)]
        public ushort DaChNV1Channel;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV1ChannelNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ChannelNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV1ChannelNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV1ChannelNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas0RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas0RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas0RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas0RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas0RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2ERgiPmeas0Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas0PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas0PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas0PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas0PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas1RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas1RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas1RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas1RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas1RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2ERgiPmeas1Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas1PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas1PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas1PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas1PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas2RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas2RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas2RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas2RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas2RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2ERgiPmeas2Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas2PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas2PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas2PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas2PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas3RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas3RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas3RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas3RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas3RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2ERgiPmeas3Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ERgiPmeas3PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas3PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ERgiPmeas3PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ERgiPmeas3PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas0RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas0RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas0RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas0RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas0RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2GRgiPmeas0Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas0PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas0PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas0PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas0PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas1RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas1RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas1RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas1RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas1RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2GRgiPmeas1Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas1PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas1PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas1PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas1PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas2RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas2RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas2RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas2RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas2RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2GRgiPmeas2Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas2PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas2PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas2PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas2PowNVItemNOBytes;

        /// Return Type: unsigned char[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas3RGI;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas3RGINVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas3RGINVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas3RGINVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas3RGINVItemNOBytes;

        /// Return Type: short[32]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = System.Runtime.InteropServices.UnmanagedType.I2)]
        public short[] DaChNV2GRgiPmeas3Pow;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2GRgiPmeas3PowNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas3PowNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2GRgiPmeas3PowNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2GRgiPmeas3PowNVItemNOBytes;

        /// Return Type: unsigned short
        [MarshalAs(UnmanagedType.U2)]
        public ushort DaChNV2Channel;

        /// Return Type: short
        [MarshalAs(UnmanagedType.I2)]
        public short DaChNV2ChannelNVItemEnum;

        /// Return Type: char[50]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 50, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ChannelNVItemName;

        /// Return Type: char[128]
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 128, ArraySubType = System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte[] DaChNV2ChannelNVItemItemData;

        /// Return Type: unsigned char
        [MarshalAs(UnmanagedType.U1)]
        public byte DaChNV2ChannelNVItemNOBytes;

        // extra stuff to know if contains valid data
        [MarshalAs(UnmanagedType.I4)]
        public Int32 iHasValidData;

        /// <summary>
        /// Produces an instance that is ready to marshal. A default value of this struct leaves all
        /// 150 array fields null. This constructor gives each one a zero-filled array exactly as
        /// long as its SizeConst, because an embedded ByValArray shorter than SizeConst cannot be
        /// marshaled into the fixed layout. The 106 numeric fields are set to zero, the same as
        /// their defaults, so the arrays are the only difference from a default value. The array
        /// payloads add up to 768 + 1,536 + 2,550 + 6,528 = 11,382 bytes, and the scalars add 163,
        /// which gives the 11,545-byte image.
        /// </summary>
        public QMSL_GSM_DA_Cal_NV_Unmanaged_struct(int value)
        {
            // The first group starts at native offset 0, and these 32 bytes occupy offsets 0–31,
            // each element holding 0 to 255. Every byte-array record in the block has the same
            // 213-byte shape: 32 array bytes, 2 for the short, 50 for the name buffer, 128 for the
            // data buffer and 1 closing byte.
            this.DaChNV0ERgiPmeas0RGI = new byte[32];
            // Occupies offsets 32–33, directly after the 32-byte array. Zero here is the same as
            // the field's default value. The field is signed, so it ranges from -32768 to 32767.
            this.DaChNV0ERgiPmeas0RGINVItemEnum = (short)0;
            // Fills offsets 34–83. The name buffer is a byte array, not a string. Any text placed
            // here must already be encoded to bytes by whoever writes it, at most 50 of them, and
            // nothing in this struct adds a terminator or trims trailing zeros.
            this.DaChNV0ERgiPmeas0RGINVItemName = new byte[50];
            // Occupies offsets 84–211, the largest inline buffer in a record. Its 128 bytes and
            // the 50-byte name buffer account for 178 of the record's 213 bytes. Being
            // zero-filled, it marshals as 128 zero bytes until something writes into it.
            this.DaChNV0ERgiPmeas0RGINVItemItemData = new byte[128];
            // The last byte of the record, at offset 212, holding 0 to 255. The next record starts
            // at 212 + 1 = 213.
            this.DaChNV0ERgiPmeas0RGINVItemNOBytes = (byte)0;
            // The first short-array record, at offsets 213–276 (32 × 2 = 64 bytes). Elements range
            // from -32768 to 32767. Because 213 is odd under 1-byte packing, every element sits at
            // an odd native address. Short-array records are 245 bytes long: 64 + 2 + 50 + 128 +
            // 1.
            this.DaChNV0ERgiPmeas0Pow = new short[32];
            // Occupies offsets 277–278. The 64-byte array before it started at odd offset 213, so
            // this short also lands on an odd address.
            this.DaChNV0ERgiPmeas0PowNVItemEnum = (short)0;
            // Occupies offsets 279–328. Like every array set here it is a new allocation, so two
            // instances built by this constructor never share it.
            this.DaChNV0ERgiPmeas0PowNVItemName = new byte[50];
            // Occupies offsets 329–456, the second 128-byte data buffer in the block.
            this.DaChNV0ERgiPmeas0PowNVItemItemData = new byte[128];
            // Offset 457 closes the first byte-array/short-array pair. The pair spans 213 + 245 =
            // 458 bytes, so the next pair begins at 458.
            this.DaChNV0ERgiPmeas0PowNVItemNOBytes = (byte)0;
            // The second pair of the first group. Pairs are 458 bytes long, so pair k of a group
            // starts 458 × k bytes into it; k = 1 puts these 32 bytes at 458–489. Within any
            // byte-array record the later fields sit at +32 (short), +34 (name), +84 (data) and
            // +212 (closing byte).
            this.DaChNV0ERgiPmeas1RGI = new byte[32];
            this.DaChNV0ERgiPmeas1RGINVItemEnum = (short)0;
            // Copying this struct in managed code copies the array references, not their contents.
            // Writing into this buffer through one copy therefore changes it in every copy. Only
            // marshaling to native memory produces an independent byte image.
            this.DaChNV0ERgiPmeas1RGINVItemName = new byte[50];
            this.DaChNV0ERgiPmeas1RGINVItemItemData = new byte[128];
            this.DaChNV0ERgiPmeas1RGINVItemNOBytes = (byte)0;
            // The Pow array of the second pair, at 458 + 213 = 671 through 734. Within any
            // short-array record the later fields sit at +64 (short), +66 (name), +116 (data) and
            // +244 (closing byte).
            this.DaChNV0ERgiPmeas1Pow = new short[32];
            this.DaChNV0ERgiPmeas1PowNVItemEnum = (short)0;
            this.DaChNV0ERgiPmeas1PowNVItemName = new byte[50];
            this.DaChNV0ERgiPmeas1PowNVItemItemData = new byte[128];
            this.DaChNV0ERgiPmeas1PowNVItemNOBytes = (byte)0;
            // The third pair starts at 458 × 2 = 916, so these bytes span 916–947.
            this.DaChNV0ERgiPmeas2RGI = new byte[32];
            this.DaChNV0ERgiPmeas2RGINVItemEnum = (short)0;
            // Occupies offsets 916 + 34 = 950 through 999. The buffer stays 50 bytes in the layout
            // whatever array is assigned to the field later, and only an array of exactly 50
            // entries matches it one to one.
            this.DaChNV0ERgiPmeas2RGINVItemName = new byte[50];
            this.DaChNV0ERgiPmeas2RGINVItemItemData = new byte[128];
            this.DaChNV0ERgiPmeas2RGINVItemNOBytes = (byte)0;
            // The Pow array at 916 + 213 = 1129 through 1192.
            this.DaChNV0ERgiPmeas2Pow = new short[32];
            this.DaChNV0ERgiPmeas2PowNVItemEnum = (short)0;
            this.DaChNV0ERgiPmeas2PowNVItemName = new byte[50];
            this.DaChNV0ERgiPmeas2PowNVItemItemData = new byte[128];
            this.DaChNV0ERgiPmeas2PowNVItemNOBytes = (byte)0;
            // The fourth pair starts at 458 × 3 = 1374, so these bytes span 1374–1405. It is the
            // last of the four pairs whose field names carry the E spelling.
            this.DaChNV0ERgiPmeas3RGI = new byte[32];
            this.DaChNV0ERgiPmeas3RGINVItemEnum = (short)0;
            this.DaChNV0ERgiPmeas3RGINVItemName = new byte[50];
            this.DaChNV0ERgiPmeas3RGINVItemItemData = new byte[128];
            this.DaChNV0ERgiPmeas3RGINVItemNOBytes = (byte)0;
            // The Pow array at 1374 + 213 = 1587 through 1650. Its record ends at 1587 + 245 =
            // 1832, which is where the G-named pairs begin.
            this.DaChNV0ERgiPmeas3Pow = new short[32];
            this.DaChNV0ERgiPmeas3PowNVItemEnum = (short)0;
            this.DaChNV0ERgiPmeas3PowNVItemName = new byte[50];
            this.DaChNV0ERgiPmeas3PowNVItemItemData = new byte[128];
            this.DaChNV0ERgiPmeas3PowNVItemNOBytes = (byte)0;
            // The fifth pair starts at 458 × 4 = 1832, so these bytes span 1832–1863. The G-named
            // pairs repeat the E-named layout exactly, so the same per-record offsets apply. Pairs
            // interleave one byte-array record and one short-array record; they are not grouped by
            // kind.
            this.DaChNV0GRgiPmeas0RGI = new byte[32];
            this.DaChNV0GRgiPmeas0RGINVItemEnum = (short)0;
            // Marshal.OffsetOf on this type, given a field name, returns that field's marshaled
            // position. For this buffer it returns 1832 + 34 = 1866, which gives a quick check of
            // these numbers after any change to the field list.
            this.DaChNV0GRgiPmeas0RGINVItemName = new byte[50];
            this.DaChNV0GRgiPmeas0RGINVItemItemData = new byte[128];
            this.DaChNV0GRgiPmeas0RGINVItemNOBytes = (byte)0;
            // The Pow array at 1832 + 213 = 2045 through 2108.
            this.DaChNV0GRgiPmeas0Pow = new short[32];
            this.DaChNV0GRgiPmeas0PowNVItemEnum = (short)0;
            this.DaChNV0GRgiPmeas0PowNVItemName = new byte[50];
            this.DaChNV0GRgiPmeas0PowNVItemItemData = new byte[128];
            this.DaChNV0GRgiPmeas0PowNVItemNOBytes = (byte)0;
            // The sixth pair starts at 458 × 5 = 2290, so these bytes span 2290–2321.
            this.DaChNV0GRgiPmeas1RGI = new byte[32];
            this.DaChNV0GRgiPmeas1RGINVItemEnum = (short)0;
            this.DaChNV0GRgiPmeas1RGINVItemName = new byte[50];
            this.DaChNV0GRgiPmeas1RGINVItemItemData = new byte[128];
            this.DaChNV0GRgiPmeas1RGINVItemNOBytes = (byte)0;
            // The Pow array at 2290 + 213 = 2503 through 2566.
            this.DaChNV0GRgiPmeas1Pow = new short[32];
            this.DaChNV0GRgiPmeas1PowNVItemEnum = (short)0;
            this.DaChNV0GRgiPmeas1PowNVItemName = new byte[50];
            this.DaChNV0GRgiPmeas1PowNVItemItemData = new byte[128];
            // Occupies offset 2503 + 244 = 2747. The next pair starts one byte later, at 2748.
            this.DaChNV0GRgiPmeas1PowNVItemNOBytes = (byte)0;
            // The seventh pair starts at 458 × 6 = 2748, so these bytes span 2748–2779.
            this.DaChNV0GRgiPmeas2RGI = new byte[32];
            this.DaChNV0GRgiPmeas2RGINVItemEnum = (short)0;
            this.DaChNV0GRgiPmeas2RGINVItemName = new byte[50];
            this.DaChNV0GRgiPmeas2RGINVItemItemData = new byte[128];
            this.DaChNV0GRgiPmeas2RGINVItemNOBytes = (byte)0;
            // The Pow array at 2748 + 213 = 2961 through 3024.
            this.DaChNV0GRgiPmeas2Pow = new short[32];
            this.DaChNV0GRgiPmeas2PowNVItemEnum = (short)0;
            this.DaChNV0GRgiPmeas2PowNVItemName = new byte[50];
            this.DaChNV0GRgiPmeas2PowNVItemItemData = new byte[128];
            this.DaChNV0GRgiPmeas2PowNVItemNOBytes = (byte)0;
            // The eighth and last pair of the first group starts at 458 × 7 = 3206, so these bytes
            // span 3206–3237.
            this.DaChNV0GRgiPmeas3RGI = new byte[32];
            this.DaChNV0GRgiPmeas3RGINVItemEnum = (short)0;
            this.DaChNV0GRgiPmeas3RGINVItemName = new byte[50];
            this.DaChNV0GRgiPmeas3RGINVItemItemData = new byte[128];
            this.DaChNV0GRgiPmeas3RGINVItemNOBytes = (byte)0;
            // The Pow array at 3206 + 213 = 3419 through 3482. This record ends at 3419 + 245 =
            // 3664, where the group's unsigned-short record begins.
            this.DaChNV0GRgiPmeas3Pow = new short[32];
            this.DaChNV0GRgiPmeas3PowNVItemEnum = (short)0;
            this.DaChNV0GRgiPmeas3PowNVItemName = new byte[50];
            this.DaChNV0GRgiPmeas3PowNVItemItemData = new byte[128];
            this.DaChNV0GRgiPmeas3PowNVItemNOBytes = (byte)0;
            // Occupies offsets 3664–3665 (8 × 458 = 3664). Unlike the other records, this one
            // holds a single unsigned 16-bit value from 0 to 65535, so its record is only 2 + 2 +
            // 50 + 128 + 1 = 183 bytes. It is the only one of the group's seventeen records
            // without an array as its first field.
            this.DaChNV0Channel = (ushort)0;
            // The short, name buffer and data buffer of this record sit at 3666–3667, 3668–3717
            // and 3718–3845. The fields keep the same +2, +4 and +54 positions in all three
            // groups.
            this.DaChNV0ChannelNVItemEnum = (short)0;
            this.DaChNV0ChannelNVItemName = new byte[50];
            this.DaChNV0ChannelNVItemItemData = new byte[128];
            // Offset 3846 is the last byte of the first group: 3664 + 183 = 3847. The next group
            // repeats the whole 3,847-byte pattern from there.
            this.DaChNV0ChannelNVItemNOBytes = (byte)0;
            // The second group begins at offset 3847 and mirrors the first field for field. Every
            // offset in it is the matching first-group offset plus 3,847, so these 32 bytes span
            // 3847–3878.
            this.DaChNV1ERgiPmeas0RGI = new byte[32];
            // Sits at 3847 + 32 = 3879. Because this group starts at an odd offset, the shorts
            // inside its byte-array records land on odd addresses, which never happens in the
            // first group.
            this.DaChNV1ERgiPmeas0RGINVItemEnum = (short)0;
            this.DaChNV1ERgiPmeas0RGINVItemName = new byte[50];
            // Occupies offsets 3847 + 84 = 3931 through 4058. Reading it back as text or numbers
            // is left to the code that uses the struct; it is only a 128-byte container here.
            this.DaChNV1ERgiPmeas0RGINVItemItemData = new byte[128];
            this.DaChNV1ERgiPmeas0RGINVItemNOBytes = (byte)0;
            // The Pow array at 3847 + 213 = 4060 through 4123. After the odd group shift, its 32
            // shorts begin on an even offset, the reverse of the first group.
            this.DaChNV1ERgiPmeas0Pow = new short[32];
            this.DaChNV1ERgiPmeas0PowNVItemEnum = (short)0;
            this.DaChNV1ERgiPmeas0PowNVItemName = new byte[50];
            this.DaChNV1ERgiPmeas0PowNVItemItemData = new byte[128];
            // Occupies offset 4060 + 244 = 4304, the byte just before the second pair of this
            // group at 4305.
            this.DaChNV1ERgiPmeas0PowNVItemNOBytes = (byte)0;
            // The second pair of this group starts at 3847 + 458 = 4305, so these bytes span
            // 4305–4336.
            this.DaChNV1ERgiPmeas1RGI = new byte[32];
            this.DaChNV1ERgiPmeas1RGINVItemEnum = (short)0;
            // Occupies offsets 4305 + 34 = 4339 through 4388. As a byte array it holds exactly 50
            // encoded units, so a name needing more bytes than that does not fit in the fixed
            // image.
            this.DaChNV1ERgiPmeas1RGINVItemName = new byte[50];
            this.DaChNV1ERgiPmeas1RGINVItemItemData = new byte[128];
            this.DaChNV1ERgiPmeas1RGINVItemNOBytes = (byte)0;
            // The Pow array at 4305 + 213 = 4518 through 4581.
            this.DaChNV1ERgiPmeas1Pow = new short[32];
            this.DaChNV1ERgiPmeas1PowNVItemEnum = (short)0;
            this.DaChNV1ERgiPmeas1PowNVItemName = new byte[50];
            this.DaChNV1ERgiPmeas1PowNVItemItemData = new byte[128];
            this.DaChNV1ERgiPmeas1PowNVItemNOBytes = (byte)0;
            // The third pair starts at 3847 + 916 = 4763, so these bytes span 4763–4794.
            this.DaChNV1ERgiPmeas2RGI = new byte[32];
            this.DaChNV1ERgiPmeas2RGINVItemEnum = (short)0;
            this.DaChNV1ERgiPmeas2RGINVItemName = new byte[50];
            this.DaChNV1ERgiPmeas2RGINVItemItemData = new byte[128];
            this.DaChNV1ERgiPmeas2RGINVItemNOBytes = (byte)0;
            // The Pow array at 4763 + 213 = 4976 through 5039.
            this.DaChNV1ERgiPmeas2Pow = new short[32];
            // Occupies offsets 4976 + 64 = 5040 through 5041, an even address as with every
            // short-array record in this group.
            this.DaChNV1ERgiPmeas2PowNVItemEnum = (short)0;
            this.DaChNV1ERgiPmeas2PowNVItemName = new byte[50];
            this.DaChNV1ERgiPmeas2PowNVItemItemData = new byte[128];
            this.DaChNV1ERgiPmeas2PowNVItemNOBytes = (byte)0;
            // The fourth pair starts at 3847 + 1374 = 5221, so these bytes span 5221–5252.
            this.DaChNV1ERgiPmeas3RGI = new byte[32];
            this.DaChNV1ERgiPmeas3RGINVItemEnum = (short)0;
            this.DaChNV1ERgiPmeas3RGINVItemName = new byte[50];
            this.DaChNV1ERgiPmeas3RGINVItemItemData = new byte[128];
            this.DaChNV1ERgiPmeas3RGINVItemNOBytes = (byte)0;
            // The Pow array at 5221 + 213 = 5434 through 5497. The record ends at 5434 + 245 =
            // 5679.
            this.DaChNV1ERgiPmeas3Pow = new short[32];
            this.DaChNV1ERgiPmeas3PowNVItemEnum = (short)0;
            this.DaChNV1ERgiPmeas3PowNVItemName = new byte[50];
            this.DaChNV1ERgiPmeas3PowNVItemItemData = new byte[128];
            this.DaChNV1ERgiPmeas3PowNVItemNOBytes = (byte)0;
            // The first G-named pair of this group starts at 3847 + 1832 = 5679, so these bytes
            // span 5679–5710.
            this.DaChNV1GRgiPmeas0RGI = new byte[32];
            this.DaChNV1GRgiPmeas0RGINVItemEnum = (short)0;
            this.DaChNV1GRgiPmeas0RGINVItemName = new byte[50];
            this.DaChNV1GRgiPmeas0RGINVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas0RGINVItemNOBytes = (byte)0;
            // The Pow array at 5679 + 213 = 5892 through 5955.
            this.DaChNV1GRgiPmeas0Pow = new short[32];
            this.DaChNV1GRgiPmeas0PowNVItemEnum = (short)0;
            this.DaChNV1GRgiPmeas0PowNVItemName = new byte[50];
            this.DaChNV1GRgiPmeas0PowNVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas0PowNVItemNOBytes = (byte)0;
            // The next pair starts at 3847 + 2290 = 6137, so these bytes span 6137–6168.
            this.DaChNV1GRgiPmeas1RGI = new byte[32];
            this.DaChNV1GRgiPmeas1RGINVItemEnum = (short)0;
            // Occupies offsets 6137 + 34 = 6171 through 6220. Each name buffer in the block is a
            // separate 50-byte array, 51 of them in all across the three groups.
            this.DaChNV1GRgiPmeas1RGINVItemName = new byte[50];
            this.DaChNV1GRgiPmeas1RGINVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas1RGINVItemNOBytes = (byte)0;
            // The Pow array at 6137 + 213 = 6350 through 6413.
            this.DaChNV1GRgiPmeas1Pow = new short[32];
            this.DaChNV1GRgiPmeas1PowNVItemEnum = (short)0;
            this.DaChNV1GRgiPmeas1PowNVItemName = new byte[50];
            this.DaChNV1GRgiPmeas1PowNVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas1PowNVItemNOBytes = (byte)0;
            // The next pair starts at 3847 + 2748 = 6595, so these bytes span 6595–6626.
            this.DaChNV1GRgiPmeas2RGI = new byte[32];
            this.DaChNV1GRgiPmeas2RGINVItemEnum = (short)0;
            this.DaChNV1GRgiPmeas2RGINVItemName = new byte[50];
            this.DaChNV1GRgiPmeas2RGINVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas2RGINVItemNOBytes = (byte)0;
            // The Pow array at 6595 + 213 = 6808 through 6871.
            this.DaChNV1GRgiPmeas2Pow = new short[32];
            this.DaChNV1GRgiPmeas2PowNVItemEnum = (short)0;
            this.DaChNV1GRgiPmeas2PowNVItemName = new byte[50];
            this.DaChNV1GRgiPmeas2PowNVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas2PowNVItemNOBytes = (byte)0;
            // The last pair of this group starts at 3847 + 3206 = 7053, so these bytes span
            // 7053–7084.
            this.DaChNV1GRgiPmeas3RGI = new byte[32];
            this.DaChNV1GRgiPmeas3RGINVItemEnum = (short)0;
            this.DaChNV1GRgiPmeas3RGINVItemName = new byte[50];
            this.DaChNV1GRgiPmeas3RGINVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas3RGINVItemNOBytes = (byte)0;
            // The Pow array at 7053 + 213 = 7266 through 7329. It ends at 7266 + 245 = 7511, where
            // the group's unsigned-short record starts.
            this.DaChNV1GRgiPmeas3Pow = new short[32];
            this.DaChNV1GRgiPmeas3PowNVItemEnum = (short)0;
            this.DaChNV1GRgiPmeas3PowNVItemName = new byte[50];
            this.DaChNV1GRgiPmeas3PowNVItemItemData = new byte[128];
            this.DaChNV1GRgiPmeas3PowNVItemNOBytes = (byte)0;
            // Sits at 3847 + 3664 = 7511 and takes two bytes, 7511–7512, holding 0 to 65535. It is
            // an odd-addressed 16-bit value because of the group's odd base.
            this.DaChNV1Channel = (ushort)0;
            this.DaChNV1ChannelNVItemEnum = (short)0;
            // Occupies offsets 7511 + 4 = 7515 through 7564. The data buffer that follows fills
            // 7565–7692.
            this.DaChNV1ChannelNVItemName = new byte[50];
            this.DaChNV1ChannelNVItemItemData = new byte[128];
            // Offset 7511 + 182 = 7693 is the last byte of the second group. The third group
            // starts at 7694 = 2 × 3847.
            this.DaChNV1ChannelNVItemNOBytes = (byte)0;
            // The third and last group starts at 7694, so these bytes span 7694–7725. Its offsets
            // are the first group's plus 7,694, an even shift, so its alignment pattern is the
            // same as the first group's.
            this.DaChNV2ERgiPmeas0RGI = new byte[32];
            // Sits at 7694 + 32 = 7726, an even address as in the first group.
            this.DaChNV2ERgiPmeas0RGINVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas0RGINVItemName = new byte[50];
            // Occupies offsets 7694 + 84 = 7778 through 7905. The closing byte follows at 7906.
            this.DaChNV2ERgiPmeas0RGINVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas0RGINVItemNOBytes = (byte)0;
            // The Pow array at 7694 + 213 = 7907 through 7970, starting on an odd address like the
            // first group's Pow arrays.
            this.DaChNV2ERgiPmeas0Pow = new short[32];
            this.DaChNV2ERgiPmeas0PowNVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas0PowNVItemName = new byte[50];
            this.DaChNV2ERgiPmeas0PowNVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas0PowNVItemNOBytes = (byte)0;
            // The second pair of this group starts at 7694 + 458 = 8152, so these bytes span
            // 8152–8183.
            this.DaChNV2ERgiPmeas1RGI = new byte[32];
            this.DaChNV2ERgiPmeas1RGINVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas1RGINVItemName = new byte[50];
            this.DaChNV2ERgiPmeas1RGINVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas1RGINVItemNOBytes = (byte)0;
            // The Pow array at 8152 + 213 = 8365 through 8428.
            this.DaChNV2ERgiPmeas1Pow = new short[32];
            this.DaChNV2ERgiPmeas1PowNVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas1PowNVItemName = new byte[50];
            this.DaChNV2ERgiPmeas1PowNVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas1PowNVItemNOBytes = (byte)0;
            // The third pair starts at 7694 + 916 = 8610, so these bytes span 8610–8641.
            this.DaChNV2ERgiPmeas2RGI = new byte[32];
            this.DaChNV2ERgiPmeas2RGINVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas2RGINVItemName = new byte[50];
            this.DaChNV2ERgiPmeas2RGINVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas2RGINVItemNOBytes = (byte)0;
            // The Pow array at 8610 + 213 = 8823 through 8886.
            this.DaChNV2ERgiPmeas2Pow = new short[32];
            this.DaChNV2ERgiPmeas2PowNVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas2PowNVItemName = new byte[50];
            this.DaChNV2ERgiPmeas2PowNVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas2PowNVItemNOBytes = (byte)0;
            // The fourth pair starts at 7694 + 1374 = 9068, so these bytes span 9068–9099.
            this.DaChNV2ERgiPmeas3RGI = new byte[32];
            this.DaChNV2ERgiPmeas3RGINVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas3RGINVItemName = new byte[50];
            this.DaChNV2ERgiPmeas3RGINVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas3RGINVItemNOBytes = (byte)0;
            // The Pow array at 9068 + 213 = 9281 through 9344. The record ends at 9281 + 245 =
            // 9526.
            this.DaChNV2ERgiPmeas3Pow = new short[32];
            this.DaChNV2ERgiPmeas3PowNVItemEnum = (short)0;
            this.DaChNV2ERgiPmeas3PowNVItemName = new byte[50];
            this.DaChNV2ERgiPmeas3PowNVItemItemData = new byte[128];
            this.DaChNV2ERgiPmeas3PowNVItemNOBytes = (byte)0;
            // The first G-named pair of this group starts at 7694 + 1832 = 9526, so these bytes
            // span 9526–9557.
            this.DaChNV2GRgiPmeas0RGI = new byte[32];
            this.DaChNV2GRgiPmeas0RGINVItemEnum = (short)0;
            // Occupies offsets 9526 + 34 = 9560 through 9609. Managed writes into this array reach
            // native code only when the whole struct is marshaled again.
            this.DaChNV2GRgiPmeas0RGINVItemName = new byte[50];
            this.DaChNV2GRgiPmeas0RGINVItemItemData = new byte[128];
            this.DaChNV2GRgiPmeas0RGINVItemNOBytes = (byte)0;
            // The Pow array at 9526 + 213 = 9739 through 9802.
            this.DaChNV2GRgiPmeas0Pow = new short[32];
            this.DaChNV2GRgiPmeas0PowNVItemEnum = (short)0;
            this.DaChNV2GRgiPmeas0PowNVItemName = new byte[50];
            this.DaChNV2GRgiPmeas0PowNVItemItemData = new byte[128];
            this.DaChNV2GRgiPmeas0PowNVItemNOBytes = (byte)0;
            // The next pair starts at 7694 + 2290 = 9984, so these bytes span 9984–10015.
            this.DaChNV2GRgiPmeas1RGI = new byte[32];
            this.DaChNV2GRgiPmeas1RGINVItemEnum = (short)0;
            this.DaChNV2GRgiPmeas1RGINVItemName = new byte[50];
            this.DaChNV2GRgiPmeas1RGINVItemItemData = new byte[128];
            this.DaChNV2GRgiPmeas1RGINVItemNOBytes = (byte)0;
            // The Pow array at 9984 + 213 = 10197 through 10260.
            this.DaChNV2GRgiPmeas1Pow = new short[32];
            this.DaChNV2GRgiPmeas1PowNVItemEnum = (short)0;
            this.DaChNV2GRgiPmeas1PowNVItemName = new byte[50];
            this.DaChNV2GRgiPmeas1PowNVItemItemData = new byte[128];
            this.DaChNV2GRgiPmeas1PowNVItemNOBytes = (byte)0;
            // The next pair starts at 7694 + 2748 = 10442, so these bytes span 10442–10473.
            this.DaChNV2GRgiPmeas2RGI = new byte[32];
            this.DaChNV2GRgiPmeas2RGINVItemEnum = (short)0;
            this.DaChNV2GRgiPmeas2RGINVItemName = new byte[50];
            this.DaChNV2GRgiPmeas2RGINVItemItemData = new byte[128];
            this.DaChNV2GRgiPmeas2RGINVItemNOBytes = (byte)0;
            // The Pow array at 10442 + 213 = 10655 through 10718.
            this.DaChNV2GRgiPmeas2Pow = new short[32];
            this.DaChNV2GRgiPmeas2PowNVItemEnum = (short)0;
            this.DaChNV2GRgiPmeas2PowNVItemName = new byte[50];
            this.DaChNV2GRgiPmeas2PowNVItemItemData = new byte[128];
            this.DaChNV2GRgiPmeas2PowNVItemNOBytes = (byte)0;
            // The last pair of the block starts at 7694 + 3206 = 10900, so these bytes span
            // 10900–10931.
            this.DaChNV2GRgiPmeas3RGI = new byte[32];
            this.DaChNV2GRgiPmeas3RGINVItemEnum = (short)0;
            this.DaChNV2GRgiPmeas3RGINVItemName = new byte[50];
            this.DaChNV2GRgiPmeas3RGINVItemItemData = new byte[128];
            this.DaChNV2GRgiPmeas3RGINVItemNOBytes = (byte)0;
            // The Pow array at 10900 + 213 = 11113 through 11176. The record ends at 11113 + 245 =
            // 11358.
            this.DaChNV2GRgiPmeas3Pow = new short[32];
            this.DaChNV2GRgiPmeas3PowNVItemEnum = (short)0;
            this.DaChNV2GRgiPmeas3PowNVItemName = new byte[50];
            this.DaChNV2GRgiPmeas3PowNVItemItemData = new byte[128];
            // Occupies offset 11113 + 244 = 11357. It is the last byte of the block's 48th array
            // record, since 3 groups × 16 records = 48.
            this.DaChNV2GRgiPmeas3PowNVItemNOBytes = (byte)0;
            // Sits at 7694 + 3664 = 11358 and takes bytes 11358–11359. This is the third and last
            // unsigned-short record.
            this.DaChNV2Channel = (ushort)0;
            this.DaChNV2ChannelNVItemEnum = (short)0;
            // Occupies offsets 11358 + 4 = 11362 through 11411. The data buffer fills 11412–11539.
            this.DaChNV2ChannelNVItemName = new byte[50];
            this.DaChNV2ChannelNVItemItemData = new byte[128];
            // Offset 11540 is the last byte of the third group: 7694 + 3847 = 11541.
            this.DaChNV2ChannelNVItemNOBytes = (byte)0;
            // The closing 32-bit integer occupies 11541–11544, bringing the image to 11,545 bytes.
            // It is the only field outside the three groups. Starting it at zero leaves a new
            // instance holding 0 until a caller or native code changes it.
            this.iHasValidData = 0;
        }
    }
}
