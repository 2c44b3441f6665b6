using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using IMoto;
using PnPDeviceManagement;
using testcommandsharp;
using TorreDex;

namespace MotoService
{
	/// <summary>
	/// Values shared by name between the program, the recipe steps and their cleanup tasks.
	/// </summary>
	public class Cache : ICache
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();
		private readonly string file;

		public Cache()
		{
		}

		/// <summary>
		/// A cache that starts with the values of another (a run's cache over the program's options);
		/// what is stored in it stays in it.
		/// </summary>
		public Cache(Cache start)
		{
			lock (start.values)
			{
				values = new Dictionary<string, object>(start.values);
			}
		}

		/// <summary>
		/// A cache kept in a JSON file: loaded from it here, saved to it on every Store.
		/// </summary>
		public Cache(string file)
		{
			this.file = file;
			if (System.IO.File.Exists(file))
			{
				values = Moto.Serialize.Load<Dictionary<string, object>>(file);
			}
		}

		public T Read<T>(string key)
		{
			lock (values)
			{
				object value;
				if (!values.TryGetValue(key, out value))
				{
					throw new KeyNotFoundException("Not in the cache: " + key);
				}
				return value is T || value == null ? (T)value : (T)System.Convert.ChangeType(value, typeof(T));
			}
		}

		public T Read<T>(string key, T defaultValue)
		{
			return Contains(key) ? Read<T>(key) : defaultValue;
		}

		public void Store<T>(string key, T value)
		{
			lock (values)
			{
				values[key] = value;
				if (file != null)
				{
					Moto.Serialize.Dump(file, values);
				}
			}
		}

