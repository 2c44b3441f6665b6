// Stand-in for the CIM factory data server that CfcNexTest's data layer (CfcDataManager through
// SocketDataConnector and the native csocketdataconnector stand-in in native/) talks to.
// It holds orders (data/orders/*.dc) and units (data/units/*.dc) as item-list files, answers the
// order and unit collect transactions from them, and stores each distributed result under
// data/results/ while updating the unit's Unit_Data_Set row with the values it carries; the lock
// code and ATTK/IFAA validation collects answer with the unit's row as it then stands.
// Wire framing (one request per connection): 1 byte operation ('C' collect, 'D' distribute),
// 4 bytes big-endian length, item-list text; the reply has a status byte (0 done, 1 refused),
// a length and the text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CimStandIn
{
    public class CimServer
    {
        private const string SEPARATOR = "\u0002";
        private static readonly string[] UnitIdKeys = { "TRACK_ID", "IMEI", "MEID", "MSN", "BARCODE" };
        private readonly string dataDir;
        private readonly object fileLock = new object();
        private TcpListener listener;
        private Thread thread;

        public CimServer(string dataDir, int port)
        {
            this.dataDir = dataDir;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                {
                    try
                    {
                        Handle(client.GetStream());
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void Handle(NetworkStream stream)
        {
            byte[] header = ReadExactly(stream, 5);
            string request = Encoding.UTF8.GetString(ReadExactly(stream, ReadLength(header)));
            bool done;
            string reply;
            try
            {
                done = header[0] == (byte)'C' ? Collect(request, out reply) : header[0] == (byte)'D' ? Distribute(request, out reply) : Refuse("unknown operation", out reply);
            }
            catch (Exception exc)
            {
                done = Refuse(exc.Message, out reply);
            }
            byte[] text = Encoding.UTF8.GetBytes(reply);
            byte[] answer = new byte[5 + text.Length];
            answer[0] = (byte)(done ? 0 : 1);
            answer[1] = (byte)(text.Length >> 24);
            answer[2] = (byte)(text.Length >> 16);
            answer[3] = (byte)(text.Length >> 8);
            answer[4] = (byte)text.Length;
            Array.Copy(text, 0, answer, 5, text.Length);
            stream.Write(answer, 0, answer.Length);
        }

        private static int ReadLength(byte[] header)
        {
            return (header[1] << 24) | (header[2] << 16) | (header[3] << 8) | header[4];
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("connection closed");
                }
                read += n;
            }
            return buffer;
        }

        private static bool Refuse(string text, out string reply)
        {
            reply = text;
            return false;
        }

        private bool Collect(string request, out string reply)
        {
            ItemList input = ItemList.Parse(request);
            string transaction = input.Value("TRANSACTION_CLASS_TO_EXECUTE");
            lock (fileLock)
            {
                if (transaction.EndsWith(".RetrieveOrderInfoByOrderNumber"))
                {
                    string order = input.Value("ORDER_NUMBER");
                    string file = Path.Combine(dataDir, "orders", order + ".dc");
                    reply = File.Exists(file) ? ItemList.Parse(File.ReadAllText(file)).ToString() : ErrorReply(string.Format("order {0} not found", order));
                    return true;
                }
                if (transaction.EndsWith(".RetrieveUnitInfoByUnitIdentifier"))
                {
                    string key;
                    string file = FindUnitFile(input, out key);
                    reply = file != null ? ItemList.Parse(File.ReadAllText(file)).ToString() : ErrorReply(string.Format("unit {0} not found", key));
                    return true;
                }
                // The validation collects of the steps that distribute a lock code or a key and read it back
                // answer with what the unit found by the request's identifiers now holds.
                if (transaction.EndsWith(".RetrieveNWSCPPasscode") || transaction.EndsWith(".RetrieveAttkIfaaData"))
                {
                    string key;
                    string file = FindUnitFile(input, out key);
                    if (file == null)
                    {
                        return Refuse(string.Format("unit {0} not found", key), out reply);
                    }
                    reply = ItemList.OfValues(ItemList.Parse(File.ReadAllText(file)).UnitRow()).ToString();
                    return true;
                }
            }
            reply = ErrorReply(string.Format("transaction {0} is not served", transaction));
            return true;
        }

        private bool Distribute(string request, out string reply)
        {
            ItemList input = ItemList.Parse(request);
            if (!input.Value("TRANSACTION_CLASS_TO_EXECUTE").EndsWith(".SaveTestResults"))
            {
                return Refuse("transaction " + input.Value("TRANSACTION_CLASS_TO_EXECUTE") + " is not served", out reply);
            }
            lock (fileLock)
            {
                string key;
                string file = FindUnitFile(input, out key);
                if (file == null)
                {
                    return Refuse(string.Format("unit {0} not found", key), out reply);
                }
                string results = Path.Combine(dataDir, "results");
                Directory.CreateDirectory(results);
                string name = Path.GetFileNameWithoutExtension(file);
                int n = Directory.GetFiles(results, name + "_*.dc").Length + 1;
                File.WriteAllText(Path.Combine(results, string.Format("{0}_{1}.dc", name, n)), request);

                ItemList unit = ItemList.Parse(File.ReadAllText(file));
                Dictionary<string, string> stored = unit.UnitRow();
                foreach (var kv in input.UnitRow())
                {
                    if (kv.Key != "ACTIVE" && stored != null)
                    {
                        unit.SetUnitValue(kv.Key, kv.Value);
                    }
                }
                File.WriteAllText(file, unit.ToString());
            }
            reply = string.Empty;
            return true;
        }

        // The unit is found by the first identifier of the request's active unit row (or its order
        // info) that a unit file holds the same value for.
        private string FindUnitFile(ItemList input, out string key)
        {
            Dictionary<string, string> row = input.UnitRow() ?? new Dictionary<string, string>();
            key = string.Empty;
            foreach (string id in UnitIdKeys)
            {
                string value;
                if (!row.TryGetValue(id, out value) || string.IsNullOrEmpty(value))
                {
                    value = input.Value(id);
                }
                if (string.IsNullOrEmpty(value))
                {
                    continue;
                }
                key = value;
                string dir = Path.Combine(dataDir, "units");
                if (!Directory.Exists(dir))
                {
                    return null;
                }
                foreach (string file in Directory.GetFiles(dir, "*.dc"))
                {
                    Dictionary<string, string> unit = ItemList.Parse(File.ReadAllText(file)).UnitRow();
                    string stored;
                    if (unit != null && unit.TryGetValue(id, out stored) && stored == value)
                    {
                        return file;
                    }
                }
            }
            return null;
        }

        private static string ErrorReply(string text)
        {
            return "SEPARATOR" + SEPARATOR + "\r\nERROR" + SEPARATOR + text + SEPARATOR + "\r\n";
        }

        /// <summary>
        /// An item list: SEPARATOR line, KEY/VALUE lines and Name_Set tables (rows, columns, header, rows).
        /// </summary>
        private class ItemList
        {
            private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
            private readonly List<Table> tables = new List<Table>();

            private class Table
            {
                public string Name;
                public List<string> Columns = new List<string>();
                public List<List<string>> Rows = new List<List<string>>();
            }

            public static ItemList Parse(string text)
            {
                ItemList list = new ItemList();
                string[] lines = text.Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] parts = lines[i].Split(new[] { SEPARATOR }, StringSplitOptions.None);
                    if (parts[0] == "SEPARATOR" || parts.Length < 3)
                    {
                        continue;
                    }
                    if (parts.Length == 4 && parts[0].EndsWith("_Set"))
                    {
                        Table table = new Table { Name = parts[0] };
                        int rows = int.Parse(parts[1]);
                        table.Columns = lines[++i].Split(new[] { SEPARATOR }, StringSplitOptions.None).Reverse().Skip(1).Reverse().ToList();
                        for (int r = 0; r < rows; r++)
                        {
                            table.Rows.Add(lines[++i].Split(new[] { SEPARATOR }, StringSplitOptions.None).Take(table.Columns.Count).ToList());
                        }
                        list.tables.Add(table);
                    }
                    else
                    {
                        list.values.RemoveAll(kv => kv.Key == parts[0]);
                        list.values.Add(new KeyValuePair<string, string>(parts[0], parts[1]));
                    }
                }
                return list;
            }

            /// <summary>
            /// A list of the values alone, e.g. a unit row's.
            /// </summary>
            public static ItemList OfValues(Dictionary<string, string> row)
            {
                ItemList list = new ItemList();
                list.values.AddRange(row);
                return list;
            }

            public string Value(string key)
            {
                return values.Where(kv => kv.Key == key).Select(kv => kv.Value).FirstOrDefault() ?? string.Empty;
            }

            /// <summary>
            /// The Unit_Data_Set row marked ACTIVE=*, else its first row; null without one.
            /// </summary>
            public Dictionary<string, string> UnitRow()
            {
                List<string> row;
                Table table = UnitTable(out row);
                return row == null ? null : table.Columns.Select((c, i) => new KeyValuePair<string, string>(c, row[i])).GroupBy(kv => kv.Key).ToDictionary(g => g.Key, g => g.First().Value);
            }

            public void SetUnitValue(string column, string value)
            {
                List<string> row;
                Table table = UnitTable(out row);
                int index = table.Columns.IndexOf(column);
                if (index < 0)
                {
                    table.Columns.Add(column);
                    foreach (List<string> r in table.Rows)
                    {
                        r.Add(string.Empty);
                    }
                    index = table.Columns.Count - 1;
                }
                row[index] = value;
            }

            private Table UnitTable(out List<string> row)
            {
                Table table = tables.FirstOrDefault(t => t.Name == "Unit_Data_Set");
                row = null;
                if (table == null || table.Rows.Count == 0)
                {
                    return table;
                }
                int active = table.Columns.IndexOf("ACTIVE");
                row = table.Rows.FirstOrDefault(r => active >= 0 && r[active] == "*") ?? table.Rows[0];
                return table;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("SEPARATOR" + SEPARATOR + "\r\n");
                foreach (var kv in values)
                {
                    sb.Append(kv.Key + SEPARATOR + kv.Value + SEPARATOR + "\r\n");
                }
                foreach (Table table in tables)
                {
                    sb.Append(table.Name + SEPARATOR + table.Rows.Count + SEPARATOR + table.Columns.Count + SEPARATOR + "\r\n");
                    sb.Append(string.Concat(table.Columns.Select(c => c + SEPARATOR)) + "\r\n");
                    foreach (List<string> row in table.Rows)
                    {
                        sb.Append(string.Concat(row.Select(v => v + SEPARATOR)) + "\r\n");
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// CimServer [data directory] [port]: serves on 127.0.0.1 until Enter (or end of input).
        /// </summary>
        public static void Main(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            int port = args.Length > 1 ? int.Parse(args[1]) : 5100;
            CimServer server = new CimServer(dir, port);
            server.Start();
            Console.WriteLine("CIM stand-in serving {0} on 127.0.0.1:{1}", dir, server.Port);
            if (Console.In.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            server.Stop();
        }
    }
}
