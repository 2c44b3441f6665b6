using System;
using System.Security;
using EllaNo;

namespace IxmeZo
{
    /// <summary>
    /// This class provides methods for generating a request, decrypting a response
    /// </summary>

    public class Token
    {
        /// <summary>
        /// This function takes a cipher text supplied and decrypt it. 
        /// </summary>
        /// <param name="cipherText">byte array represetation of cipher text</param>
        /// <param name="clearText">return a buffer for clear text</param>
        /// <returns>Return value indicating success/failure of the function call.</returns> 
        public TOKEN_ERROR Decrypt(byte[] cipherText, ref Byte[] clearText)
        {
            // Each method forwards to CyvaTec and casts the returned code to TOKEN_ERROR. The
            // cast does not check the value, so an unknown code becomes an unnamed enum value.
            return (TOKEN_ERROR)CyvaTec.TokenDecrypt(cipherText, ref clearText);
        }

        /// <summary>
        /// This function generates a request in byte array format from a version number
        /// </summary>
        /// <param name="version">version number for token client application</param>
        /// <param name="requestMsg">Returns a filled in buffer containing encrpted form of request message</param>
        /// <param name="userID">Client domain user ID</param>
        /// <param name="ipAddress">Client IP address (string format x.x.x.x)</param>
        /// <param name="location">Location of source of static token</param>
        /// <param name="sourceType">Source of static token</param>
        /// <param name="benchId">combination of location, sourceType and 16-bit unique number indicating bench.
        /// E.g. XWRHRA-0001, XWRHFA-0001, etc.</param>
        /// <returns>Return value indicating success/failure of the function call.</returns>     
        public TOKEN_ERROR GenerateDBSRequest(int version, ref Byte[] requestMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            // The out values are whatever the service fills in. They are only meaningful when the
            // result is SUCCESS.
            return (TOKEN_ERROR)CyvaTec.TokenGenerateDBSRequest(version, ref requestMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        public TOKEN_ERROR GenExtendFieldType1(int version, ref Byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            // This has the same parameters and result handling as GenerateDBSRequest.
            return (TOKEN_ERROR)CyvaTec.TokenGenExtendFieldType1(version, ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        public TOKEN_ERROR GenExtendFieldType2(int version, ref Byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            return (TOKEN_ERROR)CyvaTec.TokenGenExtendFieldType2(version, ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        /// <summary>
        /// The members take the implicit values 0 to 20 in declaration order, with SUCCESS as 0.
        /// Service codes are matched by position, so inserting or reordering members changes what
        /// each code means.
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
        };

        public int GetExtendFieldLen(int clientAuthVersion)
        {
            // The service result is cast straight to int with no range check.
            return (int)CyvaTec.TokenGetExtendFieldLen(clientAuthVersion);
        }
    }

}
