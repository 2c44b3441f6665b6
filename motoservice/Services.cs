using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using IMoto;

namespace MotoService
{
	/// <summary>
	/// Values shared by name between the program, the recipe steps and their cleanup tasks.
	/// </summary>
	public class Cache : ICache
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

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
	/// The program's options, one cache for the whole run.
	/// </summary>
	public class AppOptions : IAppOptions
	{
		private static readonly ICache cache = new Cache();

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
	/// Keeps the phones of the ports and reads their data.
	/// </summary>
	public class DeviceManager : IDeviceManager
	{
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
		/// Records the model the phone was detected as; the phone's items are read by the
		/// recipe's device steps (004), which fill Data.
		/// </summary>
		public void ReadDeviceData(IDevice device, string model)
		{
			Device known = device as Device;
			if (known != null && !string.IsNullOrEmpty(model))
			{
				known.Model = model;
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
