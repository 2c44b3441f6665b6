namespace CyvaTec
{
    using System.Collections.Generic;
    using IMoto;

    /// <summary>
    /// The WebService wrapper to access the Dual Connection JSON Service
    /// </summary>
    public class DualConnectionService : RestService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualConnectionService"/> class.
        /// </summary>
        public DualConnectionService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualConnectionService"/> class.
        /// </summary>
        public DualConnectionService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualConnectionService"/> class.
        /// </summary>
        public DualConnectionService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DualConnectionService"/> class.
        /// </summary>
        /// <param name="serverType">Type of server to use.</param>
        /// <param name="accessType">The network access type (Internal/External) to use.</param>
        public DualConnectionService(ServiceServerType serverType, ServiceAccessType accessType)
            : base(serverType, accessType)
        {
            // nothing
        }

        /// <summary>
        /// Validates and selects the URL to use for the DualConnectionService based on the serverType and accessType.
        /// </summary>
        /// <param name="serverType"></param>
        /// <param name="accessType"></param>
        /// <returns>URL string if matched otherwise, an exception is thrown.</returns>
        /// <throws>System.NotSupportedException</throws>
        protected override string SelectUrl(ServiceServerType serverType, ServiceAccessType accessType)
        {
            // Every server and access combination maps to the same URL. The switch still rejects
            // any value outside these four pairs.
            switch (serverType)
            {
                case ServiceServerType.UAT:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://cn-api.partner.example/v1.0/service/mbg_service_imei_number/imei_info";
                        case ServiceAccessType.External:
                            return "https://cn-api.partner.example/v1.0/service/mbg_service_imei_number/imei_info";
                    }

                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://cn-api.partner.example/v1.0/service/mbg_service_imei_number/imei_info";
                        case ServiceAccessType.External:
                            return "https://cn-api.partner.example/v1.0/service/mbg_service_imei_number/imei_info";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Send a request to the Dual Connection service.
        /// </summary>
        /// <param name="input">Input data for the request.</param>
        /// <param name="auth">Authorization token to use.</param>
        /// <returns>Output data of the request.</returns>
        public DualConnectionServiceOutput Connect(
            DualConnectionServiceInput input,
            string auth)
        {
            // Log the security protocols enabled for this process
            System.Net.SecurityProtocolType origProtocols = System
                .Net
                .ServicePointManager
                .SecurityProtocol;
            // Flags render as a list, for example "Tls11, Tls12". The setting is only read here;
            // the process-wide value is never changed.
            var protocols = origProtocols.ToString();
            Torlalio.Log.Info(
                TAG,
                $"Supported Protocols: {protocols}");

            Torlalio.Log.Info(TAG, string.Format(
                "Contacting DualConnectionService ({0} {1})",
                ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());

            // The values are copied into an object-valued list because SendRequest takes
            // SortedList<string, object>, and a SortedList<string, string> cannot be passed in its
            // place.
            SortedList<string, string> inputValues = input.Fields;
            SortedList<string, object> input_fields = new SortedList<string, object>();

            foreach (string key in inputValues.Keys)
            {
                input_fields[key] = inputValues[key];
            }

            var result = SendRequest(
                input_fields,
                auth);

            // Each value is cast to string. A null passes through as null, but a number or nested
            // object makes the cast throw InvalidCastException before any output is built.
            SortedList<string, string> fixed_result = new SortedList<string, string>();
            foreach (string key in result.Keys)
            {
                fixed_result[key] = (string)result[key];
            }

            DualConnectionServiceOutput output = DualConnectionServiceOutput
                .FromSortedList(fixed_result);

            Torlalio.Log.Info(TAG, "DualConnectionService request completed");
            // The full output goes to the verbose log.
            Torlalio.Log.Verbose(TAG, output.ToString());
            return output;
        }
    }
}
