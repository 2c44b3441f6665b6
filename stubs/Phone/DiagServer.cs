// Stand-in for the phone's Qualcomm diag port: a TCP server on 127.0.0.1 taking diag frames
// (payload, CRC-16 low byte first, 0x7D/0x7E escaped, ended by 0x7E) and answering each from the
// phone state file shared with the other sides. Requests whose CRC is wrong, and commands it does
// not know, get the diag "bad command" reply (0x13 and the request). State keys: nv:<item> (hex of
// the 128 data bytes; nv:<item>:<context> for another subscription), file:<path> (EFS files, as for the other sides), esn (hex), diag:mode,
// cm:mode (the call manager's operating mode; unset, the power-up mode of nv:453),
// diag:event_report, diag:event_mask and diag:log_mask:<equipment> (hex), uim:client (the last
// client or session id), ftm:rf_mode, ftm:channel, ftm:tx, ftm:rx_agc, ftm:hdet, ftm:lpm_hdet and ftm:adc:<channel> (numbers),
// ftm:sweep_results (hex, the results of the last cal sweep), ftm:log:<id> (hex), wcdma:events
// (confirmed WCDMA non-signalling events, e.g. "0,1"), obdm:key (hex, the programmed OBDM key),
// uim:transaction (last UIM transaction id), uim:cards (card inserted per SIM slot, e.g. "1,0"),
// uim:card:<slot>:iccid (the card's ICCID, digits) and uim:card:<slot>:eid (its EID, hex),
// perso:<slot>:<lock type> (hex state byte of a subsidy (perso) lock of SIM slot 1-4: 01 active, 00 off),
// perso:<slot>:<lock type>:key (its control key), perso:lockdown (the perso data locked down: its keys are not read out and
// EFS opens no file),
// efs:sync (the last EFS2 sync token), efs:golden:<path> (the EFS2 golden copy of file:<path>) and
// time:offset (the phone's clock: seconds ahead of the host's UTC, as the test commands keep it).
// Enabled FTM logs are sent as they come. The switch to emergency download puts the phone in it
// (bootmode=edl); there the port answers firehose power requests instead of diag.
//   new DiagServer(stateFile, port).Start()   (port 0 takes a free one; Port tells which)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Phone
{
    public class DiagServer : Listener
    {
        private const byte BadCommand = 0x13;
        private const ushort WcdmaBerMode = 13;
        private const ushort RtcMode = 11;
        private const ushort FtmReadyMode = 0x8000;
        private const ushort AuxEngineAddress = 0x8041;
        private const ushort WcdmaBerResponseId = 0x1002;

        private readonly string stateFile;
        private readonly Dictionary<uint, string> openFiles = new Dictionary<uint, string>();

        public DiagServer(string stateFile, int port) : base(port, "Diag")
        {
            this.stateFile = stateFile;
        }

        protected override void Serve(TcpClient client)
        {
            this.Serve(client.GetStream());
        }

        /// <summary>
        /// Answers the diag frames arriving on a stream (a connection, or the serial diag port of
        /// DiagPty) until it ends or the phone powers off.
        /// </summary>
        public void Serve(Stream stream)
        {
            using (stream)
            {
                Dictionary<ushort, Timer> logging = new Dictionary<ushort, Timer>();
                List<byte> frame = new List<byte>();
                byte[] buffer = new byte[4096];
                try
                {
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if (buffer[i] != 0x7E)
                            {
                                frame.Add(buffer[i]);
                                if (frame[0] == '<' && buffer[i] == '>' && this.Firehose(stream, frame))
                                {
                                    frame.Clear();
                                }
                                continue;
                            }
                            byte[] request = Unframe(frame);
                            frame.Clear();
                            if (request == null)
                            {
                                continue;
                            }
                            // In emergency download the port speaks firehose, not diag.
                            List<byte[]> later = new List<byte[]>();
                            byte[] reply = PhoneState.Update(this.stateFile, state => state["power"] == "off" || state["bootmode"] == "edl" ? null : this.Handle(state, request, later));
                            if (reply == null)
                            {
                                return;
                            }
                            // A command's delayed replies (its command code) go right after its reply, as
                            // the phone sends them once it has done the command; events come later.
                            byte[] framed = new[] { reply }.Concat(later.Where(payload => payload[0] == request[0])).SelectMany(Frame).ToArray();
                            later.RemoveAll(payload => payload[0] == request[0]);
                            lock (stream)
                            {
                                stream.Write(framed, 0, framed.Length);
                            }
                            this.StartOrStopFtmLog(stream, request, logging);
                            SendLater(stream, later);
                        }
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    lock (logging)
                    {
                        foreach (Timer timer in logging.Values)
                        {
                            timer.Dispose();
                        }
                        logging.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// A firehose document (the XML of the emergency download protocol, ended by &lt;/data&gt;) is
        /// carried out while the phone is in emergency download (bootmode=edl), as the phone's
        /// programmer does: power "reset" starts the phone (bootmode=normal), "off" powers it off;
        /// answered ACK, or NAK for another request. In another mode it gets no answer. False while
        /// the document is not complete.
        /// </summary>
        private bool Firehose(Stream stream, List<byte> document)
        {
            string text = Encoding.ASCII.GetString(document.ToArray());
            if (!text.EndsWith("</data>"))
            {
                return false;
            }
            string power = Regex.Match(text, "<power\\s+value=\"([^\"]*)\"").Groups[1].Value;
            string reply = PhoneState.Update(this.stateFile, state =>
            {
                if (state["power"] == "off" || state["bootmode"] != "edl")
                {
                    return null;
                }
                if (power == "reset")
                {
                    state["bootmode"] = "normal";
                }
                else if (power == "off")
                {
                    state["power"] = "off";
                }
                return power == "reset" || power == "off" ? "ACK" : "NAK";
            });
            if (reply != null)
            {
                byte[] response = Encoding.ASCII.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" ?><data><response value=\"" + reply + "\" /></data>");
                lock (stream)
                {
                    stream.Write(response, 0, response.Length);
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the events of a command a moment after its reply, as the phone does once the
        /// command is processed.
        /// </summary>
        private static void SendLater(Stream stream, List<byte[]> later)
        {
            if (later.Count == 0)
            {
                return;
            }
            new Thread(() =>
            {
                Thread.Sleep(100);
                try
                {
                    foreach (byte[] payload in later)
                    {
                        byte[] framed = Frame(payload);
                        lock (stream)
                        {
                            stream.Write(framed, 0, framed.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The host closed the connection.
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// FTM log enable (FTM command 9, id 0) starts sending the FTM log (log code 0x117C) of the
        /// requested log id every interval, until FTM log disable (id 1) stops it. The log data is
        /// ftm:log:&lt;id&gt; (hex), or else the Rx AGC (ftm:rx_agc) followed by zeros.
        /// </summary>
        private void StartOrStopFtmLog(Stream stream, byte[] request, Dictionary<ushort, Timer> logging)
        {
            if (request.Length < 12 || request[0] != 0x4B || request[1] != 11 || BitConverter.ToUInt16(request, 2) != 9)
            {
                return;
            }
            ushort command = BitConverter.ToUInt16(request, 4);
            ushort logId = BitConverter.ToUInt16(request, 10);
            lock (logging)
            {
                Timer timer;
                if (logging.TryGetValue(logId, out timer))
                {
                    timer.Dispose();
                    logging.Remove(logId);
                }
                if (command != 0 || request.Length < 16)
                {
                    return;
                }
                int interval = Math.Max(20, (int)BitConverter.ToUInt32(request, 12));
                logging[logId] = new Timer(_ =>
                {
                    byte[] data = PhoneState.Update(this.stateFile, state =>
                    {
                        string text = state["ftm:log:" + logId];
                        if (text != null)
                        {
                            return Hex(text, text.Length / 2);
                        }
                        byte[] agc = new byte[24];
                        Array.Copy(BitConverter.GetBytes((short)Number(state, "ftm:rx_agc")), agc, 2);
                        return agc;
                    });
                    List<byte> log = new List<byte> { 0x10, 0 };
                    log.AddRange(BitConverter.GetBytes((ushort)(14 + data.Length)));
                    log.AddRange(BitConverter.GetBytes((ushort)(14 + data.Length)));
                    log.AddRange(BitConverter.GetBytes((ushort)0x117C));
                    log.AddRange(BitConverter.GetBytes((ulong)DateTime.UtcNow.Ticks));
                    log.AddRange(BitConverter.GetBytes(logId));
                    log.AddRange(data);
                    byte[] framed = Frame(log.ToArray());
                    try
                    {
                        lock (stream)
                        {
                            stream.Write(framed, 0, framed.Length);
                        }
                    }
                    catch (Exception)
                    {
                        // The host closed the connection; the timer goes with it.
                    }
                }, null, interval, interval);
            }
        }

        /// <summary>
        /// Unescapes a frame (without its flag); a frame whose CRC does not match becomes the bad
        /// command reply (0x13 and the frame). Empty frames (flags in a row) give null.
        /// </summary>
        private static byte[] Unframe(List<byte> frame)
        {
            if (frame.Count == 0)
            {
                return null;
            }
            List<byte> data = new List<byte>(frame.Count);
            for (int i = 0; i < frame.Count; i++)
            {
                data.Add(frame[i] == 0x7D && i + 1 < frame.Count ? (byte)(frame[++i] ^ 0x20) : frame[i]);
            }
            if (data.Count < 3 || Crc(data, data.Count - 2) != (ushort)(data[data.Count - 2] | (data[data.Count - 1] << 8)))
            {
                data.Insert(0, BadCommand);
                return data.ToArray();
            }
            return data.GetRange(0, data.Count - 2).ToArray();
        }

        private static byte[] Frame(byte[] payload)
        {
            List<byte> data = new List<byte>(payload);
            ushort crc = Crc(data, data.Count);
            data.Add((byte)crc);
            data.Add((byte)(crc >> 8));
            List<byte> frame = new List<byte>(data.Count + 8);
            foreach (byte b in data)
            {
                if (b == 0x7D || b == 0x7E)
                {
                    frame.Add(0x7D);
                    frame.Add((byte)(b ^ 0x20));
                }
                else
                {
                    frame.Add(b);
                }
            }
            frame.Add(0x7E);
            return frame.ToArray();
        }

        private static ushort Crc(IList<byte> data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
                }
            }
            return (ushort)~crc;
        }

        private byte[] Handle(PhoneState state, byte[] request, List<byte[]> later)
        {
            switch (request[0])
            {
                case BadCommand: return request;
                case 0x0C: return DmssStatus(state);
                case 0x26: return NvRead(state, request);
                case 0x27: return NvWrite(state, request);
                case 0x29: return ChangeMode(state, request);
                case 0x4B: return SubsystemDispatch(state, request, later);
                case 0x60: return EventReportControl(state, request);
                case 0x73: return LoggingConfiguration(state, request);
                case 0x80: return SubsystemDispatchV2(state, request, later);
                case 0x81: return EventMask(state, request, false);
                case 0x82: return EventMask(state, request, true);
                case 0xB6: return NvExt(state, request, false);
                case 0xB7: return NvExt(state, request, true);
            }
            return BadCommandReply(request);
        }

        private static byte[] BadCommandReply(byte[] request)
        {
            return new byte[] { BadCommand }.Concat(request.Take(16)).ToArray();
        }

        private static byte[] Hex(string text, int length)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; text != null && i < length && 2 * i + 1 < text.Length; i++)
            {
                bytes[i] = Convert.ToByte(text.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        private static string Hex(IEnumerable<byte> bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        private static long Number(PhoneState state, string key)
        {
            long value;
            return long.TryParse(state[key], out value) ? value : 0;
        }

        private static byte[] DmssStatus(PhoneState state)
        {
            byte[] reply = new byte[48];
            reply[0] = 0x0C;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(state["esn"] ?? "0", 16)), 0, reply, 4, 4);
            return reply;
        }

        /// <summary>
        /// NV read: the item's 128 data bytes and status 0, or status 5 (not active) when the item
        /// was never written. A request shorter than the 133-byte packet is the item with the rest
        /// zero, as for a write.
        /// </summary>
        private static byte[] NvRead(PhoneState state, byte[] request)
        {
            if (request.Length < 3)
            {
                return BadCommandReply(request);
            }
            byte[] reply = Padded(request, 133);
            string data = state["nv:" + BitConverter.ToUInt16(request, 1)];
            Array.Copy(Hex(data, 128), 0, reply, 3, 128);
            reply[131] = (byte)(data == null ? 5 : 0);
            reply[132] = 0;
            return reply;
        }

        private static byte[] NvWrite(PhoneState state, byte[] request)
        {
            if (request.Length < 3)
            {
                return BadCommandReply(request);
            }
            byte[] reply = Padded(request, 133);
            state["nv:" + BitConverter.ToUInt16(request, 1)] = Hex(reply.Skip(3).Take(128));
            reply[131] = 0;
            reply[132] = 0;
            return reply;
        }

        /// <summary>
        /// A request at least as long as its packet (e.g. NV: command, item, 128 data bytes,
        /// status; 133 bytes): what a shorter request leaves out is zero.
        /// </summary>
        private static byte[] Padded(byte[] request, int length)
        {
            byte[] packet = new byte[Math.Max(length, request.Length)];
            Array.Copy(request, packet, request.Length);
            return packet;
        }

        /// <summary>
        /// NV read/write with a context (the subscription, e.g. the second IMEI): context 0 is the
        /// plain item, another context keeps nv:&lt;item&gt;:&lt;context&gt;.
        /// </summary>
        private static byte[] NvExt(PhoneState state, byte[] request, bool write)
        {
            if (request.Length < 135)
            {
                return BadCommandReply(request);
            }
            ushort context = BitConverter.ToUInt16(request, 3);
            string key = "nv:" + BitConverter.ToUInt16(request, 1) + (context == 0 ? string.Empty : ":" + context);
            byte[] reply = (byte[])request.Clone();
            if (write)
            {
                state[key] = Hex(request.Skip(5).Take(128));
            }
            else
            {
                Array.Copy(Hex(state[key], 128), 0, reply, 5, 128);
            }
            reply[133] = (byte)(!write && state[key] == null ? 5 : 0);
            reply[134] = 0;
            return reply;
        }

        /// <summary>
        /// The call manager's operating mode (1 FTM, 5 online, 6 LPM, 4 offline) that each mode
        /// change (offline analog, offline digital, reset, FTM, online, LPM, power off) asks for;
        /// reset (-1) goes back to the power-up mode.
        /// </summary>
        private static readonly int[] OperatingModeOfChange = { 3, 4, -1, 1, 5, 6, 0 };
        private const int OnlineMode = 5;
        private const int LowPowerMode = 6;

        /// <summary>
        /// Mode change: kept in diag:mode and echoed; the call manager follows (cm:mode), but goes
        /// online only from LPM: a phone in FTM or offline needs a reset first.
        /// </summary>
        private static byte[] ChangeMode(PhoneState state, byte[] request)
        {
            ushort mode = BitConverter.ToUInt16(request, 1);
            state["diag:mode"] = mode.ToString();
            if (mode < OperatingModeOfChange.Length && (OperatingModeOfChange[mode] != OnlineMode || OperatingMode(state) == LowPowerMode))
            {
                state["cm:mode"] = OperatingModeOfChange[mode] < 0 ? null : OperatingModeOfChange[mode].ToString();
            }
            return request;
        }

        /// <summary>
        /// The call manager's operating mode: cm:mode, else the power-up mode that NV_FTM_MODE
        /// (nv:453) sets: 01 FTM, 06 LPM, otherwise online.
        /// </summary>
        private static int OperatingMode(PhoneState state)
        {
            if (state["cm:mode"] != null)
            {
                return (int)Number(state, "cm:mode");
            }
            byte powerUp = Hex(state["nv:453"], 1)[0];
            return powerUp == 1 || powerUp == LowPowerMode ? powerUp : OnlineMode;
        }

        /// <summary>
        /// Call manager (subsystem 15) state info (command 0): call state 0 (idle), the operating
        /// mode, then system mode, preferences and service status, all 0 (no service).
        /// </summary>
        private static byte[] CallManager(PhoneState state, byte[] request)
        {
            if (BitConverter.ToUInt16(request, 2) != 0)
            {
                return BadCommandReply(request);
            }
            List<byte> reply = new List<byte>(request.Take(4));
            reply.AddRange(BitConverter.GetBytes(0u));
            reply.AddRange(BitConverter.GetBytes((uint)OperatingMode(state)));
            reply.AddRange(new byte[36]);
            return reply.ToArray();
        }

        /// <summary>
        /// Switch to emergency download (subsystem 0x65, command 1): echoed, then the phone restarts
        /// in emergency download (bootmode=edl), as adb reboot edl does.
        /// </summary>
        private static byte[] EmergencyDownload(PhoneState state, byte[] request)
        {
            if (BitConverter.ToUInt16(request, 2) != 1)
            {
                return BadCommandReply(request);
            }
            state["bootmode"] = "edl";
            return request;
        }

        private static byte[] EventReportControl(PhoneState state, byte[] request)
        {
            state["diag:event_report"] = request.Length > 1 && request[1] != 0 ? "on" : "off";
            return new byte[] { 0x60, 0x00, 0x00 };
        }

        /// <summary>
        /// Event mask get (0x81) and set (0x82): error byte 0, the bit count at 4 and the mask at 6.
        /// The phone has 4096 events (12-bit event ids).
        /// </summary>
        private static byte[] EventMask(PhoneState state, byte[] request, bool set)
        {
            if (set)
            {
                int bits = BitConverter.ToUInt16(request, 4);
                state["diag:event_mask"] = Hex(request.Skip(6).Take(bits / 8));
            }
            byte[] mask = state["diag:event_mask"] == null ? new byte[512] : Hex(state["diag:event_mask"], state["diag:event_mask"].Length / 2);
            List<byte> reply = new List<byte> { request[0], 0, 0, 0 };
            reply.AddRange(BitConverter.GetBytes((ushort)(mask.Length * 8)));
            reply.AddRange(mask);
            return reply.ToArray();
        }

        /// <summary>
        /// Log mask configuration: retrieve the item counts of the 16 equipment ids, set or get the
        /// mask of one equipment id (4096 items each).
        /// </summary>
        private static byte[] LoggingConfiguration(PhoneState state, byte[] request)
        {
            uint operation = BitConverter.ToUInt32(request, 4);
            List<byte> reply = new List<byte>(request.Take(8));
            switch (operation)
            {
                case 0:
                    reply.AddRange(BitConverter.GetBytes(0u));
                    break;
                case 1:
                    reply.AddRange(BitConverter.GetBytes(0u));
                    for (int i = 0; i < 16; i++)
                    {
                        reply.AddRange(BitConverter.GetBytes(4096u));
                    }
                    break;
                case 3:
                case 4:
                    uint equipment = BitConverter.ToUInt32(request, 8);
                    if (equipment > 15)
                    {
                        reply.AddRange(BitConverter.GetBytes(1u));
                        break;
                    }
                    string key = "diag:log_mask:" + equipment;
                    if (operation == 3)
                    {
                        uint items = BitConverter.ToUInt32(request, 12);
                        state[key] = Hex(request.Skip(16).Take((int)((items + 7) / 8)));
                    }
                    byte[] mask = Hex(state[key], 512);
                    reply.AddRange(BitConverter.GetBytes(0u));
                    reply.AddRange(BitConverter.GetBytes(equipment));
                    reply.AddRange(BitConverter.GetBytes(4096u));
                    reply.AddRange(mask);
                    break;
                default:
                    reply.AddRange(BitConverter.GetBytes(2u));
                    break;
            }
            return reply.ToArray();
        }

        private byte[] SubsystemDispatch(PhoneState state, byte[] request, List<byte[]> later)
        {
            if (request.Length < 4)
            {
                return BadCommandReply(request);
            }
            switch (request[1])
            {
                case 0xFA: return Oem(state, request);
                case 11: return request.Length >= 6 ? Ftm(state, request) : BadCommandReply(request);
                case 15: return CallManager(state, request);
                case 19: return Efs(state, request);
                case 33: return Uim(state, request, later);
                case 0x65: return EmergencyDownload(state, request);
            }
            return BadCommandReply(request);
        }

        private byte[] SubsystemDispatchV2(PhoneState state, byte[] request, List<byte[]> later)
        {
            if (request.Length >= 4 && request[1] == 33 && BitConverter.ToUInt16(request, 2) == PersoStatusCode)
            {
                return PersoStatus(state, request, later);
            }
            if (request.Length >= 8 && request[1] == 33)
            {
                return Mmgsdi(state, Padded(request, 20), later);
            }
            if (request.Length >= 4 && request[1] == 0x56)
            {
                return Obdm(state, request);
            }
            return BadCommandReply(request);
        }

        /// <summary>
        /// The phone maker's own subsystem (0xFA), the command at 2 and 3, answered with the request's 4 bytes and
        /// an ASCII answer: SIM detect (05 00: 1 when a slot of uim:cards holds a card, else 0), secure boot (10 00:
        /// "yes" when its e-fuse is blown, prop:ro.boot.secure_hardware 1, else "no"), factory reset (10 01: the user
        /// data, files under /data and /sdcard and the persistent properties prop:persist.*, erased, then a
        /// reboot; 1), reboot (10 02: bootmode normal, as adb reboot, and the modem in its power-up mode; 1),
        /// encryption (10 08: "yes" when prop:ro.crypto.state is encrypted, else "no"), battery capacity (F2 00:
        /// batt:gauge:0, the charge in percent) and key provisioning (21 00, ProvisionKey).
        /// </summary>
        private static byte[] Oem(PhoneState state, byte[] request)
        {
            string answer;
            switch ((request[2] << 8) | request[3])
            {
                case 0x0500:
                    answer = Cards(state).Any(card => card.Trim() == "1") ? "1" : "0";
                    break;
                case 0x1000:
                    answer = state["prop:ro.boot.secure_hardware"] == "1" ? "yes" : "no";
                    break;
                case 0x1001:
                    foreach (string key in state.Keys.Where(entry => entry.StartsWith("file:/data/") || entry.StartsWith("file:/sdcard/") || entry.StartsWith("prop:persist.")).ToList())
                    {
                        state[key] = null;
                    }
                    goto case 0x1002;
                case 0x1002:
                    state["bootmode"] = "normal";
                    state["cm:mode"] = null;
                    answer = "1";
                    break;
                case 0x1008:
                    answer = state["prop:ro.crypto.state"] == "encrypted" ? "yes" : "no";
                    break;
                case 0xF200:
                    answer = Number(state, "batt:gauge:0").ToString();
                    break;
                case 0x2100:
                    return request.Length >= 6 && request[4] < ProvisionedKeys.Length ? ProvisionKey(state, request, ProvisionedKeys[request[4]]) : BadCommandReply(request);
                default:
                    return BadCommandReply(request);
            }
            return request.Take(4).Concat(Encoding.ASCII.GetBytes(answer)).ToArray();
        }

        private static readonly string[] ProvisionedKeys = { "attk", "ifaa", "keybox", "evritra" };
        private const uint KeyNotGenerated = 0x8FFFFFFD;

        /// <summary>
        /// Key provisioning (0xFA 21 00), the key at 4 (00 ATTK, 01 IFAA, 02 keybox, 03 Evritra) and its function
        /// at 5, answered with the request's 6 bytes, a status (4 bytes: 0, or KeyNotGenerated when the phone
        /// holds no such key), ASCII 0 when it is 0 (else 1) and, for a read, the length (2 bytes) and bytes read.
        /// The ATTK's public key (09) and the Evritra's (11), and IFAA programming (0A), make the key pair when the
        /// phone has none (&lt;key&gt;:pub_key and &lt;key&gt;:uid, hex, the ATTK and IFAA keys of test command 006A) and give
        /// the public key (the ASCII of its text, as test command 006A gives it); 00 and 10 read the uid's bytes; verify
        /// (01, 06, 0D) and the Evritra key's status (12) tell whether it is there.
        /// The keybox comes in two halves (06 50 and 06 52, then 50, the length + 4 (2 bytes) and the data), kept
        /// in keybox:written, and is installed (07, its file name after its length) as keybox:data (hex) and
        /// keybox:name; 08 verifies it.
        /// </summary>
        private static byte[] ProvisionKey(PhoneState state, byte[] request, string name)
        {
            string publicKey = name + ":pub_key", uid = name + ":uid";
            bool held = state[name == "keybox" ? "keybox:data" : publicKey] != null;
            byte[] read = null;
            switch ((request[4] << 8) | request[5])
            {
                case 0x0009:
                case 0x010A:
                case 0x0311:
                    if (!held)
                    {
                        state[publicKey] = TestCommandServer.FreshHex(64);
                        state[uid] = TestCommandServer.FreshHex(16);
                        held = true;
                    }
                    read = request[5] == 0x0A ? null : Encoding.ASCII.GetBytes(state[publicKey]);
                    break;
                case 0x0000:
                case 0x0310:
                    read = held ? Hex(state[uid], state[uid].Length / 2) : null;
                    break;
                case 0x0001:
                case 0x0106:
                case 0x030D:
                case 0x0312:
                case 0x0208:
                    break;
                case 0x0206:
                    if (request.Length < 10 || BitConverter.ToUInt16(request, 8) != request.Length - 6)
                    {
                        return BadCommandReply(request);
                    }
                    string written = request[6] == 0x52 ? state["keybox:written"] : string.Empty;
                    held = written != null;
                    state["keybox:written"] = held ? written + Hex(request.Skip(10)) : null;
                    break;
                case 0x0207:
                    held = state["keybox:written"] != null;
                    if (held)
                    {
                        state["keybox:data"] = state["keybox:written"];
                        state["keybox:name"] = Encoding.ASCII.GetString(request.Skip(9).ToArray());
                        state["keybox:written"] = null;
                    }
                    break;
                default:
                    return BadCommandReply(request);
            }
            List<byte> reply = new List<byte>(request.Take(6));
            reply.AddRange(BitConverter.GetBytes(held ? 0 : KeyNotGenerated));
            reply.Add((byte)(held ? '0' : '1'));
            if (read != null)
            {
                reply.AddRange(BitConverter.GetBytes((ushort)read.Length));
                reply.AddRange(read);
            }
            return reply.ToArray();
        }

        private const ushort PersoStatusCode = 0xEA64;
        private const int PersoLockTypes = 11;
        private const ushort LockStateEvent = 1039;
        private const ushort RegisterClient = 1;
        private const ushort MmgsdiRegisterClient = 0xFA00;
        private const ushort OpenSession = 0xFA02;
        private const ushort ActivateLock = 0xFA15;
        private const ushort DeactivateLock = 0xFA16;
        private const ushort LockIndicators = 0xFA17;
        private const ushort SetUpCarrierCodes = 0xFA18;
        private const ushort ReadLockKey = 0xFA21;
        private const ushort LockDown = 0xFA27;
        private const ushort FileSystemLockDown = 0x48;
        private const ushort GetAllApps = 3;
        private const ushort ReadCardFile = 0xFA0D;
        private const ushort SendApdu = 0xFA46;
        private const uint AccessDenied = 4;
        private const uint NotFound = 5;
        private const uint IncorrectCode = 7;
        private const byte GsdiNotFound = 3;
        private const byte GsdiIncorrectCode = 5;
        private const int AppRecordSize = 200;
        private const int ReadAccessSize = 70;
        private static readonly byte[] ReadEid = { 0xB2, 0x76 };
        private static readonly Random KeyDigits = new Random();

        /// <summary>
        /// UIM diag (subsystem 33) MMGSDI commands, each answered as the phone does: at once, then
        /// with its delayed reply (see Delayed). Client registration (1, 0xFA00) gives the client id
        /// (high 0, low a new id from uim:client); opening a session (0xFA02, session type at 12)
        /// the session id: high its SIM slot (primary provisioning 1, secondary 2), low a new id.
        /// On the session's slot (session id high at 4; lock type byte at 12, perso:slot:type): the
        /// lock indicators (0xFA17, each lock type's state byte as 4 bytes); activating and
        /// deactivating a lock with a key (0xFA15, 0xFA16; key length at 16, key at 20), which
        /// gives the perso action (0, 1) and 8 zero bytes: activation keeps the key as the lock's
        /// control key (perso:slot:type:key), deactivation needs that key (else status 7, incorrect
        /// code); setting up carrier codes (0xFA18) gives the session id; reading the key (0xFA21)
        /// gives status 0, the IMEI's and key's lengths, the IMEI (32 bytes) and the control key
        /// (eight digits the phone makes when it has none), or only status 4 (access denied) once
        /// the perso data is locked down (0xFA27, and the file system lock down 0x48: perso:lockdown;
        /// the action echoed, then status 0).
        /// The cards in the SIM slots (uim:cards): all available applications (3, see AvailableApps);
        /// reading the ICCID file of the card in the session's slot (0xFA0D; the request's read
        /// parameters in a 70-byte access field, the data length and the file, see Iccid) and
        /// sending an APDU to the card in a slot (0xFA46; the client id and slot, the length and the
        /// card's answer, see Apdu), with status 5 (not found) when the slot holds no card.
        /// Deregistration and other commands give 8 zero bytes.
        /// </summary>
        private static byte[] Mmgsdi(PhoneState state, byte[] request, List<byte[]> later)
        {
            ushort code = BitConverter.ToUInt16(request, 2);
            string perso = "perso:" + BitConverter.ToUInt32(request, 4) + ":";
            string lockType = perso + request[12].ToString("X2");
            uint status = 0;
            List<byte> data = new List<byte>();
            switch (code)
            {
                case RegisterClient:
                case MmgsdiRegisterClient:
                case OpenSession:
                    uint session = BitConverter.ToUInt32(request, 12);
                    data.AddRange(BitConverter.GetBytes(code != OpenSession ? 0u : 1 + (session < 4 ? session / 2 : session % 2)));
                    long id = Number(state, "uim:client") + 1;
                    state["uim:client"] = id.ToString();
                    data.AddRange(BitConverter.GetBytes((uint)id));
                    break;
                case LockIndicators:
                    for (int type = 0; type < PersoLockTypes; type++)
                    {
                        data.AddRange(BitConverter.GetBytes((uint)Hex(state[perso + type.ToString("X2")], 1)[0]));
                    }
                    break;
                case ActivateLock:
                case DeactivateLock:
                    string key = Encoding.ASCII.GetString(request, 20, Math.Max(0, Math.Min(BitConverter.ToInt32(request, 16), request.Length - 20)));
                    status = SetLock(state, lockType, code == ActivateLock, key) ? 0 : IncorrectCode;
                    data.AddRange(BitConverter.GetBytes(code == ActivateLock ? 0u : 1u));
                    data.AddRange(new byte[8]);
                    break;
                case SetUpCarrierCodes:
                    data.AddRange(request.Skip(4).Take(8));
                    break;
                case ReadLockKey:
                    if (state["perso:lockdown"] != null)
                    {
                        status = AccessDenied;
                        break;
                    }
                    byte[] imei = Encoding.ASCII.GetBytes(state["imei"] ?? string.Empty);
                    byte[] controlKey = Encoding.ASCII.GetBytes(ControlKey(state, lockType));
                    data.AddRange(BitConverter.GetBytes(0u));
                    data.AddRange(BitConverter.GetBytes((uint)imei.Length));
                    data.AddRange(BitConverter.GetBytes((uint)controlKey.Length));
                    data.AddRange(imei.Concat(new byte[32]).Take(32));
                    data.AddRange(controlKey);
                    break;
                case LockDown:
                case FileSystemLockDown:
                    state["perso:lockdown"] = "01";
                    data.AddRange(request.Skip(12).Take(4));
                    data.AddRange(new byte[4]);
                    break;
                case GetAllApps:
                    data.AddRange(AvailableApps(state));
                    break;
                case ReadCardFile:
                case SendApdu:
                    byte[] content = code == ReadCardFile ? Iccid(state, BitConverter.ToUInt32(request, 4)) : Apdu(state, request);
                    if (content == null)
                    {
                        status = NotFound;
                        break;
                    }
                    data.AddRange(code == ReadCardFile ? Padded(request.Skip(12).Take(ReadAccessSize).ToArray(), ReadAccessSize) : request.Skip(4).Take(12));
                    data.AddRange(BitConverter.GetBytes((uint)content.Length));
                    data.AddRange(content);
                    break;
                default:
                    data.AddRange(new byte[8]);
                    break;
            }
            return Delayed(state, request, status, data, later);
        }

        /// <summary>
        /// The cards in the SIM slots (uim:cards, per slot 1 when it holds a card, e.g. "1,0").
        /// </summary>
        private static string[] Cards(PhoneState state)
        {
            return (state["uim:cards"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool CardIn(PhoneState state, long slot)
        {
            string[] cards = Cards(state);
            return slot >= 1 && slot <= cards.Length && cards[slot - 1].Trim() == "1";
        }

        /// <summary>
        /// All available applications: their count, then per card in a SIM slot its application's
        /// 200-byte record: cached (1) and the slot, the rest zero.
        /// </summary>
        private static List<byte> AvailableApps(PhoneState state)
        {
            List<int> slots = Enumerable.Range(1, Cards(state).Length).Where(slot => CardIn(state, slot)).ToList();
            List<byte> data = new List<byte>(BitConverter.GetBytes((uint)slots.Count));
            foreach (int slot in slots)
            {
                byte[] app = new byte[AppRecordSize];
                app[0] = 1;
                app[4] = (byte)slot;
                data.AddRange(app);
            }
            return data;
        }

        /// <summary>
        /// The ICCID file of the card in a SIM slot: the ICCID's digits (uim:card:slot:iccid) two a
        /// byte, the first in the low nibble, F filling; null when the slot holds no card or the card
        /// no ICCID.
        /// </summary>
        private static byte[] Iccid(PhoneState state, long slot)
        {
            string digits = CardIn(state, slot) ? state["uim:card:" + slot + ":iccid"] : null;
            if (digits == null)
            {
                return null;
            }
            digits += digits.Length % 2 == 0 ? string.Empty : "F";
            byte[] file = new byte[digits.Length / 2];
            for (int i = 0; i < file.Length; i++)
            {
                file[i] = Convert.ToByte(digits.Substring(2 * i + 1, 1) + digits[2 * i], 16);
            }
            return file;
        }

        /// <summary>
        /// The answer of the card in the SIM slot a send-APDU request names (slot at 12, APDU length
        /// at 16, APDU at 20): status words 90 00, after the card's EID (uim:card:slot:eid, hex) for
        /// its EID read (the APDU B2 76 …); null when the slot holds no card.
        /// </summary>
        private static byte[] Apdu(PhoneState state, byte[] request)
        {
            uint slot = BitConverter.ToUInt32(request, 12);
            if (!CardIn(state, slot))
            {
                return null;
            }
            byte[] apdu = request.Skip(20).Take(BitConverter.ToInt32(request, 16)).ToArray();
            string eid = apdu.Take(2).SequenceEqual(ReadEid) ? state["uim:card:" + slot + ":eid"] ?? string.Empty : string.Empty;
            return Hex(eid, eid.Length / 2).Concat(new byte[] { 0x90, 0x00 }).ToArray();
        }

        /// <summary>
        /// Activates a perso lock (perso:slot:type) with a key, which becomes its control key, or
        /// deactivates it with its control key; false for another key, which leaves the lock as it is.
        /// </summary>
        private static bool SetLock(PhoneState state, string lockType, bool active, string key)
        {
            if (!active && key != ControlKey(state, lockType))
            {
                return false;
            }
            state[lockType] = active ? "01" : "00";
            state[lockType + ":key"] = key;
            return true;
        }

        /// <summary>
        /// The control key of a perso lock (perso:slot:type:key), eight digits the phone makes and
        /// keeps when the lock has none.
        /// </summary>
        private static string ControlKey(PhoneState state, string lockType)
        {
            if (state[lockType + ":key"] == null)
            {
                lock (KeyDigits)
                {
                    state[lockType + ":key"] = KeyDigits.Next(100000000).ToString("D8");
                }
            }
            return state[lockType + ":key"];
        }

        /// <summary>
        /// A UIM diag command answered at once (command status 0, a new delayed response id,
        /// response count 0, then zeros as long as the rest of the delayed reply) and then with its
        /// delayed reply (the same id, response count 1, the MMGSDI status and the data).
        /// </summary>
        private static byte[] Delayed(PhoneState state, byte[] request, uint status, List<byte> data, List<byte[]> later)
        {
            List<byte> reply = new List<byte>(request.Take(4));
            reply.AddRange(BitConverter.GetBytes(0u));
            reply.AddRange(BitConverter.GetBytes(NextTransaction(state)));
            List<byte> delayed = new List<byte>(reply);
            reply.AddRange(new byte[6 + data.Count]);
            delayed.AddRange(BitConverter.GetBytes((ushort)1));
            delayed.AddRange(BitConverter.GetBytes(status));
            delayed.AddRange(data);
            later.Add(delayed.ToArray());
            return reply.ToArray();
        }

        /// <summary>
        /// The next UIM transaction id (1 to 65535, then round again), kept in uim:transaction.
        /// </summary>
        private static ushort NextTransaction(PhoneState state)
        {
            ushort transaction = (ushort)(Number(state, "uim:transaction") % ushort.MaxValue + 1);
            state["uim:transaction"] = transaction.ToString();
            return transaction;
        }

        /// <summary>
        /// The subsidy (perso) lock state of a SIM slot: 01 when one of its locks is active.
        /// </summary>
        private static byte SlotLocked(PhoneState state, int slot)
        {
            return (byte)(Enumerable.Range(0, PersoLockTypes).Any(type => state["perso:" + slot + ":" + type.ToString("X2")] == "01") ? 1 : 0);
        }

        /// <summary>
        /// The event each GSDI perso command (subsystem 33) reports its result with: activation,
        /// unlock, is-locked, carrier code set-up, key to file.
        /// </summary>
        private static readonly Dictionary<ushort, ushort> PersoEvents = new Dictionary<ushort, ushort> { { 0x40, 1037 }, { 0x41, 0x1C1 }, { LockStateCommand, LockStateEvent }, { 0x43, 0x1C0 }, { 0x44, 1038 } };
        private const ushort LockStateCommand = 0x42;

        /// <summary>
        /// UIM (subsystem 33): the FTM card detection (23) answers at once with status 0, no
        /// transaction, operation slot 0, the slot count and per slot card inserted and apps
        /// available (uim:cards). The GSDI perso commands (SIM slot byte at 4, lock type at 5)
        /// answer with status 0 and a new transaction id; then, when event reporting is on and
        /// their event (PersoEvents) enabled, the result comes as that event: status 0, the
        /// transaction id and, for the is-locked request (0x42), the slot's lock state. Activation
        /// (0x40) activates the lock with the key that follows (ASCII, 0-ended) as its control key;
        /// carrier code set-up (0x43) keeps nothing; key to file (0x44) writes the file named (a
        /// relative name under /): 16 zero bytes, then the lock's control key. Unlock (0x41) needs
        /// the lock's control key, else its event has status 5 (incorrect code) and the lock stays.
        /// The SIM read (0) is done at once (see SimRead).
        /// </summary>
        private static byte[] Uim(PhoneState state, byte[] request, List<byte[]> later)
        {
            ushort code = BitConverter.ToUInt16(request, 2);
            if (code == 0)
            {
                return SimRead(state, request);
            }
            List<byte> reply = new List<byte>(request.Take(4));
            reply.AddRange(BitConverter.GetBytes(0u));
            if (code == 23)
            {
                string[] cards = Cards(state);
                reply.AddRange(new byte[] { 0, 0, 0, (byte)cards.Length });
                foreach (string card in cards)
                {
                    byte inserted = card.Trim() == "1" ? (byte)1 : (byte)0;
                    reply.Add(inserted);
                    reply.Add(inserted);
                }
                return reply.ToArray();
            }
            ushort eventId;
            if (!PersoEvents.TryGetValue(code, out eventId) || request.Length < 5)
            {
                return BadCommandReply(request);
            }
            request = Padded(request, 6);
            string lockType = "perso:" + request[4] + ":" + request[5].ToString("X2");
            ushort transaction = NextTransaction(state);
            reply.AddRange(BitConverter.GetBytes(transaction));
            List<byte> payload = new List<byte>(BitConverter.GetBytes(0u));
            payload.AddRange(BitConverter.GetBytes(transaction));
            if ((code == 0x40 || code == 0x41) && !SetLock(state, lockType, code == 0x40, CString(request, 6)))
            {
                payload[0] = GsdiIncorrectCode;
            }
            else if (code == LockStateCommand)
            {
                payload.Add(SlotLocked(state, request[4]));
            }
            else if (code == 0x44)
            {
                state.WriteFile(EfsPath(CString(request, 6)), new byte[16].Concat(Encoding.ASCII.GetBytes(ControlKey(state, lockType))).ToArray());
            }
            byte[] mask = Hex(state["diag:event_mask"], eventId / 8 + 1);
            if (state["diag:event_report"] == "on" && (mask[eventId / 8] & (1 << (eventId % 8))) != 0)
            {
                // Event id word: id in bits 0-11, payload length field (3) in bits 13-14; full time stamp.
                List<byte> events = new List<byte>(BitConverter.GetBytes((ushort)(eventId | (3 << 13))));
                events.AddRange(BitConverter.GetBytes((ulong)DateTime.UtcNow.Ticks));
                events.Add((byte)payload.Count);
                events.AddRange(payload);
                List<byte> report = new List<byte> { 0x60 };
                report.AddRange(BitConverter.GetBytes((ushort)events.Count));
                report.AddRange(events);
                later.Add(report.ToArray());
            }
            return reply.ToArray();
        }

        /// <summary>
        /// GSDI SIM read (SIM slot at 4, offset at 28, length at 32, then the EFS file to write, 0-ended,
        /// at 34): the ICCID file of the card in the slot (see Iccid), from the offset for the length,
        /// written to the EFS file at once: status 0 and no transaction (no event follows), or status
        /// 3 (not found) and no file when the slot holds no card.
        /// </summary>
        private static byte[] SimRead(PhoneState state, byte[] request)
        {
            request = Padded(request, 35);
            byte[] iccid = Iccid(state, request[4]);
            if (iccid != null)
            {
                state.WriteFile(EfsPath(CString(request, 34)), iccid.Skip(BitConverter.ToUInt16(request, 28)).Take(BitConverter.ToUInt16(request, 32)).ToArray());
            }
            List<byte> reply = new List<byte>(request.Take(4));
            reply.AddRange(BitConverter.GetBytes(iccid == null ? GsdiNotFound : 0u));
            reply.AddRange(new byte[2]);
            return reply.ToArray();
        }

        /// <summary>
        /// Perso (subsidy lock) status of the four SIM slots, answered at once and then delayed (see
        /// Delayed): the slot count, then per slot 11 entries of 11 bytes: lock type, its state byte
        /// from perso:&lt;slot&gt;:&lt;type&gt; (00 when unset) and 9 bytes of lock data.
        /// </summary>
        private static byte[] PersoStatus(PhoneState state, byte[] request, List<byte[]> later)
        {
            List<byte> data = new List<byte>(BitConverter.GetBytes((ushort)4));
            for (int slot = 1; slot <= 4; slot++)
            {
                for (int type = 0; type < PersoLockTypes; type++)
                {
                    data.Add((byte)type);
                    data.AddRange(Hex(state["perso:" + slot + ":" + type.ToString("X2")], 1));
                    data.AddRange(new byte[9]);
                }
            }
            return Delayed(state, request, 0, data, later);
        }

        /// <summary>
        /// OBDM key (subsystem 0x56, 16-byte header, status at 12): program (6) stores the key (the
        /// bytes after the header), read (7) returns it, provision (5) sets the provisioned flag
        /// (NV 8401 = 01). Read and provision have status 2 unless the stored key is whole: its
        /// length word (at 16) counts the bytes after it.
        /// </summary>
        private static byte[] Obdm(PhoneState state, byte[] request)
        {
            ushort code = BitConverter.ToUInt16(request, 2);
            if (code < 5 || code > 7)
            {
                return BadCommandReply(request);
            }
            if (code == 6)
            {
                state["obdm:key"] = Hex(request.Skip(16));
            }
            string text = state["obdm:key"] ?? string.Empty;
            byte[] key = Hex(text, text.Length / 2);
            bool whole = key.Length >= 18 && BitConverter.ToUInt16(key, 16) == key.Length - 18;
            if (code == 5 && whole)
            {
                state["nv:8401"] = "01";
            }
            List<byte> reply = new List<byte>(request.Take(12));
            reply.AddRange(new byte[12 - reply.Count]);
            reply.AddRange(BitConverter.GetBytes(code == 6 || whole ? 0u : 2u));
            if (code == 7 && whole)
            {
                reply.AddRange(key);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// FTM: WCDMA non-signalling (mode 13), the real-time clock (mode 11) or an RF command, which
        /// is answered with the request itself after recording what it sets and filling in what it
        /// reads. The ready check of the aux engine (mode 0x8000, address 0x8041) has the ready flag
        /// FF at 6.
        /// </summary>
        private static byte[] Ftm(PhoneState state, byte[] request)
        {
            ushort mode = BitConverter.ToUInt16(request, 2);
            if (mode == WcdmaBerMode)
            {
                return WcdmaNonSignaling(state, request);
            }
            if (mode == RtcMode)
            {
                return Rtc(state, request);
            }
            byte[] reply = (byte[])request.Clone();
            ushort command = BitConverter.ToUInt16(request, 4);
            switch (command)
            {
                case 608:
                    CalSweep(state, request);
                    break;
                case 609:
                    return CalSweepResults(state, request);
                case 2:
                case 3:
                    state["ftm:tx"] = command == 2 ? "on" : "off";
                    break;
                case 7:
                    if (request.Length >= 8)
                    {
                        state["ftm:rf_mode"] = BitConverter.ToUInt16(request, 6).ToString();
                    }
                    break;
                case 8:
                    if (request.Length >= 10)
                    {
                        state["ftm:channel"] = BitConverter.ToUInt32(request, 6).ToString();
                    }
                    break;
                case 53:
                    if (reply.Length >= 8)
                    {
                        Array.Copy(BitConverter.GetBytes((short)Number(state, "ftm:rx_agc")), 0, reply, 6, 2);
                    }
                    break;
                case 59:
                    if (reply.Length >= 10)
                    {
                        Array.Copy(BitConverter.GetBytes((ushort)Number(state, "ftm:adc:" + BitConverter.ToUInt16(request, 6))), 0, reply, 8, 2);
                    }
                    break;
                case AuxEngineAddress:
                    if (mode == FtmReadyMode && reply.Length >= 7)
                    {
                        reply[6] = 0xFF;
                    }
                    break;
            }
            return reply;
        }

        /// <summary>
        /// The real-time clock (FTM mode 11, a 13-byte header; byte 11: 0 set, 1 read), the phone's
        /// one clock (PhoneState.Clock, which test command 0029 sets too): set takes month, day, year (2 bytes), hour, minute and second after the header and
        /// is echoed; read answers the header and the clock's time in that form. A date that is no
        /// date gets the bad command reply.
        /// </summary>
        private static byte[] Rtc(PhoneState state, byte[] request)
        {
            if (request.Length < 13 || request[11] > 1 || (request[11] == 0 && request.Length < 20))
            {
                return BadCommandReply(request);
            }
            if (request[11] == 0)
            {
                try
                {
                    state.Clock = new DateTime(BitConverter.ToUInt16(request, 15), request[13], request[14], request[17], request[18], request[19], DateTimeKind.Utc);
                    return request;
                }
                catch (ArgumentOutOfRangeException)
                {
                    return BadCommandReply(request);
                }
            }
            DateTime clock = state.Clock;
            List<byte> reply = new List<byte>(request.Take(13)) { (byte)clock.Month, (byte)clock.Day };
            reply.AddRange(BitConverter.GetBytes((ushort)clock.Year));
            reply.AddRange(new[] { (byte)clock.Hour, (byte)clock.Minute, (byte)clock.Second });
            return reply.ToArray();
        }

        /// <summary>
        /// Payload bytes of the single-word (V3) cal sweep actions, by opcode bit.
        /// </summary>
        private static readonly int[] SweepActionSize = { 14, 5, 3, 8, 3, 4, 6 };

        /// <summary>
        /// Configure and execute cal sweep: the segments of each packet are added to the sweep;
        /// the packet that starts it (byte 10) runs the sweep. A segment that measures gets its
        /// results: segment number, length, then the Rx reading (ftm:rx_agc) of each device of
        /// its Rx flag and its HDET (ftm:hdet) and LPM HDET (ftm:lpm_hdet) readings. Segments
        /// with more than one opcode word (V4) are not measured.
        /// </summary>
        private static void CalSweep(PhoneState state, byte[] request)
        {
            int count = BitConverter.ToUInt16(request, 13);
            int index = 19;
            int segment = (int)Number(state, "ftm:sweep_segments");
            List<byte> results = new List<byte>(Hex(state["ftm:sweep_results"], (state["ftm:sweep_results"] ?? string.Empty).Length / 2));
            for (int i = 0; i < count && index + 4 <= request.Length; i++, segment++)
            {
                ushort opcode = BitConverter.ToUInt16(request, index);
                if ((opcode & 0xFF80) != 0)
                {
                    break;
                }
                index += 4;
                List<byte> readings = new List<byte>();
                List<byte> hdet = new List<byte>();
                for (int bit = 0; bit < SweepActionSize.Length; bit++)
                {
                    if ((opcode & (1 << bit)) == 0)
                    {
                        continue;
                    }
                    if (bit == 6)
                    {
                        for (int device = 0; device < 8; device++)
                        {
                            if ((request[index + 5] & (1 << device)) != 0)
                            {
                                readings.AddRange(BitConverter.GetBytes((short)Number(state, "ftm:rx_agc")));
                            }
                        }
                    }
                    if (bit == 4)
                    {
                        if (request[index] > 0)
                        {
                            hdet.AddRange(BitConverter.GetBytes((ushort)Number(state, "ftm:hdet")));
                        }
                        if (request[index + 1] > 0)
                        {
                            hdet.AddRange(BitConverter.GetBytes((ushort)Number(state, "ftm:lpm_hdet")));
                        }
                    }
                    index += SweepActionSize[bit];
                }
                readings.AddRange(hdet);
                if ((opcode & 0x50) != 0)
                {
                    results.AddRange(BitConverter.GetBytes((ushort)segment));
                    results.Add((byte)readings.Count);
                    results.AddRange(readings);
                }
            }
            bool start = request[10] != 0;
            state["ftm:sweep_segments"] = start ? null : segment.ToString();
            state["ftm:sweep_results"] = Hex(results);
        }

        /// <summary>
        /// Cal sweep results: status 0, error code 0, then the results of the last sweep, which are
        /// then gone (the empty-buffer byte is 1 once nothing is left).
        /// </summary>
        private static byte[] CalSweepResults(PhoneState state, byte[] request)
        {
            string text = state["ftm:sweep_results"] ?? string.Empty;
            byte[] results = Hex(text, text.Length / 2);
            state["ftm:sweep_results"] = null;
            List<byte> reply = new List<byte>(request.Take(6));
            reply.AddRange(new byte[5]);
            reply.AddRange(new byte[10]);
            reply.Add((byte)(results.Length == 0 ? 1 : 0));
            reply.AddRange(BitConverter.GetBytes((ushort)results.Length));
            reply.AddRange(results);
            return reply.ToArray();
        }

        /// <summary>
        /// WCDMA non-signalling: start and stop mode, cell acquisition and RMC DCH setup confirm
        /// their event; an event status request (event byte at 10) has status 0 once its event was
        /// confirmed, 1 otherwise. The reply carries response id 0x1002, the command id and status.
        /// </summary>
        private static byte[] WcdmaNonSignaling(PhoneState state, byte[] request)
        {
            if (request.Length < 10)
            {
                return BadCommandReply(request);
            }
            ushort command = BitConverter.ToUInt16(request, 4);
            List<string> events = (state["wcdma:events"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            ushort status = 0;
            switch (command)
            {
                case 0:
                    events = new List<string> { "0" };
                    break;
                case 1:
                    events.Clear();
                    break;
                case 2:
                    if (events.Contains("0") && !events.Contains("1"))
                    {
                        events.Add("1");
                    }
                    break;
                case 3:
                    if (events.Contains("1") && !events.Contains("2"))
                    {
                        events.Add("2");
                    }
                    break;
                case 7:
                    status = (ushort)(request.Length > 10 && events.Contains(request[10].ToString()) ? 0 : 1);
                    break;
                case 8:
                    events.Clear();
                    break;
            }
            state["wcdma:events"] = events.Count == 0 ? null : string.Join(",", events);
            List<byte> reply = new List<byte>(request.Take(4));
            reply.AddRange(BitConverter.GetBytes(WcdmaBerResponseId));
            reply.AddRange(BitConverter.GetBytes(command));
            reply.AddRange(BitConverter.GetBytes((ushort)0));
            reply.AddRange(BitConverter.GetBytes(status));
            return reply.ToArray();
        }

        /// <summary>
        /// EFS2: hello (echoed), open, read, close and unlink on the phone's files, sync (its token
        /// counted in efs:sync; the files are always written through) and golden copy (efs:golden:&lt;path&gt;).
        /// A relative path is under /. Descriptors are the lowest free numbers from 0; errno 2 is "no such file", 9 "bad descriptor",
        /// 13 "access denied" (no file is opened once the perso data is locked down).
        /// </summary>
        private byte[] Efs(PhoneState state, byte[] request)
        {
            ushort command = BitConverter.ToUInt16(request, 2);
            List<byte> reply = new List<byte>(request.Take(4));
            switch (command)
            {
                case 0:
                    return request;
                case 2:
                {
                    uint flags = BitConverter.ToUInt32(request, 4);
                    string path = EfsPath(CString(request, 12));
                    if (state["perso:lockdown"] != null || (state.ReadFile(path) == null && (flags & 4) == 0))
                    {
                        reply.AddRange(BitConverter.GetBytes(uint.MaxValue));
                        reply.AddRange(BitConverter.GetBytes(state["perso:lockdown"] != null ? 13u : 2u));
                        break;
                    }
                    if (state.ReadFile(path) == null || (flags & 8) != 0)
                    {
                        state.WriteFile(path, new byte[0]);
                    }
                    uint fd = 0;
                    lock (this.openFiles)
                    {
                        while (this.openFiles.ContainsKey(fd))
                        {
                            fd++;
                        }
                        this.openFiles[fd] = path;
                    }
                    reply.AddRange(BitConverter.GetBytes(fd));
                    reply.AddRange(BitConverter.GetBytes(0u));
                    break;
                }
                case 3:
                {
                    bool closed;
                    lock (this.openFiles)
                    {
                        closed = this.openFiles.Remove(BitConverter.ToUInt32(request, 4));
                    }
                    reply.AddRange(BitConverter.GetBytes(closed ? 0u : 9u));
                    break;
                }
                case 4:
                {
                    uint fd = BitConverter.ToUInt32(request, 4);
                    uint count = BitConverter.ToUInt32(request, 8);
                    uint offset = BitConverter.ToUInt32(request, 12);
                    string path;
                    lock (this.openFiles)
                    {
                        this.openFiles.TryGetValue(fd, out path);
                    }
                    byte[] content = path == null ? null : state.ReadFile(path) ?? new byte[0];
                    byte[] data = content == null ? new byte[0] : content.Skip((int)offset).Take((int)count).ToArray();
                    reply.AddRange(BitConverter.GetBytes(fd));
                    reply.AddRange(BitConverter.GetBytes(offset));
                    reply.AddRange(BitConverter.GetBytes((uint)data.Length));
                    reply.AddRange(BitConverter.GetBytes(content == null ? 9u : 0u));
                    reply.AddRange(data);
                    break;
                }
                case 8:
                {
                    string path = EfsPath(CString(request, 4));
                    bool exists = state.ReadFile(path) != null;
                    if (exists)
                    {
                        state["file:" + path] = null;
                    }
                    reply.AddRange(BitConverter.GetBytes(exists ? 0u : 2u));
                    break;
                }
                case 48:   // sync (no wait): sequence number, path; answered with the sync's token and errno
                {
                    long token = Number(state, "efs:sync") + 1;
                    state["efs:sync"] = token.ToString();
                    reply.AddRange(request.Skip(4).Take(2));
                    reply.AddRange(BitConverter.GetBytes((uint)token));
                    reply.AddRange(BitConverter.GetBytes(0u));
                    break;
                }
                case 49:   // sync status: sequence number, token, path; answered with 1 once that sync is done, and errno
                    reply.AddRange(request.Skip(4).Take(2));
                    reply.Add((byte)(BitConverter.ToUInt32(request, 6) <= Number(state, "efs:sync") ? 1 : 0));
                    reply.AddRange(BitConverter.GetBytes(0u));
                    break;
                case 53:   // make golden copy: sequence number, path; the files under the path become the golden copy
                {
                    string path = CString(request, 6);
                    foreach (string key in state.Keys.Where(k => k.StartsWith("efs:golden:", StringComparison.Ordinal)).ToList())
                    {
                        state[key] = null;
                    }
                    foreach (string key in state.Keys.Where(k => k.StartsWith("file:" + path, StringComparison.Ordinal)).ToList())
                    {
                        state["efs:golden:" + key.Substring(5)] = state[key];
                    }
                    reply.AddRange(request.Skip(4).Take(2));
                    reply.AddRange(BitConverter.GetBytes(0u));
                    break;
                }
                default:
                    return BadCommandReply(request);
            }
            return reply.ToArray();
        }

        /// <summary>
        /// An EFS path: a relative name is under /.
        /// </summary>
        private static string EfsPath(string name)
        {
            return name.StartsWith("/") ? name : "/" + name;
        }

        private static string CString(byte[] data, int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            return Encoding.ASCII.GetString(data, start, (end < 0 ? data.Length : end) - start);
        }
    }
}
