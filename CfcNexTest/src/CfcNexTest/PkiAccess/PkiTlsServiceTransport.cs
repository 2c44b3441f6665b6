using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using IxmeZo;

namespace CfcNexTest.PkiAccess
{
    /// <summary>
    /// The pki transport straight to the PKI/DBS servers over TLS (tlspkiservice of the pki service section: server
    /// address, pki and dbs ports). A request is a frame (4-byte big-endian length, then the data): a header line
    /// "kind|field|field...\n" followed by the dongle-signed message; the reply frame is a 4-byte status (0 success),
    /// the server id line and the response data, or the error text.
    /// </summary>
    public class PkiTlsServiceTransport : IPkiTransport
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private readonly bool goodnet;
        private string server = string.Empty;
        private int port;

        public PkiTlsServiceTransport(bool goodnet)
        {
            this.goodnet = goodnet;
        }

        public bool Connect(PkiType type, out string error)
        {
            return Connect(type, LoggingLibrary.LoggingProxy.CreateLoggingProxy(), out error);
        }

        public bool Connect(PkiType type, LoggingLibrary.LoggingProxy logger, out string error)
        {
            error = string.Empty;
            PkiServiceSection section = ConfigurationManager.GetSection(PkiServiceProxy.WebPkiServiceSectionName) as PkiServiceSection;
            if (section == null || section.TlsPkiService == null || section.TlsPkiService.IsEmpty())
            {
                error = "no tls pki service configured";
                logger.LogMessage(loggroup, "Connect", error, TraceEventType.Error, true);
                return false;
            }
            server = !goodnet && !string.IsNullOrEmpty(section.TlsPkiService.TestPkiServerIp) ? section.TlsPkiService.TestPkiServerIp : section.TlsPkiService.ProductionPkiServerIp;
            port = int.Parse(type == PkiType.DBS ? section.TlsPkiService.DbsPort : section.TlsPkiService.PkiPort);
            try
            {
                Exchange("PING", new byte[0]);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                logger.LogMessage(loggroup, "Connect", string.Format("unable to reach pki server {0}:{1}, {2}", server, port, error), TraceEventType.Error, true);
                return false;
            }
        }

        public byte[] BuildDrmSignedMessage(byte[] drmRequest, string sUserId, bool productiontype, out string sMascId, out string sLocalIpAddress, out string sSourceType, out string sBenchId, out Token.TOKEN_ERROR tokenError)
        {
            return PkiServiceProxyUtilities.Sign(drmRequest, sUserId, out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError);
        }

        public byte[] BuildDbsSignedMessage(byte[] dbsRequest, string sUserId, bool productiontype, out string sMascId, out string sLocalIpAddress, out string sSourceType, out string sBenchId, out Token.TOKEN_ERROR tokenError)
        {
            return PkiServiceProxyUtilities.Sign(dbsRequest, sUserId, out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError);
        }

        public byte[] ExecuteDbsRequest(string clientIpAddress, string mascId, string requestType, bool productiontype, string oldImei, string newImei, string passwordChangeReq, byte[] signedMessage, string logId, out string ServerId, out int nErrorCode, out string sErrorMessage)
        {
            return Request(string.Join("|", "DBS", clientIpAddress, mascId, requestType, productiontype ? "PROD" : "TEST", oldImei, newImei, passwordChangeReq, logId), signedMessage, out ServerId, out nErrorCode, out sErrorMessage);
        }

        public byte[] ExecuteUnlockDeviceRequest(string clientIpAddress, string mascId, string serialNumber, byte[] signedMessage, out string ServerId, out int nErrorCode, out string sErrorMessage)
        {
            return Request(string.Join("|", "UNLOCK", clientIpAddress, mascId, serialNumber), signedMessage, out ServerId, out nErrorCode, out sErrorMessage);
        }

        private byte[] Request(string header, byte[] signedMessage, out string serverId, out int errorCode, out string errorMessage)
        {
            serverId = string.Empty;
            errorMessage = string.Empty;
            try
            {
                byte[] reply = Exchange(header, signedMessage);
                errorCode = (reply[0] << 24) | (reply[1] << 16) | (reply[2] << 8) | reply[3];
                int newline = Array.IndexOf(reply, (byte)'\n', 4);
                if (errorCode != 0 || newline < 0)
                {
                    errorMessage = Encoding.UTF8.GetString(reply, 4, reply.Length - 4);
                    return null;
                }
                serverId = Encoding.ASCII.GetString(reply, 4, newline - 4);
                byte[] data = new byte[reply.Length - newline - 1];
                Array.Copy(reply, newline + 1, data, 0, data.Length);
                return data;
            }
            catch (Exception ex)
            {
                errorCode = -9;
                errorMessage = ex.Message;
                return null;
            }
        }

        private byte[] Exchange(string header, byte[] message)
        {
            using (TcpClient client = new TcpClient(server, port))
            using (SslStream tls = new SslStream(client.GetStream()))
            {
                tls.AuthenticateAsClient(server);
                byte[] head = Encoding.UTF8.GetBytes(header + "\n");
                byte[] frame = new byte[4 + head.Length + message.Length];
                int length = frame.Length - 4;
                frame[0] = (byte)(length >> 24);
                frame[1] = (byte)(length >> 16);
                frame[2] = (byte)(length >> 8);
                frame[3] = (byte)length;
                head.CopyTo(frame, 4);
                message.CopyTo(frame, 4 + head.Length);
                tls.Write(frame, 0, frame.Length);
                byte[] size = ReadExactly(tls, 4);
                return ReadExactly(tls, (size[0] << 24) | (size[1] << 16) | (size[2] << 8) | size[3]);
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(buffer, offset, count - offset);
                if (read <= 0)
                {
                    throw new IOException("pki server closed the connection");
                }
                offset += read;
            }
            return buffer;
        }
    }
}
