using System;
using System.Text;

namespace Pritatro.DraleBex.Conversions
{
    public static class Extensions
    {
        /// <summary>
        /// Splits an array into consecutive chunks of length elements; only the last chunk may be
        /// shorter. Example: 10 elements with length 4 give chunks of 4, 4 and 2. length must be
        /// positive or the modulo throws.
        /// </summary>
        public static T[][] Section<T>(this T[] arrayIn, int length)
        {
            bool dataIsDivisible = false;
            if ((arrayIn.Length % length) == 0)
            {
                dataIsDivisible = true;
            }

            // Expected number of arrays in the array (how many sections)?
            int expectedArrayCount = arrayIn.Length / length;

            if (!dataIsDivisible)
            {
                expectedArrayCount++;
            }

            // Create the array arrays
            T[][] sectionedArrays = new T[expectedArrayCount][];

            // Go though each array and create a new array with the 
            // specified length.
            for (int i = 0; i < expectedArrayCount; i++)
            {
                int expectedLength = length;

                if (!dataIsDivisible)
                {
                    if (i == (expectedArrayCount - 1))
                    {
                        // The final chunk takes the remainder, e.g. 10 % 4 = 2.
                        expectedLength = arrayIn.Length % length;
                    }
                }

                // Set the length for the new nested array.
                sectionedArrays[i] = new T[expectedLength];

                // Now lets copy data into the new array from the main buffer.
                // Copy data to new section.
                Array.Copy(arrayIn, i * (length), sectionedArrays[i], 0, expectedLength);
            }

            return sectionedArrays;
        }

        /// <summary>
        /// Replaces the string specified at the given index into the StringBuilder.
        /// 
        /// WARNING: You cannot use this method on StringBuilders that contain null characters
        ///          by default. It will assume you reached the end of the string when it 
        ///          encounters the first instance of a null character. This means strings retrieved
        ///          using the props.GetData() method are the only ones you will be able to use this on.
        /// </summary>
        /// <param name="stringToReplace">The string to replace- this should have its </param>
        /// <param name="replacingString"></param>
        /// <param name="startIndex"></param>
        public static void ReplaceString(this StringBuilder stringToReplace, string replacingString, int startIndex, bool addNullTerminator)
        {
            int nullTerminatorLength = 0;

            if (addNullTerminator)
            {
                nullTerminatorLength = 1;
            }

            // A null replacement leaves the builder untouched rather than throwing.
            if (replacingString == null)
            {
                return;
            }

            // Only Capacity is compared, and startIndex is not counted, so passing this check does
            // not guarantee the writes fit.
            if ((replacingString.Length + nullTerminatorLength) > stringToReplace.Capacity)
            {
                throw new ArgumentException(String.Format("StringBuilder.ReplaceString error: Replacing string length of {0} exceeds string to replace length of {1}.",
                                                          replacingString.Length + nullTerminatorLength, stringToReplace.Capacity), "replacingString");
            }

            // Convert the string into a rudamentary string of chars.
            char[] charArray = replacingString.ToCharArray();

            // Since the startIndex can be a wildcard start index we need to run our index
            // from the startIndex all the way until the length of the string.
            // Now on to copying data into the new buffer- we could use thread safe manipulations here.
            for (int i = startIndex; i < startIndex + charArray.Length; i++)
            {
                stringToReplace[i] = charArray[i - startIndex];
            }

            if (addNullTerminator)
            {
                stringToReplace[startIndex + charArray.Length] = '\0';
            }
        }
    }
}
