using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IxmeZo;

namespace CfcNexTest.PkiAccess
{
    /// <summary>
    /// Helpers of the pki service proxy around the hardware token (the dongle, through IxmeZo.Token): the
    /// dongle's station data, DBS and PKI requests signed by it, and the unlock codes in a decrypted pki response.
    /// </summary>
    public static class PkiServiceProxyUtilities
    {
        /// <summary>
        /// Client authentication version of the signed requests.
        /// </summary>
        public const int CLIENT_AUTH_VERSION = 1;

        private static readonly object _tokenlock = new object();
        private static Token token = new Token();

        /// <summary>
        /// Requests go through the alternative (Hancock) pki channel.
        /// </summary>
        public static bool UseHancockPki { get; set; }

        /// <summary>
        /// Drops the token instance so that the next request opens the dongle again.
        /// </summary>
        public static void CreateNewTokenInstance()
        {
            lock (_tokenlock)
            {
                token = new Token();
            }
        }

        /// <summary>
        /// The dongle answers with its station data; the masc id is this computer's name.
        /// </summary>
        public static bool ValidateHWDongle(out string sMascId, out string sIpAddress, out string sSourceType, out string sBenchId)
        {
            string location;
            byte[] field = new byte[0];
            sMascId = Environment.MachineName;
            Token.TOKEN_ERROR error;
            lock (_tokenlock)
            {
                error = token.GenExtendFieldType1(CLIENT_AUTH_VERSION, ref field, sMascId, out sIpAddress, out location, out sSourceType, out sBenchId);
            }
            return error == Token.TOKEN_ERROR.SUCCESS && !string.IsNullOrEmpty(sSourceType);
        }

        /// <summary>
        /// The DBS request signed by the dongle (null on a token error, given in tokenError). A transport may
        /// be named to sign with; without one the dongle signs directly.
        /// </summary>
        public static byte[] BuildDbsSignedMessage(IPkiTransport transport, byte[] dbsRequest, string sUserId, out string sMascId, out string sLocalIpAddress, out string sSourceType, out string sBenchId, out Token.TOKEN_ERROR tokenError)
        {
            if (transport != null)
            {
                return transport.BuildDbsSignedMessage(dbsRequest, sUserId, true, out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError);
            }
            return Sign(dbsRequest, sUserId, out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError);
        }

        /// <summary>
        /// The unlock device request for an IMEI (its ASCII digits), signed by the dongle; null on a token error.
        /// </summary>
        public static byte[] BuildPkiSignedMessage(string sImei, string sUserId, out string sMascId, out string sLocalIpAddress, out string sSourceType, out string sBenchId)
        {
            Token.TOKEN_ERROR tokenError;
            return Sign(Encoding.ASCII.GetBytes(sImei ?? string.Empty), sUserId, out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError);
        }

        internal static byte[] Sign(byte[] request, string sUserId, out string sMascId, out string sLocalIpAddress, out string sSourceType, out string sBenchId, out Token.TOKEN_ERROR tokenError)
        {
            string location;
            sMascId = Environment.MachineName;
            byte[] message = (byte[])(request ?? new byte[0]).Clone();
            lock (_tokenlock)
            {
                tokenError = token.GenerateDBSRequest(CLIENT_AUTH_VERSION, ref message, sUserId, out sLocalIpAddress, out location, out sSourceType, out sBenchId);
            }
            return tokenError == Token.TOKEN_ERROR.SUCCESS ? message : null;
        }

        /// <summary>
        /// The decrypted unlock device code response: the unlock code, the 4 digit lock code, the APC, the
        /// bluetooth address and the service passcode, as NUL-terminated ASCII fields in that order.
        /// </summary>
        public static bool DecryptPkiResponseForUnlockDeviceCode(byte[] clearText, out string sUnlockCode, out string sLockCode4, out string sApcCode, out string sBluetoothAddress, out string sServicePasscode)
        {
            sUnlockCode = sLockCode4 = sApcCode = sBluetoothAddress = sServicePasscode = string.Empty;
            if (clearText == null)
            {
                return false;
            }
            string[] fields = Encoding.ASCII.GetString(clearText).Split('\0');
            if (fields.Length < 6 || string.IsNullOrEmpty(fields[0]))
            {
                return false;
            }
            sUnlockCode = fields[0];
            sLockCode4 = fields[1];
            sApcCode = fields[2];
            sBluetoothAddress = fields[3];
            sServicePasscode = fields[4];
            return true;
        }
    }
}
