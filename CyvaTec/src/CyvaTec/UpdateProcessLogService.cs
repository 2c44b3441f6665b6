/*
 * Sends one process-log entry to a SOAP service and returns its response code and message. The
 * input struct maps its six strings onto the service's request bean. The service class picks an
 * endpoint address from its server and access types, builds a port client with the inherited
 * binding and endpoint, and prepares it with the caller's login. It then makes the call and wraps
 * the reply in the output struct. Both structs compare and hash by their formatted text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IMoto;

namespace CyvaTec
{
    /// <summary>
    /// Callers can set the fields only through the constructor. Two inputs are equal when their
    /// formatted text matches, which means every field, including nulls, formats the same.
    /// </summary>
    public struct UpdateProcessLogInput
    {
        private string TAG => GetType().FullName;

        public string MascId { get; private set; }
        public string ClientIpAddress { get; private set; }
        public string SerialNumber { get; private set; }
        public string Status { get; private set; }
        public string TimeStamp { get; private set; }
        public string TransactionId { get; private set; }

        public UpdateProcessLogInput(string mascId, string clientIpAddress, string serialNumber, string status,
            string timeStamp, string transactionId)
        {
            // Assigning a zeroed value first fully assigns the struct, so the auto-property
            // setters below may run inside the constructor.
            this = new UpdateProcessLogInput();

            MascId = mascId;
            ClientIpAddress = clientIpAddress;
            SerialNumber = serialNumber;
            Status = status;
            TimeStamp = timeStamp;
            TransactionId = transactionId;
        }

        /// <summary>
        /// Copies each value as is, so nulls pass through. SerialNumber is sent as the IMEI field
        /// and TransactionId as txnID.
        /// </summary>
        public ServiceUpdateProcessLogV1ProdInternal.RequestBean ToServiceInput()
        {
            return new ServiceUpdateProcessLogV1ProdInternal.RequestBean
            {
                MASCID = MascId,
                clientIP = ClientIpAddress,
                IMEI = SerialNumber,
                status = Status,
                timeStamp = TimeStamp,
                txnID = TransactionId
            };
        }

        /// <summary>
        /// Pairs each property name with its value in a fixed order and formats them under the type
        /// name. This text feeds verbose logging, Equals and GetHashCode.
        /// </summary>
        public override string ToString()
        {
            var values = new Dictionary<string, object>
            {
                {nameof(MascId), MascId},
                {nameof(ClientIpAddress), ClientIpAddress},
                {nameof(SerialNumber), SerialNumber},
                {nameof(Status), Status},
                {nameof(TimeStamp), TimeStamp},
                {nameof(TransactionId), TransactionId}
            };

            return Torlalio.Convert.ToString(GetType().Name, values.ToList());
        }

        /// <summary>
        /// Any object whose ToString text matches compares equal, even one of another type. A null
        /// argument returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null && ToString().Equals(obj.ToString());
        }

        /// <summary>
        /// Hashing the same text that Equals compares keeps equal values hashing alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public struct UpdateProcessLogOutput
    {
        private string TAG => GetType().FullName;

        public string ResponseCode { get; private set; }
        public string ResponseMessage { get; private set; }

        public UpdateProcessLogOutput(string responseCode, string responseMessage)
        {
            this = new UpdateProcessLogOutput();

            ResponseCode = responseCode;
            ResponseMessage = responseMessage;
        }

        /// <summary>
        /// Copies resCode and resMess unchanged. A null response throws a NullReferenceException
        /// when its members are read.
        /// </summary>
        public static UpdateProcessLogOutput FromServiceOutput(ServiceUpdateProcessLogV1ProdInternal.ClientResponse output)
        {
            return new UpdateProcessLogOutput(output.resCode, output.resMess);
        }

        public override string ToString()
        {
            var values = new Dictionary<string, object>
            {
                {nameof(ResponseCode), ResponseCode},
                {nameof(ResponseMessage), ResponseMessage},
            };

            return Torlalio.Convert.ToString(GetType().Name, values.ToList());
        }

        public override bool Equals(object obj)
        {
            return obj != null && ToString().Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    public class UpdateProcessLogService : SoapService
    {
        private string TAG => GetType().FullName;

        //
        // Get Service URL
        //

        protected override string SelectUrl(ServiceServerType serverType, ServiceAccessType accessType)
        {
            // Application environment
            if (accessType == ServiceAccessType.Internal)
            {
                // A server type not listed here falls out of this switch. The External check below
                // then fails as well, so control reaches the throw.
                switch (serverType)
                {
                    case ServiceServerType.Prod:
                        return $"https://wsgw.internal.example:8080/SAS_4.5-updateProcessLog_V1.0-Prod";

                    case ServiceServerType.Uat:
                        return $"https://wsgw-uat.internal.example:8080/SAS_4.5-updateProcessLog_V1.0-Test";
                }
            }

            // Application environment
            if (accessType == ServiceAccessType.External)
            {
                // The Prod and Uat addresses for external access sit on different host names, not
                // on one host with different paths.
                switch (serverType)
                {
                    case ServiceServerType.Prod:
                        return $"https://dbsign.external.example:443/SAS_4.5-updateProcessLog_V1.0-Prod";

                    case ServiceServerType.Uat:
                        return $"https://wsgw-uat.external.example:443/SAS_4.5-updateProcessLog_V1.0-Test";
                }
            }

            // Reached by any server and access pair that neither switch returns for, for example
            // an access type other than Internal or External.
            throw new NotSupportedException($"{serverType} - {accessType} is not supported for ServerType - AccessType");
        }

        //
        // Service Methods
        //

        public UpdateProcessLogService()
        {
        }

        /// <summary>
        /// Each overload passes its arguments to the matching SoapService constructor, so any
        /// setting left out keeps the base class's value.
        /// </summary>
        public UpdateProcessLogService(ServiceServerType serverType) : base(serverType)
        {
        }

        public UpdateProcessLogService(ServiceAccessType accessType) : base(accessType)
        {
        }

        public UpdateProcessLogService(ServiceServerType serverType, ServiceAccessType accessType) : base(serverType, accessType)
        {
        }

        //
        // Interface 
        //          

        public UpdateProcessLogOutput UpdateProcessLog(UpdateProcessLogInput input, Login login)
        {
            //
            // Web Service
            //
            var service = new ServiceUpdateProcessLogV1ProdInternal.ProcessLogPortClient(binding, endpoint);

            // Must run before updateProcessLog is called, because it prepares the client with the
            // login.
            SetupWebService(service, login);

            // Translate input to Service input
            var serviceInput = input.ToServiceInput();

            //
            // Call Service
            //

            Torlalio.Log.Info(TAG, $@"Contacting UpdateProcessLogService ({ServerType} {AccessType})");

            // The input is logged before the call and the output after it. If the call throws, the
            // exception propagates and neither the completion message nor the output is logged.
            Torlalio.Log.Verbose(TAG, input.ToString());
            // The call runs synchronously, and its response goes straight through
            // FromServiceOutput.
            var output = UpdateProcessLogOutput.FromServiceOutput(service.updateProcessLog(serviceInput));
            Torlalio.Log.Info(TAG, @"UpdateProcessLogService request completed");
            Torlalio.Log.Verbose(TAG, output.ToString());

            return output;
        }
    }
}
