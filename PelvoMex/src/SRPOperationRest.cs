using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using IMoto;

namespace PelvoMex
{
    /// <summary>
    /// The client of the SRP REST services (Configurations.EndPointURLs): each call posts an
    /// SRPMessageRest as JSON with the user's credentials and reads one back; a reply whose status
    /// is not SUCCESS is refused with the server's message. Logs go up as multipart/form-data.
    /// The environment variable SRP_BASE_URL, when set, replaces the scheme, host and port of
    /// every endpoint URL (the paths stay).
    /// </summary>
    public class SRPOperationRest
    {
        public enum SRPResponseStatus
        {
            SUCCESS,
            MATRIX_NOT_LATEST,
            FAILURE,
        }

        public const string BASE_URL_VARIABLE = "SRP_BASE_URL";
        private const string FUNCTION_GROUP = "SRP";
        private const string SUCCESS = "SUCCESS";

        private readonly string mUserName;
        private readonly string mPassword;

        /// <summary>
        /// The matrix files the last updates downloaded.
        /// </summary>
        public List<string> NewMatrices { get; private set; }

        public SRPOperationRest(string userName, string password)
        {
            mUserName = userName ?? string.Empty;
            mPassword = password ?? string.Empty;
            NewMatrices = new List<string>();
        }

        public ErrorCode PingServer(out string error)
        {
            return Send("Ping", new SRPMessageRest(FUNCTION_GROUP, "Ping"), out error) != null ? ErrorCode.SUCCESS : ErrorCode.FAILURE;
        }

        /// <summary>
        /// Logs the station in; an empty station id asks the server for a new one. On success the
        /// result holds shopId, regionCode, stationId, macId and capability (the ';'-separated use
        /// cases the station may run).
        /// </summary>
        public ErrorCode UserLogin(string stationId, Dictionary<string, string> result, out string error)
        {
            var request = new SRPMessageRest(FUNCTION_GROUP, "Login");
            request.AddParameter("stationId", stationId);
            request.AddParameter("macId", Configurations.StationHardwareId);
            request.AddParameter("clientVersion", Configurations.SoftwareVersion);
            SRPMessageRest response = Send("Login", request, out error);
            if (response == null)
            {
                return ErrorCode.FAILURE;
            }
            foreach (string key in new[] { "shopId", "regionCode", "stationId", "macId", "capability" })
            {
                result[key] = response.GetValue(key);
            }
            return ErrorCode.SUCCESS;
        }

        /// <summary>
        /// latestVersion is true when the server's version is not newer than this one; otherwise
        /// url names the installer of newVersion.
        /// </summary>
        public SRPResponseStatus GetClientSoftwareVersion(out bool latestVersion, out string url, out string newVersion)
        {
            latestVersion = true;
            url = string.Empty;
            newVersion = string.Empty;
            var request = new SRPMessageRest(FUNCTION_GROUP, "ClientVersionVerification");
            request.AddParameter("clientVersion", Configurations.SoftwareVersion);
            string error;
            SRPMessageRest response = Send("ClientVersionVerification", request, out error);
            if (response == null)
            {
                return SRPResponseStatus.FAILURE;
            }
            newVersion = response.GetValue("latestVersion");
            url = response.GetValue("url");
            Version server, current;
            if (Version.TryParse(newVersion, out server) && Version.TryParse(Configurations.SoftwareVersion, out current))
            {
                latestVersion = server <= current;
            }
            else
            {
                latestVersion = newVersion == string.Empty || newVersion == Configurations.SoftwareVersion;
            }
            return SRPResponseStatus.SUCCESS;
        }

        public SRPResponseStatus UpdateTriageMatrixes()
        {
            return UpdateMatrixes("TriageMatrixVerification", Configurations.TriageMatrixPath, MatrixType.TRIAGE, Configurations.TriageMatrixBackupPath);
        }

        public SRPResponseStatus UpdateUpgradeMatrixes()
        {
            return UpdateMatrixes("UpgradeMatrixVerification", Configurations.UpgradeMatrixPath, MatrixType.UPGRADE, Configurations.UpgradeMatrixBackupPath);
        }

        /// <summary>
        /// SUCCESS whenever the check went through, whether or not matrices were downloaded.
        /// </summary>
        public SRPResponseStatus UpdateAllMatrixes()
        {
            SRPResponseStatus status = UpdateMatrixes("AllMatrixVerification", Configurations.AllMatrixPath, MatrixType.ALLMATRICES, null);
            return status == SRPResponseStatus.FAILURE ? status : SRPResponseStatus.SUCCESS;
        }

