namespace CyvaTec
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Token;

    /// <summary>
    /// The raw interface of the hardware token: each call opens the token, does one operation with
    /// it and reports the result as a TOKEN_ERROR.
    /// A signed request is the header text "kind version;token id;user;ip;location;source
    /// type;bench id;UTC time", a zero byte, the data given in the buffer, and the token's
    /// signature (32 bytes) over all of that.
    /// </summary>
    public class TokenWrapper
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// The token's result codes; SUCCESS is 0.
        /// </summary>
        public enum TOKEN_ERROR
        {
            SUCCESS,
            INVALID_IP_FORMAT,
            MSG_BUF_SIZE_TOO_SMALL,
            SOCKET_NOT_OPEN,
            TLS_SRV_REFUSE_CON,
            TLS_COM_FAIL,
            TOKEN_OPEN_FAIL,
            TOKEN_INTERNAL_ERR,
            TOKEN_ID_MISMATCH,
            TOKEN_NOT_PRESENT,
            INVALID_VERSION,
            INVALID_MSG_FORMAT,
            INVALID_USER_ID,
            TOKEN_SIGN_ERR,
            TOKEN_KEY_NOT_FOUND,
            TOKEN_DECRYPT_FAILED,
            TOKEN_BLOCK_WRONG_SIZE,
            TOKEN_GEN_DATA_BLOCK_FAIL,
            TOKEN_EXPONENT_TOO_LARGE,
            TOKEN_TOO_MANY_DATABLOCKS,
            TOKEN_WRONG_DATABLOCK_TYPE
        }

        /// <summary>
        /// Reads the token's station data.
        /// </summary>
        public TOKEN_ERROR GetInfo(out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            ipAddress = location = sourceType = benchId = string.Empty;
            Dongle dongle = Dongle.Open();
            if (dongle == null)
            {
                return TOKEN_ERROR.TOKEN_NOT_PRESENT;
            }
            ipAddress = dongle.IpAddress;
            location = dongle.Location;
            sourceType = dongle.SourceType;
            benchId = dongle.BenchId;
            return TOKEN_ERROR.SUCCESS;
        }

        public TOKEN_ERROR Decrypt(byte[] cipherText, ref byte[] clearText)
        {
            Dongle dongle = Dongle.Open();
            if (dongle == null)
            {
                return TOKEN_ERROR.TOKEN_NOT_PRESENT;
            }
            if (cipherText == null || cipherText.Length < 32 || cipherText.Length % 16 != 0)
            {
                return TOKEN_ERROR.TOKEN_BLOCK_WRONG_SIZE;
            }
            try
            {
                clearText = dongle.Decrypt(cipherText);
                return TOKEN_ERROR.SUCCESS;
            }
            catch (CryptographicException)
            {
                return TOKEN_ERROR.TOKEN_DECRYPT_FAILED;
            }
        }

        /// <summary>
        /// Signs the data in requestMsg as a DBS request and returns the signed request in its place.
        /// </summary>
        public TOKEN_ERROR GenerateDBSRequest(int version, ref byte[] requestMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            return Generate("DBS", version, 0, ref requestMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        /// <summary>
        /// An extend field: a signed header alone, padded with zeros to GetExtendFieldLen(version).
        /// </summary>
        public TOKEN_ERROR GenExtendFieldType1(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            reqMsg = new byte[0];
            return Generate("EXT1", version, GetExtendFieldLen(version), ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        public TOKEN_ERROR GenExtendFieldType2(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            reqMsg = new byte[0];
            return Generate("EXT2", version, GetExtendFieldLen(version), ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        /// <summary>
        /// Length of an extend field for the client authentication version; 0 for an unknown version.
        /// </summary>
        public int GetExtendFieldLen(int clientAuthVersion)
        {
            switch (clientAuthVersion)
            {
                case 1:
                    return 128;
                case 2:
                    return 256;
            }
            return 0;
        }

        private TOKEN_ERROR Generate(string kind, int version, int fieldLength, ref byte[] message, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            TOKEN_ERROR info = GetInfo(out ipAddress, out location, out sourceType, out benchId);
            if (info != TOKEN_ERROR.SUCCESS)
            {
                return info;
            }
            if (GetExtendFieldLen(version) == 0)
            {
                return TOKEN_ERROR.INVALID_VERSION;
            }
            if (string.IsNullOrEmpty(userID) || userID.Contains(";"))
            {
                return TOKEN_ERROR.INVALID_USER_ID;
            }
            Dongle dongle = Dongle.Open();
            string header = string.Format("{0}{1};{2};{3};{4};{5};{6};{7};{8:yyyyMMddHHmmss}", kind, version, dongle.Id, userID, ipAddress, location, sourceType, benchId, DateTime.UtcNow);
            byte[] data = message ?? new byte[0];
            byte[] head = Encoding.ASCII.GetBytes(header);
            byte[] signedPart = new byte[head.Length + 1 + data.Length];
            Array.Copy(head, signedPart, head.Length);
            Array.Copy(data, 0, signedPart, head.Length + 1, data.Length);
            byte[] signature = dongle.Sign(signedPart);
            int length = Math.Max(fieldLength, signedPart.Length + signature.Length);
            if (fieldLength > 0 && signedPart.Length + signature.Length > fieldLength)
            {
                return TOKEN_ERROR.MSG_BUF_SIZE_TOO_SMALL;
            }
            byte[] result = new byte[length];
            Array.Copy(signedPart, result, signedPart.Length);
            Array.Copy(signature, 0, result, signedPart.Length, signature.Length);
            message = result;
            return TOKEN_ERROR.SUCCESS;
        }
    }
}
