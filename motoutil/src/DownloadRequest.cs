using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using IMoto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Moto
{
	/// <summary>
	/// A request for files to download, kept as JSON ({"AppName", "AppVersion", "FormatVersion",
	/// "RequestType", "Downloads": [{"Name", "Url", "LocalFile", "Unzip", "CreateFolder"}]}). Send
	/// downloads the files in the background: each to its local file, and an archive to be
	/// unzipped into its own folder (with CreateFolder: the archive's name without ".zip")
	/// or else beside it.
	/// </summary>
	public class DownloadRequest
	{
		private static string TAG { get { return "Moto.DownloadRequest"; } }

		public DownloadRequest()
		{
			Credentials = Login.BlankLogin;
			AppName = "motoservice";
			Assembly program = Assembly.GetEntryAssembly();
			AppVersion = program != null ? program.GetName().Version.ToString() : string.Empty;
			FormatVersion = "1";
			RequestType = "Download";
			Downloads = new List<SortedList<string, string>>();
		}

		public Login Credentials { get; private set; }
		public string AppName { get; private set; }
		public string AppVersion { get; private set; }
		public string FormatVersion { get; private set; }
		public string RequestType { get; private set; }
		public List<SortedList<string, string>> Downloads { get; private set; }

		/// <summary>
		/// Downloads are done by this program itself, so a request can always be taken.
		/// </summary>
		public bool Available
		{
			get { return true; }
		}

		public string Json
		{
			get
			{
				return JsonConvert.SerializeObject(new { AppName, AppVersion, FormatVersion, RequestType, Downloads }, Formatting.Indented);
			}
		}

		public void AddDownload(string name, string remoteUrl, string localFile, bool unzip, bool createFolder)
		{
			Downloads.Add(new SortedList<string, string>
			{
				{ "Name", name },
				{ "Url", remoteUrl },
				{ "LocalFile", localFile },
				{ "Unzip", unzip.ToString() },
				{ "CreateFolder", createFolder.ToString() },
			});
		}

		public void Load(string jsonContent)
		{
			JObject request = JObject.Parse(jsonContent);
			AppName = (string)request["AppName"] ?? AppName;
			AppVersion = (string)request["AppVersion"] ?? AppVersion;
			FormatVersion = (string)request["FormatVersion"] ?? FormatVersion;
			RequestType = (string)request["RequestType"] ?? RequestType;
			Downloads = request["Downloads"] != null ? request["Downloads"].ToObject<List<SortedList<string, string>>>() : new List<SortedList<string, string>>();
		}

		public void Send()
		{
			List<SortedList<string, string>> downloads = Downloads.ToList();
			Thread.RunThread(() =>
			{
				foreach (SortedList<string, string> download in downloads)
				{
					try
					{
						Fetch(download);
					}
					catch (System.Exception e)
					{
						Logger.Error(TAG, string.Format("Download {0} failed: {1}", download["Name"], e.Message));
					}
				}
			});
		}

		private static void Fetch(SortedList<string, string> download)
		{
			string localFile = download["LocalFile"];
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localFile)));
			using (System.Net.WebClient client = new System.Net.WebClient())
			{
				client.DownloadFile(download["Url"], localFile + ".dl");
			}
			File.Delete(localFile);
			System.IO.File.Move(localFile + ".dl", localFile);
			if (bool.Parse(download["Unzip"]))
			{
				bool createFolder = bool.Parse(download["CreateFolder"]);
				string folder = createFolder ? Path.ChangeExtension(localFile, null) : Path.GetDirectoryName(Path.GetFullPath(localFile));
				using (ZipArchive archive = ZipFile.OpenRead(localFile))
				{
					foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Name.Length > 0))
					{
						string target = Path.Combine(folder, entry.FullName);
						Directory.CreateDirectory(Path.GetDirectoryName(target));
						entry.ExtractToFile(target, true);
					}
				}
			}
			Logger.Info(TAG, string.Format("Downloaded {0} to {1}", download["Name"], localFile));
		}
	}
}
