using System;
using System.Collections.Generic;
using System.Linq;
using QualcommCommands;
using Xunit;

namespace Tests
{
	public class QualcommTests
	{
		static List<byte> Hex(string hex)
		{
			return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToList();
		}

		[Fact]
		public void CrcOfEachFramedLiteralIsItsTailLowByteFirst()
		{
			// The four framed diag literals of the tree: payload, CRC low byte first, then 0x7E.
			string[] frames =
			{
				"290400893E7E",
				"290700E1147E",
				"4B0B008040400500000000E9B57E",
				"4B0B69000200123400000000000001000000000000000400000000000000020000000500000002000000000000000A00000090FFFFFFFFFFFFFFF1597E",
			};
			foreach (string frame in frames)
			{
				List<byte> bytes = Hex(frame);
				ushort crc = QualcommCRC.CalculateCRC(bytes, bytes.Count - 3);
				Assert.Equal(bytes[bytes.Count - 3], (byte)(crc & 0xFF));
				Assert.Equal(bytes[bytes.Count - 2], (byte)(crc >> 8));
			}
		}
	}
}
