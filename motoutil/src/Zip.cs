using System.IO;
using System.IO.Compression;
using IMoto;

namespace Moto
{
	/// <summary>
	/// Compression of byte blocks as a zip archive holding one entry.
	/// </summary>
	public class Zip : IZip
	{
		private const string EntryName = "data";

		public byte[] Compress(byte[] data)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (ZipArchive archive = new ZipArchive(output, ZipArchiveMode.Create, true))
				using (Stream entry = archive.CreateEntry(EntryName).Open())
				{
					entry.Write(data, 0, data.Length);
				}
				return output.ToArray();
			}
		}

		/// <summary>
		/// The first entry of the archive.
		/// </summary>
		public byte[] Extract(byte[] data)
		{
			using (ZipArchive archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
			using (Stream entry = archive.Entries[0].Open())
			using (MemoryStream output = new MemoryStream())
			{
				entry.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
