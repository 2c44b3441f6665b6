/*
 * Builds and fronts a pair of data connectors, one to collect and one to distribute, plus an
 * optional EMS connector, chosen from configuration sections whose names may carry a system-name
 * prefix. The parameterless CreateDataConnector reads three sections and hands them to the
 * overload. The overload checks them, picks a connector type for each side by a fixed priority,
 * and widens thread pool and connection limits when a web service or EMS section is involved. It
 * then creates the matching IDataConnector objects. When it returns null, a default pair of local
 * file connectors is used instead. Collect and Distribute connect on demand, report the outcome
 * through ConnectionStatus and forward the request, with static locks shared by all instances
 * serializing the calls.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using LoggingLibrary;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Diagnostics;

namespace CfcNexTest.DataAccess
{
	public class CfcDataConnector
	{

		#region Fields

		/// <summary>
		/// Static, so shared by every instance; Collect holds it for all non-web-service collect
		/// types so that connecting and collecting run one thread at a time.
		/// </summary>
		private static object _collectlock = new object();
		/// <summary>
		/// Static and shared; Distribute holds it on every call, whatever the distribute type.
		/// </summary>
		private static object _distributelock = new object();

		/// <summary>
		/// Connection status updates for this service are reported with a service name of "CIM"
		/// </summary>
		public static string SERVICE_NAME = "CIM";

		/// <summary>
		/// Resolves to the declaring class name and is used as the log group of every message
		/// written here.
		/// </summary>
		private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
		protected static readonly LoggingProxy _logger = LoggingProxy.CreateLoggingProxy();
		/// <summary>
		/// Static, so setting it changes the last LogMessage argument for all instances.
		/// </summary>
		protected static bool AddTimeToLogMessage = true;

		#endregion

		#region delegates

		/// <summary>
		/// Called with SERVICE_NAME and true once a connection is in place, or false when
		/// establishing one failed.
		/// </summary>
		public delegate void ConnectionStatusDelegate(string servicename, bool b);

		#endregion

		#region enum

		/// <summary>
		/// CORBA is 0 and the later members take 1, 2 and 3 implicitly.
		/// </summary>
		public enum DataConnectorType
		{
			CORBA = 0,
			LOCAL,
			SOCKET,
			WEBSERVICE,
		}

		#endregion

		#region Properties

		/// <summary>
		/// Set by the factory from the collect section; Collect compares it with WEBSERVICE to
		/// decide whether to take _collectlock.
		/// </summary>
		public DataConnectorType CollectType { get; set; }

		public IDataConnector CollectDataConnector { get; set; }

		/// <summary>
		/// Passed to EstablishConnection for the collect side; stays null when only the
		/// parameterless constructor ran.
		/// </summary>
		public DataConnectorSection CollectSection { get; set; }

		public DataConnectorType DistributeType { get; set; }

		public IDataConnector DistributeDataConnector { get; set; }

		public DataConnectorSection DistributeSection { get; set; }

		public EMSDataConnectorElemntType EmsDataConnectorType { get; set; }

		public IDataConnector EmsDataConnector { get; set; }

		public DataConnectorSection EmsDataConnectorSection { get; set; }

		/// <summary>
		/// Optional; when null, no status notifications are sent.
		/// </summary>
		public ConnectionStatusDelegate ConnectionStatus { get; set; }

		private static LoggingProxy Logger
		{
			get { return _logger; }
		}

		private static string LogGroup
		{
			get { return loggroup; }
		}

		public static string CollectDataConnectorSectionName
		{
			get
			{
				// With SystemName "A" this yields
				// "A/cfcdataconnector/collectdataconnectorsection"; a null or empty SystemName
				// leaves the name unprefixed.
				var name = "cfcdataconnector/collectdataconnectorsection";
				if (!string.IsNullOrEmpty(CommandLineArguments.SystemName))
				{
					name = CommandLineArguments.SystemName + @"/" + name;
				}
				return name;
			}
		}

		public static string DistributeDataConnectorSectionName
		{
			get
			{
				// Prefixed by SystemName the same way as the collect section name.
				var name = "cfcdataconnector/distributedataconnectorsection";
				if (!string.IsNullOrEmpty(CommandLineArguments.SystemName))
				{
					name = CommandLineArguments.SystemName + @"/" + name;
				}
				return name;
			}
		}

		public static string EmsDataConnectorSectionName
		{
			get
			{
				// Prefixed by SystemName the same way as the collect section name.
				var name = "cfcdataconnector/emsdataconnectorsection";
				if (!string.IsNullOrEmpty(CommandLineArguments.SystemName))
				{
					name = CommandLineArguments.SystemName + @"/" + name;
				}
				return name;
			}
		}

		public static bool IsEmsPostDataConnectorConfigured
		{
			get
			{
				// The as-cast yields null for a missing section or one of another type, and both
				// cases give false.
				var section = ConfigurationManager.GetSection(EmsDataConnectorSectionName) as DataConnectorSection;
				if (section != null && section.EmsDataConnector != null && !section.EmsDataConnector.IsEmpty())
				{
					return true;
				}
				return false;
			}
		}

		#endregion
		/// <summary>
		/// Default state: local file connectors on both sides, no sections and no EMS connector.
		/// </summary>
		public CfcDataConnector()
		{
			CollectDataConnector = new FileDataConnector();
			DistributeDataConnector = new FileDataConnector();
			CollectType = DataConnectorType.LOCAL;
			DistributeType = DataConnectorType.LOCAL;
		}
		/// <summary>
		/// A null result from the overload comes from an empty collect or distribute section or an
		/// unsupported EMS type, and is replaced by the default local pair.
		/// </summary>
		public static CfcDataConnector CreateDataConnector()
		{
			var collectsection = ConfigurationManager.GetSection(CollectDataConnectorSectionName) as DataConnectorSection;
			var distributesection = ConfigurationManager.GetSection(DistributeDataConnectorSectionName) as DataConnectorSection;
			var emsSection = ConfigurationManager.GetSection(EmsDataConnectorSectionName) as DataConnectorSection;
			var dataconnector = CreateDataConnector(collectsection, distributesection, emsSection);
			if (dataconnector == null)
			{
				dataconnector = new CfcDataConnector();
			}
			return dataconnector;
		}

		public static CfcDataConnector CreateDataConnector(DataConnectorSection collectsection, DataConnectorSection distributesection, DataConnectorSection emssection)
		{
			var methodbase = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodbase, "enter...", TraceEventType.Information, AddTimeToLogMessage);
			// The finally block logs "exit..." on every path, including the early null returns and
			// exceptions.
			try
			{
				// A section counts as unusable when it is null or all four of its connector
				// elements report IsEmpty; the same rule is applied to the distribute section
				// below.
				if (collectsection == null || (collectsection.CorbaDataConnector.IsEmpty() && collectsection.FileDataConnector.IsEmpty() && collectsection.SocketDataConnector.IsEmpty() && collectsection.EFPSProgrammingWebServiceDataConnector.IsEmpty()))
				{
					Logger.LogMessage(LogGroup, methodbase, string.Format("Collect configuration section, cfcdataconnector/collectdataconnectorsection is empty, returning null"), TraceEventType.Error, AddTimeToLogMessage);
					return null;
				}

				if (distributesection == null || (distributesection.CorbaDataConnector.IsEmpty() && distributesection.FileDataConnector.IsEmpty() && distributesection.SocketDataConnector.IsEmpty() && distributesection.EFPSProgrammingWebServiceDataConnector.IsEmpty()))
				{
					Logger.LogMessage(LogGroup, methodbase, string.Format("Distribute configuration section, cfcdataconnector/distributedataconnectorsection is empty, returning null"), TraceEventType.Error, AddTimeToLogMessage);
					return null;
				}

				
				var ret = new CfcDataConnector();
				ret.CollectSection = collectsection;
				ret.DistributeSection = distributesection;
				ret.EmsDataConnectorSection = emssection;

				// Priority is CORBA, then SOCKET, then WEBSERVICE, then LOCAL. A section with both
				// socket and web service elements filled becomes SOCKET. The file element is never
				// tested here; LOCAL is simply the fallback.
				if (!collectsection.CorbaDataConnector.IsEmpty())
				{
					ret.CollectType = DataConnectorType.CORBA;
				}
				else if (!collectsection.SocketDataConnector.IsEmpty())
				{
					ret.CollectType = DataConnectorType.SOCKET;
				}
				else if (!collectsection.EFPSProgrammingWebServiceDataConnector.IsEmpty())
				{
					ret.CollectType = DataConnectorType.WEBSERVICE;
				}
				else
				{
					ret.CollectType = DataConnectorType.LOCAL;
				}

				if (!distributesection.CorbaDataConnector.IsEmpty())
				{
					ret.DistributeType = DataConnectorType.CORBA;
				}
				else if (!distributesection.SocketDataConnector.IsEmpty())
				{
					ret.DistributeType = DataConnectorType.SOCKET;
				}
				else if (!distributesection.EFPSProgrammingWebServiceDataConnector.IsEmpty())
				{
					ret.DistributeType = DataConnectorType.WEBSERVICE;
				}
				else
				{
					ret.DistributeType = DataConnectorType.LOCAL;
				}

				// Runs for a web service on either side, or for any non-null EMS section, even one
				// whose EmsDataConnector element is null.
				if (ret.CollectType == DataConnectorType.WEBSERVICE || ret.DistributeType == DataConnectorType.WEBSERVICE
					|| emssection != null)
				{

					// Get the current values.
					int minWorkerThreads = 16;
					int minIOThreads;
					// The initial 16 is overwritten by the out parameter; the current values are
					// read so the IO minimum can be passed back unchanged.
					ThreadPool.GetMinThreads(out minWorkerThreads, out minIOThreads);
					Logger.LogMessage(LogGroup, methodbase, string.Format("MinWorkerThreads={0}, minIOC={1}, spm idletime={2}, spm maxsp={3}", minWorkerThreads, minIOThreads, ServicePointManager.MaxServicePointIdleTime, ServicePointManager.MaxServicePoints), TraceEventType.Information, AddTimeToLogMessage);
					// Process-wide: lets the pool start up to 16 worker threads on demand without
					// its usual delay, keeping the existing IO thread minimum.
					ThreadPool.SetMinThreads(16, minIOThreads);
					// Process-wide limit on concurrent connections per endpoint, applied to
					// service points created after this call.
					ServicePointManager.DefaultConnectionLimit = 21;

				}

				// Each enum value has a case, so the constructor's default connector is always
				// replaced.
				switch (ret.CollectType)
				{
					case DataConnectorType.CORBA:
						Logger.LogMessage(LogGroup, methodbase, "Collect Data Connector is CORBA", TraceEventType.Information, AddTimeToLogMessage);
						ret.CollectDataConnector = new CorbaDataConnector();
						break;
					case DataConnectorType.LOCAL:
						Logger.LogMessage(LogGroup, methodbase, "Collect Data Connector is LOCAL", TraceEventType.Information, AddTimeToLogMessage);
						ret.CollectDataConnector = new FileDataConnector();
						break;
					case DataConnectorType.SOCKET:
						Logger.LogMessage(LogGroup, methodbase, "Collect Data Connector is SOCKET", TraceEventType.Information, AddTimeToLogMessage);
						ret.CollectDataConnector = new SocketDataConnector();
						break;
					case DataConnectorType.WEBSERVICE:
						Logger.LogMessage(LogGroup, methodbase, "Collect Data Connector is WEBSERIVCE", TraceEventType.Information, AddTimeToLogMessage);
						ret.CollectDataConnector = new EFPSProgrammingWebServiceDataConnector();
						break;
				}

				switch (ret.DistributeType)
				{
					case DataConnectorType.CORBA:
						Logger.LogMessage(LogGroup, methodbase, "Distribute Data Connector is CORBA", TraceEventType.Information, AddTimeToLogMessage);
						ret.DistributeDataConnector = new CorbaDataConnector();
						break;
					case DataConnectorType.LOCAL:
						Logger.LogMessage(LogGroup, methodbase, "Distribute Data Connector is LOCAL", TraceEventType.Information, AddTimeToLogMessage);
						ret.DistributeDataConnector = new FileDataConnector();
						break;
					case DataConnectorType.SOCKET:
						Logger.LogMessage(LogGroup, methodbase, "Distribute Data Connector is SOCKET", TraceEventType.Information, AddTimeToLogMessage);
						ret.DistributeDataConnector = new SocketDataConnector();
						break;
					case DataConnectorType.WEBSERVICE:
						Logger.LogMessage(LogGroup, methodbase, "Distribute Data Connector is WEBSERIVCE", TraceEventType.Information, AddTimeToLogMessage);
						ret.DistributeDataConnector = new EFPSProgrammingWebServiceDataConnector();
						break;
				}
				// Without this element, EmsDataConnector stays null and EmsDataConnectorType keeps
				// its default value.
				if(emssection != null && emssection.EmsDataConnector != null)
				{
					ret.EmsDataConnectorType = emssection.EmsDataConnector.ConnectorType;
					switch(ret.EmsDataConnectorType)
					{
						case EMSDataConnectorElemntType.POST:
							// The whole EMS section is passed to the connector's constructor.
							ret.EmsDataConnector = new EmsPostDataConnector(emssection);
							break;
						case EMSDataConnectorElemntType.FLEX:
						// FLEX or any other value discards the whole instance by returning null,
						// so the parameterless factory falls back to the local pair with no EMS
						// connector.
						default:
							Logger.LogMessage(LogGroup, methodbase, string.Format("EmsDataConnector type FLEX not supported"), TraceEventType.Error, AddTimeToLogMessage);
							return null;
					}

					Logger.LogMessage(LogGroup, methodbase, string.Format("Ems configuration section, cfcdataconnector/emsdataconnectorsection is set to emspostdataconnector"), TraceEventType.Information, AddTimeToLogMessage);
				}

				return ret;
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodbase, "exit...", TraceEventType.Information, AddTimeToLogMessage);
			}
		}

		/// <summary>
		/// True only when both connectors are connected after trying to connect whichever was not.
		/// No lock is taken here, the EMS connector is not checked, and the error text is dropped;
		/// a distribute failure overwrites a collect one.
		/// </summary>
		public bool IsConnected()
		{
			if (CollectDataConnector != null && DistributeDataConnector != null)
			{
				var collectionconnected = CollectDataConnector.IsConnected;
				var distributeconnected = DistributeDataConnector.IsConnected;
				var error = String.Empty;
				if (!collectionconnected)
				{
					collectionconnected = CollectDataConnector.EstablishConnection(CollectSection, out error);
				}
				if (!distributeconnected)
				{
					distributeconnected = DistributeDataConnector.EstablishConnection(DistributeSection, out error);
				}
				return collectionconnected && distributeconnected;
			}
			return false;
		}

		/// <summary>
		/// Returns null when no connection can be made; otherwise returns whatever the collect
		/// connector's Collect returns, with its error text.
		/// </summary>
		public string Collect(string inforequest, out string error)
		{
			var methodbase = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodbase, "enter...", TraceEventType.Information, AddTimeToLogMessage);
			try
			{
				// The web service path repeats the same steps without _collectlock, so such
				// collects may run concurrently.
				if (CollectType == DataConnectorType.WEBSERVICE)
				{
					if (!CollectDataConnector.IsConnected)
					{
						// On failure, the error filled in by EstablishConnection goes back to the
						// caller unchanged.
						if (!CollectDataConnector.EstablishConnection(CollectSection, out error))
						{
							Logger.LogMessage(LogGroup, methodbase, string.Format("Collect EstablishConnection failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);

							if (ConnectionStatus != null)
							{
								ConnectionStatus(SERVICE_NAME, false);
							}
							return null;
						}
					}

					// True is reported on every successful path, even when the connector was
					// already connected.
					if (ConnectionStatus != null)
					{
						ConnectionStatus(SERVICE_NAME, true);
					}

					return CollectDataConnector.Collect(inforequest, out error);
				}
				// Holding the lock across both connecting and collecting keeps two threads from
				// establishing the same connection at once.
				lock (_collectlock)
				{
					if (!CollectDataConnector.IsConnected)
					{
						if (!CollectDataConnector.EstablishConnection(CollectSection, out error))
						{
							Logger.LogMessage(LogGroup, methodbase, string.Format("Collect EstablishConnection failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);

							if (ConnectionStatus != null)
							{
								ConnectionStatus(SERVICE_NAME, false);
							}
							return null;
						}
					}

					if (ConnectionStatus != null)
					{
						ConnectionStatus(SERVICE_NAME, true);
					}

					return CollectDataConnector.Collect(inforequest, out error);
				}
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodbase, "exit...", TraceEventType.Information, AddTimeToLogMessage);
			}
		}

		/// <summary>
		/// Always serialized through _distributelock; returns false when the connection cannot be
		/// established.
		/// </summary>
		public bool Distribute(string request, out string error)
		{
			var methodbase = MethodBase.GetCurrentMethod().Name;
			Logger.LogMessage(LogGroup, methodbase, "enter...", TraceEventType.Information, AddTimeToLogMessage);
			try
			{
				lock (_distributelock)
				{
					if (!DistributeDataConnector.IsConnected)
					{
						if (!DistributeDataConnector.EstablishConnection(DistributeSection, out error))
						{
							Logger.LogMessage(LogGroup, methodbase, string.Format("Distribute EstablishConnection failure reason :{0}", error), TraceEventType.Error, AddTimeToLogMessage);

							if (ConnectionStatus != null)
							{
								ConnectionStatus(SERVICE_NAME, false);
							}
							return false;
						}
					}
					// As in Collect, true is reported whenever a connection is present, before the
					// request is forwarded.
					if (ConnectionStatus != null)
					{
						ConnectionStatus(SERVICE_NAME, true);
					}
					// The result and error come straight from the distribute connector.
					return DistributeDataConnector.Distribute(request, out error);
				}
			}
			finally
			{
				Logger.LogMessage(LogGroup, methodbase, "exit...", TraceEventType.Information, AddTimeToLogMessage);
			}
		}
	}
}
