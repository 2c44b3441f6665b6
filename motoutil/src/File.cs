using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Moto
{
	/// <summary>
	/// Files and folders of the application's storage. The common storage folder is the folder
	/// named by the environment variable MOTO_STORAGE, or StorageDirName in the machine's common
	/// application data (in the user's application data where that cannot be written).
	/// Callers use the static members (File.PathJoin(...)); FileWrapper creates an instance and
	/// calls the same members by name.
	/// </summary>
	public class File
	{
		private static string storageDirName = "motoservice";
		private static string commonStorageDir;

		public static Stream ReadStream(string filePath)
		{
			return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public static Stream WriteStream(string filePath)
		{
			return WriteStream(filePath, FileMode.Create);
		}

		public static Stream WriteStream(string filePath, FileMode mode)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
			Directory.CreateDirectory(folder);
			return new FileStream(filePath, mode, FileAccess.Write);
		}

		public static void CopyStream(Stream input, Stream output)
		{
			input.CopyTo(output);
		}

		/// <summary>
		/// Copies block by block; each block read passes through the modifier on its way.
		/// </summary>
		public static void CopyStream(Stream input, Stream output, Func<byte[], byte[]> modifier)
		{
			byte[] buffer = new byte[81920];
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				byte[] block = modifier(buffer.Take(read).ToArray());
				output.Write(block, 0, block.Length);
			}
		}

		public static string ReadText(string filePath)
		{
			return System.IO.File.ReadAllText(filePath);
		}

		public static void WriteText(string filePath, string text)
		{
			using (Stream stream = WriteStream(filePath))
			using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
			{
				writer.Write(text);
			}
		}

		public static bool Exists(string filePath)
		{
			return System.IO.File.Exists(filePath) || Directory.Exists(filePath);
		}

		public static long FileSize(string filePath)
		{
			return new FileInfo(filePath).Length;
		}

		public static void Delete(string filePath)
		{
			if (System.IO.File.Exists(filePath))
			{
				System.IO.File.Delete(filePath);
			}
		}

		/// <summary>
		/// Removes the folder with everything in it.
		/// </summary>
		public static void Remove(string folderPath)
		{
			if (Directory.Exists(folderPath))
			{
				Directory.Delete(folderPath, true);
			}
		}

		public static string StorageDirName
		{
			get { return storageDirName; }
			set
			{
				storageDirName = value;
				commonStorageDir = null;
			}
		}

		public static string CommonStorageDir
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("MOTO_STORAGE");
				if (!string.IsNullOrEmpty(dir))
				{
					Directory.CreateDirectory(dir);
					return dir;
				}
				if (commonStorageDir == null)
				{
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), storageDirName);
					try
					{
						Directory.CreateDirectory(dir);
						string probe = Path.Combine(dir, ".write");
						System.IO.File.WriteAllText(probe, string.Empty);
						System.IO.File.Delete(probe);
					}
					catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
					{
						dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), storageDirName);
					}
					Directory.CreateDirectory(dir);
					commonStorageDir = dir;
				}
				return commonStorageDir;
			}
		}

		/// <summary>
		/// A resource's file in the common storage folder: the dots of the name are its folders
		/// ("RFFiles.audiocal", ".cfg" is RFFiles/audiocal.cfg).
		/// </summary>
		public static string ResourceNameToFilePath(string name, string extension)
		{
			string relative = name.Replace('.', Path.DirectorySeparatorChar);
			return Path.Combine(CommonStorageDir, relative) + extension;
		}

		/// <summary>
		/// The resource's file with the first of the extensions that exists, else with the first.
		/// </summary>
		public static string ResourceNameToFilePathMulti(string name, List<string> extensions)
		{
			foreach (string extension in extensions)
			{
				string path = ResourceNameToFilePath(name, extension);
				if (System.IO.File.Exists(path))
				{
					return path;
				}
			}
			return ResourceNameToFilePath(name, extensions.FirstOrDefault() ?? string.Empty);
		}

		/// <summary>
		/// A new empty folder for temporary files.
		/// </summary>
		public static string TempFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), storageDirName + "-" + Uuid());
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string PathJoin(string path1, string path2)
		{
			return Path.Combine(path1, path2);
		}

		/// <summary>
		/// Makes the destination folder hold the same files as the source: copies what is new or
		/// changed and deletes what the source no longer has.
		/// </summary>
		public static void MirrorFiles(string sourcePath, string destinationPath)
		{
			Directory.CreateDirectory(destinationPath);
			HashSet<string> wanted = new HashSet<string>();
			foreach (string source in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories))
			{
				string relative = source.Substring(sourcePath.TrimEnd(Path.DirectorySeparatorChar).Length + 1);
				string destination = Path.Combine(destinationPath, relative);
				wanted.Add(Path.GetFullPath(destination));
				FileInfo from = new FileInfo(source);
				FileInfo to = new FileInfo(destination);
				if (!to.Exists || to.Length != from.Length || to.LastWriteTimeUtc != from.LastWriteTimeUtc)
				{
					Directory.CreateDirectory(to.DirectoryName);
					from.CopyTo(destination, true);
				}
			}
			foreach (string destination in Directory.GetFiles(destinationPath, "*", SearchOption.AllDirectories))
			{
				if (!wanted.Contains(Path.GetFullPath(destination)))
				{
					System.IO.File.Delete(destination);
				}
			}
		}

		public static List<string> FindFiles(string searchPattern, string path, bool recursive)
		{
			if (!Directory.Exists(path))
			{
				return new List<string>();
			}
			return Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).ToList();
		}

		public static string Uuid()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// A uuid-formatted id that is always the same for the same seed.
		/// </summary>
		public static string FakeUid(string seed)
		{
			using (MD5 md5 = MD5.Create())
			{
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(seed ?? string.Empty))).ToString();
			}
		}

		public static void FileCopy(string source, string destination, bool overwrite)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
			System.IO.File.Copy(source, destination, overwrite);
		}

		/// <summary>
		/// The programs beside this one: the .exe files of the program folder.
		/// </summary>
		public static List<string> FindApps()
		{
			return FindFiles("*.exe", AppDomain.CurrentDomain.BaseDirectory, false);
		}
	}
}
