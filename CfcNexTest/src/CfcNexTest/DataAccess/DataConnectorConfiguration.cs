using System.Configuration;

namespace CfcNexTest.DataAccess
{
    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> of the socket link to the factory
    /// server: the native connector is initialized with these values.
    /// </summary>
    public class SocketDataConnectorElement : ConfigurationElement
    {
        [ConfigurationProperty("timeout", DefaultValue = 30000, IsRequired = false)]
        public int TimeOut
        {
            get { return (int)this["timeout"]; }
            set { this["timeout"] = value; }
        }

        [ConfigurationProperty("port", DefaultValue = 0, IsRequired = false)]
        public int Port
        {
            get { return (int)this["port"]; }
            set { this["port"] = value; }
        }

        [ConfigurationProperty("servername", DefaultValue = "", IsRequired = false)]
        public string ServerName
        {
            get { return (string)this["servername"]; }
            set { this["servername"] = value; }
        }

        [ConfigurationProperty("connectiontype", DefaultValue = "", IsRequired = false)]
        public string ConnectionType
        {
            get { return (string)this["connectiontype"]; }
            set { this["connectiontype"] = value; }
        }

        [ConfigurationProperty("convertitemlist", DefaultValue = 0, IsRequired = false)]
        public int ConvertItemList
        {
            get { return (int)this["convertitemlist"]; }
            set { this["convertitemlist"] = value; }
        }

        [ConfigurationProperty("distributionmultiport", DefaultValue = 0, IsRequired = false)]
        public int DistributionMultiPort
        {
            get { return (int)this["distributionmultiport"]; }
            set { this["distributionmultiport"] = value; }
        }

        [ConfigurationProperty("socketdebug", DefaultValue = 0, IsRequired = false)]
        public int SocketDebug
        {
            get { return (int)this["socketdebug"]; }
            set { this["socketdebug"] = value; }
        }

        [ConfigurationProperty("socketsecurity", DefaultValue = 0, IsRequired = false)]
        public int SocketSecurity
        {
            get { return (int)this["socketsecurity"]; }
            set { this["socketsecurity"] = value; }
        }

        [ConfigurationProperty("checksumenable", DefaultValue = 0, IsRequired = false)]
        public int ChecksumEnable
        {
            get { return (int)this["checksumenable"]; }
            set { this["checksumenable"] = value; }
        }

        /// <summary>
        /// Empty when neither a server nor a connection type is given.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(ServerName) && string.IsNullOrEmpty(ConnectionType);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> of the CORBA link; empty unless its attribute is set.
    /// </summary>
    public class CorbaDataConnectorElement : ConfigurationElement
    {
        [ConfigurationProperty("servername", DefaultValue = "", IsRequired = false)]
        public string ServerName
        {
            get { return (string)this["servername"]; }
            set { this["servername"] = value; }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(ServerName);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> of the local-file link; empty unless its attribute is set.
    /// </summary>
    public class FileDataConnectorElement : ConfigurationElement
    {
        [ConfigurationProperty("path", DefaultValue = "", IsRequired = false)]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Path);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> of the programming web-service link; empty unless its attribute is set.
    /// </summary>
    public class EFPSProgrammingWebServiceDataConnectorElement : ConfigurationElement
    {
        [ConfigurationProperty("url", DefaultValue = "", IsRequired = false)]
        public string Url
        {
            get { return (string)this["url"]; }
            set { this["url"] = value; }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Url);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> of the EMS link.
    /// </summary>
    public class EmsDataConnectorElement : ConfigurationElement
    {
        [ConfigurationProperty("connectortype", DefaultValue = EMSDataConnectorElemntType.POST, IsRequired = false)]
        public EMSDataConnectorElemntType ConnectorType
        {
            get { return (EMSDataConnectorElemntType)this["connectortype"]; }
            set { this["connectortype"] = value; }
        }

        [ConfigurationProperty("url", DefaultValue = "", IsRequired = false)]
        public string Url
        {
            get { return (string)this["url"]; }
            set { this["url"] = value; }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Url);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationSection"/> of one data link, read from the
    /// executable.config file as "cfcdataconnector/collectdataconnectorsection",
    /// ".../distributedataconnectorsection" or ".../emsdataconnectorsection" (each optionally under
    /// "SYSTEM/"). The first filled element chooses the link type.
    /// </summary>
    public class DataConnectorSection : ConfigurationSection
    {
        [ConfigurationProperty("corbadataconnector", DefaultValue = null, IsRequired = false)]
        public CorbaDataConnectorElement CorbaDataConnector
        {
            get { return (CorbaDataConnectorElement)this["corbadataconnector"]; }
            set { this["corbadataconnector"] = value; }
        }

        [ConfigurationProperty("filedataconnector", DefaultValue = null, IsRequired = false)]
        public FileDataConnectorElement FileDataConnector
        {
            get { return (FileDataConnectorElement)this["filedataconnector"]; }
            set { this["filedataconnector"] = value; }
        }

        [ConfigurationProperty("socketdataconnector", DefaultValue = null, IsRequired = false)]
        public SocketDataConnectorElement SocketDataConnector
        {
            get { return (SocketDataConnectorElement)this["socketdataconnector"]; }
            set { this["socketdataconnector"] = value; }
        }

        [ConfigurationProperty("efpsprogrammingwebservicedataconnector", DefaultValue = null, IsRequired = false)]
        public EFPSProgrammingWebServiceDataConnectorElement EFPSProgrammingWebServiceDataConnector
        {
            get { return (EFPSProgrammingWebServiceDataConnectorElement)this["efpsprogrammingwebservicedataconnector"]; }
            set { this["efpsprogrammingwebservicedataconnector"] = value; }
        }

        [ConfigurationProperty("emsdataconnector", DefaultValue = null, IsRequired = false)]
        public EmsDataConnectorElement EmsDataConnector
        {
            get { return (EmsDataConnectorElement)this["emsdataconnector"]; }
            set { this["emsdataconnector"] = value; }
        }
    }
}
