namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The WarrantyCheckService wrapper to get warranty data and unlock codes.
    /// </summary>
    public class WarrantyCheckService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarrantyCheckService"/> class.
        /// </summary>
        public WarrantyCheckService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarrantyCheckService"/> class.
        /// </summary>
        public WarrantyCheckService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarrantyCheckService"/> class.
        /// </summary>
        public WarrantyCheckService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarrantyCheckService"/> class.
        /// </summary>
        public WarrantyCheckService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the WarrantyCheckService for the serverType and accessType; other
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
                            return "https://wsgw-uat.corp.example/SAS_4.5-WarrantyCheck_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5-WarrantyCheck_V1.0-Test";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5-WarrantyCheck_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5-WarrantyCheck_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the WarrantyCheckService.
        /// </summary>
        public WarrantyCheckOutput WarrantyCheck(WarrantyCheckInput input, Login login)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting WarrantyCheckService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            WarrantyCheckOutput result = new WarrantyCheckOutput(new SortedDictionary<string, string>(SendRequest("warrantyCheck", input.Fields, login)));
            Torlalio.Log.Info(TAG, "WarrantyCheckService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the WarrantyCheckService.
    /// </summary>
    public struct WarrantyCheckInput
    {
        /// <summary>
        /// What the request asks for: the warranty record or the unlock codes.
        /// </summary>
        public enum WarrantyCheckType
        {
            Warranty,
            Unlock
        }

        private string TAG { get { return GetType().FullName; } }

        public string SerialNumber { get; private set; }
        public string SerialNumberType { get; private set; }
        public WarrantyCheckType RequestType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarrantyCheckInput"/> struct for a warranty request.
        /// </summary>
        public WarrantyCheckInput(
            string serialNumber,
            string serialNumberType)
            : this(serialNumber, serialNumberType, WarrantyCheckType.Warranty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarrantyCheckInput"/> struct.
        /// </summary>
        public WarrantyCheckInput(
            string serialNumber,
            string serialNumberType,
            WarrantyCheckType requestType)
            : this()
        {
            SerialNumber = serialNumber;
            SerialNumberType = serialNumberType;
            RequestType = requestType;
        }

        /// <summary>
        /// The request fields as the service names them.
        /// </summary>
        public SortedList<string, string> Fields
        {
            get
            {
                var fields = new SortedList<string, string>();
                fields["serialNumber"] = SerialNumber;
                fields["serialNumberType"] = SerialNumberType;
                fields["requestType"] = RequestType.ToString();
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["SerialNumber"] = SerialNumber;
            values["SerialNumberType"] = SerialNumberType;
            values["RequestType"] = RequestType;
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

    /// <summary>
    /// Response data from the WarrantyCheckService: every field the service returned, by name.
    /// </summary>
    public struct WarrantyCheckOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public SortedDictionary<string, string> Fields { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WarrantyCheckOutput"/> struct.
        /// </summary>
        public WarrantyCheckOutput(SortedDictionary<string, string> fields)
            : this()
        {
            Fields = fields;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return Torlalio.Convert.ToString(GetType().Name, Fields.Select(f => new KeyValuePair<string, object>(f.Key, f.Value)).ToList());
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
