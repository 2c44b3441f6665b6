using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Window of the PnP UI thread that receives the device notifications. On Windows it
    /// registers for device interface arrival/removal (WM_DEVICECHANGE), hands each notification
    /// to the PnP event monitor and, once the thread's message loop runs, reports the devices that
    /// are already present. Elsewhere there are no such notifications: the interfaces are listed
    /// in the device settings file (see ReadDeviceSettings) and are announced as arrivals.
    /// </summary>
    public class PnPRegistrationControl : NativeWindow
    {
        /// <summary>
        /// Name of the device settings file, looked for beside the program unless the environment
        /// variable PNP_DEVICES names another file.
        /// </summary>
        public const string DeviceSettingsFileName = "pnpdevices.conf";

        internal PnPEventMonitor monitor = PnPEventMonitor.Instance;

        /// <summary>
        /// Driver service and description (and USB id, where the kind needs one) that make InterfaceDescriptorTypeHelper give the kind.
        /// </summary>
        private static readonly Dictionary<string, string[]> serviceForKind = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "NETWORK", new[] { "motousbnet", "Phone USB Networking Interface" } },
            { "ADB", new[] { "motandroidusb", "Phone ADB Interface" } },
            { "DIAGNOSTIC", new[] { "qcusbser", "Phone USB Diagnostic Port" } },
            { "MODEM", new[] { "usbser", "Phone USB Modem" } },
            { "SERIAL", new[] { "usbser", "Phone USB Serial Port" } },
            { "CSR", new[] { "csrbc", "Phone CSR Bluetooth Device" } },
            { "BLANKFLASH", new[] { "qcusbser", "Phone USB QDLoader 9008", "vid_05c6&pid_9008" } },
            { "DNX", new[] { "libusb0", "Phone Intel DnX Device", "vid_8086&pid_e004" } },
        };

        public PnPRegistrationControl()
        {
            if (!IsWindows)
            {
                return;
            }
            this.CreateHandle(new CreateParams());
            int win32lasterror;
            this.monitor.RegisterPnPNotification(this.Handle, out win32lasterror);
            Application.Idle += this.FindConnectedDevicesOnce;
        }

        internal static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Runs when the message loop of the UI thread first goes idle, i.e. after the manager has
        /// hooked its handler, so no present device is reported to nobody.
        /// </summary>
        private void FindConnectedDevicesOnce(object sender, EventArgs e)
        {
            Application.Idle -= this.FindConnectedDevicesOnce;
            this.monitor.FindConnectedDevices();
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == Win32Api.WM_DEVICECHANGE)
            {
                this.monitor.HandlePnPMessage(ref m);
            }
            base.WndProc(ref m);
        }

        internal static string DeviceSettingsFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("PNP_DEVICES");
                return string.IsNullOrEmpty(file) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DeviceSettingsFileName) : file;
            }
        }

        /// <summary>
        /// Arrivals for the interfaces of the device settings file. One interface a line:
        /// port number, interface kind (NETWORK, ADB, DIAGNOSTIC, MODEM, SERIAL, CSR, BLANKFLASH, DNX) and where it is:
        /// "ip:tcpport" for NETWORK, the adb serial number for ADB (also its USB serial number), the USB serial number for DNX, the device path otherwise.
        /// Text after '#' is a comment. A missing file gives no arrivals.
        /// </summary>
        internal static List<PnPEventArgs> ReadDeviceSettings(string file)
        {
            List<PnPEventArgs> arrivals = new List<PnPEventArgs>();
            if (!File.Exists(file))
            {
                return arrivals;
            }
            int lineNumber = 0;
            Dictionary<string, string> serialNumberOfPort = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file))
            {
                lineNumber++;
                string[] fields = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string[] service;
                int port;
                if (fields.Length < 3 || !int.TryParse(fields[0], out port) || !serviceForKind.TryGetValue(fields[1], out service))
                {
                    continue;
                }
                string kind = fields[1].ToUpper();
                string dbccName = string.Format("standin#pathprefix{0}#{1}#{2}", port, service.Length > 2 ? service[2] : kind, lineNumber).ToLower();
                string deviceId = string.Format(@"STANDIN\PATHPREFIX{0}\{1}{2}", port, kind, lineNumber);
                PnPDeviceInterface deviceInterface = new PnPDeviceInterface(dbccName);
                deviceInterface.UsbConfiguration = new PnPDeviceUsbConfiguration(dbccName, new Dictionary<string, string>
                {
                    { "Service", service[0] }, { "Name", service[1] }, { "Caption", service[1] }, { "Description", service[1] },
                    { "PNPDeviceID", deviceId }, { "Status", "OK" }
                });

                int tcpPort = 0;
                switch (kind)
                {
                    case "NETWORK":
                        string[] address = fields[2].Split(':');
                        deviceInterface.NetworkConfiguration = new PnPDeviceNetworkConfiguration(deviceId, dbccName, new Dictionary<string, string>
                        {
                            { "IPAddress", address[0] }, { "IPEnabled", "True" }, { "Name", service[1] }
                        });
                        deviceInterface.NetworkConfiguration.IPAddress = address[0];
                        if (address.Length > 1)
                        {
                            int.TryParse(address[1], out tcpPort);
                        }
                        break;
                    case "ADB":
                        deviceInterface.AdbConfiguration = new PnPDeviceAdbConfiguration(fields[2]);
                        serialNumberOfPort["PathPrefix" + port] = fields[2];
                        break;
                    case "DNX":
                        serialNumberOfPort["PathPrefix" + port] = fields[2];
                        break;
                    default:
                        // The serial configuration reads the port name where the port driver
                        // would have written it.
                        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Enum\" + deviceId + @"\Device Parameters"))
                        {
                            key.SetValue("PortName", fields[2]);
                        }
                        deviceInterface.SerialConfiguration = new PnPDeviceSerialConfiguration(deviceId);
                        break;
                }
                deviceInterface.DeviceTransport = PnPDeviceTransportFactory.CreateTransport(deviceInterface);
                PnPDeviceNetworkTransport networkTransport = deviceInterface.DeviceTransport as PnPDeviceNetworkTransport;
                if (networkTransport != null && tcpPort > 0)
                {
                    networkTransport.PortNumber = tcpPort;
                }
                arrivals.Add(new PnPEventArgs(PnPEventArgs.PnPEventType.USB_ARRIVAL, deviceInterface, "PathPrefix" + port));
            }
            // The interfaces of one port are one USB device with one serial number, the one its ADB or DNX line gives.
            foreach (PnPEventArgs arrival in arrivals)
            {
                serialNumberOfPort.TryGetValue(arrival.NexTestRegistryPrefix, out arrival.PnPDeviceInterface.serialNumber);
            }
            return arrivals;
        }
    }
}
