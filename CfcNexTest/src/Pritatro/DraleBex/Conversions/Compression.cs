/*
 * Compresses and decompresses byte lists in one of three formats chosen by compressionType. ZLib
 * passes the bytes to an external Zip class, while Deflate and GZip run the .NET compression
 * streams over a MemoryStream. Each method starts a fresh output list and tests the type in
 * separate if blocks. As a result, a type value outside the three cases returns an empty list. The
 * static ArrayLists are filled only by the two private callbacks.
 */
using System.Runtime;
using System.Collections;
using System.Collections.Generic;


using System.Management;

using System.IO;
using System.IO.Compression;

namespace Pritatro.DraleBex.Conversions
{
    public class Compression
    {
        #region Public Enums

        public enum compressionType { ZLib=0, Deflate=1, GZip=2 };

        #endregion Public Enums

        #region Public Methods
        public static List<byte> compressString(List<byte> decompressedData, compressionType type)
        {
            
            // This list is returned unchanged, and therefore empty, when no branch matches.
            List<byte> compressedData = new List<byte>();
            
            if (type == compressionType.ZLib)
            {
                compressedData.AddRange(EllaNo.Moto.Zip.Compress(decompressedData.ToArray()));
            }

            if (type == compressionType.Deflate)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // The leaveOpen argument is true so that ms stays readable after the deflater
                    // is disposed. Closing the deflater flushes the final compressed block into
                    // ms, and this must happen before ms is read, or the output would be cut
                    // short.
                    using (DeflateStream deflater = new DeflateStream(ms, CompressionMode.Compress, true))
                    {
                        deflater.Write(decompressedData.ToArray(), 0, decompressedData.ToArray().Length);
                        deflater.Close();
                        deflater.Dispose();
                    }

                    // Writing left the position at the end. Without rewinding, the first ReadByte
                    // would return -1 and the result would be empty.
                    ms.Position = 0;

                    int temp;
                    // Copies one byte at a time until ReadByte returns -1 at the end of the
                    // stream.
                    while ((temp = ms.ReadByte()) != -1)
                    {
                        compressedData.Add((byte)temp);
                    }

                    ms.Close();
                    ms.Dispose();
                }
            }

            if (type == compressionType.GZip)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Follows the same steps as Deflate, but GZipStream wraps the deflate data in
                    // a gzip header and trailer, so the output is a few bytes longer.
                    using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        zip.Write(decompressedData.ToArray(), 0, decompressedData.ToArray().Length);
                        zip.Close();
                        zip.Dispose();
                    }

                    ms.Position = 0;
                    int temp;
                    while ((temp = ms.ReadByte()) != -1)
                    {
                        compressedData.Add((byte) temp);
                    }

                    ms.Close();
                    ms.Dispose();
                }
            }

            return compressedData;
        }

        /// <summary>
        /// Static buffers shared by every caller of the class. Only the callbacks below append to
        /// them.
        /// </summary>
        private static System.Collections.ArrayList zLibCompressedData = new System.Collections.ArrayList();
        private static System.Collections.ArrayList zLibUncompressedData = new System.Collections.ArrayList();

        /// <summary>
        /// Reverses compressString, so the input must have been produced with the same
        /// compressionType.
        /// </summary>
        public static List<byte> decompressString(List<byte> compressedData, compressionType type)
        {
            List<byte> decompressedData = new List<byte>();

            if (type == compressionType.ZLib)
            {
                decompressedData.AddRange(EllaNo.Moto.Zip.Extract(compressedData.ToArray()));
            }
            
            if (type == compressionType.Deflate)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(compressedData.ToArray(), 0, compressedData.ToArray().Length);
                    // Rewinds after copying the input in, so the decompressing stream reads from
                    // the first byte.
                    ms.Position = 0;
                    using (DeflateStream deflater = new DeflateStream(ms, CompressionMode.Decompress))
                    {
                        int temp;
                        // The decompressed length is not known beforehand, so bytes are read until
                        // -1 and the list grows as they arrive.
                        while ((temp = deflater.ReadByte()) != -1)
                        {
                            decompressedData.Add((byte)temp);
                        }

                        deflater.Close();
                        deflater.Dispose();
                    }

                    ms.Close();
                    ms.Dispose();
                }
            }

            if (type == compressionType.GZip)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(compressedData.ToArray(), 0, compressedData.ToArray().Length);
                    ms.Position = 0;
                    using (GZipStream zip = new GZipStream(ms, CompressionMode.Decompress))
                    {
                        int temp;
                        while ((temp = zip.ReadByte()) != -1)
                        {
                            decompressedData.Add((byte)temp);
                        }

                        zip.Close();
                        zip.Dispose();
                    }

                    ms.Close();
                    ms.Dispose();
                }
            }

            return decompressedData;
        }

        #endregion Public Methods

        #region Public Callback Functions

        /// <summary>
        /// Appends count bytes of data, starting at startIndex, into the shared ArrayList. For
        /// example, startIndex 4 and count 3 copy data[4], data[5] and data[6], each boxed as an
        /// object.
        /// </summary>
        private static void inflate_DataAvailable(byte[] data, int startIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                zLibUncompressedData.Add(data[i + startIndex]);
            }
        }

        /// <summary>
        /// Same copy as inflate_DataAvailable, but into the compressed-data list.
        /// </summary>
        private static void deflate_DataAvailable(byte[] data, int startIndex, int count)
        {
            for (int i = 0; i < count; i++)
            {
                zLibCompressedData.Add(data[i + startIndex]);
            }
        }

        #endregion Public Callback Functions
    }
    
}
