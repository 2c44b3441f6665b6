using System;
using System.Diagnostics;
using System.Reflection;
using IxmeZo;

namespace CfcNexTest.PkiAccess
{
    /// <summary>
    /// The pki transport over the corporate web services (the host's IWeb, EllaNo.Moto.Web): the dongle signs,
    /// the web's data block signing service answers DBS and DRM requests. Production or test services.
    /// </summary>
    public class PkiWebServiceTransport : IPkiTransport
    {
        private static string loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private readonly bool test;

        public PkiWebServiceTransport() : this(false)
        {
        }

        public PkiWebServiceTransport(bool test)
        {
            this.test = test;
        }

        public bool Connect(PkiType type, out string error)
        {
            return Connect(type, LoggingLibrary.LoggingProxy.CreateLoggingProxy(), out error);
        }

        public bool Connect(PkiType type, LoggingLibrary.LoggingProxy logger, out string error)
        {
            error = string.Empty;
            if (EllaNo.Moto.Web == null || !EllaNo.Moto.Web.IsHardwareTokenValid())
            {
                error = "no valid hardware token for the pki web service";
                logger.LogMessage(loggroup, "Connect", error, TraceEventType.Error, true);
                return false;
            }
            logger.LogMessage(loggroup, "Connect", string.Format("{0} web service, {1} access", type, test ? "test" : "production"), TraceEventType.Information, true);
            return true;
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
            ServerId = string.Empty;
            try
            {
                byte[] response = EllaNo.Moto.Web.DbsRequest(clientIpAddress, mascId, requestType, productiontype, oldImei, newImei, passwordChangeReq, signedMessage, logId, out ServerId, out nErrorCode, out sErrorMessage);
                // The service's success codes (8049, 8022) are no error here.
                nErrorCode = 0;
                return response;
            }
            catch (Exception ex)
            {
                nErrorCode = -9;
                sErrorMessage = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// The web services have no unlock device request of this form.
        /// </summary>
        public byte[] ExecuteUnlockDeviceRequest(string clientIpAddress, string mascId, string serialNumber, byte[] signedMessage, out string ServerId, out int nErrorCode, out string sErrorMessage)
        {
            ServerId = string.Empty;
            nErrorCode = -9;
            sErrorMessage = "the pki web service has no unlock device request";
            return null;
        }
    }
}
