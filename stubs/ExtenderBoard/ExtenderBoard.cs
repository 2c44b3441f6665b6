// Stand-in for the extender board fixture that 003's CfcPhoneDetector drives: per channel (station port) it
// switches the phone's cable between removed, charging cable (power only) and factory cable (power and data
// lines), with USB input power from AUX IN or VBUS. A TCP server on 127.0.0.1, one ASCII command a line
// ("V01", "C01", "R01", "H011", "F011"), each answered with the command, "=" and its value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ExtenderBoard
{
    public class Board
    {
        private readonly TcpListener listener;
        private readonly string version;
        private readonly HashSet<int> connected;

        /// <summary>
        /// The cable state of each channel: "REMOVED", "CHARGER:&lt;power&gt;" or "FACTORY:&lt;power&gt;".
        /// </summary>
        public readonly Dictionary<int, string> Cables = new Dictionary<int, string>();

        public Board(int port, string version, IEnumerable<int> connectedChannels)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.version = version;
            connected = new HashSet<int>(connectedChannels);
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" })
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    writer.WriteLine(line + "=" + Answer(line.Trim()));
                }
            }
        }

        public string Answer(string command)
        {
            int channel;
            if (command.Length < 3 || !int.TryParse(command.Substring(1, 2), out channel))
            {
                return "ERR";
            }
            string argument = command.Substring(3);
            lock (Cables)
            {
                switch (command[0])
                {
                    case 'V':
                        return version;
                    case 'C':
                        return connected.Contains(channel) ? "1" : "0";
                    case 'R':
                        Cables[channel] = "REMOVED";
                        return "OK";
                    case 'H':
                    case 'F':
                        if (!connected.Contains(channel))
                        {
                            return "NODEVICE";
                        }
                        if (argument != "1" && argument != "2")
                        {
                            return "ERR";
                        }
                        Cables[channel] = (command[0] == 'H' ? "CHARGER:" : "FACTORY:") + argument;
                        return "OK";
                    default:
                        return "ERR";
                }
            }
        }

        public static void Main(string[] args)
        {
            // ExtenderBoard.exe <tcp port> <firmware version> <connected channels, comma separated>
            List<int> channels = new List<int>();
            foreach (string channel in (args.Length > 2 ? args[2] : "1").Split(','))
            {
                channels.Add(int.Parse(channel));
            }
            Board board = new Board(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? args[1] : "4.2", channels);
            board.Start();
            Console.WriteLine("extender board on 127.0.0.1:" + board.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
