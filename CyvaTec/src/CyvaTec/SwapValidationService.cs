namespace CyvaTec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IMoto;

    /// <summary>
    /// The SwapValidationService wrapper to validate a serial number swap before it is made.
    /// </summary>
    public class SwapValidationService : RestService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwapValidationService"/> class.
        /// </summary>
        public SwapValidationService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwapValidationService"/> class.
        /// </summary>
        public SwapValidationService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwapValidationService"/> class.
        /// </summary>
        public SwapValidationService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwapValidationService"/> class.
        /// </summary>
        public SwapValidationService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        /// <summary>
        /// Selects the URL of the SwapValidationService for the serverType and accessType; other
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
                            return "https://api-uat.corp.example/swap/v1/validate";
                        case ServiceAccessType.External:
                            return "https://api-uat.gateway.example/swap/v1/validate";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://api.corp.example/swap/v1/validate";
                        case ServiceAccessType.External:
                            return "https://api.gateway.example/swap/v1/validate";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Sends a request to the SwapValidationService with the SOA token.
        /// </summary>
        public SwapValidationServiceOutput Validate(SwapValidationServiceInput input, string soaToken)
        {
            Torlalio.Log.Info(TAG, string.Format("Contacting SwapValidationService ({0} {1})", ServerType, AccessType));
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

            SwapValidationServiceOutput result = SwapValidationServiceOutput.FromSortedList(values);
            Torlalio.Log.Info(TAG, "SwapValidationService request completed");
            Torlalio.Log.Verbose(TAG, result.ToString());
            return result;
        }
    }

    /// <summary>
    /// Request data for the SwapValidationService.
    /// </summary>
    public struct SwapValidationServiceInput
    {
        private string TAG { get { return GetType().FullName; } }

        public string MascId { get; private set; }
        public string SerialNoIn { get; private set; }
        public string SerialNoOut { get; private set; }
        public string SerialNoType { get; private set; }
        public string DualSerialNoIn { get; private set; }
        public string DualSerialNoOut { get; private set; }
        public string DualSerialNoType { get; private set; }
        public string RepairDate { get; private set; }
        public string IccId { get; private set; }
        public string Cit { get; private set; }
        public string Apc { get; private set; }
        public string TransModel { get; private set; }
        public string CustModel { get; private set; }
        public string MktModel { get; private set; }
        public string ItemCode { get; private set; }
        public string IntelControlKey { get; private set; }
        public string RepairReason { get; private set; }
        public string TriSerialNoIn { get; private set; }
        public string TriSerialNoOut { get; private set; }
        public string TriSerialNoType { get; private set; }
        public string BtAddressIn { get; private set; }
        public string BtAddressOut { get; private set; }
        public string WlanMacIn { get; private set; }
        public string WlanMacOut { get; private set; }
        public string CustomerName { get; private set; }
        public string CustomerPhone { get; private set; }
        public string CustomerEmail { get; private set; }
        public string Remarks { get; private set; }
        public string ClaimId { get; private set; }
        public string SkipValidation { get; private set; }
        public string UserId { get; private set; }
        public string RsdId { get; private set; }
        public string Operation { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwapValidationServiceInput"/> struct.
        /// </summary>
        public SwapValidationServiceInput(
            string mascId,
            string serialNoIn,
            string serialNoOut,
            string serialNoType,
            string dualSerialNoIn,
            string dualSerialNoOut,
            string dualSerialNoType,
            string repairDate,
            string iccId,
            string cit,
            string apc,
            string transModel,
            string custModel,
            string mktModel,
            string itemCode,
            string intelControlKey,
            string repairReason,
            string triSerialNoIn,
            string triSerialNoOut,
            string triSerialNoType,
            string btAddressIn,
            string btAddressOut,
            string wlanMacIn,
            string wlanMacOut,
            string customerName,
            string customerPhone,
            string customerEmail,
            string remarks,
            string claimId,
            string skipValidation,
            string userId,
            string rsdId,
            string operation)
            : this()
        {
            MascId = mascId;
            SerialNoIn = serialNoIn;
            SerialNoOut = serialNoOut;
            SerialNoType = serialNoType;
            DualSerialNoIn = dualSerialNoIn;
            DualSerialNoOut = dualSerialNoOut;
            DualSerialNoType = dualSerialNoType;
            RepairDate = repairDate;
            IccId = iccId;
            Cit = cit;
            Apc = apc;
            TransModel = transModel;
            CustModel = custModel;
            MktModel = mktModel;
            ItemCode = itemCode;
            IntelControlKey = intelControlKey;
            RepairReason = repairReason;
            TriSerialNoIn = triSerialNoIn;
            TriSerialNoOut = triSerialNoOut;
            TriSerialNoType = triSerialNoType;
            BtAddressIn = btAddressIn;
            BtAddressOut = btAddressOut;
            WlanMacIn = wlanMacIn;
            WlanMacOut = wlanMacOut;
            CustomerName = customerName;
            CustomerPhone = customerPhone;
            CustomerEmail = customerEmail;
            Remarks = remarks;
            ClaimId = claimId;
            SkipValidation = skipValidation;
            UserId = userId;
            RsdId = rsdId;
            Operation = operation;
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
                fields["serialNoIn"] = SerialNoIn;
                fields["serialNoOut"] = SerialNoOut;
                fields["serialNoType"] = SerialNoType;
                fields["dualSerialNoIn"] = DualSerialNoIn;
                fields["dualSerialNoOut"] = DualSerialNoOut;
                fields["dualSerialNoType"] = DualSerialNoType;
                fields["repairDate"] = RepairDate;
                fields["iccId"] = IccId;
                fields["cit"] = Cit;
                fields["apc"] = Apc;
                fields["transModel"] = TransModel;
                fields["custModel"] = CustModel;
                fields["mktModel"] = MktModel;
                fields["itemCode"] = ItemCode;
                fields["intelControlKey"] = IntelControlKey;
                fields["repairReason"] = RepairReason;
                fields["triSerialNoIn"] = TriSerialNoIn;
                fields["triSerialNoOut"] = TriSerialNoOut;
                fields["triSerialNoType"] = TriSerialNoType;
                fields["btAddressIn"] = BtAddressIn;
                fields["btAddressOut"] = BtAddressOut;
                fields["wlanMacIn"] = WlanMacIn;
                fields["wlanMacOut"] = WlanMacOut;
                fields["customerName"] = CustomerName;
                fields["customerPhone"] = CustomerPhone;
                fields["customerEmail"] = CustomerEmail;
                fields["remarks"] = Remarks;
                fields["claimId"] = ClaimId;
                fields["skipValidation"] = SkipValidation;
                fields["userId"] = UserId;
                fields["rsdId"] = RsdId;
                fields["operation"] = Operation;
                return fields;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var values = new Dictionary<string, object>();
            values["MascId"] = MascId;
            values["SerialNoIn"] = SerialNoIn;
            values["SerialNoOut"] = SerialNoOut;
            values["SerialNoType"] = SerialNoType;
            values["DualSerialNoIn"] = DualSerialNoIn;
            values["DualSerialNoOut"] = DualSerialNoOut;
            values["DualSerialNoType"] = DualSerialNoType;
            values["RepairDate"] = RepairDate;
            values["IccId"] = IccId;
            values["Cit"] = Cit;
            values["Apc"] = Apc;
            values["TransModel"] = TransModel;
            values["CustModel"] = CustModel;
            values["MktModel"] = MktModel;
            values["ItemCode"] = ItemCode;
            values["IntelControlKey"] = IntelControlKey;
            values["RepairReason"] = RepairReason;
            values["TriSerialNoIn"] = TriSerialNoIn;
            values["TriSerialNoOut"] = TriSerialNoOut;
            values["TriSerialNoType"] = TriSerialNoType;
            values["BtAddressIn"] = BtAddressIn;
            values["BtAddressOut"] = BtAddressOut;
            values["WlanMacIn"] = WlanMacIn;
            values["WlanMacOut"] = WlanMacOut;
            values["CustomerName"] = CustomerName;
            values["CustomerPhone"] = CustomerPhone;
            values["CustomerEmail"] = CustomerEmail;
            values["Remarks"] = Remarks;
            values["ClaimId"] = ClaimId;
            values["SkipValidation"] = SkipValidation;
            values["UserId"] = UserId;
            values["RsdId"] = RsdId;
            values["Operation"] = Operation;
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
    /// Response data from the SwapValidationService.
    /// </summary>
    public struct SwapValidationServiceOutput
    {
        private string TAG { get { return GetType().FullName; } }

        public string ResponseCode { get; private set; }
        public string ResponseMessage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SwapValidationServiceOutput"/> struct.
        /// </summary>
        public SwapValidationServiceOutput(
            string responseCode,
            string responseMessage)
            : this()
        {
            ResponseCode = responseCode;
            ResponseMessage = responseMessage;
        }

        /// <summary>
        /// Creates a new instance of SwapValidationServiceOutput from the fields the service returned; a field
        /// the service left out stays null.
        /// </summary>
        public static SwapValidationServiceOutput FromSortedList(SortedList<string, string> fields)
        {
            string value;
            return new SwapValidationServiceOutput(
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
