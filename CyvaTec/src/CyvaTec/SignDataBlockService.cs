namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The SignDataBlockService wrapper to have the DBS server sign a data block.
    /// </summary>
    public class SignDataBlockService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignDataBlockService"/> class.
        /// </summary>
        public SignDataBlockService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignDataBlockService"/> class.
        /// </summary>
        public SignDataBlockService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignDataBlockService"/> class.
        /// </summary>
        public SignDataBlockService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignDataBlockService"/> class.
        /// </summary>
        public SignDataBlockService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the SignDataBlockService for the serverType and accessType; other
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
                            return "https://wsgw-uat.corp.example/SAS_4.5-SignDataBlock_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5-SignDataBlock_V1.0-Test";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5-SignDataBlock_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5-SignDataBlock_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the SignDataBlockService.
        /// </summary>
        public SignDataBlockOutput SignDataBlock(SignDataBlockInput input, Login login)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting SignDataBlockService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            SignDataBlockOutput result = SignDataBlockOutput.FromSortedList(SendRequest("signDataBlock", input.Fields, login));
            Torlalio.Log.Info(TAG, "SignDataBlockService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the SignDataBlockService; the data block travels as base64.
    /// </summary>
    public struct SignDataBlockInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string MascId { get; private set; }
        public string ClientIpAddress { get; private set; }
        public string RequestType { get; private set; }
        public string NewImei { get; private set; }
        public string OldImei { get; private set; }
        public string PasswordChangeRequired { get; private set; }
        public string LogId { get; private set; }
        public byte[] DataBlock { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignDataBlockInput"/> struct.
        /// </summary>
        public SignDataBlockInput(
            string mascId,
            string clientIpAddress,
            string requestType,
            string newImei,
            string oldImei,
            string passwordChangeRequired,
            string logId,
            byte[] dataBlock)
            : this()
        {
            MascId = mascId;
            ClientIpAddress = clientIpAddress;
            RequestType = requestType;
            NewImei = newImei;
            OldImei = oldImei;
            PasswordChangeRequired = passwordChangeRequired;
            LogId = logId;
            DataBlock = dataBlock;
        }

        /// <summary>
        /// The request fields as the service names them.
        /// </summary>
        public SortedList<string, string> Fields
        {
            get
            {
                var fields = new SortedList<string, string>();
                fields["mascId"] = MascId;
                fields["clientIpAddress"] = ClientIpAddress;
                fields["requestType"] = RequestType;
                fields["newImei"] = NewImei;
                fields["oldImei"] = OldImei;
                fields["passwordChangeRequired"] = PasswordChangeRequired;
                fields["logId"] = LogId;
                fields["dataBlock"] = System.Convert.ToBase64String(DataBlock ?? new byte[0]);
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["MascId"] = MascId;
            values["ClientIpAddress"] = ClientIpAddress;
            values["RequestType"] = RequestType;
            values["NewImei"] = NewImei;
            values["OldImei"] = OldImei;
            values["PasswordChangeRequired"] = PasswordChangeRequired;
            values["LogId"] = LogId;
            values["DataBlock"] = System.Convert.ToBase64String(DataBlock ?? new byte[0]);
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
    /// Response data from the SignDataBlockService.
    /// </summary>
    public struct SignDataBlockOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string TransactionId { get; private set; }
        public string StatusCode { get; private set; }
        public string StatusData { get; private set; }
        public byte[] PkiResponse { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignDataBlockOutput"/> struct.
        /// </summary>
        public SignDataBlockOutput(
            string transactionId,
            string statusCode,
            string statusData,
            byte[] pkiResponse)
            : this()
        {
            TransactionId = transactionId;
            StatusCode = statusCode;
            StatusData = statusData;
            PkiResponse = pkiResponse;
        }

        /// <summary>
        /// Creates a new instance of SignDataBlockOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static SignDataBlockOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new SignDataBlockOutput(
                fields.TryGetValue("transactionId", out value) ? value : null,
                fields.TryGetValue("statusCode", out value) ? value : null,
                fields.TryGetValue("statusData", out value) ? value : null,
                fields.TryGetValue("pkiResponse", out value) && value != string.Empty ? System.Convert.FromBase64String(value) : new byte[0]);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["TransactionId"] = TransactionId;
            values["StatusCode"] = StatusCode;
            values["StatusData"] = StatusData;
            values["PkiResponse"] = System.Convert.ToBase64String(PkiResponse ?? new byte[0]);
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
