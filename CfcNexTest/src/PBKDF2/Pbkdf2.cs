using System;
using System.Security.Cryptography;
using System.Text;

namespace PBKDF2
{
    /// <summary>
    /// PBKDF2 key derivation (RFC 2898 / RFC 8018) over an HMAC pseudo random function.
    /// </summary>
    public class Pbkdf2
    {
        /// <summary>
        /// Derives one hash-sized block from the UTF-8 password and the salt and returns it as upper
        /// case hex, e.g. 64 hex digits for "SHA256".
        /// </summary>
        /// <param name="algorithm">Hash of the HMAC: "SHA1", "SHA256", "SHA384" or "SHA512".</param>
        /// <param name="password">The password.</param>
        /// <param name="salt">The salt.</param>
        /// <param name="iterations">Iteration count, at least 1.</param>
        public string Pbkdf2HMAC(string algorithm, string password, byte[] salt, long iterations)
        {
            byte[] key = Encoding.UTF8.GetBytes(password);
            using (IPseudoRandomFunction prf = CreatePseudoRandomFunction(algorithm, key))
            {
                return BitConverter.ToString(DeriveBlock(prf, salt, iterations, 1)).Replace("-", "");
            }
        }

        private static IPseudoRandomFunction CreatePseudoRandomFunction(string algorithm, byte[] key)
        {
            switch (algorithm.ToUpperInvariant())
            {
                case "SHA1":
                    return new HMACPseudoRandomFunction<HMACSHA1>(key);
                case "SHA256":
                    return new HMACPseudoRandomFunction<HMACSHA256>(key);
                case "SHA384":
                    return new HMACPseudoRandomFunction<HMACSHA384>(key);
                case "SHA512":
                    return new HMACPseudoRandomFunction<HMACSHA512>(key);
                default:
                    throw new ArgumentException("Unsupported hash algorithm: " + algorithm, "algorithm");
            }
        }

        /// <summary>
        /// Block i of the derived key: U1 = PRF(salt || INT(i)), Uj = PRF(Uj-1), block = U1 xor ... xor Uc.
        /// </summary>
        private static byte[] DeriveBlock(IPseudoRandomFunction prf, byte[] salt, long iterations, int blockIndex)
        {
            byte[] input = new byte[salt.Length + 4];
            Buffer.BlockCopy(salt, 0, input, 0, salt.Length);
            input[salt.Length] = (byte)(blockIndex >> 24);
            input[salt.Length + 1] = (byte)(blockIndex >> 16);
            input[salt.Length + 2] = (byte)(blockIndex >> 8);
            input[salt.Length + 3] = (byte)blockIndex;

            byte[] u = prf.Transform(input);
            byte[] block = (byte[])u.Clone();
            for (long j = 1; j < iterations; j++)
            {
                u = prf.Transform(u);
                for (int k = 0; k < block.Length; k++)
                {
                    block[k] ^= u[k];
                }
            }
            return block;
        }
    }
}
