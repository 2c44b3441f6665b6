// Stand-in for the hardware security token (the USB dongle on the service station). The device
// holds its id, the station's IP address, location, source type and bench id, and a secret key,
// all read from a state file of "key=value" lines: the file named by the environment variable
// HW_TOKEN, else token.txt in the program's folder. No file means no token plugged in. The device
// signs (HMAC-SHA256) and decrypts (AES-256-CBC, the IV in front of the cipher text) with its key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Token
{
    public class Dongle
    {
        public const string StateSetting = "HW_TOKEN";

        public string Id { get; private set; }
        public string IpAddress { get; private set; }
        public string Location { get; private set; }
        public string SourceType { get; private set; }
        public string BenchId { get; private set; }
        private byte[] key;

        /// <summary>
        /// The token plugged in, or null when there is none.
        /// </summary>
        public static Dongle Open()
        {
            string path = Environment.GetEnvironmentVariable(StateSetting);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "token.txt");
            }
            if (!File.Exists(path))
            {
                return null;
            }
            var state = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && !line.StartsWith("#"))
                {
                    state[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return new Dongle
            {
                Id = state["id"],
                IpAddress = state["ip"],
                Location = state["location"],
                SourceType = state["source_type"],
                BenchId = state["bench_id"],
                key = HexToBytes(state["key"]),
            };
        }

        public byte[] Sign(byte[] data)
        {
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        /// <summary>
        /// Throws CryptographicException when the cipher text was not made with this token's key.
        /// </summary>
        public byte[] Decrypt(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = Sub(cipherText, 0, 16);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return decryptor.TransformFinalBlock(cipherText, 16, cipherText.Length - 16);
                }
            }
        }

        public static byte[] HexToBytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        private static byte[] Sub(byte[] data, int start, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(data, start, part, 0, length);
            return part;
        }
    }
}
