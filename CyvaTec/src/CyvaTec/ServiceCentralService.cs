namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The ServiceCentralService wrapper to post repair tools data to Service Central.
    /// </summary>
    public class ServiceCentralService : RestService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCentralService"/> class.
        /// </summary>
        public ServiceCentralService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCentralService"/> class.
        /// </summary>
        public ServiceCentralService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCentralService"/> class.
        /// </summary>
        public ServiceCentralService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCentralService"/> class.
        /// </summary>
        public ServiceCentralService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the ServiceCentralService for the serverType and accessType; other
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
                            return "https://api-uat.corp.example/servicecentral/v1/postRepairToolsData";
                        case ServiceAccessType.External:
                            return "https://api-uat.gateway.example/servicecentral/v1/postRepairToolsData";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://api.corp.example/servicecentral/v1/postRepairToolsData";
                        case ServiceAccessType.External:
                            return "https://api.gateway.example/servicecentral/v1/postRepairToolsData";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the ServiceCentralService.
        /// </summary>
        public ServiceCentralOutput PostRepairToolsData(ServiceCentralInput input)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting ServiceCentralService ({0} {1})", ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());
            var fields = new SortedList<string, object>();
            foreach (var field in input.Fields)
            {
                fields[field.Key] = field.Value;
            }

            var values = new SortedList<string, string>();
            foreach (var field in SendRequest(fields, null))
            {
                values[field.Key] = field.Value == null ? null : field.Value.ToString();
            }

            ServiceCentralOutput result = ServiceCentralOutput.FromSortedList(values);
            Torlalio.Log.Info(TAG, "ServiceCentralService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the ServiceCentralService.
    /// </summary>
    public struct ServiceCentralInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string WorkOrder { get; private set; }
        public string SerialNumber { get; private set; }
        public string SerialNumberType { get; private set; }
        public string SoftwareVersionIn { get; private set; }
        public string SoftwareVersionOut { get; private set; }
        public string FlexVersionIn { get; private set; }
        public string FlexVersionOut { get; private set; }
        public DateTime TestingTimestamp { get; private set; }
        public DateTime SoftwareUpgradeTimestamp { get; private set; }
        public StepResult TestingResult { get; private set; }
        public string TestingNotes { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCentralInput"/> struct.
        /// </summary>
        public ServiceCentralInput(
            string workOrder,
            string serialNumber,
            string serialNumberType,
            string softwareVersionIn,
            string softwareVersionOut,
            string flexVersionIn,
            string flexVersionOut,
            DateTime testingTimestamp,
            DateTime softwareUpgradeTimestamp,
            StepResult testingResult,
            string testingNotes)
            : this()
        {
            WorkOrder = workOrder;
            SerialNumber = serialNumber;
            SerialNumberType = serialNumberType;
            SoftwareVersionIn = softwareVersionIn;
            SoftwareVersionOut = softwareVersionOut;
            FlexVersionIn = flexVersionIn;
            FlexVersionOut = flexVersionOut;
            TestingTimestamp = testingTimestamp;
            SoftwareUpgradeTimestamp = softwareUpgradeTimestamp;
            TestingResult = testingResult;
            TestingNotes = testingNotes;
        }

        /// <summary>
        /// The request fields as the service names them.
        /// </summary>
        public SortedList<string, string> Fields
        {
            get
            {
                var fields = new SortedList<string, string>();
                fields["workOrder"] = WorkOrder;
                fields["serialNumber"] = SerialNumber;
                fields["serialNumberType"] = SerialNumberType;
                fields["softwareVersionIn"] = SoftwareVersionIn;
                fields["softwareVersionOut"] = SoftwareVersionOut;
                fields["flexVersionIn"] = FlexVersionIn;
                fields["flexVersionOut"] = FlexVersionOut;
                fields["testingTimestamp"] = TestingTimestamp.ToString("yyyy-MM-dd HH:mm:ss");
                fields["softwareUpgradeTimestamp"] = SoftwareUpgradeTimestamp.ToString("yyyy-MM-dd HH:mm:ss");
                fields["testingResult"] = TestingResult.ToString();
                fields["testingNotes"] = TestingNotes;
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["WorkOrder"] = WorkOrder;
            values["SerialNumber"] = SerialNumber;
            values["SerialNumberType"] = SerialNumberType;
            values["SoftwareVersionIn"] = SoftwareVersionIn;
            values["SoftwareVersionOut"] = SoftwareVersionOut;
            values["FlexVersionIn"] = FlexVersionIn;
            values["FlexVersionOut"] = FlexVersionOut;
            values["TestingTimestamp"] = TestingTimestamp;
            values["SoftwareUpgradeTimestamp"] = SoftwareUpgradeTimestamp;
            values["TestingResult"] = TestingResult;
            values["TestingNotes"] = TestingNotes;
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
    /// Response data from the ServiceCentralService.
    /// </summary>
    public struct ServiceCentralOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ResponseCode { get; private set; }
        public string ResponseDescription { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceCentralOutput"/> struct.
        /// </summary>
        public ServiceCentralOutput(
            string responseCode,
            string responseDescription)
            : this()
        {
            ResponseCode = responseCode;
            ResponseDescription = responseDescription;
        }

        /// <summary>
        /// Creates a new instance of ServiceCentralOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static ServiceCentralOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new ServiceCentralOutput(
                fields.TryGetValue("responseCode", out value) ? value : null,
                fields.TryGetValue("responseDescription", out value) ? value : null);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["ResponseCode"] = ResponseCode;
            values["ResponseDescription"] = ResponseDescription;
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
