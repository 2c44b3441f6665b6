namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// Request data for the DualConnectionService.
    /// </summary>
    public struct DualConnectionServiceInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string SerialNumber { get; private set; }
        public string SerialNumberDual { get; private set; }
        public string TrackId { get; private set; }
        public string MascId { get; private set; }
        public string UserId { get; private set; }
        public DateTime Timestamp { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualConnectionServiceInput"/> struct.
        /// </summary>
        public DualConnectionServiceInput(
            string serialNumber,
            string serialNumberDual,
            string trackId,
            string mascId,
            string userId,
            DateTime timestamp)
            : this()
        {
            SerialNumber = serialNumber;
            SerialNumberDual = serialNumberDual;
            TrackId = trackId;
            MascId = mascId;
            UserId = userId;
            Timestamp = timestamp;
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
                fields["serialNumberDual"] = SerialNumberDual;
                fields["trackId"] = TrackId;
                fields["mascId"] = MascId;
                fields["userId"] = UserId;
                fields["timestamp"] = Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["SerialNumber"] = SerialNumber;
            values["SerialNumberDual"] = SerialNumberDual;
            values["TrackId"] = TrackId;
            values["MascId"] = MascId;
            values["UserId"] = UserId;
            values["Timestamp"] = Timestamp;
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
    /// Response data from the DualConnectionService.
    /// </summary>
    public struct DualConnectionServiceOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ResponseCode { get; private set; }
        public string ResponseMessage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualConnectionServiceOutput"/> struct.
        /// </summary>
        public DualConnectionServiceOutput(
            string responseCode,
            string responseMessage)
            : this()
        {
            ResponseCode = responseCode;
            ResponseMessage = responseMessage;
        }

        /// <summary>
        /// Creates a new instance of DualConnectionServiceOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static DualConnectionServiceOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new DualConnectionServiceOutput(
                fields.TryGetValue("responseCode", out value) ? value : null,
                fields.TryGetValue("responseMessage", out value) ? value : null);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["ResponseCode"] = ResponseCode;
            values["ResponseMessage"] = ResponseMessage;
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
