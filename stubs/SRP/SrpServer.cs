// Stand-in for the SRP server of the service back end (005 PelvoMex). It works on its own data:
//   data/accounts.json       users: name, password, shopId, regionCode, capability (';'-separated use cases)
//   data/client.json         the newest client: version, file (served from data/files)
//   data/matrices/<kind>/    plain JSON matrices (kind upgrade, triage, all); at start each is written
//                            to the store in the client's .json.msu format, "${SRP}" replaced by the
//                            server's address
//   data/files/              the files the matrices name; "x.zip" of a folder x and "x.gz" of a
//                            file x are packed when asked for
// and keeps what it receives in the store folder: stations.txt (stationId;user;shopId;macId),
// logs/<logType>/ (uploaded logs), tokens.txt (SOA tokens handed out).
// Requests are JSON objects of strings with the user's credentials (username, password), or
// multipart uploads with HTTP basic authentication; replies are JSON objects of strings with a
// status (SUCCESS or FAILURE) and, on failure, a message.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace SRP
{
	public class SrpServer : IDisposable
	{
		private static readonly Dictionary<string, string> MatrixEndpoints = new Dictionary<string, string>
		{
			{ "/SRPUpgradeMatrixVerification", "upgrade" },
			{ "/SRPTriageMatrixVerification", "triage" },
			{ "/SRPMSAllCarrierMatrixVerificationService", "all" },
		};

		private readonly string dataDir;
		private readonly string storeDir;
		private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
		private readonly object storeLock = new object();
		private HttpListener listener;

		public SrpServer(string dataDir, string storeDir)
		{
			this.dataDir = Path.GetFullPath(dataDir);
			this.storeDir = Path.GetFullPath(storeDir);
		}

		public string BaseUrl { get; private set; }

		/// <summary>
		/// Listens on 127.0.0.1:port (0 takes a free port) and builds the matrix files.
		/// </summary>
		public void Start(int port)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			BaseUrl = "http://127.0.0.1:" + port + "/";
			Directory.CreateDirectory(storeDir);
			foreach (string kind in MatrixEndpoints.Values)
			{
				BuildMatrices(kind);
			}
			listener = new HttpListener();
			listener.Prefixes.Add(BaseUrl);
			listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "SRP" }.Start();
		}

		public void Dispose()
		{
			if (listener != null)
			{
				listener.Close();
				listener = null;
			}
		}

		/// <summary>
		/// The client's matrix format: the MD5 of the body in hex, the MD5 of the client's fake MAC
		/// id ("5D9A1E") in hex, then the body with every byte inverted.
		/// </summary>
		private void BuildMatrices(string kind)
		{
			string source = Path.Combine(dataDir, "matrices", kind);
			string target = Path.Combine(storeDir, "matrices", kind);
			Directory.CreateDirectory(target);
			foreach (string file in Directory.GetFiles(source, "*.json"))
			{
				byte[] body = Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("${SRP}", BaseUrl.TrimEnd('/')));
				using (var output = File.Create(Path.Combine(target, Path.GetFileNameWithoutExtension(file) + ".json.msu")))
				{
					byte[] header = Encoding.UTF8.GetBytes(Md5(body) + Md5(Encoding.UTF8.GetBytes("5D9A1E")));
					output.Write(header, 0, header.Length);
					output.Write(body.Select(b => (byte)~b).ToArray(), 0, body.Length);
				}
			}
		}

		private static string Md5(byte[] bytes)
		{
			using (MD5 md5 = MD5.Create())
			{
				return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", string.Empty).ToLowerInvariant();
			}
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			try
			{
				string path = context.Request.Url.AbsolutePath;
				if (path.StartsWith("/files/") || path.StartsWith("/matrices/"))
				{
					SendFile(context, path);
					return;
				}
				Dictionary<string, string> reply;
				if (path == "/SRPLogFileUpload" || path == "/SRPRepairLogUploadRealTimeService")
				{
					reply = Upload(context.Request);
				}
				else
				{
					var request = json.Deserialize<Dictionary<string, string>>(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()) ?? new Dictionary<string, string>();
					reply = path == "/SRPPing" ? Ok() : Authorized(request, context.Request.Url);
				}
				context.Response.StatusCode = reply["status"] == "SUCCESS" ? 200 : reply.ContainsKey("httpStatus") ? int.Parse(reply["httpStatus"]) : 400;
				reply.Remove("httpStatus");
				Send(context, Encoding.UTF8.GetBytes(json.Serialize(reply)), "application/json");
			}
			catch (Exception ex)
			{
				context.Response.StatusCode = 500;
				Send(context, Encoding.UTF8.GetBytes(json.Serialize(Failure(ex.Message))), "application/json");
			}
		}

		private Dictionary<string, string> Authorized(Dictionary<string, string> request, Uri url)
		{
			Dictionary<string, object> user = FindUser(Value(request, "username"), Value(request, "password"));
			if (user == null)
			{
				var refused = Failure("Invalid user name or password");
				refused["httpStatus"] = "401";
				return refused;
			}
			string path = url.AbsolutePath;
			if (path == "/SRPLogin")
			{
				return Login(request, user);
			}
			if (path == "/SRPClientVersionVerification")
			{
				var client = json.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dataDir, "client.json")));
				var reply = Ok();
				reply["latestVersion"] = client["version"];
				reply["url"] = BaseUrl + "files/" + client["file"];
				return reply;
			}
			if (MatrixEndpoints.ContainsKey(path))
			{
				return Matrices(MatrixEndpoints[path], request);
			}
			if (path.StartsWith("/EtokenGenerate/SOA-"))
			{
				return Token(path.Substring("/EtokenGenerate/SOA-".Length), request, (string)user["name"]);
			}
			var unknown = Failure("No such service: " + path);
			unknown["httpStatus"] = "404";
			return unknown;
		}

		/// <summary>
		/// A station id the server does not know (or an empty one) registers a new station of the
		/// user's shop for the MAC id sent.
		/// </summary>
		private Dictionary<string, string> Login(Dictionary<string, string> request, Dictionary<string, object> user)
		{
			string shopId = (string)user["shopId"];
			lock (storeLock)
			{
				string stationsFile = Path.Combine(storeDir, "stations.txt");
				List<string[]> stations = File.Exists(stationsFile) ? File.ReadAllLines(stationsFile).Select(line => line.Split(';')).Where(f => f.Length == 4).ToList() : new List<string[]>();
				string[] station = stations.FirstOrDefault(s => s[0] == Value(request, "stationId") && s[2] == shopId);
				if (station == null)
				{
					station = new[] { shopId + "-" + (stations.Count(s => s[2] == shopId) + 1).ToString("D4"), (string)user["name"], shopId, Value(request, "macId") };
					File.AppendAllText(stationsFile, string.Join(";", station) + "\n");
				}
				var reply = Ok();
				reply["shopId"] = shopId;
				reply["regionCode"] = (string)user["regionCode"];
				reply["stationId"] = station[0];
				reply["macId"] = station[3];
				reply["capability"] = (string)user["capability"];
				return reply;
			}
		}

		/// <summary>
		/// Answers with the names of the station's matrices of the kind ("matrices") and those whose
		/// version the client lacks ("updates"), each with its URL ("url:name").
		/// </summary>
		private Dictionary<string, string> Matrices(string kind, Dictionary<string, string> request)
		{
			string[] names = Value(request, "matrices").Split(';');
			string[] versions = Value(request, "versions").Split(';');
			var stored = new Dictionary<string, string>();
			for (int i = 0; i < names.Length && i < versions.Length; i++)
			{
				stored[names[i]] = versions[i];
			}
			var all = new List<string>();
			var updates = new List<string>();
			var reply = Ok();
			foreach (string file in Directory.GetFiles(Path.Combine(dataDir, "matrices", kind), "*.json").OrderBy(f => f))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				var matrix = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(file));
				all.Add(name);
				string version;
				if (!stored.TryGetValue(name, out version) || version != (string)matrix["version"])
				{
					updates.Add(name);
					reply["url:" + name] = BaseUrl + "matrices/" + kind + "/" + name + ".json.msu";
				}
			}
			reply["matrices"] = string.Join(";", all);
			reply["updates"] = string.Join(";", updates);
			return reply;
		}

		private Dictionary<string, string> Token(string type, Dictionary<string, string> request, string userName)
		{
			byte[] random = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(random);
			}
			var reply = Ok();
			reply["token"] = BitConverter.ToString(random).Replace("-", string.Empty);
			reply["expire"] = "3600";
			lock (storeLock)
			{
				File.AppendAllText(Path.Combine(storeDir, "tokens.txt"), string.Join(";", type, Value(request, "stationId"), userName, reply["token"], DateTime.UtcNow.ToString("o")) + "\n");
			}
			return reply;
		}

		/// <summary>
		/// Stores the uploaded file under logs/&lt;logType&gt;/; an empty file is refused.
		/// </summary>
		private Dictionary<string, string> Upload(HttpListenerRequest request)
		{
			string header = request.Headers["Authorization"] ?? string.Empty;
			string[] credentials = header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2) : new string[0];
			if (credentials.Length != 2 || FindUser(credentials[0], credentials[1]) == null)
			{
				var refused = Failure("Invalid user name or password");
				refused["httpStatus"] = "401";
				return refused;
			}
			string boundary = request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None).Last().Trim('"');
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			var fields = new Dictionary<string, string>();
			string fileName = null;
			byte[] content = null;
			foreach (byte[] part in Split(body.ToArray(), Encoding.UTF8.GetBytes("--" + boundary)))
			{
				int headerEnd = IndexOf(part, Encoding.UTF8.GetBytes("\r\n\r\n"), 0);
				if (headerEnd < 0)
				{
					continue;
				}
				string headers = Encoding.UTF8.GetString(part, 0, headerEnd);
				byte[] data = part.Skip(headerEnd + 4).ToArray();
				string name = Attribute(headers, "name");
				if (Attribute(headers, "filename") != null)
				{
					fileName = Path.GetFileName(Attribute(headers, "filename"));
					content = data;
				}
				else if (name != null)
				{
					fields[name] = Encoding.UTF8.GetString(data);
				}
			}
			if (fileName == null || content == null || content.Length == 0)
			{
				return Failure("The log file is missing or empty");
			}
			string folder = Path.Combine(storeDir, "logs", Path.GetFileName(fields.ContainsKey("logType") ? fields["logType"] : "other"));
			Directory.CreateDirectory(folder);
			File.WriteAllBytes(Path.Combine(folder, fileName), content);
			return Ok();
		}

		private static string Attribute(string headers, string name)
		{
			string key = " " + name + "=\"";
			int start = headers.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			if (start < 0)
			{
				return null;
			}
			start += key.Length;
			return headers.Substring(start, headers.IndexOf('"', start) - start);
		}

		private static IEnumerable<byte[]> Split(byte[] body, byte[] delimiter)
		{
			int start = IndexOf(body, delimiter, 0);
			while (start >= 0)
			{
				start += delimiter.Length;
				int next = IndexOf(body, delimiter, start);
				if (next < 0)
				{
					yield break;
				}
				yield return body.Skip(start + 2).Take(next - start - 4).ToArray();
				start = next;
			}
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}

		private void SendFile(HttpListenerContext context, string path)
		{
			string root = path.StartsWith("/files/") ? Path.Combine(dataDir, "files") : Path.Combine(storeDir, "matrices");
			string file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(path.Substring(path.IndexOf('/', 1) + 1))));
			byte[] content = null;
			if (file.StartsWith(root) && File.Exists(file))
			{
				content = File.ReadAllBytes(file);
			}
			else if (file.EndsWith(".zip") && Directory.Exists(file.Substring(0, file.Length - 4)))
			{
				string folder = file.Substring(0, file.Length - 4);
				var zip = new MemoryStream();
				using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
				{
					foreach (string item in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
					{
						archive.CreateEntryFromFile(item, item.Substring(folder.Length + 1).Replace('\\', '/'));
					}
				}
				content = zip.ToArray();
			}
			else if (file.EndsWith(".gz") && File.Exists(file.Substring(0, file.Length - 3)))
			{
				var gz = new MemoryStream();
				using (var output = new GZipStream(gz, CompressionMode.Compress, true))
				{
					byte[] plain = File.ReadAllBytes(file.Substring(0, file.Length - 3));
					output.Write(plain, 0, plain.Length);
				}
				content = gz.ToArray();
			}
			if (content == null)
			{
				context.Response.StatusCode = 404;
				Send(context, new byte[0], "text/plain");
				return;
			}
			Send(context, content, "application/octet-stream");
		}

		private static void Send(HttpListenerContext context, byte[] content, string contentType)
		{
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = content.Length;
			if (context.Request.HttpMethod != "HEAD")
			{
				context.Response.OutputStream.Write(content, 0, content.Length);
			}
			context.Response.Close();
		}

		private Dictionary<string, object> FindUser(string name, string password)
		{
			var accounts = json.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(dataDir, "accounts.json")));
			return ((System.Collections.IEnumerable)accounts["users"]).Cast<Dictionary<string, object>>()
				.FirstOrDefault(user => (string)user["name"] == name && (string)user["password"] == password);
		}

		private static string Value(Dictionary<string, string> request, string key)
		{
			string value;
			return request.TryGetValue(key, out value) && value != null ? value : string.Empty;
		}

		private static Dictionary<string, string> Ok()
		{
			return new Dictionary<string, string> { { "status", "SUCCESS" } };
		}

		private static Dictionary<string, string> Failure(string message)
		{
			return new Dictionary<string, string> { { "status", "FAILURE" }, { "message", message } };
		}
	}
}
