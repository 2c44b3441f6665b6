// Stand-in for the corporate web services: starts the web server on 127.0.0.1.
//   mono Web.exe [--data data/web.xml] [--updates web-updates.log] [--port 0] [--pki-port 2002 --dbs-port 2003 [--pki-cert folder]]
// A port of 0 takes a free one; the address is printed. Point the client at it with the
// environment variable CYVATEC_WEB_HOST=http://127.0.0.1:<port>. With the pki and dbs ports it also
// stands in for the PKI/DBS TLS servers (PkiTlsServer; its certificate pki.pem in the --pki-cert folder,
// default the current one).
using System;
using System.IO;
using System.Threading;

namespace Web
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "web.xml");
            string updates = "web-updates.log";
            int port = 0;
            int pkiPort = 0, dbsPort = 0;
            string pkiCert = ".";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--updates") updates = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--pki-port") pkiPort = int.Parse(args[i + 1]);
                else if (args[i] == "--dbs-port") dbsPort = int.Parse(args[i + 1]);
                else if (args[i] == "--pki-cert") pkiCert = args[i + 1];
            }
            var server = new WebServer(data, updates, port);
            server.Start();
            Console.WriteLine("Web stand-in on http://127.0.0.1:{0}/", server.Port);
            if (pkiPort != 0)
            {
                new PkiTlsServer(server, pkiCert, pkiPort, dbsPort).Start();
                Console.WriteLine("PKI/DBS TLS stand-in on 127.0.0.1:{0} and {1}", pkiPort, dbsPort);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
