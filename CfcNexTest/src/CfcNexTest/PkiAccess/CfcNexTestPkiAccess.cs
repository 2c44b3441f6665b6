/*
 * Declares a transport contract for a PKI or DBS service, plus the PkiType that picks which
 * service to connect to. The two Build methods take request bytes, a user id and a production
 * flag. Each returns signed bytes and hands back, through out parameters, a MASC id, a local IP
 * address, a source type, a bench id and a token error. The two Execute methods take a client IP,
 * a MASC id and a signed message along with their own request fields. They return response bytes,
 * and report a server id, a numeric error code and a message through out parameters.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;



using Pritatro.DraleBex.Conversions;

using CfcNexTest.Tests;

using System.Xml.Serialization;

namespace CfcNexTest.PkiAccess
{
    #region Public Delegate Declarations

    #endregion Public Delegate Declarations

    #region Public Structure Declarations
    #endregion Public Structure Declarations

    #region Public Interface Declarations

    public interface IPkiTransport
    {
        /// <summary>
        /// The two Connect overloads differ only in the logger argument, and both report failure
        /// through the bool result and the error string.
        /// </summary>
        bool Connect(PkiType type, out string error);
        bool Connect(PkiType type, LoggingLibrary.LoggingProxy logger, out string error);
        byte[] BuildDrmSignedMessage(byte[] drmRequest, string sUserId, bool productiontype,
                                     out string sMascId, out string sLocalIpAddress, out string sSourceType,
                                     out string sBenchId, out IxmeZo.Token.TOKEN_ERROR tokenError);
        byte[] BuildDbsSignedMessage(byte[] dbsRequest, string sUserId, bool productiontype,
                                     out string sMascId, out string sLocalIpAddress, out string sSourceType,
                                     out string sBenchId, out IxmeZo.Token.TOKEN_ERROR tokenError);
        /// <summary>
        /// The DBS execute call carries the old and new IMEI, a password-change request and a log
        /// id.
        /// </summary>
        byte[] ExecuteDbsRequest(string clientIpAddress, string mascId, string requestType, bool productiontype,
                                 string oldImei, string newImei, string passwordChangeReq, byte[] signedMessage,
                                 string logId, out string ServerId, out int nErrorCode, out string sErrorMessage);
        byte[] ExecuteUnlockDeviceRequest(string clientIpAddress, string mascId, string serialNumber,
                                          byte[] signedMessage, out string ServerId, out int nErrorCode,
                                          out string sErrorMessage);
    }

    #endregion Public Interface Declarations

    #region Public Enum Declarations

    /// <summary>
    /// Passed to Connect to choose the service; ALL is a third value beside DBS and PKI.
    /// </summary>
    public enum PkiType
    {
        DBS = 0,
        PKI = 1,
        ALL = 2
    }

    #endregion Public Enum Declarations

    #region Public Classes
    #endregion Public Classes
}
