// Stand-in for the phone on the test station: starts the phone's test-command server (P2K over
// TCP), the test app's command socket and, when a port is given, its diag port on 127.0.0.1, all
// working on the phone state file; --diag-pty also offers the diag port as a serial device (a
// pseudo-terminal linked to the path given, DiagPty.cs).
//   mono Phone.exe [--state phone-state.txt] [--tcmd-port 11000] [--app-port 11001] [--diag-port n] [--diag-pty path]
// A port of 0 takes a free one; the ports in use are printed. The adb side is adb.exe (Adb/).
using System;
using System.IO;
using System.Threading;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string stateFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "phone-state.txt");
            int tcmdPort = 11000;
            int appPort = 11001;
            int diagPort = -1;
            string diagPty = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--state": stateFile = Path.GetFullPath(args[i + 1]); break;
                    case "--tcmd-port": tcmdPort = int.Parse(args[i + 1]); break;
                    case "--app-port": appPort = int.Parse(args[i + 1]); break;
                    case "--diag-port": diagPort = int.Parse(args[i + 1]); break;
                    case "--diag-pty": diagPty = Path.GetFullPath(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine("usage: Phone.exe [--state file] [--tcmd-port port] [--app-port port] [--diag-port port] [--diag-pty path]");
                        return 2;
                }
            }
            TestCommandServer tcmd = new TestCommandServer(stateFile, tcmdPort);
            TestAppServer app = new TestAppServer(stateFile, appPort);
            tcmd.Start();
            app.Start();
            Console.WriteLine("phone state {0}", stateFile);
            Console.WriteLine("test commands on 127.0.0.1:{0}", tcmd.Port);
            Console.WriteLine("test app on 127.0.0.1:{0}", app.Port);
            DiagServer diag = new DiagServer(stateFile, Math.Max(diagPort, 0));
            if (diagPort >= 0)
            {
                diag.Start();
                Console.WriteLine("diag on 127.0.0.1:{0}", diag.Port);
            }
            if (diagPty != null)
            {
                new DiagPty(diag, diagPty).Start();
                Console.WriteLine("diag on serial port {0}", diagPty);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
