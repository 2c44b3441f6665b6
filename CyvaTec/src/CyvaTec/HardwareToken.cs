namespace CyvaTec
{
    using System;
    using System.Text;
    using IMoto;

    /// <summary>
    /// The hardware token as the web services use it: its station data, and PKI and DBS messages
    /// signed by it. Token errors are thrown as InvalidOperationException.
    /// </summary>
    public class HardwareToken
    {
        private string TAG { get { return GetType().FullName; } }

        /// <summary>
        /// The kinds of PKI request the token builds.
        /// </summary>
        public enum PkiType
        {
            Janus3014
        }

        public TokenWrapper RawToken { get; private set; }

        public HardwareToken()
        {
            RawToken = new TokenWrapper();
        }

        public bool IsValid()
        {
            string ip, location, sourceType, benchId;
            return RawToken.GetInfo(out ip, out location, out sourceType, out benchId) == TokenWrapper.TOKEN_ERROR.SUCCESS;
        }

        public TokenInfo Info
        {
            get
            {
                string ip, location, sourceType, benchId;
                Check(RawToken.GetInfo(out ip, out location, out sourceType, out benchId));
                return new TokenInfo { HwDongleIp = ip };
            }
        }

        /// <summary>
        /// The station data of the token plugged in.
        /// </summary>
        public static TokenInfo Validate()
        {
            return new HardwareToken().Info;
        }

        /// <summary>
        /// The unsigned PKI request "PKI;type;serial number;DH key" (pkiType names a PkiType).
        /// </summary>
        public byte[] GeneratePkiMessage(string serialNumber, string pkiType, string dhKey)
        {
            PkiType type = (PkiType)Enum.Parse(typeof(PkiType), pkiType, true);
            return Encoding.ASCII.GetBytes(string.Format("PKI;{0};{1};{2}", type, serialNumber, dhKey));
        }

        public byte[] BuildPkiMessage(string serialNumber, PkiType pkiType, string dhKey, string user)
        {
            return BuildDbsMessage(GeneratePkiMessage(serialNumber, pkiType.ToString(), dhKey), user);
        }

        /// <summary>
        /// The message signed by the token for the user (a DBS request carrying the message).
        /// </summary>
        public byte[] BuildDbsMessage(byte[] message, string user)
        {
            byte[] request = (byte[])message.Clone();
            string ip, location, sourceType, benchId;
            Check(RawToken.GenerateDBSRequest(1, ref request, user, out ip, out location, out sourceType, out benchId));
            return request;
        }

        private static void Check(TokenWrapper.TOKEN_ERROR error)
        {
            if (error != TokenWrapper.TOKEN_ERROR.SUCCESS)
            {
                throw new InvalidOperationException("Hardware token error: " + error);
            }
        }
    }
}
