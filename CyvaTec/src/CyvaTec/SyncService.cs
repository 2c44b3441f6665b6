namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The SyncService wrapper to update a device's unit data.
    /// </summary>
    public class SyncService : RestService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncService"/> class.
        /// </summary>
        public SyncService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncService"/> class.
        /// </summary>
        public SyncService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncService"/> class.
        /// </summary>
        public SyncService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncService"/> class.
        /// </summary>
        public SyncService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the SyncService for the serverType and accessType; other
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
                            return "https://api-uat.corp.example/sync/v1/sync";
                        case ServiceAccessType.External:
                            return "https://api-uat.gateway.example/sync/v1/sync";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://api.corp.example/sync/v1/sync";
                        case ServiceAccessType.External:
                            return "https://api.gateway.example/sync/v1/sync";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the SyncService with the SOA token.
        /// </summary>
        public SyncServiceOutput Sync(SyncServiceInput input, string soaToken)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting SyncService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            var fields = new SortedList<string, object>();
            foreach (var field in input.Fields)
            {
                fields[field.Key] = field.Value;
            }

            var values = new SortedList<string, string>();
            foreach (var field in SendRequest(fields, soaToken))
            {
                values[field.Key] = field.Value == null ? null : field.Value.ToString();
            }

            SyncServiceOutput result = SyncServiceOutput.FromSortedList(values);
            Torlalio.Log.Info(TAG, "SyncService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the SyncService.
    /// </summary>
    public struct SyncServiceInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string SerialNo { get; private set; }
        public string SerialNoType { get; private set; }
        public string Imsi { get; private set; }
        public string Imei { get; private set; }
        public string UserId { get; private set; }
        public string GblStatus { get; private set; }
        public string BtAddr { get; private set; }
        public string Mac { get; private set; }
        public string Mac2 { get; private set; }
        public string Mac3 { get; private set; }
        public string ResetStatus { get; private set; }
        public string Mac4 { get; private set; }
        public string Mac5 { get; private set; }
        public string Iccid { get; private set; }
        public string Mac6 { get; private set; }
        public string Mac7 { get; private set; }
        public string Mac8 { get; private set; }
        public string GpsStatus { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncServiceInput"/> struct.
        /// </summary>
        public SyncServiceInput(
            string serialNo,
            string serialNoType,
            string imsi,
            string imei,
            string userId,
            string gblStatus,
            string btAddr,
            string mac,
            string mac2,
            string mac3,
            string resetStatus,
            string mac4,
            string mac5,
            string iccid,
            string mac6,
            string mac7,
            string mac8,
            string gpsStatus)
            : this()
        {
            SerialNo = serialNo;
            SerialNoType = serialNoType;
            Imsi = imsi;
            Imei = imei;
            UserId = userId;
            GblStatus = gblStatus;
            BtAddr = btAddr;
            Mac = mac;
            Mac2 = mac2;
            Mac3 = mac3;
            ResetStatus = resetStatus;
            Mac4 = mac4;
            Mac5 = mac5;
            Iccid = iccid;
            Mac6 = mac6;
            Mac7 = mac7;
            Mac8 = mac8;
            GpsStatus = gpsStatus;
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
                fields["serialNoType"] = SerialNoType;
                fields["imsi"] = Imsi;
                fields["imei"] = Imei;
                fields["userId"] = UserId;
                fields["gblStatus"] = GblStatus;
                fields["btAddr"] = BtAddr;
                fields["mac"] = Mac;
                fields["mac2"] = Mac2;
                fields["mac3"] = Mac3;
                fields["resetStatus"] = ResetStatus;
                fields["mac4"] = Mac4;
                fields["mac5"] = Mac5;
                fields["iccid"] = Iccid;
                fields["mac6"] = Mac6;
                fields["mac7"] = Mac7;
                fields["mac8"] = Mac8;
                fields["gpsStatus"] = GpsStatus;
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["SerialNo"] = SerialNo;
            values["SerialNoType"] = SerialNoType;
            values["Imsi"] = Imsi;
            values["Imei"] = Imei;
            values["UserId"] = UserId;
            values["GblStatus"] = GblStatus;
            values["BtAddr"] = BtAddr;
            values["Mac"] = Mac;
            values["Mac2"] = Mac2;
            values["Mac3"] = Mac3;
            values["ResetStatus"] = ResetStatus;
            values["Mac4"] = Mac4;
            values["Mac5"] = Mac5;
            values["Iccid"] = Iccid;
            values["Mac6"] = Mac6;
            values["Mac7"] = Mac7;
            values["Mac8"] = Mac8;
            values["GpsStatus"] = GpsStatus;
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
    /// Response data from the SyncService.
    /// </summary>
    public struct SyncServiceOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string StatusCode { get; private set; }
        public string StatusDesc { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncServiceOutput"/> struct.
        /// </summary>
        public SyncServiceOutput(
            string statusCode,
            string statusDesc)
            : this()
        {
            StatusCode = statusCode;
            StatusDesc = statusDesc;
        }

        /// <summary>
        /// Creates a new instance of SyncServiceOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static SyncServiceOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new SyncServiceOutput(
                fields.TryGetValue("statusCode", out value) ? value : null,
                fields.TryGetValue("statusDesc", out value) ? value : null);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["StatusCode"] = StatusCode;
            values["StatusDesc"] = StatusDesc;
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
