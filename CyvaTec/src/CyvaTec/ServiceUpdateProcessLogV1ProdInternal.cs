// The WCF client of the process log service, in its plainest form: the service contract, its
// data contracts and a ClientBase client with the operation used.
namespace CyvaTec.ServiceUpdateProcessLogV1ProdInternal
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [ServiceContract(Namespace = SoapService.Namespace)]
    public interface ProcessLogPort
    {
        [OperationContract(Action = "updateProcessLog")]
        ClientResponse updateProcessLog(RequestBean request);
    }

    public class ProcessLogPortClient : ClientBase<ProcessLogPort>, ProcessLogPort
    {
        public ProcessLogPortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ClientResponse updateProcessLog(RequestBean request)
        {
            return Channel.updateProcessLog(request);
        }
    }

    /// <summary>
    /// Process log entry.
    /// </summary>
    [DataContract(Namespace = SoapService.Namespace)]
    public class RequestBean
    {
        [DataMember]
        public string MASCID { get; set; }

        [DataMember]
        public string clientIP { get; set; }

        [DataMember]
        public string IMEI { get; set; }

        [DataMember]
        public string status { get; set; }

        [DataMember]
        public string timeStamp { get; set; }

        [DataMember]
        public string txnID { get; set; }
    }

    /// <summary>
    /// Process log result.
    /// </summary>
    [DataContract(Namespace = SoapService.Namespace)]
    public class ClientResponse
    {
        [DataMember]
        public string resCode { get; set; }

        [DataMember]
        public string resMess { get; set; }
    }
}