		public bool Contains(string key)
		{
			lock (values)
			{
				return values.ContainsKey(key);
			}
		}
	}

	/// <summary>
	/// The program itself: its version, and its end.
	/// </summary>
	public class App : IApp
	{
		public string Version
		{
			get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
		}

		public void Exit()
		{
			Environment.Exit(0);
		}
	}

	/// <summary>
	/// The program's options, one cache kept in the program's storage folder from run to run.
	/// </summary>
	public class AppOptions : IAppOptions
	{
		private static readonly ICache cache = new Cache(Path.Combine(Moto.File.CommonStorageDir, "AppOptions.json"));

		public ICache Cache
		{
			get { return cache; }
		}
	}

	/// <summary>
	/// A phone on a port, with what has been read from it.
	/// </summary>
	public class Device : IDevice
	{
		public Device(int portNumber, int deviceIndex)
		{
			PortNumber = portNumber;
			DeviceIndex = deviceIndex;
			Data = new SortedList<DeviceDataType, string>();
			ModelDetails = new SortedList<string, string>();
			Model = string.Empty;
			LatestFlashId = string.Empty;
			LatestFlexId = string.Empty;
		}

		public SortedList<DeviceDataType, string> Data { get; private set; }
		public int DeviceIndex { get; private set; }
		public int PortNumber { get; private set; }
		public string Model { get; set; }
		public SortedList<string, string> ModelDetails { get; private set; }
		public string LatestFlashId { get; set; }
		public string LatestFlexId { get; set; }
		public bool Disconnected { get; set; }

		public string SerialNumber
		{
			get { return GetData(DeviceDataType.SerialNumber); }
		}

		public string GetData(DeviceDataType type)
		{
			string value;
			return Data.TryGetValue(type, out value) ? value : string.Empty;
		}

		/// <summary>
		/// The serial number the logs file the phone under: the one set for logging, else the
		/// phone's own.
		/// </summary>
		public string GetLogSerialNumber()
		{
			string logSerialNumber = GetData(DeviceDataType.LogSerialNumber);
			return logSerialNumber != string.Empty ? logSerialNumber : SerialNumber;
		}

		public int CompareTo(IDevice other)
		{
			int byPort = PortNumber.CompareTo(other.PortNumber);
			return byPort != 0 ? byPort : DeviceIndex.CompareTo(other.DeviceIndex);
		}

		public override string ToString()
		{
			return string.Format("port {0} {1} {2}", PortNumber, Model, SerialNumber).Trim();
		}
	}

	/// <summary>
	/// Keeps the phones of the ports and reads their data through 004's TestCommand on the
	/// port's test-command interface (003's PnP manager).
	/// </summary>
	public class DeviceManager : IDeviceManager
	{
		private const string IMEI_NV_ITEM = "0226";
		private const string MEID_NV_ITEM = "0797";
		private const string SOFTWARE_VERSION = "FFFF";
		private const string FLASH_VERSION = "0011";

		private readonly SortedList<int, Device> devices = new SortedList<int, Device>();

		/// <summary>
		/// The phone on the port (created on first use).
		/// </summary>
		public IDevice GetDevice(int portNumber)
		{
			lock (devices)
			{
				Device device;
				if (!devices.TryGetValue(portNumber, out device))
				{
					device = new Device(portNumber, devices.Count);
					devices[portNumber] = device;
				}
				return device;
			}
		}

		/// <summary>
		/// Reads the phone's IMEI, MEID, serial numbers, versions and properties into its Data (an
		/// item the phone does not answer is left out) and records its model: the one given, else
		/// the phone's product model.
		/// </summary>
		public void ReadDeviceData(IDevice device, string model)
		{
			if (testcommandclass.MyManager == null)
			{
				testcommandclass.MyManager = new PnPDeviceManager();
				testcommandclass.InitializePNPManager(device.PortNumber, null);
			}
			TestCommand phone = new TestCommand();
			phone.Connect(device, testcommandclass.MyManager);
			Read(device, DeviceDataType.Meid, () => phone.Meid(MEID_NV_ITEM));
			Read(device, DeviceDataType.SerialNumber, () => phone.Imei(IMEI_NV_ITEM));
			if (device.GetData(DeviceDataType.SerialNumber) == string.Empty)
			{
				Read(device, DeviceDataType.SerialNumber, () => device.GetData(DeviceDataType.Meid));
			}
			Read(device, DeviceDataType.TrackID, () => phone.Property("ro.boot.serialno"));
			Read(device, DeviceDataType.FlexVersion, () => phone.Version(SOFTWARE_VERSION));
			Read(device, DeviceDataType.FlashVersion, () => phone.Version(FLASH_VERSION));
			Read(device, DeviceDataType.FingerPrint, () => phone.Property("ro.build.fingerprint"));
			Read(device, DeviceDataType.RoCarrier, () => phone.Property("ro.carrier"));
			Read(device, DeviceDataType.SW_BUILD_DISPLAY_ID, () => phone.Property("ro.build.display.id"));
			Device known = device as Device;
			if (known != null)
			{
				string productModel = string.Empty;
				try
				{
					productModel = phone.Property("ro.product.model");
				}
				catch (Exception)
				{
				}
				known.Model = string.IsNullOrEmpty(model) ? productModel : model;
			}
		}

		private static void Read(IDevice device, DeviceDataType type, Func<string> read)
		{
			try
			{
				string value = read();
				if (!string.IsNullOrEmpty(value))
				{
					device.Data[type] = value;
				}
			}
			catch (Exception e)
			{
				Moto.Log.Debug("MotoService.DeviceManager", string.Format("{0} not read: {1}", type, e.Message));
			}
		}
	}

	/// <summary>
	/// The client of the test app's command server on the phone: one command a line
	/// ("START activity", "TELL activity command ..."), answered with NAME=value lines ended by an
	/// empty line. The end point is "host" or "host:port"; without a port the port is taken from
	/// the environment variable TEST_APP_PORT (else 11001).
	/// </summary>
	public class CommServerClient : ICommServerClient, IDisposable
	{
		private string host;
		private int port;
		private TcpClient tcp;
		private StreamReader reader;
		private StreamWriter writer;

		public void SetEndPoint(string ip)
		{
			string[] parts = ip.Split(':');
			host = parts[0];
			string defaultPort = Environment.GetEnvironmentVariable("TEST_APP_PORT");
			port = int.Parse(parts.Length > 1 ? parts[1] : string.IsNullOrEmpty(defaultPort) ? "11001" : defaultPort);
		}

		public void Connect()
		{
			Dispose();
			tcp = new TcpClient(host, port);
			reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
			writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
		}

		/// <summary>
		/// Throws when the test app answers RESULT=FAIL.
		/// </summary>
		public void SendCommand(string command, string data)
		{
			SortedList<string, string> reply = SendCommand(string.IsNullOrEmpty(data) ? command : command + " " + data);
			string result;
			if (reply.TryGetValue("RESULT", out result) && result == "FAIL")
			{
				string detail;
				reply.TryGetValue("RESULT_DATA", out detail);
				throw new InvalidOperationException(string.Format("{0} failed: {1}", command, detail));
			}
		}

		public SortedList<string, string> SendCommand(string command)
		{
			if (writer == null)
			{
				throw new InvalidOperationException("Not connected to the test app");
			}
			writer.WriteLine(command);
			SortedList<string, string> reply = new SortedList<string, string>();
			string line;
			while ((line = reader.ReadLine()) != null && line.Length > 0)
			{
				int equals = line.IndexOf('=');
				if (equals > 0)
				{
					reply[line.Substring(0, equals)] = line.Substring(equals + 1);
				}
			}
			return reply;
		}

		public void Dispose()
		{
			if (tcp != null)
			{
				tcp.Close();
				tcp = null;
				reader = null;
				writer = null;
			}
		}
	}
}
