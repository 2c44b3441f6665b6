/*
 * Exposes file, stream, path, folder, identifier and app-listing helpers by forwarding every call
 * through the inherited reflection Invoke to a type whose simple name matches "File" without
 * regard to case. The constructor only records that name; the target type is found later by
 * LoadFrom. Each method passes its arguments unchanged and casts the returned object to its
 * declared type. The target method is picked by name and argument count, so each overload here
 * reaches the target overload with the same number of parameters.
 */
using System;
using IMoto;
using System.IO;
using System.Collections.Generic;

namespace TorneTo
{
	public class FileWrapper : Wrapper, IFile
	{
		private string TAG  { get { return GetType().FullName; } }

		public FileWrapper() : base()
		{
			DefaultAssemblyName = "motoutil";
			WrappedTypeName = "File";
			IsStatic = true;
		}

		public Stream ReadStream(string filePath)
		{
			return (Stream)Invoke("ReadStream", filePath);
		}
		public Stream WriteStream(string filePath)
		{
			return (Stream)Invoke("WriteStream", filePath);
		}
		/// <summary>
		/// Two arguments select the target's two-parameter WriteStream, while the overload above
		/// selects the one-parameter version.
		/// </summary>
		public Stream WriteStream(string filePath, FileMode mode)
		{
			return (Stream)Invoke("WriteStream", filePath, mode);
		}
		public void CopyStream(Stream input, Stream output)
		{
			Invoke("CopyStream", input, output);
		}
		public void CopyStream(Stream input, Stream output, Func<byte[], byte[]> modifier)
		{
			Invoke("CopyStream", input, output, modifier);
		}
		public string ReadText(string filePath)
		{
			return (string)Invoke("ReadText", filePath);
		}
		public void WriteText(string filePath, string text)
		{
			Invoke("WriteText", filePath, text);
		}
		public bool Exists(string filePath)
		{
			// The boxed result is unboxed to bool, so a null or non-bool return raises an
			// exception instead of yielding false.
			return (bool)Invoke("Exists", filePath);
		}
		public long FileSize(string filePath)
		{
			return (long)Invoke("FileSize", filePath);
		}
		public void Delete(string filePath)
		{
			Invoke("Delete", filePath);
		}
		public void Remove(string folderPath)
		{
			Invoke("Remove", folderPath);
		}

		public string StorageDirName
		{
			// Properties are reached through the accessor method names get_ and set_, which is how
			// a property's accessors appear to reflection.
			get { return (string)Invoke("get_StorageDirName"); }
			set { Invoke("set_StorageDirName", value); }
		}

		public string CommonStorageDir
		{
			get { return (string)Invoke("get_CommonStorageDir"); }
		}

		public string ResourceNameToFilePath(string name, string extension)
		{
			return (string)Invoke("ResourceNameToFilePath", name, extension);
		}

		public string ResourceNameToFilePathMulti(string name, List<string> extensions)
		{
			return (string)Invoke("ResourceNameToFilePathMulti", name, extensions);
		}

		public string TempFolder()
		{
			return (string)Invoke("TempFolder");
		}

		public string PathJoin(string path1, string path2)
		{
			return (string)Invoke("PathJoin", path1, path2);
		}

		public void MirrorFiles(string sourcePath, string destinationPath)
		{
			Invoke("MirrorFiles", sourcePath, destinationPath);
		}

		public List<string> FindFiles(string searchPattern, string path, bool recursive)
		{
			return (List<string>)Invoke("FindFiles", searchPattern, path, recursive);
		}

		public string Uuid()
		{
			return (string)Invoke("Uuid");
		}

		public string FakeUid(string seed)
		{
			return (string)Invoke("FakeUid", seed);
		}

		public void FileCopy(string source, string destination, bool overwrite)
		{
			Invoke("FileCopy", source, destination, overwrite);
		}

		public List<string> FindApps()
		{
			return (List<string>)Invoke("FindApps");
		}
	}
}
