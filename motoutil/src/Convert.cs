using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IMoto;

namespace Moto
{
	/// <summary>
	/// Conversions between text, bytes, streams and serial numbers. Callers use the static members
	/// (Moto.Convert.HexToBytes(...)); the loader serves an instance as IConvert.
	/// </summary>
	public class Convert : IConvert
	{
		public static byte[] AsciiToBytes(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		public static string BytesToAscii(byte[] bytes)
		{
			return Encoding.ASCII.GetString(bytes);
		}

		/// <summary>
		/// Upper-case hex, two digits a byte, no separators.
		/// </summary>
		public static string BytesToHex(byte[] bytes)
		{
			return BitConverter.ToString(bytes).Replace("-", string.Empty);
		}

		public static Stream BytesToStream(byte[] bytes)
		{
			return new MemoryStream(bytes);
		}

		/// <summary>
		/// A 14-digit IMEI with its Luhn check digit appended; any other input as it is.
		/// </summary>
		public static string CalculateCheckDigit(string serialNumber)
		{
			if (serialNumber == null || serialNumber.Length != 14 || !serialNumber.All(char.IsDigit))
			{
				return serialNumber;
			}
			int sum = 0;
			for (int i = 0; i < 14; i++)
			{
				int digit = serialNumber[i] - '0';
				if (i % 2 == 1)
				{
					digit *= 2;
					digit = digit > 9 ? digit - 9 : digit;
				}
				sum += digit;
			}
			return serialNumber + ((10 - sum % 10) % 10).ToString();
		}

		/// <summary>
		/// The bytes of hex text (white space ignored).
		/// </summary>
		public static byte[] HexToBytes(string hex)
		{
			string digits = new string((hex ?? string.Empty).Where(c => !char.IsWhiteSpace(c)).ToArray());
			if (digits.Length % 2 != 0)
			{
				throw new FormatException("Odd number of hex digits: " + hex);
			}
			return Enumerable.Range(0, digits.Length / 2).Select(i => System.Convert.ToByte(digits.Substring(i * 2, 2), 16)).ToArray();
		}

		/// <summary>
		/// All the stream's bytes, from its start where it can seek.
		/// </summary>
		public static byte[] StreamToBytes(Stream stream)
		{
			MemoryStream memory = stream as MemoryStream;
			if (memory != null)
			{
				return memory.ToArray();
			}
			if (stream.CanSeek)
			{
				stream.Position = 0;
			}
			using (MemoryStream copy = new MemoryStream())
			{
				stream.CopyTo(copy);
				return copy.ToArray();
			}
		}

		/// <summary>
		/// The pseudo-ESN of a MEID (14 hex digits; a 15th, the check digit, is left out): 0x80
		/// followed by the low 24 bits of the SHA-1 of the MEID's 7 bytes, as 8 upper-case hex digits.
		/// </summary>
		public static string ToPEsn(string meid)
		{
			string digits = meid.Trim();
			if (digits.Length == 15)
			{
				digits = digits.Substring(0, 14);
			}
			using (SHA1 sha = SHA1.Create())
			{
				byte[] hash = sha.ComputeHash(HexToBytes(digits));
				return "80" + BytesToHex(hash.Skip(hash.Length - 3).ToArray());
			}
		}

		/// <summary>
		/// IMEI for 14 or 15 decimal digits, MEID for 14 or 15 hex digits, else MSN.
		/// </summary>
		public static SerialNumberType ToSerialNumberType(string serialNumber)
		{
			string text = (serialNumber ?? string.Empty).Trim();
			if ((text.Length == 14 || text.Length == 15) && text.All(char.IsDigit))
			{
				return SerialNumberType.IMEI;
			}
			if ((text.Length == 14 || text.Length == 15) && text.All(Uri.IsHexDigit))
			{
				return SerialNumberType.MEID;
			}
			return SerialNumberType.MSN;
		}

		/// <summary>
		/// The two bytes of the value, most significant first.
		/// </summary>
		public static byte[] UShortToBytes(ushort value)
		{
			return new[] { (byte)(value >> 8), (byte)value };
		}

		/// <summary>
		/// "Name{Key=Value, Key=Value}".
		/// </summary>
		public static string ToString(string name, List<KeyValuePair<string, object>> values)
		{
			return name + "{" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}";
		}

		byte[] IConvert.AsciiToBytes(string text) { return AsciiToBytes(text); }
		string IConvert.BytesToAscii(byte[] bytes) { return BytesToAscii(bytes); }
		string IConvert.BytesToHex(byte[] bytes) { return BytesToHex(bytes); }
		Stream IConvert.BytesToStream(byte[] bytes) { return BytesToStream(bytes); }
		string IConvert.CalculateCheckDigit(string serialNumber) { return CalculateCheckDigit(serialNumber); }
		byte[] IConvert.HexToBytes(string hex) { return HexToBytes(hex); }
		byte[] IConvert.StreamToBytes(Stream stream) { return StreamToBytes(stream); }
		string IConvert.ToPEsn(string meid) { return ToPEsn(meid); }
		SerialNumberType IConvert.ToSerialNumberType(string serialNumber) { return ToSerialNumberType(serialNumber); }
		byte[] IConvert.UShortToBytes(ushort value) { return UShortToBytes(value); }
		string IConvert.ToString(string name, List<KeyValuePair<string, object>> values) { return ToString(name, values); }
	}
}
