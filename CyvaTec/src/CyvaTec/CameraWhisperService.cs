namespace CyvaTec
{
    using System;
    using IMoto;
    using CyvaTec.ServiceCameraWhisperV1ProdInternal;

    /// <summary>
    /// The CameraWhisperService wrapper to exchange camera calibration data.
    /// </summary>
    public class CameraWhisperService : SoapService
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraWhisperService"/> class.
        /// </summary>
        public CameraWhisperService() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraWhisperService"/> class.
        /// </summary>
        public CameraWhisperService(ServiceServerType serverType) : base(serverType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraWhisperService"/> class.
        /// </summary>
        public CameraWhisperService(ServiceAccessType accessType) : base(accessType)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraWhisperService"/> class.
        /// </summary>
        /// <param name="serverType">Type of server to use.</param>
        /// <param name="accessType">The network access type (Internal/External) to use.</param>
        public CameraWhisperService(ServiceServerType serverType, ServiceAccessType accessType)
            : base(serverType, accessType)
        {
            // nothing
        }

        /// <summary>
        /// Validates and selects the URL to use for the CameraWhisperService based on the serverType and accessType.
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
                            return "https://wsgw-uat2.corp.example:443/SAS_4.5-CameraWhisper_V1.0-Test";
                        case ServiceAccessType.External:
                            return "https://wsgw-uat03.gateway.example:443/SAS_4.5-CameraWhisper_V1.0-Test";
                    }

                    // Reached only when accessType matched no inner case. The break keeps control
                    // from running into the Production case.
                    break;
                case ServiceServerType.Production:
                    switch (accessType)
                    {
                        case ServiceAccessType.Internal:
                            return "https://wsgw03.corp.example:443/SAS_4.5-CameraWhisper_V1.0-Prod";
                        case ServiceAccessType.External:
                            return "https://wsgw03.gateway.example:443/SAS_4.5-CameraWhisper_V1.0-Prod";
                    }

                    break;
            }

            // Both values go into the message, so a log shows which combination was rejected.
            throw new System.NotSupportedException(
                string.Format("{0} - {1} is not supported for ServerType - AccessType",
                    serverType,
                    accessType));
        }

        /// <summary>
        /// Send a request to the Camera Whisper Service.
        /// </summary>
        /// <param name="input">Input data for the camera request.</param>
        /// <param name="login">Login credentials to use.</param>
        /// <returns>Output data of the camera request.</returns>
        public CameraWhisperOutput CameraWhisper(
            CameraWhisperInput input,
            Login login)
        {
            // A new client is made for every request from the binding and endpoint the base class
            // holds. SetupWebService must give it the login before the first call.
            var service = new SAS_CameraWhisper_V10PortClient(binding, endpoint);
            try
            {
                SetupWebService(service, login);

                Torlalio.Log.Info(TAG, string.Format(
                    "Contacting CameraWhisperService ({0} {1})",
                    ServerType, AccessType));
                // Verbose level carries every input field, including the camera key and checksum.
                Torlalio.Log.Verbose(TAG, input.ToString());

                // The operation takes seven positional strings. Their order must match the service
                // contract, not the struct's property order.
                var result = CameraWhisperOutput.FromServiceOutput(
                    service.service(
                        input.RequestType,
                        input.MascId,
                        input.ClientIpAddress,
                        input.CameraKey,
                        input.CalibrationFilename,
                        input.FileSize,
                        input.Md5Checksum));

                Torlalio.Log.Info(TAG, "CameraWhisperService request completed");
                // The full result, including the camera key, goes to the verbose log.
                Torlalio.Log.Verbose(TAG, result.ToString());
                service.Close();
                return result;
            }
            catch
            {
                service.Abort();
                throw;
            }
        }
    }
}
