using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IMoto;

namespace Moto
{
	/// <summary>
	/// Encryption, hashes and secret codes. Encrypt/Decrypt use AES-256-CBC (PKCS7) with the
	/// SHA-256 of the given key; without a given IV a random one leads the encrypted data.
	/// EncryptString, DecryptString and the secret codes use this installation's own key, kept in
	/// security.key in the common storage folder (made on first use).
	/// </summary>
	public class Security
	{
		private const int SaltLength = 16;
		private const int HashIterations = 10000;
		private static readonly object keyLock = new object();
		private static byte[] installationKey;

		private static Aes CreateAes(byte[] key)
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			using (SHA256 sha = SHA256.Create())
			{
				aes.Key = sha.ComputeHash(key);
			}
			return aes;
		}

		public static void Encrypt(byte[] key, CryptoType type, Stream inputData, Stream outputData)
		{
			byte[] iv = RandomBytes(16);
			outputData.Write(iv, 0, iv.Length);
			Encrypt(key, iv, type, inputData, outputData);
		}

		public static void Decrypt(byte[] key, CryptoType type, Stream inputData, Stream outputData)
		{
			byte[] iv = new byte[16];
			if (inputData.Read(iv, 0, iv.Length) != iv.Length)
			{
				throw new CryptographicException("Encrypted data too short");
			}
			Decrypt(key, iv, type, inputData, outputData);
		}

		/// <summary>
		/// Writes the encrypted input to the output, which stays open.
		/// </summary>
		public static void Encrypt(byte[] key, byte[] hardcodedIv, CryptoType type, Stream inputData, Stream outputData)
		{
			using (Aes aes = CreateAes(key))
			using (ICryptoTransform transform = aes.CreateEncryptor(aes.Key, hardcodedIv))
			{
				Transform(transform, inputData, outputData);
			}
		}

		/// <summary>
		/// Writes the decrypted input to the output, which stays open.
		/// </summary>
		public static void Decrypt(byte[] key, byte[] hardcodedIv, CryptoType type, Stream inputData, Stream outputData)
		{
			using (Aes aes = CreateAes(key))
			using (ICryptoTransform transform = aes.CreateDecryptor(aes.Key, hardcodedIv))
			{
				Transform(transform, inputData, outputData);
			}
		}

		private static void Transform(ICryptoTransform transform, Stream inputData, Stream outputData)
		{
			byte[] input;
			using (MemoryStream all = new MemoryStream())
			{
				inputData.CopyTo(all);
				input = all.ToArray();
			}
			byte[] output = transform.TransformFinalBlock(input, 0, input.Length);
			outputData.Write(output, 0, output.Length);
		}

		public static byte[] RandomBytes(int length)
		{
			byte[] bytes = new byte[length];
			using (RandomNumberGenerator random = RandomNumberGenerator.Create())
			{
				random.GetBytes(bytes);
			}
			return bytes;
		}

		/// <summary>
		/// A salted PBKDF2 hash: "salt:hash", both base64.
		/// </summary>
		public static string Hash(string input)
		{
			byte[] salt = RandomBytes(SaltLength);
			return System.Convert.ToBase64String(salt) + ":" + System.Convert.ToBase64String(Pbkdf2(input, salt));
		}

		public static bool HashCheck(string input, string existingHash)
		{
			string[] parts = (existingHash ?? string.Empty).Split(':');
			if (parts.Length != 2)
			{
				return false;
			}
			try
			{
				return Pbkdf2(input, System.Convert.FromBase64String(parts[0])).SequenceEqual(System.Convert.FromBase64String(parts[1]));
			}
			catch (FormatException)
			{
				return false;
			}
		}

		private static byte[] Pbkdf2(string input, byte[] salt)
		{
			using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(input), salt, HashIterations))
			{
				return derive.GetBytes(32);
			}
		}

		/// <summary>
		/// The code for a text: its UTF-8 bytes XOR this installation's key stream, in hex.
		/// SecretCodeCheck gives the text back.
		/// </summary>
		public static string SecretCode(string input)
		{
			return BitConverter.ToString(Xor(Encoding.UTF8.GetBytes(input))).Replace("-", string.Empty);
		}

		/// <summary>
		/// The text of a code made by SecretCode; empty for what is no such code.
		/// </summary>
		public static string SecretCodeCheck(string code)
		{
			if (code == null || code.Length % 2 != 0 || !code.All(Uri.IsHexDigit))
			{
				return string.Empty;
			}
			byte[] bytes = Enumerable.Range(0, code.Length / 2).Select(i => System.Convert.ToByte(code.Substring(i * 2, 2), 16)).ToArray();
			return Encoding.UTF8.GetString(Xor(bytes));
		}

		public static string SecretDateCode(DateTime input)
		{
			return SecretCode(input.ToString("yyyyMMddHHmmss"));
		}

		/// <summary>
		/// The date of a code made by SecretDateCode; DateTime.MinValue for what is no such code.
		/// </summary>
		public static DateTime SecretDateCodeCheck(string code)
		{
			DateTime date;
			return DateTime.TryParseExact(SecretCodeCheck(code), "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out date) ? date : DateTime.MinValue;
		}

		private static byte[] Xor(byte[] data)
		{
			byte[] stream;
			using (SHA256 sha = SHA256.Create())
			{
				stream = sha.ComputeHash(InstallationKey);
			}
			return data.Select((b, i) => (byte)(b ^ stream[i % stream.Length])).ToArray();
		}

		/// <summary>
		/// The lower-case hex MD5 of the bytes.
		/// </summary>
		public static string GetMD5Hash(byte[] inputBytes)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(inputBytes)).Replace("-", string.Empty).ToLowerInvariant();
			}
		}

		public static string EncryptString(string plaintextString)
		{
			using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(plaintextString)))
			using (MemoryStream output = new MemoryStream())
			{
				Encrypt(InstallationKey, CryptoType.PLAIN, input, output);
				return System.Convert.ToBase64String(output.ToArray());
			}
		}

		public static string DecryptString(string encryptedString)
		{
			using (MemoryStream input = new MemoryStream(System.Convert.FromBase64String(encryptedString)))
			using (MemoryStream output = new MemoryStream())
			{
				Decrypt(InstallationKey, CryptoType.PLAIN, input, output);
				return Encoding.UTF8.GetString(output.ToArray());
			}
		}

		/// <summary>
		/// True when every assembly this program loaded from a file comes from the program folder
		/// or the runtime's own folder.
		/// </summary>
		public static bool IntegrityCheck()
		{
			string programFolder = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar);
			string runtimeFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location))
				.Select(a => Path.GetDirectoryName(Path.GetFullPath(a.Location)))
				.All(folder => folder.StartsWith(programFolder) || folder.StartsWith(Path.GetDirectoryName(runtimeFolder)) || folder.Contains("gac") || folder.Contains("GAC"));
		}

		private static byte[] InstallationKey
		{
			get
			{
				lock (keyLock)
				{
					if (installationKey == null)
					{
						string keyFile = Path.Combine(File.CommonStorageDir, "security.key");
						if (!System.IO.File.Exists(keyFile))
						{
							System.IO.File.WriteAllBytes(keyFile, RandomBytes(32));
						}
						installationKey = System.IO.File.ReadAllBytes(keyFile);
					}
					return installationKey;
				}
			}
		}
	}
}
