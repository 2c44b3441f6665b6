namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The GpsRsuService wrapper to get a device's GPS RSU key.
    /// </summary>
    public class GpsRsuService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsRsuService"/> class.
        /// </summary>
        public GpsRsuService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsRsuService"/> class.
        /// </summary>
        public GpsRsuService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsRsuService"/> class.
        /// </summary>
        public GpsRsuService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsRsuService"/> class.
        /// </summary>
        public GpsRsuService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the GpsRsuService for the serverType and accessType; other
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
                            return "https://wsgw-uat.corp.example/SAS_4.5-GpsRsu_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5-GpsRsu_V1.0-Test";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5-GpsRsu_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5-GpsRsu_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the GpsRsuService.
        /// </summary>
        public GpsRsuOutput GpsRsu(GpsRsuInput input, Login login)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting GpsRsuService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            GpsRsuOutput result = GpsRsuOutput.FromSortedList(SendRequest("gpsRsu", input.Fields, login));
            Torlalio.Log.Info(TAG, "GpsRsuService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the GpsRsuService.
    /// </summary>
    public struct GpsRsuInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string SerialNumber { get; private set; }
        public string TrackId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsRsuInput"/> struct.
        /// </summary>
        public GpsRsuInput(
            string serialNumber,
            string trackId)
            : this()
        {
            SerialNumber = serialNumber;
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
                fields["serialNumber"] = SerialNumber;
                fields["trackId"] = TrackId;
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["SerialNumber"] = SerialNumber;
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
    /// Response data from the GpsRsuService.
    /// </summary>
    public struct GpsRsuOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public string VzwKd { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsRsuOutput"/> struct.
        /// </summary>
        public GpsRsuOutput(
            string errorCode,
            string errorMessage,
            string vzwKd)
            : this()
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
            VzwKd = vzwKd;
        }

        /// <summary>
        /// Creates a new instance of GpsRsuOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static GpsRsuOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new GpsRsuOutput(
                fields.TryGetValue("errorCode", out value) ? value : null,
                fields.TryGetValue("errorMessage", out value) ? value : null,
                fields.TryGetValue("vzwKd", out value) ? value : null);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["ErrorCode"] = ErrorCode;
            values["ErrorMessage"] = ErrorMessage;
            values["VzwKd"] = VzwKd;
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
