using System;
using System.Security.Cryptography;
using System.Text;

namespace CfcNexTest.Data
{
    /// <summary>
    /// Generates subsidy lock codes: strings of decimal digits drawn from a cryptographic random
    /// number generator, each digit equally likely.
    /// </summary>
    public class SubsidyLockRandomGenerator
    {
        private readonly RandomNumberGenerator rng;

        private SubsidyLockRandomGenerator(RandomNumberGenerator rng)
        {
            this.rng = rng;
        }

        public static SubsidyLockRandomGenerator CreateSubsidyLockRandomGenerator()
        {
            return new SubsidyLockRandomGenerator(RandomNumberGenerator.Create());
        }

        /// <summary>
        /// Returns a lock code of length decimal digits. On failure (length below 1) the code is empty
        /// and error holds the reason; otherwise error is empty.
        /// </summary>
        public string NextKey(int length, out string error)
        {
            error = string.Empty;
            if (length < 1)
            {
                error = string.Format("Invalid lock code length {0}", length);
                return string.Empty;
            }

            StringBuilder key = new StringBuilder(length);
            byte[] oneByte = new byte[1];
            while (key.Length < length)
            {
                rng.GetBytes(oneByte);
                // 250 is the largest multiple of 10 below 256; larger bytes are drawn again so that
                // every digit is equally likely.
                if (oneByte[0] < 250)
                {
                    key.Append((char)('0' + oneByte[0] % 10));
                }
            }
            return key.ToString();
        }
    }
}
