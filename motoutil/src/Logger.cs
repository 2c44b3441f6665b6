using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using IMoto;

namespace Moto
{
	/// <summary>
	/// The application log: every line goes to the log file (Logs/motoservice.log in the common
	/// storage folder, or the file named by the environment variable MOTO_LOG), to a memory log of
	/// the latest lines, and, from INFO up, to the console. The state is shared by all instances:
	/// LogWrapper creates one and calls its members by name.
	/// </summary>
	public class Logger : IDisposable
	{
		private const int MemoryLines = 2000;
		private static readonly object logLock = new object();
		private static readonly Queue<string> memoryLog = new Queue<string>();
		private static StreamWriter writer;
		private static string logFilePath;

		/// <summary>
		/// The file the log is written to.
		/// </summary>
		public static string LogFilePath
		{
			get
			{
				if (logFilePath == null)
				{
					logFilePath = Environment.GetEnvironmentVariable("MOTO_LOG");
					if (string.IsNullOrEmpty(logFilePath))
					{
						logFilePath = Path.Combine(Path.Combine(File.CommonStorageDir, "Logs"), "motoservice.log");
					}
				}
				return logFilePath;
			}
			set
			{
				lock (logLock)
				{
					Dispose();
					logFilePath = value;
				}
			}
		}

		public static void Assert(string tag, bool value, string message)
		{
			if (!value)
			{
				Log(LogLevel.ERROR, tag, "Assertion failed: " + message);
			}
		}

		public static void Critical(string tag, string message)
		{
			Log(LogLevel.ERROR, tag, "CRITICAL: " + message);
		}

		public static void Error(string tag, string message)
		{
			Log(LogLevel.ERROR, tag, message);
		}

		public static void Warning(string tag, string message)
		{
			Log(LogLevel.WARN, tag, message);
		}

		public static void Info(string tag, string message)
		{
			Log(LogLevel.INFO, tag, message);
		}

		public static void Debug(string tag, string message)
		{
			Log(LogLevel.DEBUG, tag, message);
		}

		public static void Verbose(string tag, string message)
		{
			Log(LogLevel.TRACE, tag, message);
		}

		public static void Log(LogLevel level, string tag, string message)
		{
			string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-5} [{2}] {3}", DateTime.Now, level, tag, message);
			lock (logLock)
			{
				memoryLog.Enqueue(line);
				while (memoryLog.Count > MemoryLines)
				{
					memoryLog.Dequeue();
				}
				if (level >= LogLevel.INFO)
				{
					Console.WriteLine(line);
				}
				try
				{
					if (writer == null)
					{
						Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogFilePath)));
						writer = new StreamWriter(LogFilePath, true, new UTF8Encoding(false)) { AutoFlush = true };
					}
					writer.WriteLine(line);
				}
				catch (IOException e)
				{
					Console.Error.WriteLine("Cannot write log file {0}: {1}", LogFilePath, e.Message);
				}
				catch (UnauthorizedAccessException e)
				{
					Console.Error.WriteLine("Cannot write log file {0}: {1}", LogFilePath, e.Message);
				}
			}
		}

		/// <summary>
		/// Writes the memory log into a report file in the folder and returns the file's path.
		/// </summary>
		public static string GenerateErrorReport(string folder, string tag)
		{
			Directory.CreateDirectory(folder);
			string report = Path.Combine(folder, string.Format("ErrorReport_{0}_{1:yyyyMMdd_HHmmss}.txt", tag, DateTime.Now));
			System.IO.File.WriteAllText(report, OutputMemoryLog());
			Log(LogLevel.INFO, tag, "Error report written to " + report);
			return report;
		}

		public static string OutputMemoryLog()
		{
			lock (logLock)
			{
				return string.Join(Environment.NewLine, memoryLog.ToArray());
			}
		}

		/// <summary>
		/// Shows the memory log in a window, or prints it where no display exists.
		/// </summary>
		public static void ShowLogViewer()
		{
			if (!User.HasDisplay)
			{
				Console.WriteLine(OutputMemoryLog());
				return;
			}
			using (Form form = new Form { Text = "Log", Width = 900, Height = 600 })
			{
				form.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = OutputMemoryLog() });
				form.ShowDialog();
			}
		}

		/// <summary>
		/// Closes the log file; the next line opens it again.
		/// </summary>
		public static void Dispose()
		{
			lock (logLock)
			{
				if (writer != null)
				{
					writer.Dispose();
					writer = null;
				}
			}
		}

		void IDisposable.Dispose()
		{
			Dispose();
		}
	}

	/// <summary>
	/// The log as callers name it (Log.Info(...)): the same static members as Logger.
	/// </summary>
	public class Log : Logger
	{
	}
}
