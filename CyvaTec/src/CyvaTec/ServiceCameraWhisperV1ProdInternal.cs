// The WCF client of the camera whisper service, in its plainest form: the service contract, its
// data contracts and a ClientBase client with the operation used.
namespace CyvaTec.ServiceCameraWhisperV1ProdInternal
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [ServiceContract(Namespace = SoapService.Namespace)]
    public interface SAS_CameraWhisper_V10Port
    {
        [OperationContract(Action = "service")]
        Whisper_Camera_WS_Result service(string requestType, string mascId, string clientIpAddress, string cameraKey, string calibrationFilename, string fileSize, string md5Checksum);
    }

    public class SAS_CameraWhisper_V10PortClient : ClientBase<SAS_CameraWhisper_V10Port>, SAS_CameraWhisper_V10Port
    {
        public SAS_CameraWhisper_V10PortClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Whisper_Camera_WS_Result service(string requestType, string mascId, string clientIpAddress, string cameraKey, string calibrationFilename, string fileSize, string md5Checksum)
        {
            return Channel.service(requestType, mascId, clientIpAddress, cameraKey, calibrationFilename, fileSize, md5Checksum);
        }
    }

    /// <summary>
    /// Camera whisper result.
    /// </summary>
    [DataContract(Namespace = SoapService.Namespace)]
    public class Whisper_Camera_WS_Result
    {
        [DataMember]
        public string responce_code { get; set; }

        [DataMember]
        public string responce_desc { get; set; }

        [DataMember]
        public string semu_vector { get; set; }

        [DataMember]
        public string camera_key { get; set; }

        [DataMember]
        public string calibration_filename { get; set; }

        [DataMember]
        public string file_size { get; set; }

        [DataMember]
        public string MD5_checksum { get; set; }
    }
}
