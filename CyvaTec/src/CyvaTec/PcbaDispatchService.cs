namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The PcbaDispatchService wrapper to get new serial numbers for PCBAs.
    /// </summary>
    public class PcbaDispatchService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaDispatchService"/> class.
        /// </summary>
        public PcbaDispatchService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaDispatchService"/> class.
        /// </summary>
        public PcbaDispatchService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaDispatchService"/> class.
        /// </summary>
        public PcbaDispatchService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaDispatchService"/> class.
        /// </summary>
        public PcbaDispatchService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the PcbaDispatchService for the serverType and accessType; other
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
                            return "https://wsgw-uat.corp.example/SAS_4.5-PcbaDispatch_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5-PcbaDispatch_V1.0-Test";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5-PcbaDispatch_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5-PcbaDispatch_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the PcbaDispatchService.
        /// </summary>
        public PcbaDispatchOutput PcbaDispatch(PcbaDispatchInput input, Login login)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting PcbaDispatchService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            PcbaDispatchOutput result = PcbaDispatchOutput.FromSortedList(SendRequest("pcbaDispatch", input.Fields, login));
            Torlalio.Log.Info(TAG, "PcbaDispatchService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the PcbaDispatchService.
    /// </summary>
    public struct PcbaDispatchInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string RequestType { get; private set; }
        public string Customer { get; private set; }
        public string SerialNumberType { get; private set; }
        public string NumberOfUlma { get; private set; }
        public string GppdId { get; private set; }
        public string MascId { get; private set; }
        public string UserId { get; private set; }
        public string BuildType { get; private set; }
        public string Protocol { get; private set; }
        public string TrackId { get; private set; }
        public string BoardAssembly { get; private set; }
        public string MsnId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaDispatchInput"/> struct.
        /// </summary>
        public PcbaDispatchInput(
            string requestType,
            string customer,
            string serialNumberType,
            string numberOfUlma,
            string gppdId,
            string mascId,
            string userId,
            string buildType,
            string protocol,
            string trackId,
            string boardAssembly,
            string msnId)
            : this()
        {
            RequestType = requestType;
            Customer = customer;
            SerialNumberType = serialNumberType;
            NumberOfUlma = numberOfUlma;
            GppdId = gppdId;
            MascId = mascId;
            UserId = userId;
            BuildType = buildType;
            Protocol = protocol;
            TrackId = trackId;
            BoardAssembly = boardAssembly;
            MsnId = msnId;
        }

        /// <summary>
        /// The request fields as the service names them.
        /// </summary>
        public SortedList<string, string> Fields
        {
            get
            {
                var fields = new SortedList<string, string>();
                fields["requestType"] = RequestType;
                fields["customer"] = Customer;
                fields["serialNumberType"] = SerialNumberType;
                fields["numberOfUlma"] = NumberOfUlma;
                fields["gppdId"] = GppdId;
                fields["mascId"] = MascId;
                fields["userId"] = UserId;
                fields["buildType"] = BuildType;
                fields["protocol"] = Protocol;
                fields["trackId"] = TrackId;
                fields["boardAssembly"] = BoardAssembly;
                fields["msnId"] = MsnId;
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["RequestType"] = RequestType;
            values["Customer"] = Customer;
            values["SerialNumberType"] = SerialNumberType;
            values["NumberOfUlma"] = NumberOfUlma;
            values["GppdId"] = GppdId;
            values["MascId"] = MascId;
            values["UserId"] = UserId;
            values["BuildType"] = BuildType;
            values["Protocol"] = Protocol;
            values["TrackId"] = TrackId;
            values["BoardAssembly"] = BoardAssembly;
            values["MsnId"] = MsnId;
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
    /// Response data from the PcbaDispatchService.
    /// </summary>
    public struct PcbaDispatchOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ResponseCode { get; private set; }
        public string ResponseMsg { get; private set; }
        public string NewSerialNo { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PcbaDispatchOutput"/> struct.
        /// </summary>
        public PcbaDispatchOutput(
            string responseCode,
            string responseMsg,
            string newSerialNo)
            : this()
        {
            ResponseCode = responseCode;
            ResponseMsg = responseMsg;
            NewSerialNo = newSerialNo;
        }

        /// <summary>
        /// Creates a new instance of PcbaDispatchOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static PcbaDispatchOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new PcbaDispatchOutput(
                fields.TryGetValue("responseCode", out value) ? value : null,
                fields.TryGetValue("responseMsg", out value) ? value : null,
                fields.TryGetValue("newSerialNo", out value) ? value : null);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["ResponseCode"] = ResponseCode;
            values["ResponseMsg"] = ResponseMsg;
            values["NewSerialNo"] = NewSerialNo;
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
