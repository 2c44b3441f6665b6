namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml.Linq;
    using IMoto;

    /// <summary>
    /// The server a web service is reached on.
    /// </summary>
    public enum ServiceServerType
    {
        UAT,
        Production,
        MMS,
        /// <summary>The names UpdateProcessLogService gives UAT and Production.</summary>
        Uat = UAT,
        Prod = Production
    }

    /// <summary>
    /// Base of the SOAP web services: the server and access type, the URL the service selects for
    /// them, and the binding and endpoint its WCF client is made from.
    /// </summary>
    public abstract class SoapService
    {
        /// <summary>
        /// Namespace of the service contracts and of the requests sent by SendRequest.
        /// </summary>
        public const string Namespace = "urn:cyvatec:services";

        /// <summary>
        /// Environment variable holding a host (e.g. http://127.0.0.1:8080) that replaces the scheme,
        /// host and port of every service URL; the path stays. Unset, the URLs are used as they are.
        /// </summary>
        public const string HostSetting = "CYVATEC_WEB_HOST";

        public ServiceServerType ServerType { get; private set; }
        public ServiceAccessType AccessType { get; private set; }

        protected SoapService() : this(ServiceServerType.Production, ServiceAccessType.Internal)
        {
        }

        protected SoapService(ServiceServerType serverType) : this(serverType, ServiceAccessType.Internal)
        {
        }

        protected SoapService(ServiceAccessType accessType) : this(ServiceServerType.Production, accessType)
        {
        }

        protected SoapService(ServiceServerType serverType, ServiceAccessType accessType)
        {
            ServerType = serverType;
            AccessType = accessType;
        }

        protected abstract string SelectUrl(ServiceServerType serverType, ServiceAccessType accessType);

        /// <summary>
        /// The service's URL, selected on each use, so an unsupported combination fails the request
        /// and not the construction.
        /// </summary>
        public string Url
        {
            get { return PointAtHost(SelectUrl(ServerType, AccessType)); }
        }

        internal static string PointAtHost(string url)
        {
            string host = Environment.GetEnvironmentVariable(HostSetting);
            if (string.IsNullOrEmpty(host))
            {
                return url;
            }

            return host.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        protected EndpointAddress endpoint
        {
            get { return new EndpointAddress(Url); }
        }

        /// <summary>
        /// SOAP 1.1 over HTTP; https URLs use transport security.
        /// </summary>
        protected Binding binding
        {
            get
            {
                var http = new BasicHttpBinding();
                if (Url.StartsWith("https:", StringComparison.OrdinalIgnoreCase))
                {
                    http.Security.Mode = BasicHttpSecurityMode.Transport;
                }

                http.MaxReceivedMessageSize = 16 * 1024 * 1024;
                return http;
            }
        }

        /// <summary>
        /// Gives the client the login's credentials.
        /// </summary>
        protected void SetupWebService<TChannel>(ClientBase<TChannel> client, Login login) where TChannel : class
        {
            client.ClientCredentials.UserName.UserName = login.UserName;
            client.ClientCredentials.UserName.Password = login.Password;
        }

        /// <summary>
        /// Sends the operation with one element per field and returns the fields of the reply (every
        /// element of the reply that holds text). A SOAP fault is thrown as FaultException.
        /// </summary>
        protected SortedList<string, string> SendRequest(string operation, SortedList<string, string> fields, Login login)
        {
            XNamespace ns = Namespace;
            var client = new FieldPortClient(binding, endpoint);
            SetupWebService(client, login);
            var body = new XElement(ns + operation, fields.Select(f => new XElement(ns + f.Key, f.Value ?? string.Empty)));
            Message reply = client.Request(Message.CreateMessage(MessageVersion.Soap11, operation, body.CreateReader()));
            bool fault = reply.IsFault;
            var content = (XElement)XNode.ReadFrom(reply.GetReaderAtBodyContents());
            if (fault)
            {
                XElement reason = content.Descendants().FirstOrDefault(e => e.Name.LocalName == "faultstring");
                throw new FaultException(reason != null ? reason.Value : content.Value);
            }

            var result = new SortedList<string, string>();
            foreach (XElement field in content.Descendants().Where(e => !e.HasElements))
            {
                result[field.Name.LocalName] = field.Value;
            }

            return result;
        }

        /// <summary>
        /// The plain message contract SendRequest uses.
        /// </summary>
        [ServiceContract(Namespace = Namespace)]
        public interface IFieldPort
        {
            [OperationContract(Action = "*", ReplyAction = "*")]
            Message Request(Message request);
        }

        private class FieldPortClient : ClientBase<IFieldPort>, IFieldPort
        {
            public FieldPortClient(Binding binding, EndpointAddress endpoint) : base(binding, endpoint)
            {
            }

            public Message Request(Message request)
            {
                return Channel.Request(request);
            }
        }
    }
}
