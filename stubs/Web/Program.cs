// Stand-in for the corporate web services: starts the web server on 127.0.0.1.
//   mono Web.exe [--data data/web.xml] [--updates web-updates.log] [--port 0]
// A port of 0 takes a free one; the address is printed. Point the client at it with the
// environment variable CYVATEC_WEB_HOST=http://127.0.0.1:<port>.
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
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--updates") updates = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            var server = new WebServer(data, updates, port);
            server.Start();
            Console.WriteLine("Web stand-in on http://127.0.0.1:{0}/", server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
