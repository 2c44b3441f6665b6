using System.Collections.Generic;

namespace EllaNo
{
    /// <summary>
    /// Static access to the corporate web services and the hardware token: every member forwards to
    /// the host's IWeb (Moto.Web), so SetStatic must have run on some Moto first.
    /// </summary>
    public static class CyvaTec
    {
        public static IMoto.TOKEN_ERROR TokenDecrypt(byte[] cipherText, ref byte[] clearText)
        {
            return Moto.Web.TokenDecrypt(cipherText, ref clearText);
        }

        public static IMoto.TOKEN_ERROR TokenGenerateDBSRequest(int version, ref byte[] requestMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            return Moto.Web.TokenGenerateDBSRequest(version, ref requestMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        public static IMoto.TOKEN_ERROR TokenGenExtendFieldType1(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            return Moto.Web.TokenGenExtendFieldType1(version, ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        public static IMoto.TOKEN_ERROR TokenGenExtendFieldType2(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            return Moto.Web.TokenGenExtendFieldType2(version, ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId);
        }

        public static int TokenGetExtendFieldLen(int clientAuthVersion)
        {
            return Moto.Web.TokenGetExtendFieldLen(clientAuthVersion);
        }

        public static void UpdUpdate(string serialNumber, SortedList<IMoto.UpdDataType, string> updates)
        {
            Moto.Web.UpdUpdate(serialNumber, updates);
        }

        public static void PcbaSuccessUpdate(string serialNumber, string snType, string status, string msl, string otksl, string servicePassCode)
        {
            Moto.Web.PcbaSuccessUpdate(serialNumber, snType, status, msl, otksl, servicePassCode);
        }

        public static void WeChat(string serialNo, string serialType, string dualSerialNo, string triSerialNo, string deviceModel, string deviceIds, string securityLevel, string attkPubKey, string brandName, string trackId)
        {
            Moto.Web.WeChat(serialNo, serialType, dualSerialNo, triSerialNo, deviceModel, deviceIds, securityLevel, attkPubKey, brandName, trackId);
        }

        public static void Rsu(string serialNo, string soCModel, string suid, string receiptData, string sip, string deviceModel, string mnOperator, string trackId)
        {
            Moto.Web.Rsu(serialNo, soCModel, suid, receiptData, sip, deviceModel, mnOperator, trackId);
        }
    }
}
