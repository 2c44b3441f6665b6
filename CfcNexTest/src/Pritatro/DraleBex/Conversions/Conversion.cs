using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Pritatro.DraleBex.Conversions
{
    /// <summary>
    /// Order of the bytes of a multi-byte value in a byte list or a hex string.
    /// </summary>
    public enum ByteOrder
    {
        BigEndian,
        LittleEndian
    }

    /// <summary>
    /// Conversions between hex text, ASCII/Unicode text, byte lists and integers used by the
    /// test-command framing and the transports. Hex text is always written in upper case, because
    /// replies are compared with the sent op code as text.
    /// </summary>
    public static partial class Conversion
    {
        #region Byte order

        /// <summary>
        /// The byte order GetBytes writes and the ToXxx methods read. It is shared by every caller,
        /// so a caller that needs another order sets it before the conversion.
        /// </summary>
        public static ByteOrder ByteArrayOrder { get; set; } = ByteOrder.BigEndian;

        #endregion Byte order

        #region Hex and text

        /// <summary>
        /// Turns every pair of hex digits into the character with that code, e.g. "4142" gives "AB".
        /// </summary>
        public static string HexStringToAsciiString(string hexString)
        {
            StringBuilder ascii = new StringBuilder(hexString.Length / 2);
            for (int i = 0; i + 1 < hexString.Length; i += 2)
            {
                ascii.Append((char)Convert.ToByte(hexString.Substring(i, 2), 16));
            }
            return ascii.ToString();
        }

        /// <summary>
        /// Writes every character as two upper case hex digits of its low byte, e.g. "AB" gives "4142".
        /// </summary>
        public static string AsciiStringToHexString(this string asciiString)
        {
            StringBuilder hex = new StringBuilder(asciiString.Length * 2);
            foreach (char c in asciiString)
            {
                hex.Append(((byte)c).ToString("X2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Writes the first count bytes as upper case hex digits, two per byte.
        /// </summary>
        public static string AsciiBytesToHexString(IList<byte> bytes, int count)
        {
            StringBuilder hex = new StringBuilder(count * 2);
            for (int i = 0; i < count; i++)
            {
                hex.Append(bytes[i].ToString("X2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Turns every pair of hex digits into one byte.
        /// </summary>
        public static List<byte> HexStringToBytes(this string hexString)
        {
            List<byte> bytes = new List<byte>(hexString.Length / 2);
            for (int i = 0; i + 1 < hexString.Length; i += 2)
            {
                bytes.Add(Convert.ToByte(hexString.Substring(i, 2), 16));
            }
            return bytes;
        }

        /// <summary>
        /// Turns every pair of hex digits into one byte.
        /// </summary>
        public static byte[] HexStringToByteArray(this string hexString)
        {
            return HexStringToBytes(hexString).ToArray();
        }

        /// <summary>
        /// Writes every character as a UTF-16 code unit of four hex digits in the given byte order.
        /// No terminator is added.
        /// </summary>
        public static string AsciiStringToUnicodeHexString(string asciiString, ByteOrder order)
        {
            StringBuilder hex = new StringBuilder(asciiString.Length * 4);
            foreach (char c in asciiString)
            {
                byte high = (byte)(c >> 8);
                byte low = (byte)c;
                hex.Append(order == ByteOrder.BigEndian ? high.ToString("X2") + low.ToString("X2") : low.ToString("X2") + high.ToString("X2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Reads UTF-16 code units of four hex digits in the given byte order, up to a null character.
        /// </summary>
        public static string UnicodeHexStringToAsciiString(string unicodeHexString, ByteOrder order)
        {
            StringBuilder text = new StringBuilder(unicodeHexString.Length / 4);
            for (int i = 0; i + 3 < unicodeHexString.Length; i += 4)
            {
                int first = Convert.ToInt32(unicodeHexString.Substring(i, 2), 16);
                int second = Convert.ToInt32(unicodeHexString.Substring(i + 2, 2), 16);
                char c = order == ByteOrder.BigEndian ? (char)((first << 8) | second) : (char)((second << 8) | first);
                if (c == '\0')
                {
                    break;
                }
                text.Append(c);
            }
            return text.ToString();
        }

        /// <summary>
        /// Value of an unsigned hex number.
        /// </summary>
        public static double HexToUnsignedDecimal(string hexString)
        {
            return Convert.ToUInt64(hexString, 16);
        }

        /// <summary>
        /// Value of a two's complement hex number as wide as its digits, e.g. "FF" gives -1 and "00FF" gives 255.
        /// </summary>
        public static double HexToSignedDecimal(string hexString)
        {
            long value = Convert.ToInt64(hexString, 16);
            int bits = hexString.Length * 4;
            if (bits < 64 && (value & (1L << (bits - 1))) != 0)
            {
                value -= 1L << bits;
            }
            return value;
        }

        /// <summary>
        /// Writes a number as 7.8 signed fixed point (8 fraction bits), four hex digits,
        /// e.g. 1.5 gives "0180" and -1 gives "FF00".
        /// </summary>
        public static void ConvertingDecimalNumberToSevenToEight(double value, out string hexValue)
        {
            short fixedPoint = (short)Math.Round(value * 256.0);
            hexValue = ((ushort)fixedPoint).ToString("X4");
        }

        #endregion Hex and text

        #region Bits

        /// <summary>
        /// The bitCount bits of value that start at bit startBit (bit 0 = least significant).
        /// </summary>
        public static ulong GetBitRangeValue(ulong value, int startBit, int bitCount)
        {
            ulong mask = bitCount >= 64 ? ulong.MaxValue : ((1UL << bitCount) - 1);
            return (value >> startBit) & mask;
        }

        public static ulong GetBitRangeValue(long value, int startBit, int bitCount)
        {
            return GetBitRangeValue((ulong)value, startBit, bitCount);
        }

        #endregion Bits

        #region Integers and bytes (ByteArrayOrder)

        public static IEnumerable<byte> GetBytes(UInt16 value) { return GetBytes((UInt64)value, 2); }
        public static IEnumerable<byte> GetBytes(Int16 value) { return GetBytes((UInt64)(UInt16)value, 2); }
        public static IEnumerable<byte> GetBytes(UInt32 value) { return GetBytes((UInt64)value, 4); }
        public static IEnumerable<byte> GetBytes(Int32 value) { return GetBytes((UInt64)(UInt32)value, 4); }
        public static IEnumerable<byte> GetBytes(UInt64 value) { return GetBytes(value, 8); }
        public static IEnumerable<byte> GetBytes(Int64 value) { return GetBytes((UInt64)value, 8); }

        public static IEnumerable<byte> GetBytes(Int64 value, int totalBytes)
        {
            return GetBytes((UInt64)value, totalBytes);
        }

        /// <summary>
        /// The low totalBytes bytes of value in ByteArrayOrder.
        /// </summary>
        public static IEnumerable<byte> GetBytes(UInt64 value, int totalBytes)
        {
            byte[] bytes = new byte[totalBytes];
            for (int i = 0; i < totalBytes; i++)
            {
                byte b = (byte)(value >> (8 * i));
                bytes[ByteArrayOrder == ByteOrder.LittleEndian ? i : totalBytes - 1 - i] = b;
            }
            return bytes;
        }

        public static UInt16 ToUInt16(List<byte> dataBytes, int startIndex) { return (UInt16)ToUInt64(dataBytes, startIndex, 2); }
        public static Int16 ToInt16(List<byte> dataBytes, int startIndex) { return (Int16)ToUInt64(dataBytes, startIndex, 2); }
        public static UInt32 ToUInt32(List<byte> dataBytes, int startIndex) { return (UInt32)ToUInt64(dataBytes, startIndex, 4); }
        public static Int32 ToInt32(List<byte> dataBytes, int startIndex) { return (Int32)ToUInt64(dataBytes, startIndex, 4); }
        public static UInt64 ToUInt64(List<byte> dataBytes, int startIndex) { return ToUInt64(dataBytes, startIndex, 8); }
        public static Int64 ToInt64(List<byte> dataBytes, int startIndex) { return (Int64)ToUInt64(dataBytes, startIndex, 8); }

        /// <summary>
        /// Reads totalBytes bytes at startIndex in ByteArrayOrder.
        /// </summary>
        public static UInt64 ToUInt64(List<byte> dataBytes, int startIndex, int totalBytes)
        {
            UInt64 value = 0;
            for (int i = 0; i < totalBytes; i++)
            {
                int index = ByteArrayOrder == ByteOrder.LittleEndian ? startIndex + i : startIndex + totalBytes - 1 - i;
                value |= (UInt64)dataBytes[index] << (8 * i);
            }
            return value;
        }

        /// <summary>
        /// Reads totalBytes bytes at startIndex in ByteArrayOrder as a two's complement number.
        /// </summary>
        public static Int64 ToInt64(List<byte> dataBytes, int startIndex, int totalBytes)
        {
            UInt64 value = ToUInt64(dataBytes, startIndex, totalBytes);
            int bits = totalBytes * 8;
            if (bits < 64 && (value & (1UL << (bits - 1))) != 0)
            {
                value |= ulong.MaxValue << bits;
            }
            return (Int64)value;
        }

        #endregion Integers and bytes (ByteArrayOrder)

        #region Unmanaged memory

        /// <summary>
        /// Copies the array into newly allocated unmanaged memory.
        /// </summary>
        public static IntPtr ConvertArrayToIntPtr(byte[] data)
        {
            IntPtr pointer = Marshal.AllocHGlobal(Math.Max(1, data.Length));
            Marshal.Copy(data, 0, pointer, data.Length);
            return pointer;
        }

        /// <summary>
        /// Fills the array from the unmanaged memory.
        /// </summary>
        public static void ConvertIntPtrToArray(IntPtr pointer, byte[] data)
        {
            Marshal.Copy(pointer, data, 0, data.Length);
        }

        #endregion Unmanaged memory
    }
}
