/*
 * Forwards logging at each severity, error-report generation, memory-log output and log-viewer
 * display to a type named "Logger", passing tag and message through unchanged.
 */
using System;
using IMoto;

namespace TorneTo
{
	public class LogWrapper : Wrapper, ILog, IDisposable
	{
		private string TAG  { get { return GetType().FullName; } }

		public LogWrapper() : base()
		{
			DefaultAssemblyName = "motoutil";
			WrappedTypeName = "Logger";
			IsStatic = true;
		}

		public void Assert(string tag, bool value, string message)
		{
			Invoke("Assert", tag, value, message);
		}
		public void Critical(string tag, string message)
		{
			Invoke("Critical", tag, message);
		}
		public void Error(string tag, string message)
		{
			Invoke("Error", tag, message);
		}
		public void Warning(string tag, string message)
		{
			Invoke("Warning", tag, message);
		}
		public void Info(string tag, string message)
		{
			Invoke("Info", tag, message);
		}
		public void Debug(string tag, string message)
		{
			Invoke("Debug", tag, message);
		}
		public void Verbose(string tag, string message)
		{
			Invoke("Verbose", tag, message);
		}
		public void Log(LogLevel level, string tag, string message)
		{
			Invoke("Log", level, tag, message);
		}
		public string GenerateErrorReport(string folder, string tag)
		{
			return (string)Invoke("GenerateErrorReport", folder, tag);
		}
		public string OutputMemoryLog()
		{
			return (string)Invoke("OutputMemoryLog");
		}
		public void ShowLogViewer()
		{
			Invoke("ShowLogViewer");
		}
		/// <summary>
		/// Because this class also implements IDisposable, "Dispose" is among the WrappedMethods
		/// names, so verification accepts only a target type with a public Dispose; this call
		/// forwards disposal to the wrapped object.
		/// </summary>
		public void Dispose()
		{
			Invoke("Dispose");
		}
	}
}
