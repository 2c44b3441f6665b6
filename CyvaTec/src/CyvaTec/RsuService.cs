namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The RsuService wrapper to upload a device's RSU key data.
    /// </summary>
    public class RsuService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsuService"/> class.
        /// </summary>
        public RsuService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsuService"/> class.
        /// </summary>
        public RsuService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsuService"/> class.
        /// </summary>
        public RsuService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsuService"/> class.
        /// </summary>
        public RsuService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the RsuService for the serverType and accessType; other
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
                            return "https://wsgw-uat.corp.example/SAS_4.5-RsuKey_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5-RsuKey_V1.0-Test";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5-RsuKey_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5-RsuKey_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the RsuService.
        /// </summary>
        public RsuOutput Rsu(RsuInput input, Login login)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting RsuService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            RsuOutput result = RsuOutput.FromSortedList(SendRequest("rsu", input.Fields, login));
            Torlalio.Log.Info(TAG, "RsuService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the RsuService.
    /// </summary>
    public struct RsuInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string SerialNo { get; private set; }
        public string UserId { get; private set; }
        public string MascId { get; private set; }
        public string SocModel { get; private set; }
        public string Suid { get; private set; }
        public string ReceiptData { get; private set; }
        public string Sip { get; private set; }
        public string DeviceModel { get; private set; }
        public string MnOperator { get; private set; }
        public string TrackId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsuInput"/> struct.
        /// </summary>
        public RsuInput(
            string serialNo,
            string userId,
            string mascId,
            string socModel,
            string suid,
            string receiptData,
            string sip,
            string deviceModel,
            string mnOperator,
            string trackId)
            : this()
        {
            SerialNo = serialNo;
            UserId = userId;
            MascId = mascId;
            SocModel = socModel;
            Suid = suid;
            ReceiptData = receiptData;
            Sip = sip;
            DeviceModel = deviceModel;
            MnOperator = mnOperator;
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
                fields["userId"] = UserId;
                fields["mascId"] = MascId;
                fields["socModel"] = SocModel;
                fields["suid"] = Suid;
                fields["receiptData"] = ReceiptData;
                fields["sip"] = Sip;
                fields["deviceModel"] = DeviceModel;
                fields["mnOperator"] = MnOperator;
                fields["trackId"] = TrackId;
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["SerialNo"] = SerialNo;
            values["UserId"] = UserId;
            values["MascId"] = MascId;
            values["SocModel"] = SocModel;
            values["Suid"] = Suid;
            values["ReceiptData"] = ReceiptData;
            values["Sip"] = Sip;
            values["DeviceModel"] = DeviceModel;
            values["MnOperator"] = MnOperator;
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
    /// Response data from the RsuService.
    /// </summary>
    public struct RsuOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ResponseCode { get; private set; }
        public string ResponseMsg { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsuOutput"/> struct.
        /// </summary>
        public RsuOutput(
            string responseCode,
            string responseMsg)
            : this()
        {
            ResponseCode = responseCode;
            ResponseMsg = responseMsg;
        }

        /// <summary>
        /// Creates a new instance of RsuOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static RsuOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new RsuOutput(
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
