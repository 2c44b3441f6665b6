/*
 * Wraps a native socket connector from csocketdataconnector.dll through P/Invoke. The constructor
 * creates the native connector handle; EstablishConnection initializes it with the configured
 * options and opens a service connection whose handle, together with the connector handle, is
 * passed to each Collect and Distribute call. Both calls refuse to run until IsConnected is true,
 * and each passes a 2048-character buffer that the native side fills with error text. The small
 * derived connector classes add no behavior and only run the base constructor.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using CfcNexTest;
using CfcNexTest.DataAccess;


namespace CfcNexTest.DataAccess
{
	public class SocketDataConnector : IDataConnector
	{
		/// <summary>
		/// Returns the native connector handle; if it is IntPtr.Zero, every later
		/// EstablishConnection returns false.
		/// </summary>
		[DllImport ("csocketdataconnector.dll")]
		private static extern IntPtr createEquipmentPtr ();

		[DllImport ("csocketdataconnector.dll")]
		private static extern bool InitializeSocketDataConnector (
		    IntPtr ptr,
		    int timeout,
		    int port,
		    string servername,
		    int convertitemlist,
		    int distributionmultiport,
		    int socketdebug,
		    int socketsecurity,
		    int checksumenable);

		[DllImport ("csocketdataconnector.dll")]
		private static extern IntPtr EstablishConnectionSocketDataConnector (
		    IntPtr ptr,
		    string connectionType,
		    string instanceName,
		    string servicenameoverride);

		[DllImport ("csocketdataconnector.dll")]
		private static extern IntPtr CollectSocketDataConnector (
		    IntPtr ptr,
		    IntPtr connectionptr,
		    string inforequest,
		    StringBuilder error);

		[DllImport ("csocketdataconnector.dll")]
		private static extern bool DistributeSocketDataConnector (
		    IntPtr ptr,
		    IntPtr connectionptr,
		    string inforequest,
		    StringBuilder error);

		/// <summary>
		/// Releases a string returned by CollectSocketDataConnector; Collect calls it only after
		/// copying the text into managed memory.
		/// </summary>
		[DllImport ("csocketdataconnector.dll")]
		private static extern void FreeCharMemorySocketDataConnector (IntPtr ptr);

		///////////////////////////////////////////////////////////////////////////////////
		///////////////////////////////////////////////////////////////////////////////////

		private IntPtr SocketConnectorPtr { set; get; }

		/// <summary>
		/// Handle of the open service connection, set by EstablishConnection and passed with
		/// SocketConnectorPtr on each native call.
		/// </summary>
		private IntPtr SocketServicePtr { set; get; }

		public bool IsConnected { set; get; }

		public SocketDataConnector ()
		{
			SocketConnectorPtr = createEquipmentPtr ();
			IsConnected = false;
		}

		public bool EstablishConnection (DataConnectorSection section, out string error)
		{
			error = string.Empty;
			// The null check comes first so the short-circuit keeps a null section from being
			// dereferenced; an empty SocketDataConnector block fails before any native call.
			if ((section==null)||(section.SocketDataConnector.IsEmpty()))
			{
				error = "SocketDataConnector configuration parameters is null";
				return false;
			}

			bool result = EstablishConnection (section.SocketDataConnector.TimeOut,
			                                   section.SocketDataConnector.Port,
			                                   section.SocketDataConnector.ServerName,
			                                   section.SocketDataConnector.ConvertItemList,
			                                   section.SocketDataConnector.DistributionMultiPort,
			                                   section.SocketDataConnector.SocketDebug,
			                                   section.SocketDataConnector.SocketSecurity,
			                                   section.SocketDataConnector.ChecksumEnable,
			                                   section.SocketDataConnector.ConnectionType);

			if (result == false)
			{
				// The native calls report no reason, so a failed initialize step and a failed
				// connect step both give this same message.
				error = "connection failed, reason unknown";
			}

			return result;
		}

		public bool EstablishConnection (int timeout, int port, string servername, int convertitemlist, int distributionmultiport ,
		                                  int socketdebug, int socketsecurity, int checksumenable, string connectiontype)
		{
			// Cleared first so any early return below leaves the instance marked disconnected,
			// even after an earlier successful connection.
			IsConnected = false;
			if (SocketConnectorPtr == IntPtr.Zero)
			{
				return false;
			}

			if (InitializeSocketDataConnector (SocketConnectorPtr,
			                                   timeout, port,
			                                   servername,
			                                   convertitemlist,
			                                   distributionmultiport,
			                                   socketdebug, socketsecurity, checksumenable) == false)
			{
				return false;
			}

			// The instance name is the local host name with "_noservicename" appended, e.g. host
			// "ST01" gives "ST01_noservicename", and the same literal is passed as the
			// service-name override.
			string instancename = Dns.GetHostName () + "_noservicename";
			// A zero service handle means the connection failed; IsConnected stays false then.
			SocketServicePtr = EstablishConnectionSocketDataConnector (SocketConnectorPtr, connectiontype, instancename, "noservicename");
			if (SocketServicePtr == IntPtr.Zero)
			{
				return false;
			}

			IsConnected = true;
			return IsConnected;
		}


		public string Collect (string inforequest, out string error)
		{
			if (!IsConnected)
			{
				error = "invalid socket connection";
				return null;
			}

			// The buffer for native error text; error receives its contents even when a result
			// also comes back.
			StringBuilder errorbuffer = new StringBuilder (2048);
			IntPtr returnptr = CollectSocketDataConnector (SocketConnectorPtr, SocketServicePtr, inforequest, errorbuffer);
			error = errorbuffer.ToString ();
			if (returnptr != IntPtr.Zero)
			{
				// The ANSI text is copied before the native buffer is freed, since nothing valid
				// would be left to read afterwards; a zero pointer returns null, with error
				// holding whatever the native side wrote.
				string result = Marshal.PtrToStringAnsi (returnptr);
				FreeCharMemorySocketDataConnector (returnptr);
				return result;
			}
			return null;
		}

		public bool Distribute (string request, out string error)
		{
			if (!IsConnected)
			{
				error = "invalid socket connection";
				return false;
			}

			StringBuilder errorbuffer = new StringBuilder (2048);

			bool result = DistributeSocketDataConnector (SocketConnectorPtr, SocketServicePtr, request, errorbuffer);
			error = errorbuffer.ToString ();

			return result;
		}
	}

	/// <summary>
	/// Adds no behavior; the argument is discarded and the implicit base constructor still creates
	/// a native connector handle.
	/// </summary>
	class EmsPostDataConnector : SocketDataConnector
	{
		public EmsPostDataConnector (object ignore )
		{
		}
	}

	class EFPSProgrammingWebServiceDataConnector : SocketDataConnector
	{
		public EFPSProgrammingWebServiceDataConnector ()
		{
		}

	}

	class FileDataConnector : SocketDataConnector
	{
		public FileDataConnector ()
		{
		}
	}

	class CorbaDataConnector : SocketDataConnector
	{
		public CorbaDataConnector ()
		{
		}
	}
}
