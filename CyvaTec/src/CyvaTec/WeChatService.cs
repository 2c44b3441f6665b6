namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The WeChatService wrapper to register a device's WeChat key data.
    /// </summary>
    public class WeChatService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeChatService"/> class.
        /// </summary>
        public WeChatService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeChatService"/> class.
        /// </summary>
        public WeChatService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeChatService"/> class.
        /// </summary>
        public WeChatService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeChatService"/> class.
        /// </summary>
        public WeChatService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the WeChatService for the serverType and accessType; other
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
                            return "https://wsgw-uat.corp.example/SAS_4.5-WeChatKey_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5-WeChatKey_V1.0-Test";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5-WeChatKey_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5-WeChatKey_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the WeChatService.
        /// </summary>
        public WeChatOutput WeChat(WeChatInput input, Login login)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting WeChatService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            WeChatOutput result = WeChatOutput.FromSortedList(SendRequest("weChat", input.Fields, login));
            Torlalio.Log.Info(TAG, "WeChatService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the WeChatService.
    /// </summary>
    public struct WeChatInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string SerialNo { get; private set; }
        public string SerialType { get; private set; }
        public string DualSerialNo { get; private set; }
        public string TriSerialNo { get; private set; }
        public string UserId { get; private set; }
        public string MascId { get; private set; }
        public string DeviceModel { get; private set; }
        public string DeviceIds { get; private set; }
        public string SecurityLevel { get; private set; }
        public string AttkPubKey { get; private set; }
        public string BrandName { get; private set; }
        public string TrackId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeChatInput"/> struct.
        /// </summary>
        public WeChatInput(
            string serialNo,
            string serialType,
            string dualSerialNo,
            string triSerialNo,
            string userId,
            string mascId,
            string deviceModel,
            string deviceIds,
            string securityLevel,
            string attkPubKey,
            string brandName,
            string trackId)
            : this()
        {
            SerialNo = serialNo;
            SerialType = serialType;
            DualSerialNo = dualSerialNo;
            TriSerialNo = triSerialNo;
            UserId = userId;
            MascId = mascId;
            DeviceModel = deviceModel;
            DeviceIds = deviceIds;
            SecurityLevel = securityLevel;
            AttkPubKey = attkPubKey;
            BrandName = brandName;
            TrackId = trackId;
        }

        /// <summary>
        /// The request fields as the service names them.
        /// </summary>
        public SortedList<string, string> Fields
        {
            get
            {
                var fields = new SortedList<string, string>();
                fields["serialNo"] = SerialNo;
                fields["serialType"] = SerialType;
                fields["dualSerialNo"] = DualSerialNo;
                fields["triSerialNo"] = TriSerialNo;
                fields["userId"] = UserId;
                fields["mascId"] = MascId;
                fields["deviceModel"] = DeviceModel;
                fields["deviceIds"] = DeviceIds;
                fields["securityLevel"] = SecurityLevel;
                fields["attkPubKey"] = AttkPubKey;
                fields["brandName"] = BrandName;
                fields["trackId"] = TrackId;
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["SerialNo"] = SerialNo;
            values["SerialType"] = SerialType;
            values["DualSerialNo"] = DualSerialNo;
            values["TriSerialNo"] = TriSerialNo;
            values["UserId"] = UserId;
            values["MascId"] = MascId;
            values["DeviceModel"] = DeviceModel;
            values["DeviceIds"] = DeviceIds;
            values["SecurityLevel"] = SecurityLevel;
            values["AttkPubKey"] = AttkPubKey;
            values["BrandName"] = BrandName;
            values["TrackId"] = TrackId;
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
    /// Response data from the WeChatService.
    /// </summary>
    public struct WeChatOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ResponseCode { get; private set; }
        public string ResponseMsg { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeChatOutput"/> struct.
        /// </summary>
        public WeChatOutput(
            string responseCode,
            string responseMsg)
            : this()
        {
            ResponseCode = responseCode;
            ResponseMsg = responseMsg;
        }

        /// <summary>
        /// Creates a new instance of WeChatOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static WeChatOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new WeChatOutput(
                fields.TryGetValue("responseCode", out value) ? value : null,
                fields.TryGetValue("responseMsg", out value) ? value : null);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["ResponseCode"] = ResponseCode;
            values["ResponseMsg"] = ResponseMsg;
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
