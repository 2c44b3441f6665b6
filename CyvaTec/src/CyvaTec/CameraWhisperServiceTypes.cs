/*
 * Carries the camera request and response as immutable structs of strings. The service wrapper
 * passes a CameraWhisperInput's seven properties straight into the generated client call and turns
 * the returned result into a CameraWhisperOutput through FromServiceOutput. The three-argument
 * input constructor fills the four file fields with empty strings rather than null. Both structs
 * take their equality and hash code from their ToString text, which is also what gets logged.
 */
namespace CyvaTec
{
    using System.Collections.Generic;
    using System.Linq;
    using CyvaTec.ServiceCameraWhisperV1ProdInternal;

    /// <summary>
    /// Request data for the CameraWhisperService.
    /// </summary>
    public struct CameraWhisperInput
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// All seven values are strings, FileSize included, and are handed to the service exactly
        /// as stored.
        /// </summary>
        public string RequestType { get; private set; }
        public string MascId { get; private set; }
        public string ClientIpAddress { get; private set; }
        public string CameraKey { get; private set; }
        public string CalibrationFilename { get; private set; }
        public string FileSize { get; private set; }
        public string Md5Checksum { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraWhisperInput"/> struct.
        /// </summary>
        public CameraWhisperInput(
            string requestType,
            string mascId,
            string clientIpAddress,
            string cameraKey,
            string calibrationFilename,
            string fileSize,
            string md5Checksum)
            : this()
        {
            // The chained this() zero-initialises the struct so the auto-property setters may run;
            // arguments are stored as given, null included.
            RequestType = requestType;
            MascId = mascId;
            ClientIpAddress = clientIpAddress;
            CameraKey = cameraKey;
            CalibrationFilename = calibrationFilename;
            FileSize = fileSize;
            Md5Checksum = md5Checksum;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraWhisperInput"/> struct for a GetSemuVector request.
        /// </summary>
        public CameraWhisperInput(
            string requestType,
            string mascId,
            string clientIpAddress)
            : this(requestType, mascId, clientIpAddress, string.Empty, string.Empty, string.Empty, string.Empty)
        {
            // nothing
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Name/value pairs for all seven properties, formatted together with the struct's type
            // name by Torlalio.Convert.ToString.
            var values = new Dictionary<string, object>();
            values["RequestType"] = RequestType;
            values["MascId"] = MascId;
            values["ClientIpAddress"] = ClientIpAddress;
            values["CameraKey"] = CameraKey;
            values["CalibrationFilename"] = CalibrationFilename;
            values["FileSize"] = FileSize;
            values["Md5Checksum"] = Md5Checksum;
            return Torlalio.Convert.ToString(GetType().Name, values.ToList());
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // True whenever obj's ToString text matches this struct's, whatever obj's type.
            return ToString().Equals(obj.ToString());
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Built from the same string as Equals, so equal values hash alike.
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Response data from the CameraWhisperService.
    /// </summary>
    public struct CameraWhisperOutput
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// ResponseCode and ResponseDescription report the outcome; the other fields carry the
        /// vector or calibration file details returned by the service.
        /// </summary>
        public string ResponseCode { get; private set; }
        public string ResponseDescription { get; private set; }
        public string SemuVector { get; private set; }
        public string CameraKey { get; private set; }
        public string CalibrationFilename { get; private set; }
        public string FileSize { get; private set; }
        public string Md5Checksum { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraWhisperOutput"/> struct.
        /// </summary>
        public CameraWhisperOutput(
                string responseCode,
                string responseDescription,
                string semuVector,
                string cameraKey,
                string calibrationFilename,
                string fileSize,
                string md5Checksum)
            : this()
        {
            // Stores each argument as given, with no conversion or trimming.
            ResponseCode = responseCode;
            ResponseDescription = responseDescription;
            SemuVector = semuVector;
            CameraKey = cameraKey;
            CalibrationFilename = calibrationFilename;
            FileSize = fileSize;
            Md5Checksum = md5Checksum;
        }

        /// <summary>
        /// Creates a new instance of CameraWhisperOutput from the data returned by the WCF service.
        /// </summary>
        /// <param name="output">The output of the WCF service.</param>
        /// <returns>New instance of CameraWhisperOutput.</returns>
        public static CameraWhisperOutput FromServiceOutput(
            Whisper_Camera_WS_Result output)
        {
            // Maps the generated fields one to one in the constructor's parameter order, from
            // responce_code to ResponseCode through MD5_checksum to Md5Checksum; nothing is
            // converted.
            return new CameraWhisperOutput(
                output.responce_code,
                output.responce_desc,
                output.semu_vector,
                output.camera_key,
                output.calibration_filename,
                output.file_size,
                output.MD5_checksum);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Formats the name/value pairs listed below with the type name; Equals and GetHashCode
            // work on this text.
            var values = new Dictionary<string, object>();
            values["ResponseCode"] = ResponseCode;
            values["ResponseDescription"] = ResponseDescription;
            values["SemuVector"] = SemuVector;
            values["CameraKey"] = CameraKey;
            values["CalibrationFilename"] = CalibrationFilename;
            values["Md5Checksum"] = Md5Checksum;
            return Torlalio.Convert.ToString(GetType().Name, values.ToList());
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Compared by formatted text, as in CameraWhisperInput.
            return ToString().Equals(obj.ToString());
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the same text Equals compares.
            return ToString().GetHashCode();
        }
    }
}