        /// <summary>
        /// Sends the names and versions of the stored matrices; the server answers with the names
        /// of the station's matrices ("matrices") and of those to replace ("updates", each with
        /// "url:name"). Replaced files go to the backup folder, and so do stored matrices the
        /// station no longer has. MATRIX_NOT_LATEST when any matrix was downloaded.
        /// </summary>
        private SRPResponseStatus UpdateMatrixes(string endpoint, string matrixDir, MatrixType matrixType, string backupDir)
        {
            string[] stored = MatrixHandler.GetFileNameAndVersionMap(matrixDir, matrixType);
            var request = new SRPMessageRest(FUNCTION_GROUP, endpoint);
            request.AddParameter("matrices", stored[ConstVars.BASENAME_INDEX]);
            request.AddParameter("versions", stored[ConstVars.VERSION_INDEX]);
            string error;
            SRPMessageRest response = Send(endpoint, request, out error);
            if (response == null)
            {
                return SRPResponseStatus.FAILURE;
            }

            List<string> updates;
            Utilities.CreateList(response.GetValue("updates"), ConstVars.SEMICOLON_CHAR, out updates);
            try
            {
                foreach (string name in updates)
                {
                    string fileName = name.Replace(ConstVars.COLON_CHAR, ConstVars.UNDERSCORE_CHAR) + ConstVars.JSON_MSU_EXT;
                    string file = Path.Combine(matrixDir, fileName);
                    byte[] content = Request(response.GetValue("url:" + name), null, null);
                    if (File.Exists(file))
                    {
                        File.SetAttributes(file, FileAttributes.Normal);
                        if (backupDir != null)
                        {
                            Utilities.MoveFile(file, Path.Combine(backupDir, fileName));
                        }
                    }
                    File.WriteAllBytes(file, content);
                    NewMatrices.Add(file);
                    Moto.Log.Info(TAG, string.Format("Downloaded matrix {0}", file));
                }
                if (backupDir != null)
                {
                    MatrixHandler.RemoveObsoleteMatrix(response.GetValue("matrices"), matrixDir);
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Failed to update {0} matrices: {1}", matrixType, ex.Message));
                return SRPResponseStatus.FAILURE;
            }
            return updates.Count > 0 ? SRPResponseStatus.MATRIX_NOT_LATEST : SRPResponseStatus.SUCCESS;
        }

        public ErrorCode UploadLog(string logDir, string logFile, string logType, out bool verificationFailed)
        {
            return Upload("LogFileUpload", logDir, logFile, logType, out verificationFailed);
        }

        public ErrorCode UploadLogRealTime(string logDir, string logFile, string logType, out bool verificationFailed)
        {
            return Upload("LogUploadRealTime", logDir, logFile, logType, out verificationFailed);
        }

        /// <summary>
        /// verificationFailed is set when the server read the upload and refused it.
        /// </summary>
        private ErrorCode Upload(string endpoint, string logDir, string logFile, string logType, out bool verificationFailed)
        {
            verificationFailed = false;
            try
            {
                var form = new MultipartFormData();
                form.AddFormData("stationId", Configurations.StationDescriptor.StationId, "text/plain");
                form.AddFormData("logType", logType, "text/plain");
                form.AddFormData("file", File.ReadAllBytes(Path.Combine(logDir, logFile)), logFile, "application/octet-stream");
                byte[] body = form.ToBytes();
                SRPMessageRest response = SRPMessageRest.ParseResponse(Request(Url(endpoint), body, "multipart/form-data; boundary=" + form.Boundary));
                if (response != null && response.Status == SUCCESS)
                {
                    return ErrorCode.SUCCESS;
                }
                verificationFailed = response != null;
                Moto.Log.Error(TAG, string.Format("Upload of {0} refused: {1}", logFile, response == null ? "no valid reply" : response.Message));
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Upload of {0} failed: {1}", logFile, ex.Message));
            }
            return ErrorCode.FAILURE;
        }

        /// <summary>
        /// A token of the type for this station; expire receives its lifetime in seconds. Empty on failure.
        /// </summary>
        public string GetSOAToken(SOATokenType type, ref string expire)
        {
            var request = new SRPMessageRest(FUNCTION_GROUP, type.ToString());
            request.AddParameter("stationId", Configurations.StationDescriptor.StationId);
            string error;
            SRPMessageRest response = Send(type.ToString(), request, out error);
            if (response == null)
            {
                return string.Empty;
            }
            expire = response.GetValue("expire");
            return response.GetValue("token");
        }

        /// <summary>
        /// The URL of an endpoint, moved to the base address of SRP_BASE_URL when that is set.
        /// </summary>
        public static string Url(string endpoint)
        {
            return MoveToBase(Configurations.EndPointURLs[endpoint]);
        }

        internal static string MoveToBase(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable(BASE_URL_VARIABLE);
            if (string.IsNullOrEmpty(baseUrl))
            {
                return url;
            }
            return new Uri(new Uri(baseUrl), new Uri(url).PathAndQuery).ToString();
        }

        private SRPMessageRest Send(string endpoint, SRPMessageRest request, out string error)
        {
            error = string.Empty;
            request.AddParameter("username", mUserName);
            request.AddParameter("password", mPassword);
            SRPMessageRest response;
            try
            {
                response = SRPMessageRest.ParseResponse(Request(Url(endpoint), request.GetRequest(), "application/json"));
            }
            catch (Exception ex)
            {
                error = ex.Message;
                Moto.Log.Error(TAG, string.Format("{0} failed: {1}", endpoint, error));
                return null;
            }
            if (response == null)
            {
                error = "The server's reply could not be read";
                return null;
            }
            if (response.Status != SUCCESS)
            {
                error = response.Message;
                Moto.Log.Error(TAG, string.Format("{0} refused: {1}", endpoint, error));
                return null;
            }
            return response;
        }

        /// <summary>
        /// GET when body is null, else POST. Uploads carry the credentials as HTTP basic
        /// authentication. A POST whose reply has an error status still returns its body (the server's
        /// error); a GET throws.
        /// </summary>
        internal byte[] Request(string url, byte[] body, string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 60000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + System.Convert.ToBase64String(Encoding.UTF8.GetBytes(mUserName + ":" + mPassword));
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null && body != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (Stream stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private string TAG { get { return GetType().FullName; } }
    }
}
