namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The PcbaSerialFetchService wrapper to fetch the serial number a PCBA was given.
    /// </summary>
    public class PcbaSerialFetchService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaSerialFetchService"/> class.
        /// </summary>
        public PcbaSerialFetchService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaSerialFetchService"/> class.
        /// </summary>
        public PcbaSerialFetchService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaSerialFetchService"/> class.
        /// </summary>
        public PcbaSerialFetchService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaSerialFetchService"/> class.
        /// </summary>
        public PcbaSerialFetchService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the PcbaSerialFetchService for the serverType and accessType; other
        /// combinations throw NotSupportedException.
        /// </summary>
        protected override string SelectUrl(ServiceServerType serverType, ServiceAccessType accessType)
        {
            switch (serverType)
            {
                case ServiceServerType.UAT:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw-uat.corp.example/SAS_4.5-PcbaSerialFetch_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5-PcbaSerialFetch_V1.0-Test";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5-PcbaSerialFetch_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5-PcbaSerialFetch_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the PcbaSerialFetchService.
        /// </summary>
        public PcbaSerialFetchOutput PcbaFetch(string serialNumber, Login login)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting PcbaSerialFetchService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, serialNumber);
            PcbaSerialFetchOutput result = PcbaSerialFetchOutput.FromSortedList(SendRequest("pcbaSerialFetch", new SortedList<string, string> { { "serialNumber", serialNumber } }, login));
            Torlalio.Log.Info(TAG, "PcbaSerialFetchService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Response data from the PcbaSerialFetchService.
    /// </summary>
    public struct PcbaSerialFetchOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ResponseCode { get; private set; }
        public string ResponseMsg { get; private set; }
        public string SerialOut { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaSerialFetchOutput"/> struct.
        /// </summary>
        public PcbaSerialFetchOutput(
            string responseCode,
            string responseMsg,
            string serialOut)
            : this()
        {
            ResponseCode = responseCode;
            ResponseMsg = responseMsg;
            SerialOut = serialOut;
        }

        /// <summary>
        /// Creates a new instance of PcbaSerialFetchOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static PcbaSerialFetchOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new PcbaSerialFetchOutput(
                fields.TryGetValue("responseCode", out value) ? value : null,
                fields.TryGetValue("responseMsg", out value) ? value : null,
                fields.TryGetValue("serialOut", out value) ? value : null);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["ResponseCode"] = ResponseCode;
            values["ResponseMsg"] = ResponseMsg;
            values["SerialOut"] = SerialOut;
            return Torlalio.Convert.ToString(GetType().Name, values.ToList());
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj != null && ToString().Equals(obj.ToString());
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
