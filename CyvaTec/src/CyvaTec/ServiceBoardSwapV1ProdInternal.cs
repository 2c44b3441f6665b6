// The WCF client of the board swap service, in its plainest form: the service contract, its
// data contracts and a ClientBase client with the operation used.
namespace CyvaTec.ServiceBoardSwapV1ProdInternal
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [ServiceContract(Namespace = SoapService.Namespace)]
    public interface boardswpServicePort
    {
        [OperationContract(Action = "boardSwapService")]
        Ws_BoardSwapQueryResult boardSwapService(Ws_BoardSwapQueryInput input);
    }

    public class boardswpServicePortClient : ClientBase<boardswpServicePort>, boardswpServicePort
    {
        public boardswpServicePortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Ws_BoardSwapQueryResult boardSwapService(Ws_BoardSwapQueryInput input)
        {
            return Channel.boardSwapService(input);
        }
    }

    /// <summary>
    /// Board swap query.
    /// </summary>
    [DataContract(Namespace = SoapService.Namespace)]
    public class Ws_BoardSwapQueryInput
    {
        [DataMember]
        public string SerialNo { get; set; }

        [DataMember]
        public string MascID { get; set; }

        [DataMember]
        public string RsdID { get; set; }

        [DataMember]
        public string ServerTimeStamp { get; set; }

        [DataMember]
        public string BuildType { get; set; }

        [DataMember]
        public string RequestType { get; set; }
    }

    /// <summary>
    /// Board swap result.
    /// </summary>
    [DataContract(Namespace = SoapService.Namespace)]
    public class Ws_BoardSwapQueryResult
    {
        [DataMember]
        public string aKey1 { get; set; }

        [DataMember]
        public string aKey2 { get; set; }

        [DataMember]
        public string BuildType { get; set; }

        [DataMember]
        public string CarrierName { get; set; }

        [DataMember]
        public string DecimalMEID { get; set; }

        [DataMember]
        public string DespatchedDate { get; set; }

        [DataMember]
        public string MascID { get; set; }

        [DataMember]
        public string MasterSubLockCode { get; set; }

        [DataMember]
        public string NewSerialNo { get; set; }

        [DataMember]
        public string OldSerialNo { get; set; }

        [DataMember]
        public string OneTimeLockCode { get; set; }

        [DataMember]
        public string pESNValue { get; set; }

        [DataMember]
        public string PmdID { get; set; }

        [DataMember]
        public string ProgFacilityName { get; set; }

        [DataMember]
        public string RequestType { get; set; }

        [DataMember]
        public int ResponseCode { get; set; }

        [DataMember]
        public string ResponseMsg { get; set; }

        [DataMember]
        public string RsdID { get; set; }

        [DataMember]
        public string ShippingRegion { get; set; }
    }
}
