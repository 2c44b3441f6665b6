using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using CfcNexTest.Hardware.ExtenderBoard;

namespace CfcNexTest.Hardware
{
    /// <summary>
    /// The extender-board phone detector a host hands to the steps (BaseTest.PhoneDetector). The extender board
    /// switches each channel's (port's) cable: USB input power from AUX IN or the PC's VBUS, the data lines and the
    /// charger mode. It answers one ASCII command a line: "V&lt;nn&gt;" firmware version, "C&lt;nn&gt;" is a phone
    /// connected, "R&lt;nn&gt;" cable removal, "H&lt;nn&gt;&lt;power&gt;" charging cable (no data lines) and
    /// "F&lt;nn&gt;&lt;power&gt;" factory cable insertion; a reply echoes the command, "=" and the value or OK / ERR.
    /// The board is on the serial port (19200 baud) or "host:port" named by the setting EXTENDER_BOARD.
    /// </summary>
    public class CfcPhoneDetector
    {
        private static readonly object _lock = new object();
        private static CfcPhoneDetector detector;
        private readonly string board;

        private CfcPhoneDetector(string board)
        {
            this.board = board;
        }

        /// <summary>
        /// Null when no extender board is set.
        /// </summary>
        public static CfcPhoneDetector CreatePhoneDetector()
        {
            lock (_lock)
            {
                string setting = Environment.GetEnvironmentVariable("EXTENDER_BOARD");
                if (detector == null || detector.board != setting)
                {
                    detector = string.IsNullOrEmpty(setting) ? null : new CfcPhoneDetector(setting);
                }
                return detector;
            }
        }

        public static bool IsBoardConnectedFor(int portNumber)
        {
            CfcPhoneDetector phoneDetector = CreatePhoneDetector();
            string reply;
            return phoneDetector != null && phoneDetector.Send("C", portNumber, string.Empty, out reply) == (int)CfcNexTestHardwareErrorCodes.ERROR_NONE && reply == "1";
        }

        public int GetFirmwareVersionDouble(int portNumber, out double version)
        {
            version = 0.0;
            string reply;
            int status = Send("V", portNumber, string.Empty, out reply);
            if (status == (int)CfcNexTestHardwareErrorCodes.ERROR_NONE && !double.TryParse(reply, NumberStyles.Float, CultureInfo.InvariantCulture, out version))
            {
                status = (int)CfcNexTestHardwareErrorCodes.InvalidExtenderBoardVersion;
            }
            return status;
        }

        public int SimulateCableRemoval(int portNumber)
        {
            string reply;
            return Send("R", portNumber, string.Empty, out reply);
        }

        public int SimulateChargingCableInsertion(int portNumber, USBInputPower power)
        {
            string reply;
            return Send("H", portNumber, ((int)power).ToString(CultureInfo.InvariantCulture), out reply);
        }

        public int SimulateFactoryCableInsertion(int portNumber, USBInputPower power)
        {
            string reply;
            return Send("F", portNumber, ((int)power).ToString(CultureInfo.InvariantCulture), out reply);
        }

        private int Send(string command, int portNumber, string argument, out string reply)
        {
            reply = string.Empty;
            if (portNumber < 1 || portNumber > 99)
            {
                return (int)CfcNexTestHardwareErrorCodes.InvalidExtenderBoardChannelNumber;
            }
            string request = command + portNumber.ToString("D2", CultureInfo.InvariantCulture) + argument;
            string line;
            lock (_lock)
            {
                try
                {
                    line = Exchange(request);
                }
                catch (Exception)
                {
                    return (int)CfcNexTestHardwareErrorCodes.NoExtenderBoardSerialPort;
                }
            }
            if (line == null || !line.StartsWith(request + "=", StringComparison.Ordinal))
            {
                return (int)CfcNexTestHardwareErrorCodes.InvalidExtenderBoardCommandResponse;
            }
            reply = line.Substring(request.Length + 1);
            if (reply == "NODEVICE")
            {
                return (int)CfcNexTestHardwareErrorCodes.NoDeviceConnectedToExtenderBoard;
            }
            return reply == "ERR" ? (int)CfcNexTestHardwareErrorCodes.InvalidExtenderBoardCommandResponse : (int)CfcNexTestHardwareErrorCodes.ERROR_NONE;
        }

        private string Exchange(string request)
        {
            int colon = board.LastIndexOf(':');
            int tcpPort;
            if (colon > 0 && int.TryParse(board.Substring(colon + 1), out tcpPort))
            {
                using (TcpClient client = new TcpClient(board.Substring(0, colon), tcpPort))
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                {
                    client.ReceiveTimeout = 5000;
                    byte[] bytes = Encoding.ASCII.GetBytes(request + "\n");
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    return reader.ReadLine();
                }
            }
            using (SerialPort serial = new SerialPort(board, 19200, Parity.None, 8, StopBits.One))
            {
                serial.ReadTimeout = 5000;
                serial.WriteTimeout = 5000;
                serial.NewLine = "\n";
                serial.Open();
                serial.WriteLine(request);
                return serial.ReadLine().TrimEnd('\r');
            }
        }
    }

