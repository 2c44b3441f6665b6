using System;
using System.IO;
using IMoto;
using MotoService;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each 002 wrapper family as the program reaches it: the loader hands out the wrapper, the
	/// wrapper forwards by name to its class in motoutil or motoequipment.
	/// </summary>
	public class MotoutilTests
	{
		private readonly Loader loader = new Loader(AppDomain.CurrentDomain.BaseDirectory);

		private static string TempPath(string name)
		{
			return Path.Combine(Path.GetTempPath(), "motoutil-tests-" + Guid.NewGuid().ToString("N"), name);
		}

		[Fact]
		public void LogWritesTheLogFile()
		{
			string logFile = TempPath("test.log");
			Moto.Logger.LogFilePath = logFile;
			ILog log = loader.LoadInterface<ILog>();
			Assert.Equal("LogWrapper", log.GetType().Name);
			log.Info("Tag", "written through the wrapper");
			log.Assert("Tag", false, "broken rule");
			((IDisposable)log).Dispose();
			string text = System.IO.File.ReadAllText(logFile);
			Assert.Contains("INFO  [Tag] written through the wrapper", text);
			Assert.Contains("ERROR [Tag] Assertion failed: broken rule", text);
		}

		[Fact]
		public void FileWritesReadsAndFindsFiles()
		{
			IFile file = loader.LoadInterface<IFile>();
			string folder = Path.GetDirectoryName(TempPath("x"));
			string path = file.PathJoin(file.PathJoin(folder, "sub"), "a.txt");
			file.WriteText(path, "hello");
			Assert.True(file.Exists(path));
			Assert.Equal("hello", file.ReadText(path));
			Assert.Equal(5L, file.FileSize(path));
			Assert.Equal(new[] { path }, file.FindFiles("*.txt", folder, true));
			Assert.Empty(file.FindFiles("*.txt", folder, false));
			file.Remove(folder);
			Assert.False(file.Exists(path));
		}
	}
}
