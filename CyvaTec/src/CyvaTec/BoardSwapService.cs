namespace CyvaTec
{
    using System;
    using IMoto;
    using CyvaTec.ServiceBoardSwapV1ProdInternal;

    /// <summary>
    /// The BoardSwapService wrapper to get Board Swap data.
    /// </summary>
    public class BoardSwapService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSwapService"/> class.
        /// </summary>
        public BoardSwapService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSwapService"/> class.
        /// </summary>
        public BoardSwapService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSwapService"/> class.
        /// </summary>
        public BoardSwapService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardSwapService"/> class.
        /// </summary>
        /// <param name="serverType">Type of server to use.</param>
        /// <param name="accessType">The network access type (Internal/External) to use.</param>
        public BoardSwapService(ServiceServerType serverType, ServiceAccessType accessType)
            : base(serverType, accessType)
        {
            // nothing
        }

        /// <summary>
        /// Validates and selects the URL to use for the BoardSwapService based on the serverType and accessType.
        /// </summary>
        /// <param name="serverType"></param>
        /// <param name="accessType"></param>
        /// <returns>URL string if matched otherwise, an exception is thrown.</returns>
        /// <throws>System.NotSupportedException</throws>
        protected override string SelectUrl(ServiceServerType serverType, ServiceAccessType accessType)
        {
            // Only UAT and Production, each with Internal or External, have an endpoint. Any other
            // combination falls through to the throw.
            switch (serverType)
            {
                case ServiceServerType.UAT:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            // ":443" is the https default, so URLs with and without it reach the
                            // same port.
                            return "https://wsgw-uat.corp.example/SAS_4.5.8_BoardSwapService_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat.gateway.example:443/SAS_4.5.8_BoardSwapService_V1.0-Test";
                    }

                    // Reached only when accessType matched no inner case. The break keeps control
                    // from running into the Production case.
                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw.corp.example/SAS_4.5.8_BoardSwapService_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw.gateway.example/SAS_4.5.8_BoardSwapService_V1.0-Prod";
                    }

                    break;
            }

            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Get data from Board Swap Service.
        /// </summary>
        /// <param name="input">Input data for a board swap.</param>
        /// <param name="login">Login credentials to use.</param>
        /// <returns>Output data for a board swap.</returns>
        public BoardSwapOutput BoardSwap(
            BoardSwapInput input,
            Login login)
        {
            // A new client is made for every request from the binding and endpoint the base class
            // holds. SetupWebService must give it the login before the call.
            boardswpServicePortClient service = new boardswpServicePortClient(binding, endpoint);
            SetupWebService(service, login);

            // Converting here keeps the generated contract types out of callers' code.
            Ws_BoardSwapQueryInput queryInput = input.ToServiceInput();

            Torlalio.Log.Info(TAG, string.Format(
                "Contacting BoardSwapService ({0} {1})",
                ServerType, AccessType));
            Torlalio.Log.Verbose(TAG, input.ToString());

            BoardSwapOutput result = BoardSwapOutput.FromServiceOutput(
                service.boardSwapService(
                    queryInput));

            Torlalio.Log.Info(TAG, "BoardSwapService request completed");
            // Only the response code and message are logged. The unlock codes and serial numbers
            // in the result stay out of the log.
            Torlalio.Log.Verbose(TAG, string.Format(
                "BoardSwapOutput ResponseCode={0} ResponseMessage={1}",
                result.ResponseCode, result.ResponseMessage));
            return result;
        }
    }
}
