// Stand-in for the SRP server of the service back end (005 PelvoMex): answers the SRP REST
// endpoints on 127.0.0.1 from the data folder and keeps what it receives in the store folder.
//   mono SRP.exe [--port 0] [--data srp-data] [--store srp-store]
// A port of 0 takes a free one. Point the client at it with SRP_BASE_URL=http://127.0.0.1:<port>/
using System;
using System.Threading;

namespace SRP
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string data = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "srp-data");
			string store = "srp-store";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--data": data = args[i + 1]; break;
					case "--store": store = args[i + 1]; break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			var server = new SrpServer(data, store);
			server.Start(port);
			Console.WriteLine("SRP listening on " + server.BaseUrl);
			new ManualResetEvent(false).WaitOne();
			return 0;
		}
	}
}
