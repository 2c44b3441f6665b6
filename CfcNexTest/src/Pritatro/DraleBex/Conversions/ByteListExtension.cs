using System;
using System.Collections.Generic;

using System.Text;



namespace Pritatro.DraleBex.Conversions
{
    /// <summary>
    /// Extension methods that append values to a byte list and read them back; the byte order and
    /// width come from Conversion, so encoding and decoding stay consistent only while both sides
    /// go through it.
    /// </summary>
    public static class ByteListExtension
    {

        #region Conversion routines

        /// <summary>
        /// The cast keeps the two's-complement bit pattern, so -1 is stored as 0xFF and a single
        /// byte is always appended.
        /// </summary>
        public static void Add(this List<byte> dataBytes, sbyte valueToAdd)
        {
            dataBytes.Add((byte)valueToAdd);
        }

        /// <summary>
        /// Appends the bytes produced by Conversion.GetBytes; the order they land in the list is
        /// whatever that method emits.
        /// </summary>
        public static void Add(this List<byte> dataBytes, UInt16 valueToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd));
        }

        public static void Add(this List<byte> dataBytes, Int16 valueToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd));
        }

        public static void Add(this List<byte> dataBytes, UInt32 valueToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd));
        }

        public static void Add(this List<byte> dataBytes, Int32 valueToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd));
        }

        public static void Add(this List<byte> dataBytes, UInt64 valueToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd));
        }

        public static void Add(this List<byte> dataBytes, Int64 valueToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd));
        }



        /// <summary>
        /// Allows you to add any value (up to 64 bits) with a set amount of bytes
        /// used in the encoding/translation.
        /// </summary>
        /// <param name="dataBytes"></param>
        /// <param name="valueToAdd"></param>
        /// <param name="totalBytesToAdd"></param>
        public static void Add(this List<byte> dataBytes, UInt64 valueToAdd, int totalBytesToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd, totalBytesToAdd));
        }

        /// <summary>
        /// Allows you to add any value (up to 64 bits) with a set amount of bytes
        /// used in the encoding/translation.
        /// </summary>
        /// <param name="dataBytes"></param>
        /// <param name="valueToAdd"></param>
        /// <param name="totalBytesToAdd"></param>
        public static void Add(this List<byte> dataBytes, Int64 valueToAdd, int totalBytesToAdd)
        {
            dataBytes.AddRange(Conversion.GetBytes(valueToAdd, totalBytesToAdd));
        }

        /// <summary>
        /// Goes through each array item and converts them to their byte equilavent
        /// and adds them to the list with AddRange() appended to the end of the list.
        /// </summary>
        /// <param name="dataBytes">The byte list to add the data to.</param>
        /// <param name="valuesToAdd">The array of values to add to the byte list.</param>
        public static void AddRange(this List<byte> dataBytes, UInt16[] valuesToAdd)
        {
            foreach (UInt16 value in valuesToAdd)
            {
                dataBytes.Add(value);
            }
        }

        /// <summary>
        /// Goes through each array item and converts them to their byte equilavent
        /// and adds them to the list with AddRange() appended to the end of the list.
        /// </summary>
        /// <param name="dataBytes">The byte list to add the data to.</param>
        /// <param name="valuesToAdd">The array of values to add to the byte list.</param>
        public static void AddRange(this List<byte> dataBytes, Int16[] valuesToAdd)
        {
            foreach (Int16 value in valuesToAdd)
            {
                dataBytes.Add(value);
            }
        }



        /// <summary>
        /// Extension method to convert the specified index of bytes to a unsigned 16 bit integer.
        /// </summary>
        /// <param name="dataBytes">The byte list to convert from.</param>
        /// <param name="startIndex">The byte index to start at.</param>
        /// <returns></returns>
        public static UInt16 ToUInt16(this List<byte> dataBytes, int startIndex)
        {
            return Conversion.ToUInt16(dataBytes, startIndex);
        }

        /// <summary>
        /// Extension method to convert the specified index of bytes to a 16 bit integer.
        /// </summary>
        /// <param name="dataBytes">The byte list to convert from.</param>
        /// <param name="startIndex">The byte index to start at.</param>
        /// <returns></returns>
        public static Int16 ToInt16(this List<byte> dataBytes, int startIndex)
        {
            return Conversion.ToInt16(dataBytes, startIndex);
        }

        /// <summary>
        /// Extension method to convert the specified index of bytes to a unsigned 32 bit integer.
        /// </summary>
        /// <param name="dataBytes">The byte list to convert from.</param>
        /// <param name="startIndex">The byte index to start at.</param>
        /// <returns></returns>
        public static UInt32 ToUInt32(this List<byte> dataBytes, int startIndex)
        {
            return Conversion.ToUInt32(dataBytes, startIndex);
        }

        /// <summary>
        /// Extension method to convert the specified index of bytes to a 32 bit integer.
        /// </summary>
        /// <param name="dataBytes">The byte list to convert from.</param>
        /// <param name="startIndex">The byte index to start at.</param>
        /// <returns></returns>
        public static Int32 ToInt32(this List<byte> dataBytes, int startIndex)
        {
            return Conversion.ToInt32(dataBytes, startIndex);
        }

        /// <summary>
        /// Extension method to convert the specified index of bytes to a u64 bit integer.
        /// </summary>
        /// <param name="dataBytes">The byte list to convert from.</param>
        /// <param name="startIndex">The byte index to start at.</param>
        /// <returns></returns>
        public static UInt64 ToUInt64(this List<byte> dataBytes, int startIndex)
        {
            return Conversion.ToUInt64(dataBytes, startIndex);
        }

        /// <summary>
        /// Extension method to convert the specified index of bytes to a 64 bit integer.
        /// </summary>
        /// <param name="dataBytes">The byte list to convert from.</param>
        /// <param name="startIndex">The byte index to start at.</param>
        /// <returns></returns>
        public static Int64 ToInt64(this List<byte> dataBytes, int startIndex)
        {
            return Conversion.ToInt64(dataBytes, startIndex);
        }

        /// <summary>
        /// Allows you to convert a set amount of byte data into it's appropriate 64 bit value.
        /// </summary>
        /// <param name="dataBytes">The byte list to convert from.</param>
        /// <param name="startIndex">The byte index to start at.</param>
        /// <param name="totalBytes">The total number of bytes representing the data.</param>
        /// <returns></returns>
        public static UInt64 ToUInt64(this List<byte> dataBytes, int startIndex, int totalBytes)
        {
            return Conversion.ToUInt64(dataBytes, startIndex, totalBytes);
        }

        public static Int64 ToInt64(this List<byte> dataBytes, int startIndex, int totalBytes)
        {
            return Conversion.ToInt64(dataBytes, startIndex, totalBytes);
        }

        /// <summary>
        /// Reads a bit field from the single byte at byteIndex only, so totalBits beyond what that
        /// byte holds cannot be drawn from later bytes.
        /// </summary>
        public static UInt32 ToUInt32(this List<byte> dataBytes, int byteIndex, int startBitIndex, int totalBits)
        {
            return (UInt32) Conversion.GetBitRangeValue(dataBytes[byteIndex], startBitIndex, totalBits);
        }

        /// <summary>
        /// Splits the specified list into multiple lists using the separator supplied (like a string.Split()).
        /// </summary>
        /// <param name="dataBytes">The contents to be split.</param>
        /// <param name="separator">The byte to separate out the byte list by.</param>
        /// <returns></returns>
        public static List<List<byte>> Split(this List<byte> dataBytes, byte separator, int expectedNumberOfSplits)
        {
            bool isDone = false;
            List<List<byte>> splitList = new List<List<byte>>(expectedNumberOfSplits);
            int startIndex = 0;
            int currentIndex = -1;

            
            
            while (!isDone)
            {
                // Search resumes just past the previous separator, so consecutive separators
                // produce one-byte pieces holding only the separator.
                currentIndex = dataBytes.IndexOf(separator, startIndex);
                
                if (currentIndex != -1)
                {
                    // Create the new list and put it in the list of lists.
                    splitList.Add(dataBytes.GetRange(startIndex, ((currentIndex - startIndex) + 1)));

                    // Set the new startIndex.
                    startIndex = currentIndex + 1;
                    
                    // Ending when the separator is the last byte avoids appending an empty
                    // trailing piece; an empty input list still yields one empty piece.
                    if ((currentIndex == -1) || (startIndex == dataBytes.Count))
                    {
                        isDone = true;
                    }
                }
                else
                {
                    // Add the rest of the data since we are done.
                    splitList.Add(dataBytes.GetRange(startIndex, (dataBytes.Count - startIndex)));
                    isDone = true;
                }
            }
            
            return splitList;
        }

        /// <summary>
        /// Allows you to fetch all the data starting from the specified index to the total count in the byte list.
        /// </summary>
        /// <param name="dataBytes">The byte list to get the data from.</param>
        /// <param name="index">The index to start at.</param>
        /// <returns></returns>
        public static List<byte> GetRange(this List<byte> dataBytes, int index)
        {
            return dataBytes.GetRange(index, (dataBytes.Count - index));
        }

        #endregion Conversion routines
    }
}
