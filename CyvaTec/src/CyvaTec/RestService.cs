namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Script.Serialization;
    using IMoto;

    /// <summary>
    /// Base of the JSON web services: the server and access type, the URL the service selects for
    /// them, and the request that posts the fields as a JSON object.
    /// </summary>
    public abstract class RestService
    {
        public ServiceServerType ServerType { get; private set; }
        public ServiceAccessType AccessType { get; private set; }

        protected RestService() : this(ServiceServerType.Production, ServiceAccessType.Internal)
        {
        }

        protected RestService(ServiceServerType serverType) : this(serverType, ServiceAccessType.Internal)
        {
        }

        protected RestService(ServiceAccessType accessType) : this(ServiceServerType.Production, accessType)
        {
        }

        protected RestService(ServiceServerType serverType, ServiceAccessType accessType)
        {
            ServerType = serverType;
            AccessType = accessType;
        }

        protected abstract string SelectUrl(ServiceServerType serverType, ServiceAccessType accessType);

        /// <summary>
        /// The service's URL, pointed at the host of SoapService.HostSetting when that is set.
        /// </summary>
        public string Url
        {
            get { return SoapService.PointAtHost(SelectUrl(ServerType, AccessType)); }
        }

        /// <summary>
        /// Posts the fields as a JSON object, with the token (if any) as bearer authorization, and
        /// returns the members of the JSON object that comes back.
        /// </summary>
        public SortedList<string, object> SendRequest(SortedList<string, object> fields, string auth)
        {
            var json = new JavaScriptSerializer();
            var request = (HttpWebRequest)WebRequest.Create(Url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            if (!string.IsNullOrEmpty(auth))
            {
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + auth;
            }

            byte[] body = Encoding.UTF8.GetBytes(json.Serialize(new Dictionary<string, object>(fields)));
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new SortedList<string, object>(json.Deserialize<Dictionary<string, object>>(reader.ReadToEnd()));
            }
        }
    }
}
