// Stand-in for the phone's test-command task (TCMD, P2K framing) as reached over the phone's USB
// network interface: a TCP server on 127.0.0.1. A request is a 12-byte header (flags, sequence
// tag, opcode, rr, 2 unused bytes, 4-byte big-endian data length) and its data; the reply echoes
// the tag and opcode with flags 0x80 (response) | 0x02 (data follows) | 0x04 (failed), the
// response code in byte 5, the data length and the data. Each opcode is answered from the phone
// state and writes change it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Phone
{
    public class TestCommandServer : Listener
    {
        public const byte Success = 0x00;
        public const byte UnsupportedOpcode = 0x04;
        public const byte UnsupportedParameter = 0x05;
        public const byte GenericFailure = 0x07;
        public const byte GenericFailureAsciiFollows = 0x80 | GenericFailure;
        public const byte LengthGreaterThanReceived = 0x0E;

        /// <summary>
        /// UTAG field numbers of the phone's tag table.
        /// </summary>
        private static readonly string[] utagNames =
        {
            "dtname", "barcode", "fti", "msn", "model", "carrier", "log_switch", "baseband", "display", "bootmode", "imei", "sku",
            "date_code", "iccid", "customization_md5_checksum", "bt_mac", "wifi_mac", "build_color", "battery_id", "Bare_Board",
            "Multi_Sim", "fsg_id", "hw_cfg_dtv", "hw_cfg_dualsim", "hw_cfg_fps", "hw_cfg_imager", "hw_cfg_nfc", "hw_cfg_radio",
            "hw_cfg_ram", "hw_cfg_storage", "hw_cfg_version", "hw_cfg_frontcolor"
        };

        private readonly string stateFile;

        public TestCommandServer(string stateFile, int port) : base(port, "TCMD")
        {
            this.stateFile = stateFile;
        }

        /// <summary>
        /// One connection: requests are answered in order until the host closes it or the phone
        /// powers off.
        /// </summary>
        protected override void Serve(TcpClient client)
        {
            Session session = new Session();
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    byte[] header;
                    while ((header = ReadExactly(stream, 12)) != null)
                    {
                        uint length = (uint)((header[8] << 24) | (header[9] << 16) | (header[10] << 8) | header[11]);
                        // A frame that is no test command (a diag frame, say) has no length in bytes
                        // 8-11, and its data stop short of it: what arrives until the host falls quiet
                        // is dropped, and the phone answers as the test-command task does that the
                        // header's length is greater than the transport received.
                        MemoryStream received = new MemoryStream();
                        byte[] chunk = new byte[4096];
                        int count = 1;
                        while (received.Length < length && count > 0 && client.Client.Poll(1000000, SelectMode.SelectRead))
                        {
                            count = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, length - received.Length));
                            received.Write(chunk, 0, count);
                        }
                        if (count <= 0)
                        {
                            return;
                        }
                        byte[] data = received.ToArray();
                        string opcode = header[2].ToString("X2") + header[3].ToString("X2");
                        Reply reply = PhoneState.Update(this.stateFile, state => state["power"] == "off" ? null :
                            data.Length < length ? Fail(LengthGreaterThanReceived) : this.Handle(state, session, opcode, data));
                        if (reply == null)
                        {
                            return;
                        }
                        byte[] response = new byte[12 + reply.Data.Length];
                        response[0] = (byte)(0x80 | (reply.Data.Length > 0 ? 0x02 : 0) | (reply.Code != Success ? 0x04 : 0));
                        response[1] = header[1];
                        response[2] = header[2];
                        response[3] = header[3];
                        response[5] = reply.Code;
                        response[8] = (byte)(reply.Data.Length >> 24);
                        response[9] = (byte)(reply.Data.Length >> 16);
                        response[10] = (byte)(reply.Data.Length >> 8);
                        response[11] = (byte)reply.Data.Length;
                        Array.Copy(reply.Data, 0, response, 12, reply.Data.Length);
                        stream.Write(response, 0, response.Length);
                        if (reply.CloseAfter)
                        {
                            return;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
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
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private class Session
        {
            public string OpenFile;
            public int FilePosition;
        }

        private class Reply
        {
            public byte Code = Success;
            public byte[] Data = new byte[0];
            public bool CloseAfter;
        }

        private static Reply Ok(string hexData = "")
        {
            return new Reply { Data = FromHex(hexData) };
        }

        private static Reply Fail(byte code, string text = "")
        {
            return new Reply { Code = code, Data = Encoding.ASCII.GetBytes(text) };
        }

        private Reply Handle(PhoneState state, Session session, string opcode, byte[] data)
        {
            string hex = ToHex(data);
            switch (opcode)
            {
                case "0FFF":   // PING
                    return Ok();
                case "0039":   // Version: the selector names the version string
                    string version = state["version:" + hex];
                    return version == null ? Fail(UnsupportedParameter, "unknown version selector " + hex) : Ok("00" + Ascii(version));
                case "0108":
                    return Utag(state, data);
                case "0020":   // Rdelem
                case "002F":   // STELEM
                    return Seem(state, opcode == "002F", hex);
                case "0085":
                    return Battery(state, data);
                case "004A":
                    return Fsac(state, session, data);
                case "006E":
                    return Panic(state, data);
                case "001E":   // PWR_OFF: answered, then the phone goes down
                    state["power"] = "off";
                    return new Reply { CloseAfter = true };
                case "003E":   // LEDS: the LED, the action (00 off) and its colour
                    if (data.Length < 2)
                    {
                        return Fail(UnsupportedParameter);
                    }
                    state["led:" + data[0].ToString("X2")] = hex.Substring(2);
                    return Ok();
                case "0022":   // RESTART: answered, then the phone restarts in the boot mode its UTAG names
                    return new Reply { CloseAfter = true };
                case "0079":
                    return Msl(state, hex);
                case "006A":
                    return Pki(state, hex);
                case "0036":   // SUSPEND
                    state["suspend_mode"] = hex.Length >= 2 ? hex.Substring(0, 2) : "00";
                    return Ok(state["suspend_mode"]);
                case "0097":
                    return Adb(state, data);
                case "0029":
                    return Clock(state, data);
                case "0C2F":
                    return Batch(state, data);
                case "0F01":   // AT command: the command name's length, the command, 00
                    return data.Length < 2 ? Fail(UnsupportedParameter) : At(state, Encoding.ASCII.GetString(data, 1, data.Length - 2));
                case "0FF0" when data.Length > 1 && data[0] == 0x07 && data.Skip(1).All(b => b >= 0x20 && b < 0x7F):   // routed to the modem's AT engine: 07, then the text TCATSEND,<channel>,<command>[#<reply prefix>]
                    string routed = Encoding.ASCII.GetString(data, 1, data.Length - 1).Split('#')[0];
                    return At(state, routed.StartsWith("TCATSEND,") ? routed.Substring(routed.IndexOf(',', 9) + 1) : routed);
                case "0102":   // property read: 00, the name, 00; answered with the value's length (2 bytes) and the value
                    string property = data.Length < 2 ? null : state["prop:" + Encoding.ASCII.GetString(data, 1, data.Length - 2)];
                    return property == null ? Fail(UnsupportedParameter, "unknown property") : Ok(Counted(property));
                default:
                    // Readings of the phone's sensors and other units, by request.
                    string reading = state["reading:" + opcode + ":" + hex];
                    return reading == null ? Fail(UnsupportedOpcode, "unsupported opcode " + opcode) : Ok(reading);
            }
        }

        /// <summary>
        /// AT commands, answered from "at:&lt;command&gt;" (a command NAME=ARGS as "at:NAME:ARGS"). A command with
        /// arguments that has no entry of its own is a write: its arguments become "at:NAME", the answer to NAME.
        /// </summary>
        private static Reply At(PhoneState state, string command)
        {
            int equals = command.IndexOf('=');
            string reply = state["at:" + (equals > 0 ? command.Substring(0, equals) + ":" + command.Substring(equals + 1) : command)];
            if (reply == null && equals > 0)
            {
                state["at:" + command.Substring(0, equals)] = command.Substring(equals + 1);
                reply = "OK";
            }
            return reply == null ? Fail(UnsupportedParameter, "unknown AT command " + command) : Ok(Ascii(reply));
        }

        private static Reply Utag(PhoneState state, byte[] data)
        {
            if (data.Length < 3)
            {
                return Fail(UnsupportedParameter);
            }
            int field = (data[1] << 8) | data[2];
            if (field >= utagNames.Length)
            {
                return Fail(UnsupportedParameter, "unknown utag " + field);
            }
            string key = "utag:" + utagNames[field];
            if (data[0] == 1)
            {
                int length = data.Length >= 5 ? (data[3] << 8) | data[4] : 0;
                if (data.Length < 5 + length)
                {
                    return Fail(UnsupportedParameter, "utag data shorter than its length");
                }
                state[key] = Encoding.ASCII.GetString(data, 5, length);
                return Ok();
            }
            // A tag the phone does not hold is a generic failure, its reason in ASCII.
            return string.IsNullOrEmpty(state[key]) ? Fail(GenericFailureAsciiFollows, "utag " + utagNames[field] + " not set") : Ok(Counted(state[key]));
        }

        /// <summary>
        /// CRTL_ADB: set (00 + state) or query (01) adb; the host's adb key (02 + length (2 bytes) + the key
        /// text) is added to the phone's adb keys, the file adbd authorizes hosts by, which 03 deletes and
        /// 04 looks for (00 present, 01 absent).
        /// </summary>
        private static Reply Adb(PhoneState state, byte[] data)
        {
            const string keys = "/data/misc/adb/adb_keys";
            switch (data.Length < 1 ? -1 : data[0])
            {
                case 0x00 when data.Length >= 2:
                    state["adb_enabled"] = data[1] == 1 ? "1" : "0";
                    break;
                case 0x01:
                    break;
                case 0x02:
                    int length = data.Length >= 3 ? (data[1] << 8) | data[2] : -1;
                    if (length <= 0 || data.Length < 3 + length)
                    {
                        return Fail(UnsupportedParameter, "adb key shorter than its length");
                    }
                    string key = Encoding.ASCII.GetString(data, 3, length).Trim() + "\n";
                    string present = Encoding.ASCII.GetString(state.ReadFile(keys) ?? new byte[0]);
                    state.WriteFile(keys, Encoding.ASCII.GetBytes(present.Split('\n').Contains(key.TrimEnd('\n')) ? present : present + key));
                    return Ok();
                case 0x03:
                    state.WriteFile(keys, null);
                    return Ok();
                case 0x04:
                    return Ok(state.ReadFile(keys) == null ? "01" : "00");
                default:
                    return Fail(UnsupportedParameter);
            }
            return Ok(state["adb_enabled"] == null ? "FF" : state["adb_enabled"] == "1" ? "01" : "00");
        }

        /// <summary>
        /// RTCC: 02 + days since 2000-01-01 (2 bytes) + seconds since midnight (4 bytes) sets the phone's system
        /// time, its clock (PhoneState.Clock).
        /// </summary>
        private static Reply Clock(PhoneState state, byte[] data)
        {
            if (data.Length != 7 || data[0] != 0x02)
            {
                return Fail(UnsupportedParameter, "unknown RTCC request");
            }
            long seconds = (uint)((data[3] << 24) | (data[4] << 16) | (data[5] << 8) | data[6]);
            if (seconds >= 24 * 60 * 60)
            {
                return Fail(UnsupportedParameter, "time of day out of range");
            }
            state.Clock = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays((data[1] << 8) | data[2]).AddSeconds(seconds);
            return Ok();
        }

        /// <summary>
        /// SEEM element read/write: element, record, offset and length (2 bytes each) and the data
        /// to write. The reply starts with the status byte (00 success, 09 access out of bounds); an
        /// element never written fails with "Item never programmed".
        /// </summary>
        private static Reply Seem(PhoneState state, bool write, string hex)
        {
            if (hex.Length < 16)
            {
                return Fail(UnsupportedParameter);
            }
            string key = string.Format("seem:{0}:{1}", hex.Substring(0, 4), Convert.ToInt32(hex.Substring(4, 4), 16));
            int offset = Convert.ToInt32(hex.Substring(8, 4), 16) * 2;
            int length = Convert.ToInt32(hex.Substring(12, 4), 16) * 2;
            string element = state[key];
            if (write)
            {
                string newData = hex.Substring(16);
                if (length > 0 && newData.Length > length)
                {
                    newData = newData.Substring(0, length);
                }
                element = (element ?? string.Empty).PadRight(offset, '0');
                state[key] = element.Substring(0, offset) + newData + (element.Length > offset + newData.Length ? element.Substring(offset + newData.Length) : string.Empty);
                return Ok("00");
            }
            if (element == null)
            {
                return Fail(GenericFailure, "Item never programmed");
            }
            if (offset > element.Length || (length > 0 && offset + length > element.Length))
            {
                return Ok("09");
            }
            return Ok("00" + (length > 0 ? element.Substring(offset, length) : element.Substring(offset)));
        }

        /// <summary>
        /// MSL data blocks: 01 + type gives the phone's data block request (function id, sector size, request type,
        /// a fresh nonce, the serial number area with size and type, one data block of that type with the IMEI in
        /// swapped-nibble BCD); 02 + signed block keeps the signed block as "datablock:&lt;type&gt;"; 0006 is the audio calibration.
        /// </summary>
        private static Reply Msl(PhoneState state, string hex)
        {
            if (hex.StartsWith("0006"))
            {
                return AudioCalibration(state, hex);
            }
            if (hex.StartsWith("01") && hex.Length >= 6)
            {
                string type = hex.Substring(2, 4);
                string imei = (state["imei"] ?? string.Empty).PadRight(16, 'F');
                string bcd = string.Concat(Enumerable.Range(0, 8).Select(i => imei.Substring(i * 2 + 1, 1) + imei.Substring(i * 2, 1)));
                string nonce = FreshHex(16);
                state["datablock:requested"] = type;
                string serial = Ascii(state["imei"] ?? string.Empty).PadRight(128, '0');
                string block = type + "0001" + "00" + "00" + bcd + "000000000000" + "0000" + "0000";
                return Ok("01" + "03" + "00" + nonce + serial + ((state["imei"] ?? string.Empty).Length).ToString("X2") + "00" + "0001" + block.PadRight(84, '0'));
            }
            if (hex.StartsWith("02") && hex.Length > 2 && state["datablock:requested"] != null)
            {
                state["datablock:" + state["datablock:requested"]] = hex.Substring(2);
                return Ok("00");
            }
            return Fail(UnsupportedParameter, "unknown MSL function");
        }

        /// <summary>
        /// PKI provisioning: 05 + unit type + key type gives 02 when that key type is programmed, else 00 and the
        /// phone's PKI request after its length (2 bytes): the key type (32 bytes), protocol version, serial length,
        /// serial (64 bytes) and a fresh device key (128 bytes); 01 01 + the server's PKI data (status 0000 and
        /// the pending device key) is kept as "pki:&lt;key type&gt;" (answered 01 00, else 01 01); 02 (or 09, the
        /// key type not padded) + unit type + key type answers 00 when it is programmed, else 01; 06 and 07 are the
        /// ATTK and IFAA keys' functions.
        /// </summary>
        private static Reply Pki(PhoneState state, string hex)
        {
            if (hex.StartsWith("06") || hex.StartsWith("07"))
            {
                return DeviceKey(state, hex, hex.StartsWith("06") ? "attk" : "ifaa");
            }
            string keyType = hex.Length > 4 ? hex.Substring(4).PadRight(64, '0') : null;
            if (hex.StartsWith("05") && keyType != null)
            {
                if (state["pki:" + keyType] != null)
                {
                    return Ok("02");
                }
                string serial = Ascii(state["imei"] ?? string.Empty);
                string key = FreshHex(128);
                state["pki:requested"] = keyType;
                state["pki:device_key"] = key;
                string request = keyType + "01" + (serial.Length / 2).ToString("X2") + serial.PadRight(128, '0') + key;
                return Ok((request.Length / 2).ToString("X4") + request);
            }
            if (hex.StartsWith("0101") && state["pki:requested"] != null)
            {
                string response = hex.Substring(4);
                if (response.Length < 12 || response.Substring(8, 4) != "0000" || !response.Contains(state["pki:device_key"]))
                {
                    return Ok("0101");
                }
                state["pki:" + state["pki:requested"]] = response;
                state["pki:requested"] = null;
                return Ok("0100");
            }
            if ((hex.StartsWith("02") || hex.StartsWith("09")) && keyType != null)
            {
                return Ok(state["pki:" + keyType] != null ? "00" : "01");
            }
            return Fail(UnsupportedParameter, "unknown PKI function");
        }

        /// <summary>
        /// ATTK (06) or IFAA (07) key, kept under its name ("attk" or "ifaa"): xx00 generates a fresh key pair, its
        /// public key and uid kept as "&lt;name&gt;:pub_key" and "&lt;name&gt;:uid"; xx01 answers 00 when they are there;
        /// xx02, xx03 and xx04 give the public key, the uid and the product model ("&lt;name&gt;:product_model", written
        /// by xx05 + its length (2 bytes) + the model + 00) after status 00 and their length (2 bytes). Status 01 and
        /// the reason tell what the phone does not hold.
        /// </summary>
        private static Reply DeviceKey(PhoneState state, string hex, string name)
        {
            string[] values = { name + ":pub_key", name + ":uid", name + ":product_model" };
            int function = hex.Length >= 4 ? Convert.ToInt32(hex.Substring(2, 2), 16) : -1;
            switch (function)
            {
                case 0:
                    state[values[0]] = FreshHex(64);
                    state[values[1]] = FreshHex(16);
                    return Ok("00");
                case 1:
                    return Ok(state[values[0]] != null ? "00" : "01" + Ascii(name.ToUpperInvariant() + " key not generated"));
                case 2:
                case 3:
                case 4:
                    string value = state[values[function - 2]];
                    return Ok(value != null ? "00" + Counted(value) : "01" + Ascii(values[function - 2] + " not programmed"));
                case 5:
                    int length = hex.Length >= 8 ? Convert.ToInt32(hex.Substring(4, 4), 16) : 0;
                    if (length == 0 || hex.Length < 8 + length * 2)
                    {
                        return Ok("01" + Ascii("product model shorter than its length"));
                    }
                    state[values[2]] = Encoding.ASCII.GetString(FromHex(hex.Substring(8, length * 2)));
                    return Ok("00");
                default:
                    return Fail(UnsupportedParameter, "unknown " + name.ToUpperInvariant() + " function");
            }
        }

        /// <summary>
        /// Audio calibration (action 0006, then 00: calibrate unless calibrated): the speaker amplifier's
        /// temperature and DC resistance (a byte each, per amplifier) measured on the phone's speakers
        /// ("audio:speaker", hex) become its calibration ("audio:calibration"), which is the answer.
        /// </summary>
        private static Reply AudioCalibration(PhoneState state, string hex)
        {
            if (hex != "000600")
            {
                return Fail(UnsupportedParameter, "unknown audio calibration");
            }
            state["audio:calibration"] = state["audio:calibration"] ?? state["audio:speaker"];
            return state["audio:calibration"] == null ? Fail(GenericFailure, "no speaker amplifier") : Ok(state["audio:calibration"]);
        }

        private static Reply Battery(PhoneState state, byte[] data)
        {
            if (data.Length < 1)
            {
                return Fail(UnsupportedParameter);
            }
            int element = data.Length >= 3 ? (data[1] << 8) | data[2] : 0;
            switch (data[0])
            {
                case 0x00:   // ReadData: status, format, length, the stored NVM data
                    string nvm = state["batt:nvm:" + element];
                    return nvm == null ? Ok("01") : Ok("00" + (state["batt:nvm_format:" + element] ?? "00") + (nvm.Length / 2).ToString("X4") + nvm);
                case 0x01:   // StoreDataToNVM: element, format, offset, length, data
                    if (data.Length < 8)
                    {
                        return Ok("01");
                    }
                    int offset = ((data[4] << 8) | data[5]) * 2;
                    string stored = (state["batt:nvm:" + element] ?? string.Empty).PadRight(offset, '0');
                    string newData = ToHex(data).Substring(16);
                    state["batt:nvm:" + element] = stored.Substring(0, offset) + newData + (stored.Length > offset + newData.Length ? stored.Substring(offset + newData.Length) : string.Empty);
                    state["batt:nvm_format:" + element] = data[3].ToString("X2");
                    return Ok("00");
                case 0x03:   // TTA charger detection
                    return Ok(state["batt:tta_charger"] == "1" ? "01" : "00");
                case 0x04:   // ReadGasGauge: the reading as 4 bytes
                    string gauge = state["batt:gauge:" + element];
                    return gauge == null ? Fail(UnsupportedParameter, "no gauge reading " + element) : Ok(((uint)int.Parse(gauge)).ToString("X8"));
                case 0x05:   // Generic charger detection
                    return Ok(state["batt:charger"] == "1" ? "01" : "00");
                case 0x08:   // Read/write charging current
                    if (data.Length < 3)
                    {
                        return Fail(UnsupportedParameter);
                    }
                    string chargingKey = "batt:charging:" + data[2];
                    if (data[1] == 1 && data.Length >= 5)
                    {
                        state[chargingKey] = ((data[3] << 8) | data[4]).ToString();
                        return Ok();
                    }
                    return Ok(int.Parse(state[chargingKey] ?? "0").ToString("X8"));
                case 0x0D:   // Read switcher 3 voltage: length and ASCII text
                    string volts = state["batt:switcher3_voltage"] ?? "1.10";
                    return Ok(volts.Length.ToString("X2") + Ascii(volts));
                case 0x02:   // Calibrate
                case 0x06:   // Select power source
                case 0x07:   // BATT FET
                case 0x09:   // Charging on/off
                case 0x0A:   // VBUS OTG
                case 0x0B:   // Set switcher 3 voltage
                case 0x0C:   // External voltage regulator on/off
                case 0x0E:   // External voltage regulator voltage
                    state["batt:setting:" + data[0].ToString("X2")] = ToHex(data).Substring(2);
                    return Ok();
                default:
                    return Fail(UnsupportedParameter);
            }
        }

        /// <summary>
        /// FSAC: open (processor, action, attributes, NUL-terminated name), read, write, close,
        /// delete and search of the phone's files. Attributes 0 open an existing file for reading; others
        /// create or truncate it for writing. Search and delete (0x0D: options, path in UTF-16 big endian)
        /// deletes the file at the path or the files (and folders) below it and answers how many files (2 bytes); sync (0x1C)
        /// counts in "efs:sync", the file system's syncs (files are always written through).
        /// </summary>
        private static Reply Fsac(PhoneState state, Session session, byte[] data)
        {
            if (data.Length < 4)
            {
                return Fail(UnsupportedParameter);
            }
            int action = (data[2] << 8) | data[3];
            switch (action)
            {
                case 0:
                    if (data.Length < 8)
                    {
                        return Fail(UnsupportedParameter);
                    }
                    uint attributes = (uint)((data[4] << 24) | (data[5] << 16) | (data[6] << 8) | data[7]);
                    string name = Encoding.ASCII.GetString(data, 8, data.Length - 8).TrimEnd('\0');
                    if (attributes == 0 && state.ReadFile(name) == null)
                    {
                        return Fail(GenericFailure, "no such file " + name);
                    }
                    if (attributes != 0)
                    {
                        state.WriteFile(name, new byte[0]);
                    }
                    session.OpenFile = name;
                    session.FilePosition = 0;
                    return Ok();
                case 1:
                case 2:
                    if (session.OpenFile == null || data.Length < 8)
                    {
                        return Fail(GenericFailure, "no open file");
                    }
                    int count = (data[4] << 24) | (data[5] << 16) | (data[6] << 8) | data[7];
                    byte[] content = state.ReadFile(session.OpenFile) ?? new byte[0];
                    if (action == 1)
                    {
                        byte[] chunk = content.Skip(session.FilePosition).Take(count).ToArray();
                        session.FilePosition += chunk.Length;
                        return new Reply { Data = chunk };
                    }
                    byte[] written = data.Skip(8).Take(count).ToArray();
                    state.WriteFile(session.OpenFile, content.Take(session.FilePosition).Concat(written).Concat(content.Skip(session.FilePosition + written.Length)).ToArray());
                    session.FilePosition += written.Length;
                    return Ok();
                case 4:
                    session.OpenFile = null;
                    return Ok();
                case 7:   // search: the number of files found at the path (UTF-16 big endian), 2 bytes
                    string searched = Encoding.BigEndianUnicode.GetString(data, 4, data.Length - 4).TrimEnd('\0');
                    return Ok((state.ReadFile(searched) == null ? 0 : 1).ToString("X4"));
                case 5:
                    string deleted = Encoding.ASCII.GetString(data, 4, data.Length - 4).TrimEnd('\0');
                    if (state.ReadFile(deleted) == null)
                    {
                        return Fail(GenericFailure, "no such file " + deleted);
                    }
                    state.WriteFile(deleted, null);
                    return Ok();
                case 0x0D:
                    string path = data.Length > 6 ? Encoding.BigEndianUnicode.GetString(data, 6, data.Length - 6).TrimEnd('\0').TrimEnd('/') : string.Empty;
                    if (path.Length == 0)
                    {
                        return Fail(UnsupportedParameter, "no path to search");
                    }
                    List<string> found = state.Keys.Where(k => k == "file:" + path || k.StartsWith("file:" + path + "/", StringComparison.Ordinal)).ToList();
                    found.ForEach(k => state[k] = null);
                    return Ok(found.Count(k => !k.EndsWith("/")).ToString("X4"));
                case 0x1C:
                    long syncs;
                    long.TryParse(state["efs:sync"], out syncs);
                    state["efs:sync"] = (syncs + 1).ToString();
                    return Ok();
                default:
                    return Fail(UnsupportedParameter);
            }
        }

        /// <summary>
        /// PANIC: status (number of stored panics), descriptor (size of one panic record), data
        /// (part of a record) and erase (all records of a type). Records are "panic:type:id" hex.
        /// </summary>
        private static Reply Panic(PhoneState state, byte[] data)
        {
            if (data.Length < 2)
            {
                return Fail(UnsupportedParameter);
            }
            int action = (data[0] << 8) | data[1];
            int type = data.Length >= 4 ? (data[2] << 8) | data[3] : 0;
            int id = data.Length >= 6 ? (data[4] << 8) | data[5] : 0;
            List<string> records = state.Keys.Where(k => k.StartsWith("panic:", StringComparison.Ordinal)).ToList();
            string record = state[string.Format("panic:{0}:{1}", type, id)];
            switch (action)
            {
                case 0:
                    return Ok(records.Count.ToString("X4"));
                case 1:
                    return record == null ? Fail(UnsupportedParameter, "no such panic") : Ok((record.Length / 2).ToString("X8"));
                case 2:
                    if (record == null || data.Length < 14)
                    {
                        return Fail(UnsupportedParameter, "no such panic");
                    }
                    int offset = ((data[6] << 24) | (data[7] << 16) | (data[8] << 8) | data[9]) * 2;
                    int size = ((data[10] << 24) | (data[11] << 16) | (data[12] << 8) | data[13]) * 2;
                    return Ok(offset >= record.Length ? string.Empty : record.Substring(offset, Math.Min(size, record.Length - offset)));
                case 3:
                    foreach (string key in records.Where(k => k.StartsWith("panic:" + type + ":", StringComparison.Ordinal)))
                    {
                        state[key] = null;
                    }
                    return Ok();
                default:
                    return Fail(UnsupportedParameter);
            }
        }

        /// <summary>
        /// Batch engine: start/stop a batch file kept on the phone, its state, version
        /// information and descriptor. Status words are 0000 for success, 0001 for a missing file.
        /// </summary>
        private static Reply Batch(PhoneState state, byte[] data)
        {
            if (data.Length < 2)
            {
                return Fail(UnsupportedParameter);
            }
            int action = (data[0] << 8) | data[1];
            string engineVersion = state["batch:engine_version"] ?? "00010000";
            switch (action)
            {
                case 0:
                    string started = BatchFileName(data, 6);
                    if (state["batch:file:" + started] == null)
                    {
                        return Ok("0001");
                    }
                    state["batch:state"] = "0001";
                    state["batch:current"] = started;
                    return Ok("0000");
                case 1:
                    state["batch:state"] = "0000";
                    state["batch:current"] = null;
                    return Ok("0000");
                case 2:
                    return Ok(state["batch:state"] ?? "0000");
                case 3:
                    string name = BatchFileName(data, 2);
                    if (name.Length == 0)
                    {
                        return Ok("0000" + engineVersion);
                    }
                    // spec version (2 bytes), user version (5 bytes), CRC (3 bytes), as stored
                    string versions = state["batch:file:" + name];
                    return versions == null ? Ok("0001" + engineVersion) : Ok("0000" + engineVersion + versions);
                case 4:
                    string descriptor = state["batch:descriptor:" + BatchFileName(data, 2)];
                    return descriptor == null ? Ok("0001") : Ok("0000" + descriptor);
                default:
                    return Fail(UnsupportedParameter);
            }
        }

        private static string BatchFileName(byte[] data, int start)
        {
            StringBuilder name = new StringBuilder();
            for (int i = start; i + 1 < data.Length; i += 2)
            {
                char c = (char)((data[i] << 8) | data[i + 1]);
                if (c == '\0')
                {
                    break;
                }
                name.Append(c);
            }
            return name.ToString();
        }

        /// <summary>
        /// The text after its length (2 bytes), as the phone gives a value.
        /// </summary>
        private static string Counted(string text)
        {
            return text.Length.ToString("X4") + Ascii(text);
        }

        /// <summary>
        /// Random bytes, in hex, for a key or nonce the phone makes (also the diag port's keys).
        /// </summary>
        internal static string FreshHex(int count)
        {
            byte[] bytes = new byte[count];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return ToHex(bytes);
        }

        private static string Ascii(string text)
        {
            return ToHex(Encoding.ASCII.GetBytes(text));
        }

        private static string ToHex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", string.Empty);
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }
    }
}