    /// <summary>
    /// The battery controller a host hands to the steps (BaseTest.BatteryController); no step calls it.
    /// </summary>
    public class CfcBatteryController
    {
    }

    /// <summary>
    /// A USB hub card of the station, as recorded in the USB_Card_Data_Set: its vendor and model, looked up by
    /// the vendor and product ids of the hub that serves a port in the USB id list (usb.ids).
    /// </summary>
    public class USBHub
    {
        private static readonly Dictionary<string, string> names = new Dictionary<string, string>();

        public string Vendor { get; set; }

        public string Model { get; set; }

        /// <summary>
        /// Loads the USB vendor and device names (the usb.ids list named by USB_IDS, else the system's);
        /// 0 when loaded.
        /// </summary>
        public static int DownloadPCIVendorDeviceList()
        {
            try
            {
                string file = Environment.GetEnvironmentVariable("USB_IDS");
                foreach (string candidate in new[] { file, "/usr/share/misc/usb.ids", "/var/lib/usbutils/usb.ids", "/usr/share/hwdata/usb.ids" })
                {
                    if (string.IsNullOrEmpty(candidate) || !File.Exists(candidate))
                    {
                        continue;
                    }
                    string vendor = null;
                    foreach (string line in File.ReadLines(candidate))
                    {
                        if (line.Length > 6 && line[0] != '#' && line[0] != '\t' && line[4] == ' ')
                        {
                            vendor = line.Substring(0, 4).ToLowerInvariant();
                            names[vendor] = line.Substring(6);
                        }
                        else if (vendor != null && line.Length > 7 && line[0] == '\t' && line[1] != '\t')
                        {
                            names[vendor + ":" + line.Substring(1, 4).ToLowerInvariant()] = line.Substring(7);
                        }
                        else if (line.StartsWith("C ", StringComparison.Ordinal))
                        {
                            break;
                        }
                    }
                    return 0;
                }
            }
            catch (Exception)
            {
            }
            return (int)CfcNexTestHardwareErrorCodes.NoUSBHubInfo;
        }

        /// <summary>
        /// Adds the hub that serves the port to the table: the parent hub of the port's USB 2 location path
        /// (PortPathPrefix), read from sysfs (idVendor, idProduct).
        /// </summary>
        public static int AddToUSBHubs(int portNumber, out Dictionary<int, USBHub> hubs)
        {
            hubs = CfcNexTestHardwareEquipment.hubs ?? new Dictionary<int, USBHub>();
            PortPathPrefix prefix;
            if (!CfcNexTestHardwareEquipment.portpathprefixs.TryGetValue(portNumber, out prefix) || prefix == null || string.IsNullOrEmpty(prefix.USB2))
            {
                return (int)CfcNexTestHardwareErrorCodes.NoPortPathPrefixInfo;
            }
            string device = Path.Combine("/sys/bus/usb/devices", prefix.USB2);
            string hub = device.Contains(".") ? device.Substring(0, device.LastIndexOf('.')) : device;
            try
            {
                string vendorId = File.ReadAllText(Path.Combine(hub, "idVendor")).Trim().ToLowerInvariant();
                string productId = File.ReadAllText(Path.Combine(hub, "idProduct")).Trim().ToLowerInvariant();
                string vendor, model;
                hubs[portNumber] = new USBHub
                {
                    Vendor = names.TryGetValue(vendorId, out vendor) ? vendor : vendorId,
                    Model = names.TryGetValue(vendorId + ":" + productId, out model) ? model : productId
                };
                return 0;
            }
            catch (Exception)
            {
                return (int)CfcNexTestHardwareErrorCodes.NoUSBHubInfo;
            }
        }
    }

    /// <summary>
    /// The USB 1 and USB 2 location-path prefixes of one station port, as the test executive keeps them in the
    /// registry (PathPrefix&lt;n&gt; under the CUsbCSequencer and CUsbCSequencer20 keys).
    /// </summary>
    public class PortPathPrefix
    {
        public const int MaximumPorts = 21;

        public string USB1 { get; set; }

        public string USB2 { get; set; }

        public static Dictionary<int, PortPathPrefix> CreatePortPathPrefixs()
        {
            Dictionary<int, PortPathPrefix> prefixes = new Dictionary<int, PortPathPrefix>();
            for (int port = 1; port <= MaximumPorts; port++)
            {
                string item = "PathPrefix" + port.ToString(CultureInfo.InvariantCulture);
                string usb1 = RegistryHelper.ReadRegistryItem("SOFTWARE\\Pritatro\\NexTest\\CUsbCSequencer\\", item, string.Empty);
                string usb2 = RegistryHelper.ReadRegistryItem("SOFTWARE\\Pritatro\\NexTest\\CUsbCSequencer20\\", item, string.Empty);
                prefixes[port] = string.IsNullOrEmpty(usb1) && string.IsNullOrEmpty(usb2) ? null : new PortPathPrefix { USB1 = usb1, USB2 = usb2 };
            }
            return prefixes;
        }
    }
}

namespace CfcNexTest.Hardware.ExtenderBoard
{
    /// <summary>
    /// Where the extender board takes a channel's USB input power from.
    /// </summary>
    public enum USBInputPower
    {
        OFF = 0,
        AUXIN = 1,
        VBUS = 2
    }
}
