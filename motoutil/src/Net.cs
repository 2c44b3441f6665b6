using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Moto
{
	/// <summary>
	/// Plain web access. The time reference for NistTimeOffset is the web server named by the
	/// environment variable MOTO_TIME_URL (its Date header), else https://www.nist.gov.
	/// </summary>
	public class Net
	{
		public static string WebRequest(string url)
		{
			using (System.Net.WebClient client = new System.Net.WebClient())
			{
				return client.DownloadString(url);
			}
		}

		/// <summary>
		/// The reference time minus this machine's time.
		/// </summary>
		public static TimeSpan NistTimeOffset()
		{
			string url = Environment.GetEnvironmentVariable("MOTO_TIME_URL");
			System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(string.IsNullOrEmpty(url) ? "https://www.nist.gov" : url);
			request.Method = "HEAD";
			using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
			{
				return DateTime.Parse(response.Headers["Date"]).ToUniversalTime() - DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Opens the page in the system's browser.
		/// </summary>
		public static void Browser(string url)
		{
			Process.Start(url);
		}

		public static long CheckSize(string url)
		{
			return CheckSize(url, new SortedList<string, string>());
		}

		/// <summary>
		/// The size the server gives for the file (its Content-Length), -1 when it gives none.
		/// </summary>
		public static long CheckSize(string url, SortedList<string, string> headers)
		{
			System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
			request.Method = "HEAD";
			foreach (KeyValuePair<string, string> header in headers)
			{
				request.Headers[header.Key] = header.Value;
			}
			using (System.Net.WebResponse response = request.GetResponse())
			{
				return response.ContentLength;
			}
		}

		/// <summary>
		/// Records that a screen was shown (in the log).
		/// </summary>
		public static void WebHit(string screen)
		{
			Logger.Debug("Moto.Net", "Screen shown: " + screen);
		}
	}
}
