// Stand-in for the vendor's Samsung IO wrapper library (SamsungIOApi.SamsungIO): opens the phone's
// modem (AT) serial port, sends AT commands and reads their replies, and builds SIM lock info from
// a subsidy NVM file and a lock code. Compiled into CfcNexTest (see CfcNexTest.csproj). A port whose
// setting SAMSUNGIO_<COM name> names the phone stand-in's state file is answered from its "at:" entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SamsungIOApi
{
    public class SamsungIO
    {
        private class PortState
        {
            public IONotification Notification;
            public SerialPort Port;
            public string PhoneState;
            public Dictionary<int, string> ExtInfo = new Dictionary<int, string>();
        }

        private static readonly Dictionary<int, PortState> ports = new Dictionary<int, PortState>();

        private static PortState Get(int port)
        {
            lock (ports)
            {
                PortState state;
                if (!ports.TryGetValue(port, out state))
                {
                    state = new PortState();
                    ports[port] = state;
                }
                return state;
            }
        }

        public void createSamsungIO(int port, IONotification notification)
        {
            Get(port).Notification = notification;
        }

        public void destroySamsungIO(int port)
        {
            closeCOM(port);
            lock (ports)
            {
                ports.Remove(port);
            }
        }

        public void setExtInfo(int port, int infoType, string info)
        {
            Get(port).ExtInfo[infoType] = info;
        }

        public void setCOM(int port, string comName, int baudRate, int dataBits, int parity, int stopBits, int flowControl)
        {
            PortState state = Get(port);
            state.PhoneState = Environment.GetEnvironmentVariable("SAMSUNGIO_" + comName);
            state.Port = new SerialPort(comName, baudRate, (Parity)parity, dataBits, stopBits == 0 ? StopBits.One : (StopBits)stopBits);
            state.Port.Handshake = (Handshake)flowControl;
        }

        /// <summary>
        /// Returns 0 when the port is open, -1 when it cannot be opened.
        /// </summary>
        public int openCOM(int port)
        {
            PortState state = Get(port);
            if (state.PhoneState != null)
            {
                return File.Exists(state.PhoneState) ? 0 : -1;
            }
            try
            {
                state.Port.Open();
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public void closeCOM(int port)
        {
            PortState state = Get(port);
            if (state.Port != null && state.Port.IsOpen)
            {
                state.Port.Close();
            }
        }

        /// <summary>
        /// Sends the first length characters of command and reads the reply until a final "OK" or
        /// "ERROR" line or timeoutSeconds pass, trying up to retries times. The reply bytes are
        /// written from response on (the caller's buffer, at most responseLength bytes, or 1024
        /// when that is 0) and their count to responseLength.
        /// Returns 0 on a final result line, -1 otherwise.
        /// </summary>
        public unsafe int sendCmdUntilResp(int port, string command, int length, ref byte response, ref int responseLength, int timeoutSeconds, int retries)
        {
            PortState state = Get(port);
            byte[] reply = new byte[0];
            int result = -1;
            for (int attempt = 0; attempt < Math.Max(1, retries) && result != 0; attempt++)
            {
                if (state.PhoneState != null)
                {
                    reply = Encoding.ASCII.GetBytes(Answer(state.PhoneState, command.Substring(0, Math.Min(length, command.Length)).Trim()));
                    result = 0;
                    break;
                }
                state.Port.DiscardInBuffer();
                state.Port.Write(command.Substring(0, Math.Min(length, command.Length)));
                List<byte> read = new List<byte>();
                DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
                while (DateTime.Now < end && result != 0)
                {
                    int available = state.Port.BytesToRead;
                    if (available == 0)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    byte[] chunk = new byte[available];
                    read.AddRange(new ArraySegment<byte>(chunk, 0, state.Port.Read(chunk, 0, available)));
                    string text = Encoding.ASCII.GetString(read.ToArray());
                    if (text.Contains("\r\nOK\r\n") || text.Contains("ERROR"))
                    {
                        result = 0;
                    }
                }
                reply = read.ToArray();
            }
            // The capacity is the length passed in, or 1024 bytes (the buffer every caller gives)
            // when that is 0.
            int count = Math.Min(reply.Length, responseLength > 0 ? responseLength : 1024);
            fixed (byte* buffer = &response)
            {
                for (int i = 0; i < count; i++)
                {
                    buffer[i] = reply[i];
                }
            }
            responseLength = count;
            return result;
        }

        /// <summary>
        /// The phone stand-in's modem reply to an AT command, from its state file: "at:&lt;command&gt;" (NAME=ARGS as
        /// "at:NAME:ARGS") and OK, else ERROR. A command with arguments and no entry of its own is a write that sets "at:NAME".
        /// </summary>
        private static string Answer(string file, string command)
        {
            int equals = command.IndexOf('=');
            string name = equals > 0 ? command.Substring(0, equals) : command;
            string key = "at:" + (equals > 0 ? name + ":" + command.Substring(equals + 1) : command) + "=";
            FileStream phoneLock = null;
            while (phoneLock == null)
            {
                try
                {
                    phoneLock = new FileStream(file + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(10);
                }
            }
            using (phoneLock)
            {
                List<string> lines = new List<string>(File.ReadAllLines(file));
                string line = lines.Find(l => l.StartsWith(key));
                if (line == null && equals > 0)
                {
                    lines.RemoveAll(l => l.StartsWith("at:" + name + "="));
                    lines.Add("at:" + name + "=" + command.Substring(equals + 1));
                    File.WriteAllLines(file, lines);
                    return "\r\nOK\r\n";
                }
                return line == null || line == key + "ERROR" ? "\r\nERROR\r\n" : "\r\n" + line.Substring(key.Length) + "\r\n\r\nOK\r\n";
            }
        }

        /// <summary>
        /// Builds the SIM lock info for the phone's lock write: the upper case hex SHA-256 of the NVM
        /// file's bytes followed by the lock code and its length. Returns 0, or -1 when the file
        /// cannot be read or the lock code does not have lockCodeLength characters.
        /// </summary>
        public unsafe int getSimLockInfo(int port, string nvmFile, string lockCode, int lockCodeLength, ref byte info, ref int infoLength)
        {
            if (lockCode == null || lockCode.Length != lockCodeLength || !File.Exists(nvmFile))
            {
                infoLength = 0;
                return -1;
            }
            byte[] hash;
            using (SHA256 sha = SHA256.Create())
            {
                hash = sha.ComputeHash(File.ReadAllBytes(nvmFile));
            }
            byte[] text = Encoding.ASCII.GetBytes(BitConverter.ToString(hash).Replace("-", "") + "," + lockCode + "," + lockCodeLength);
            int count = Math.Min(text.Length, infoLength);
            fixed (byte* buffer = &info)
            {
                for (int i = 0; i < count; i++)
                {
                    buffer[i] = text[i];
                }
            }
            infoLength = count;
            return 0;
        }
    }
}
