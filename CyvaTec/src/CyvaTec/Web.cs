/*
 * Wraps a set of remote service clients behind one object: most public methods read the station
 * identifier from Torlalio.Rsd, build a service-specific input, call the service, compare the
 * returned response code with the codes it accepts, report OK or Error to HealthCheck, and then
 * return a value or throw WebException. Calls made with the Login property send the current user;
 * others send a string token from RequestSecuirtyToken, which caches tokens per type until shortly
 * before they expire. Every use of the shared HardwareToken field goes through tokenLock, and
 * ValidateToken also records the token's IP in TokenIp. Setting AccessType rebuilds six of the
 * clients, while TestWebServices probes five services with clients of its own and collects the
 * results as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IMoto;
using static CyvaTec.Torlalio;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace CyvaTec
{
    /// <summary>
    /// One instance owns a single HardwareToken and one security-token cache, and all of its
    /// methods share them. Each direct use of the token field is wrapped in lock(tokenLock), so
    /// concurrent callers take turns on the token.
    /// </summary>
    public class Web : IWeb
    {

        /// <summary>
        /// Built from the runtime type, so a derived class logs under its own full name rather than
        /// this one.
        /// </summary>
        private string TAG
        {
            get
            {
                // GetType() is evaluated on every read, so the tag is never stale.
                return GetType().FullName;
            }
        }

        /// <summary>
        /// Read anew on every request, so a login set between calls applies to the next call
        /// without rebuilding any client.
        /// </summary>
        public Login Login { get; set; }

        /// <summary>
        /// The only hardware token used by the instance methods; it is read or called only while
        /// tokenLock is held.
        /// </summary>
        private HardwareToken token = new HardwareToken();
        /// <summary>
        /// Guards token and keeps tokenIp consistent with the token info it was read from.
        /// </summary>
        private object tokenLock = new object();
        /// <summary>
        /// Stays empty until the first ValidateToken call, and is then overwritten by each later
        /// lookup.
        /// </summary>
        private string tokenIp = string.Empty;

        /// <summary>
        /// Maps keys of the form "Token-{type}" to token strings; RequestSecuirtyToken adds entries
        /// with a lifetime and reads them back until they lapse.
        /// </summary>
        ITimedCache oauth = Torlalio.NewTimedCache();

        /// <summary>
        /// Only records the chosen value; the clients below start from their parameterless
        /// constructors until the AccessType setter replaces them.
        /// </summary>
        private ServiceAccessType accessType = ServiceAccessType.Production;

        /// <summary>
        /// Service clients created once per instance. Of these, only the six rebuilt by the
        /// AccessType setter follow a later change of access type.
        /// </summary>
        private WarrantyCheckService warranty = new WarrantyCheckService();
        private SignDataBlockService dbs = new SignDataBlockService();
        private CameraWhisperService whisper = new CameraWhisperService();
        private UpdateProcessLogService log = new UpdateProcessLogService();
        private BoardSwapService boardSwap = new BoardSwapService();
        private ServiceCentralService serviceCentral = new ServiceCentralService();
        /// <summary>
        /// From here down the clients are never rebuilt, so they keep their default construction
        /// whatever AccessType is set to.
        /// </summary>
        private PcbaDispatchService pcbaDispatch = new PcbaDispatchService();
        private PcbaSerialFetchService pcbaFetch = new PcbaSerialFetchService();
        private WeChatService weChat = new WeChatService();
        private RsuService rsu = new RsuService();
        private SwapService swap = new SwapService();
        private SwapValidationService validate = new SwapValidationService();
        private SyncService sync = new SyncService();
        private GpsRsuService gpsRsu = new GpsRsuService();
        private DualConnectionService dualConnect = new DualConnectionService();

        public Web()
        {
            // Requests made before a caller assigns Login carry the blank login's values.
            Login = Login.BlankLogin;

            // The OR adds TLS 1.1 and 1.2 without removing protocols that are already enabled.
            // ServicePointManager is process-wide, so this affects every ServicePointManager-based
            // connection in the process, and repeating it for each new instance changes nothing
            // further.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11;
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
        }

        #region IWeb implementation

        /// <summary>
        /// The getter returns the stored value; the setter also swaps out clients so that later
        /// calls reach the matching environment.
        /// </summary>
        public ServiceAccessType AccessType
        {
            get { return accessType; }
            set
            {
                // Assigned first, because each client below is built from the new field value.
                accessType = value;
                // Each assignment discards the previous client object and whatever state it held;
                // concurrent callers may still be using the old one.
                warranty = new WarrantyCheckService(accessType);
                dbs = new SignDataBlockService(accessType);
                whisper = new CameraWhisperService(accessType);
                log = new UpdateProcessLogService(accessType);
                boardSwap = new BoardSwapService(accessType);
                serviceCentral = new ServiceCentralService(accessType);
            }
        }

        /// <summary>
        /// Returns true if the current hardware token is valid
        /// </summary>
        /// <returns></returns>
        public bool IsHardwareTokenValid()
        {
            // Held only for the validity check so that it does not race with a token operation
            // running on another thread.
            lock (tokenLock)
            {
                return token.IsValid();
            }
        }

        /// <summary>
        /// The IP address of the token set during a token lookup
        /// </summary>
        public string TokenIp
        {
            // The setter is private; in practice ValidateToken writes the field directly.
            get { return tokenIp; }
            private set { tokenIp = value; }
        }

        /// <summary>
        /// Reads token.Info under the lock and copies its HwDongleIp into tokenIp before returning,
        /// so TokenIp always matches the most recent lookup. Many request methods call this only to
        /// get the dongle IP for their input.
        /// </summary>
        public TokenInfo ValidateToken()
        {
            lock (tokenLock)
            {
                TokenInfo info = token.Info;
                tokenIp = info.HwDongleIp;
                return info;
            }
        }

        public SortedDictionary<string, string> WarrantyRequest(string serialNumber)
        {
            // The serial-number type comes from Torlalio.Convert, and its enum name is upper-cased
            // for the service, so a member named Imei would be sent as "IMEI".
            string type = Torlalio.Convert.ToSerialNumberType(serialNumber).ToString().ToUpperInvariant();
            return WarrantyRequest(serialNumber, type);
        }

        public SortedDictionary<string, string> WarrantyRequest(string serialNumber, string type)
        {
            
            // Uses the two-argument input, the default check type, and hands back the service's
            // raw field map unchanged.
            WarrantyCheckInput input = new WarrantyCheckInput(serialNumber, type);
            var output = warranty.WarrantyCheck(input, Login);
            return output.Fields;
        }

        /// <summary>
        /// Sends a warranty check with the Unlock check type, then turns recognised, non-blank
        /// response fields into a SortedList keyed by code type.
        /// </summary>
        public SortedList<UnlockCode.CodeType, UnlockCode> UnlockRequest(string serialNumber)
        {
            string type = Torlalio.Convert.ToSerialNumberType(serialNumber).ToString().ToUpperInvariant();
            WarrantyCheckInput input = new WarrantyCheckInput(serialNumber, type, WarrantyCheckInput.WarrantyCheckType.Unlock);
            WarrantyCheckOutput output = default(WarrantyCheckOutput);
            // Any service failure is reported to HealthCheck and then rethrown with throw;, which
            // keeps the original stack trace for the caller.
            try
            {
                output = warranty.WarrantyCheck(input, Login);
            }
            catch(Exception e)
            {
                HealthCheck.ReportStatus(new HealthStatus("WebServiceUnlock", StatusLevel.Error, "Failed", e.Message));
                throw;
            }
            // Success is reported twice, once for this service and once for general Internet
            // connectivity.
            HealthCheck.ReportStatus(new HealthStatus("WebServiceUnlock", StatusLevel.OK, "Success", "Successfully contacted Unlock web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            SortedList<UnlockCode.CodeType, UnlockCode> unlockCodes = new SortedList<UnlockCode.CodeType, UnlockCode>();
            // Fields whose value is null or only whitespace are skipped, and keys missing from the
            // chain below reach continue, so unknown fields never cause an error.
            foreach (string code in output.Fields.Keys)
            {
                if (output.Fields[code] != null && output.Fields[code].Trim() != string.Empty)
                {
                    UnlockCode unlockCode = default(UnlockCode);
                    // Each field name maps to a different CodeType. Because Fields has unique
                    // keys, the Add below cannot receive a duplicate key within one response.
                    if (code == "apc") unlockCode = new UnlockCode(UnlockCode.CodeType.APC, output.Fields[code]);
                    else if (code == "a_key1") unlockCode = new UnlockCode(UnlockCode.CodeType.AKey1, output.Fields[code]);
                    else if (code == "a_key2") unlockCode = new UnlockCode(UnlockCode.CodeType.AKey2, output.Fields[code]);
                    else if (code == "evolution_data") unlockCode = new UnlockCode(UnlockCode.CodeType.EvolutionData, output.Fields[code]);
                    else if (code == "cit") unlockCode = new UnlockCode(UnlockCode.CodeType.CustomerImei, output.Fields[code]);
                    else if (code == "icc_id") unlockCode = new UnlockCode(UnlockCode.CodeType.IccId, output.Fields[code]);
                    else if (code == "imckey") unlockCode = new UnlockCode(UnlockCode.CodeType.ImcKey, output.Fields[code]);
                    else if (code == "universal_lan_mac_address") unlockCode = new UnlockCode(UnlockCode.CodeType.UniversalLanMacAddress, output.Fields[code]);
                    else if (code == "wimax_mac_address") unlockCode = new UnlockCode(UnlockCode.CodeType.WimaxMacAddress, output.Fields[code]);
                    else if (code == "wlan_mac_address") unlockCode = new UnlockCode(UnlockCode.CodeType.WlanMacAddress, output.Fields[code]);
                    else if (code == "wlan_mac_address2") unlockCode = new UnlockCode(UnlockCode.CodeType.WlanMacAddress2, output.Fields[code]);
                    else if (code == "wlan_mac_address3") unlockCode = new UnlockCode(UnlockCode.CodeType.WlanMacAddress3, output.Fields[code]);
                    else if (code == "wlan_mac_address4") unlockCode = new UnlockCode(UnlockCode.CodeType.WlanMacAddress4, output.Fields[code]);
                    else continue;
                    // SortedList.Add would throw on a repeated type; the one-to-one mapping above
                    // keeps that from happening.
                    unlockCodes.Add(unlockCode.Type, unlockCode);
                }
            }
            // The list may be empty when the response has no recognised non-blank codes; callers
            // get that rather than an exception.
            return unlockCodes;
        }

        /// <summary>
        /// The request is built from a fixed "01", the station id and the dongle IP. ValidateToken
        /// also refreshes TokenIp along the way.
        /// </summary>
        public string WhisperRequest(string serialNumber)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            TokenInfo token = ValidateToken();
            CameraWhisperInput input = new CameraWhisperInput("01", stationId, token.HwDongleIp);
            CameraWhisperOutput output = whisper.CameraWhisper(input, Login);
            return output.SemuVector;
        }

        /// <summary>
        /// The PKI message is produced under the lock, and the lock is released before the network
        /// call, so the token is not held during the web request.
        /// </summary>
        public byte[] PkiRequest(string serialNumber, string pkiType, string dhKey, string logId)
        {
            byte[] message = new byte[0];
            lock (tokenLock)
            {
                message = token.GeneratePkiMessage(serialNumber, pkiType, dhKey);
            }
            // Uses request type "0x05" and "0x00" for the password-change flag, and passes the
            // same serial number as both new and old.
            return DbsRequest("0x05", serialNumber, serialNumber, "0x00", message, logId);
        }

        /// <summary>
        /// Signs the caller's unsigned message with the hardware token and the login user name,
        /// then forwards it through the twelve-argument overload and converts a non-zero result
        /// into a WebException.
        /// </summary>
        public byte[] DbsRequest(string clientRequestType, string newSerialNumber, string oldSerialNumber, string passwordChangeRequired, byte[] unsignedMessage, string logId)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            // The serial is compared with a string of '0' of the same length, so "0000" and also
            // an empty string count as blank and are replaced by the new serial. oldSerialNumber
            // must not be null, because its Length is read.
            if (oldSerialNumber == new string('0', oldSerialNumber.Length))
            {
                Log.Info(TAG, "Using non-blank serial number for OldSerialNumber in request: " + newSerialNumber);
                oldSerialNumber = newSerialNumber;
            }
            
            // Called outside the lock; ValidateToken takes tokenLock itself, so the two lock
            // sections run one after the other, not nested.
            TokenInfo token = ValidateToken();
            byte[] signedMessage = new byte[0];
            lock (tokenLock)
            {
                // this.token is needed because the local variable named token above hides the
                // field.
                signedMessage = this.token.BuildDbsMessage(unsignedMessage, Login.UserName);
            }
            string serverId = string.Empty;
            // These defaults are only placeholders; the overload's out parameters always overwrite
            // them.
            int error = -2;
            string message = "Unknown DBS Status";
            // Passes true for productiontype and stationId as mascId; the overload ignores that id
            // and looks the station id up again.
            byte[] pki = DbsRequest(token.HwDongleIp, stationId, clientRequestType, true, oldSerialNumber, newSerialNumber, passwordChangeRequired, signedMessage, logId, out serverId, out error, out message);
            // The overload returns normally only after setting error to 0, and it throws on any
            // rejected code itself.
            if (error != 0)
            {
                throw new WebException(string.Format("Invalid response code '{0}' from DBS request: {1}", error, message));
            }
            return pki;
        }

        /// <summary>
        /// Sends a SignDataBlock request, accepts status 8049 or 8022, and on success sets
        /// nErrorCode to 0 and returns the PKI response bytes.
        /// </summary>
        public byte[] DbsRequest(string clientIpAddress, string mascId, string requestType, bool productiontype, string oldImei, string newImei, string passwordChangeReq, byte[] signedMessage, string logId, out string ServerId, out int nErrorCode, out string sErrorMessage)
        {
            TokenInfo token = ValidateToken();
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            // The caller's mascId is logged and discarded; the request always carries the station
            // id from Rsd.
            Log.Debug(TAG, string.Format("Ignoring CFC MASC ID {0}, using MASC ID {1}", mascId, stationId));
            // The same all-zero substitution as the six-argument overload, so this path is covered
            // when it is called directly as well.
            if (oldImei == new string('0', oldImei.Length))
            {
                Log.Info(TAG, "Using non-blank serial number for OldSerialNumber in request: " + newImei);
                oldImei = newImei;
            }
            // The input takes the new serial before the old one, the reverse of this method's
            // parameter order.
            SignDataBlockInput input = new SignDataBlockInput(stationId, clientIpAddress, requestType, newImei, oldImei, passwordChangeReq, logId, signedMessage);
            SignDataBlockOutput result = dbs.SignDataBlock(input, Login);
            ServerId = result.TransactionId;
            // int.TryParse always assigns its out argument, 0 on failure, so a non-numeric status
            // ends as 0, is not accepted below, and throws.
            nErrorCode = -1; // Arbitrary error code for unknown
            int.TryParse(result.StatusCode, out nErrorCode);
            sErrorMessage = result.StatusData;
            // Only 8049 and 8022 pass. For example, status "8049" parses to 8049, skips the throw,
            // and is then normalised to 0.
            if ((nErrorCode != 8049) && (nErrorCode != 8022))
            {
                string message = string.Format("Invalid response code '{0}' from DBS request: {1}", result.StatusCode, result.StatusData);
                HealthCheck.ReportStatus(new HealthStatus("WebServiceDBS", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            // The message text is only checked through Log.Assert; the status code alone decides
            // acceptance.
            Log.Assert(TAG, sErrorMessage.Contains("successfully completed"), "Response should contain 'successfully completed': " + sErrorMessage);
            // Sets 0 so that callers such as the six-argument overload can test for zero rather
            // than for the service's own success codes.
            nErrorCode = 0;
            HealthCheck.ReportStatus(new HealthStatus("WebServiceDBS", StatusLevel.OK, "Success", "Successfully contacted DBS web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            return result.PkiResponse;
        }

        /// <summary>
        /// Records a PASS or FAIL result against the DBS transaction id. Only response code "8027"
        /// is accepted, and this method reports nothing to HealthCheck.
        /// </summary>
        public void ProcessLogUpdate(string serialNumber, string transactionId, bool passed)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            TokenInfo token = ValidateToken();
            string resultString = "PASS";
            if (!passed) resultString = "FAIL";
            // Local time in 24-hour format with milliseconds, and a fixed pattern, so the text
            // does not depend on the current culture's date format.
            string dateTimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            UpdateProcessLogInput input = new UpdateProcessLogInput(stationId, token.HwDongleIp, serialNumber, resultString, dateTimeStamp, transactionId);
            UpdateProcessLogOutput output = log.UpdateProcessLog(input, Login);
            if (output.ResponseCode != "8027")
            {
                throw new WebException(string.Format("Invalid response code '{0}' from process log update: {1}", output.ResponseCode, output.ResponseMessage));
            }
        }

        /// <summary>
        /// Converts a set of typed updates into one Sync call authenticated with a Step_Up security
        /// token; slots with no matching update are sent as null.
        /// </summary>
        public void UpdUpdate(string serialNumber, SortedList<UpdDataType, string> updates)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            // Fetched before the updates are checked, so an update type that is not supported
            // still costs a token lookup, which may then be cached.
            string token = RequestSecuirtyToken(SOATokenType.Step_Up);
            TokenInfo parameters = ValidateToken();
            string userId = Login.UserName;
            string sn = serialNumber;
            string imsi = null;
            string imei = null; // True IMEI
            string gblStatus = null;
            string btAddr = null;
            string mac = null; // Wlan mac
            string mac2 = null;
            string mac3 = null;
            string resetStatus = null;
            string mac4 = null;
            string mac5 = null;
            string iccid = null;
            string mac6 = null;
            string mac7 = null;
            string mac8 = null;
            string gpsStatus = null;
            // Each key sets at most one slot. ProtectStartDate is accepted but dropped, and any
            // other type throws before any request is sent.
            foreach (UpdDataType type in updates.Keys)
            {
                string value = updates[type];
                switch(type)
                {
                    case UpdDataType.Gbl:
                        gblStatus = value;
                        break;
                    case UpdDataType.Gps:
                        gpsStatus = value;
                        break;
                    case UpdDataType.Icc:
                        iccid = value;
                        break;
                    case UpdDataType.Mac:
                        mac = value;
                        break;
                    case UpdDataType.ProcessIdReset:
                        resetStatus = value;
                        break;
                    case UpdDataType.TrueImei_011:
                        imei = value;
                        break;
                    case UpdDataType.ProtectStartDate:
                        break;
                    default:
                        throw new NotSupportedException("Data type not supported: " + type.ToString());
                }
            }
            // The type is derived from the serial number here rather than passed in, unlike
            // PcbaSuccessUpdate, which takes it from its caller.
            string serialNumberType = Torlalio.Convert.ToSerialNumberType(sn).ToString().ToUpperInvariant();
            // Arguments are positional; the order must match SyncServiceInput's parameter list,
            // which PcbaSuccessUpdate relies on as well.
            SyncServiceInput input = new SyncServiceInput(sn, serialNumberType, imsi, imei, userId, gblStatus, btAddr, mac, mac2, mac3, resetStatus, mac4, mac5, iccid, mac6, mac7, mac8, gpsStatus);
            // Authenticated with the security token string rather than with Login.
            SyncServiceOutput result = sync.Sync(input, token);
            // Only "001" is accepted by the Sync service.
            if (result.StatusCode != "001")
            {
                string message = string.Format("Invalid response code '{0}' from Swap: {1}", result.StatusCode, result.StatusDesc);
                HealthCheck.ReportStatus(new HealthStatus("WebServiceSync", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("WebServiceSync", StatusLevel.OK, "Success", "Successfully contacted Sync web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
        }

        /// <summary>
        /// Posts repair and testing data without Login or a security token. Response code "0" is
        /// the only one accepted.
        /// </summary>
        public void ServiceCentral(string workOrder, string serialNumber, string softwareVersionIn, string softwareVersionOut, string flexVersionIn, string flexVersionOut, DateTime testingTimestamp, DateTime softwareUpgradeTimestamp, StepResult testingResult, string testingNotes)
        {
            // The upper-cased enum name of the derived type goes into the third input slot.
            SerialNumberType type = Torlalio.Convert.ToSerialNumberType(serialNumber);
            ServiceCentralInput input = new ServiceCentralInput(workOrder, serialNumber, type.ToString().ToUpperInvariant(), softwareVersionIn, softwareVersionOut, flexVersionIn, flexVersionOut, testingTimestamp, softwareUpgradeTimestamp, testingResult, testingNotes);
            ServiceCentralOutput output = this.serviceCentral.PostRepairToolsData(input);
            if (output.ResponseCode != "0")
            {
                string message = string.Format("Invalid response code '{0}' from Service Central: {1}", output.ResponseCode, output.ResponseDescription);
                HealthCheck.ReportStatus(new HealthStatus("WebServiceServiceCentral", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("WebServiceServiceCentral", StatusLevel.OK, "Success", "Successfully contacted Service Central web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
        }

        /// <summary>
        /// Requests replacement codes for a board swap and returns them through
        /// output.ToCodeList().
        /// </summary>
        public SortedList<UnlockCode.CodeType, UnlockCode> BoardSwapRequest(string serialNumber)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            // The result is discarded; the call only refreshes TokenIp.
            ValidateToken();
            // Fixed "PROD" and "D" values; the test in TestWebServices sends "V" in the last slot
            // instead.
            BoardSwapInput input = new BoardSwapInput(serialNumber, stationId, Login.UserName, null, "PROD", "D");
            BoardSwapOutput output = boardSwap.BoardSwap(input, Login);
            // Both "5000" and "5008" count as success.
            if (output.ResponseCode != "5000" && output.ResponseCode != "5008")
            {
                string errorMessage = string.Format("Invalid response code '{0}' from board swap request: {1}", output.ResponseCode, output.ResponseMessage);
                HealthCheck.ReportStatus(new HealthStatus("WebServiceBoardSwap", StatusLevel.Error, "Failed", errorMessage));
                throw new WebException(errorMessage);
            }
            // Even an accepted code is rejected if no new serial number comes back; this throws
            // ProtocolViolationException and reports nothing to HealthCheck.
            if (output.NewSerialNumber == null || output.NewSerialNumber.Trim() == string.Empty)
            {
                throw new ProtocolViolationException("No NewSerialNumber value returned from the web service");
            }
            HealthCheck.ReportStatus(new HealthStatus("WebServiceBoardSwap", StatusLevel.OK, "Success", "Successfully contacted Board Swap web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            return output.ToCodeList();
        }

        /// <summary>
        /// Asks PCBA Dispatch for a new serial number and returns it. The MSN type changes which
        /// slot the gppdId value travels in.
        /// </summary>
        public string PcbaSerialNumberRequest(String snType, String customer,
                String numberOfUlma, String gppdId, String buildType,
                String protocol, string boardAssembly, string trackId)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();

            // Blank or whitespace track ids are replaced with a fixed placeholder. A null trackId
            // would fail at Trim, so callers must pass a string.
            if (trackId.Trim() == string.Empty)
            {
                Log.Debug(TAG, "No Track ID read from device, using dummy value");
                trackId = "11111111";
            }

            string msnId = string.Empty;
            // Both sides are lower-cased, so "msn", "MSN" and "Msn" all match.
            if (snType.ToLowerInvariant() == "MSN".ToLowerInvariant()) // unit ID contains the MSN encoding
            {
                // For MSN the value moves to msnId and the gppdId slot is sent empty.
                msnId = gppdId;
                gppdId = string.Empty;
            }

            PcbaDispatchInput input = new PcbaDispatchInput("D", customer, snType, numberOfUlma,
                gppdId, stationId, Login.UserName, buildType, protocol, trackId, boardAssembly, msnId);
         
            PcbaDispatchOutput output = pcbaDispatch.PcbaDispatch(input, Login);
            // Only "0000" is accepted.
            if (output.ResponseCode != "0000")
            {
                string message = string.Format("Invalid response code '{0}' from PCBA Dispatch: {1}", output.ResponseCode, output.ResponseMsg);
                HealthCheck.ReportStatus(new HealthStatus("PcbaDispatch", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }

            HealthCheck.ReportStatus(new HealthStatus("PcbaDispatch", StatusLevel.OK, "Success", "Successfully contacted PCBA Dispatch web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            return output.NewSerialNo;
        }

        /// <summary>
        /// Reports PCBA results through the Sync service with a Step_Up token. The status argument
        /// is only logged and is never sent.
        /// </summary>
        public void PcbaSuccessUpdate(string serialNumber, string snType, string status, string msl, string otksl, string servicePassCode)
        {
            string soaToken = RequestSecuirtyToken(SOATokenType.Step_Up);
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            Log.Info(TAG, "Not reporting status to web service: " + status);
            // Positionally, in the order UpdUpdate uses, msl fills the gblStatus slot,
            // servicePassCode the iccid slot and otksl the gpsStatus slot; every other slot is an
            // empty string rather than null.
            SyncServiceInput input = new SyncServiceInput(serialNumber, snType, string.Empty, string.Empty, Login.UserName, msl, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, servicePassCode, string.Empty, string.Empty, string.Empty, otksl);
            SyncServiceOutput output = sync.Sync(input, soaToken);
            if (output.StatusCode != "001")
            {
                string message = string.Format("Invalid response code '{0}' from PCBA Success: {1}", output.StatusCode, output.StatusDesc);
                HealthCheck.ReportStatus(new HealthStatus("WebServiceSync", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }

            HealthCheck.ReportStatus(new HealthStatus("WebServiceSync", StatusLevel.OK, "Success", "Successfully contacted Sync web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
        }

        /// <summary>
        /// Runs two calls in order: swap validation with a Validation token, then the swap itself
        /// with a NonRepudiation token. The swap is sent only if validation is accepted.
        /// </summary>
        public void PcbaSwapRequest(string clientIp, string serialNoIn, string serialNoOut,
            string serialNoType, string dualSerialNoIn, string dualSerialNoOut,
            string dualSerialNoType, string triSerialNoIn,
            string triSerialNoOut, string triSerialNoType, string repairDate, 
            string iccId, string cit, string apc, string transModel, 
            string custModel, string mktModel, string itemCode, string intelControlKey, bool validation)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string masc = rsd.ToId();
            string repairReason = "MST";
            string operation = "PCBA";
            string skipValidation = "NO";

            // Passing validation = true sends "YES" in the skip-validation field; false sends
            // "NO".
            if (validation)
            {
                skipValidation = "YES";
            }

            // Each token type has its own cache key, so this token and the one at the swap step
            // are fetched and expire independently.
            string validationSoaToken = RequestSecuirtyToken(SOATokenType.Validation);
            SwapValidationServiceInput validationInput = new SwapValidationServiceInput(masc, serialNoIn,
                    serialNoOut, serialNoType, dualSerialNoIn, dualSerialNoOut, dualSerialNoType,
                    repairDate, iccId, cit, apc, transModel, custModel, mktModel, itemCode, intelControlKey, repairReason, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    string.Empty, skipValidation, string.Empty, string.Empty, operation);
            SwapValidationServiceOutput validationOutput = validate.Validate(validationInput, validationSoaToken);

            // Validation accepts "0000" or "001"; anything else throws before any swap request is
            // made.
            if (validationOutput.ResponseCode != "0000" && validationOutput.ResponseCode != "001")
            {
                string message = string.Format("Invalid response code '{0}' from Swap Validation: {1}",
                        validationOutput.ResponseCode, validationOutput.ResponseMessage);
                HealthCheck.ReportStatus(new HealthStatus("SwapValidation", StatusLevel.Error, "Failed", message));

                throw new WebException(message);
            }

            // Requested only after validation succeeds, so a rejected validation never fetches
            // this token.
            string soaToken = RequestSecuirtyToken(SOATokenType.NonRepudiation);
            SwapServiceInput input = new SwapServiceInput(masc, serialNoIn, serialNoOut, serialNoType,
                    dualSerialNoIn, dualSerialNoOut, dualSerialNoType, repairDate, iccId, cit, apc,
                    transModel, custModel, mktModel, itemCode, intelControlKey, repairReason, string.Empty, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
                    string.Empty, string.Empty, operation);
            SwapServiceOutput output = swap.Swap(input, soaToken);
            // The swap step accepts only "001", which is narrower than the validation step.
            if (output.StatusCode != "001")
            {
                string message = string.Format("Invalid response code '{0}' from Swap: {1}",
                        output.StatusCode, output.StatusDesc);
                HealthCheck.ReportStatus(new HealthStatus("Swap", StatusLevel.Error, "Failed", message));

                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("Swap", StatusLevel.OK, "Success", "Successfully contacted Swap web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
        }

        /// <summary>
        /// Looks up a serial number with no station id or hardware token. Codes "0000" and "5013"
        /// are both accepted, and SerialOut is returned as the service sent it.
        /// </summary>
        public string PcbaSerialFetch(string serialNumber)
        {
            PcbaSerialFetchOutput result = pcbaFetch.PcbaFetch(serialNumber, Login);
            if (result.ResponseCode != "0000" && result.ResponseCode != "5013")
            {
                string message = string.Format("Invalid response code '{0}' from PCBA Fetch: {1}", result.ResponseCode, result.ResponseMsg);
                HealthCheck.ReportStatus(new HealthStatus("PcbaFetch", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("PcbaFetch", StatusLevel.OK, "Success", "Successfully contacted PCBA Fetch web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            
            return result.SerialOut;
        }

        public void WeChat(string serialNo, string serialType, string dualSerialNo, string triSerialNo,
          string deviceModel, string deviceIds, string securityLevel, string attkPubKey, string brandName, string trackId)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            // A deviceIds value exactly 2 × 32 = 64 characters long is treated as hex for 32 bytes
            // and turned into a 32-character ASCII string; any other length is sent unchanged.
            // deviceIds must not be null.
            int KEYLENGTH = 32;
            if (deviceIds.Length == KEYLENGTH * 2)
            {
                byte[] rawBytes = Torlalio.Convert.HexToBytes(deviceIds);
                deviceIds = Torlalio.Convert.BytesToAscii(rawBytes);
            }

            WeChatInput input = new WeChatInput(serialNo, serialType, dualSerialNo, triSerialNo, Login.UserName, stationId,
                   deviceModel, deviceIds, securityLevel, attkPubKey, brandName, trackId);
            WeChatOutput output = weChat.WeChat(input, Login);
            // Only "0000" is accepted.
            if (output.ResponseCode != "0000")
            {
                string message = string.Format("Invalid response code '{0}' from WeChat Service: {1}", output.ResponseCode, output.ResponseMsg);
                HealthCheck.ReportStatus(new HealthStatus("WeChat", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("WeChat", StatusLevel.OK, "Success", "Successfully contacted WeChat web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
        }

        /// <summary>
        /// Sends RSU data with the station id and user name; "0000" and "0" are both accepted.
        /// </summary>
        public void Rsu(string serialNo, string soCModel, string suid, string receiptData,
            string sip, string deviceModel, string mnOperator, string trackId)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();

            RsuInput input = new RsuInput(serialNo, Login.UserName, stationId, soCModel, suid, receiptData, sip, deviceModel, mnOperator, trackId);
            RsuOutput output = rsu.Rsu(input, Login);
            if (output.ResponseCode != "0000" && output.ResponseCode != "0")
            {
                string message = string.Format("Invalid response code '{0}' from RSU Service: {1}", output.ResponseCode, output.ResponseMsg);
                HealthCheck.ReportStatus(new HealthStatus("RSU", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("RSU", StatusLevel.OK, "Success", "Successfully contacted RSU web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
        }

        /// <summary>
        /// Sends only the serial number and track id with Login, and returns the VzwKd field on
        /// success.
        /// </summary>
        public string GpsRsu(string serialNumber, string trackID)
        {
            GpsRsuInput input = new GpsRsuInput(serialNumber, trackID);
            GpsRsuOutput output = gpsRsu.GpsRsu(input, Login);
            // In effect, the only ErrorCode accepted is "0".
            if (output.ErrorCode != "0" && output.ErrorCode != "0")
            {
                string message = string.Format("Invalid response code '{0}' from GPS RSU Service: {1}", output.ErrorCode, output.ErrorMessage);
                HealthCheck.ReportStatus(new HealthStatus("GPSRSU", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("GPSRSU", StatusLevel.OK, "Success", "Successfully contacted GPSRSU web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            return output.VzwKd;
        }

        /// <summary>
        /// Sends a dual-serial connection record with the local timestamp, authenticated with a
        /// DualConnection security token.
        /// </summary>
        public void DualConnection(string serialNumber, string serialNumberDual, string trackId)
        {
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string stationId = rsd.ToId();
            string user = Login.UserName;
            string token = RequestSecuirtyToken(SOATokenType.DualConnection);
            DualConnectionServiceInput input = new DualConnectionServiceInput(serialNumber, serialNumberDual, trackId, stationId, user, DateTime.Now);
            DualConnectionServiceOutput output = dualConnect.Connect(input, token);
            // Only "0000" is accepted.
            if (output.ResponseCode != "0000")
            {
                string message = string.Format("Invalid response code '{0}' from Dual Connection: {1}", output.ResponseCode, output.ResponseMessage);
                HealthCheck.ReportStatus(new HealthStatus("DualConnection", StatusLevel.Error, "Failed", message));
                throw new WebException(message);
            }
            HealthCheck.ReportStatus(new HealthStatus("DualConnection", StatusLevel.OK, "Success", "Successfully contacted Dual Connection web service"));
            HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
        }

        /// <summary>
        /// Logs the code types as a comma-separated list, marking blank codes. For example, a
        /// non-empty APC and a blank AKey1 give "APC,AKey1 (Empty)". Each Code must be non-null,
        /// because Trim is called on it.
        /// </summary>
        private void PrintCodes(SortedList<UnlockCode.CodeType, UnlockCode> codes, string codesType)
        {
            string codeTypes = string.Empty;
            foreach (UnlockCode code in codes.Values)
            {
                string codeType = code.Type.ToString();
                if (code.Code.Trim() == string.Empty) codeType += " (Empty)";
                codeTypes += codeType + ",";
            }
            // Removes the comma left after the last entry; an empty list logs an empty string.
            codeTypes = codeTypes.TrimEnd(',');
            Log.Info(TAG, codesType + " codes downloaded " + codeTypes);
        }

        /// <summary>
        /// Pass-through to the raw token under the lock, with the wrapper's error enum converted to
        /// this class's TOKEN_ERROR.
        /// </summary>
        public TOKEN_ERROR TokenDecrypt(byte[] cipherText, ref byte[] clearText)
        {
            lock (tokenLock)
            {
                return ConvertTokenResult(token.RawToken.Decrypt(cipherText, ref clearText));
            }
        }

        /// <summary>
        /// Same pattern as TokenDecrypt: the ref and out values come straight from the raw token
        /// while the lock is held.
        /// </summary>
        public TOKEN_ERROR TokenGenerateDBSRequest(int version, ref byte[] requestMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            lock (tokenLock)
            {
                return ConvertTokenResult(token.RawToken.GenerateDBSRequest(version, ref requestMsg, userID, out ipAddress, out location, out sourceType, out benchId));
            }
        }

        public TOKEN_ERROR TokenGenExtendFieldType1(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            lock (tokenLock)
            {
                return ConvertTokenResult(token.RawToken.GenExtendFieldType1(version, ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId));
            }
        }

        public TOKEN_ERROR TokenGenExtendFieldType2(int version, ref byte[] reqMsg, string userID, out string ipAddress, out string location, out string sourceType, out string benchId)
        {
            lock (tokenLock)
            {
                return ConvertTokenResult(token.RawToken.GenExtendFieldType2(version, ref reqMsg, userID, out ipAddress, out location, out sourceType, out benchId));
            }
        }

        /// <summary>
        /// Returns the raw token's length unchanged; there is no error enum to convert.
        /// </summary>
        public int TokenGetExtendFieldLen(int clientAuthVersion)
        {
            lock (tokenLock)
            {
                return token.RawToken.GetExtendFieldLen(clientAuthVersion);
            }
        }

        /// <summary>
        /// Converts by underlying integer value. A defined value is cast directly, and an undefined
        /// one is logged through Log.Assert and becomes TE_NUM_TOKEN_ERROR.
        /// </summary>
        private TOKEN_ERROR ConvertTokenResult(TokenWrapper.TOKEN_ERROR result)
        {
            TOKEN_ERROR converted = TOKEN_ERROR.TE_NUM_TOKEN_ERROR;
            // The (int) cast matters because Enum.IsDefined rejects a boxed value whose type
            // differs from the enum's underlying type, so this also relies on TOKEN_ERROR being
            // int-based.
            if (!Enum.IsDefined(typeof(TOKEN_ERROR), (int)result))
                Log.Assert(TAG, false, "Undefined token error: " + result.ToString());
            else
                converted = (TOKEN_ERROR)result;
            return converted;
        }

        /// <summary>
        /// Prefix for the result strings that TestWebServices collects.
        /// </summary>
        private string SuccessToString(bool status)
        {
            if (status)
            {
                return "Success: ";
            }
            else
            {
                return "Failure: ";
            }
        }

        /// <summary>
        /// Returns a cached token for the type if one is present; otherwise it fetches one from Rsd
        /// and caches it for its stated lifetime minus 30 seconds.
        /// </summary>
        private string RequestSecuirtyToken(SOATokenType type)
        {
            // The key uses the enum name, for example "Token-Step_Up", so each token type is
            // cached separately.
            string cacheKey = string.Format("Token-{0}",type);
            string ret = string.Empty;
            if (oauth.ContainsKey(cacheKey))
            {
                ret = oauth[cacheKey];
            }
            else
            {
                string expire = string.Empty;
                // expire is filled in by Rsd and read as a whole number of seconds.
                ret = Torlalio.Rsd.GetSOAToken(type, ref expire);

                // A non-numeric expire makes int.Parse throw FormatException, and the freshly
                // fetched token is then lost to the caller.
                int expireVal = int.Parse(expire);
                expireVal -= 30;
                // The margin keeps a token from being handed out just as it lapses. For example,
                // "300" is cached for 270 seconds, while "30" or less is not cached at all, so the
                // next call fetches again.
                if (expireVal <= 0)
                {
                    expireVal = 0;
                }
                else
                {
                    // Cache the token
                    TimeSpan expires = TimeSpan.FromSeconds(expireVal);
                    oauth.Add(cacheKey, ret, expires);
                }
            }
            return ret;
        }

        /// <summary>
        /// Runs each web service in sequence using the specified connection type.
        /// This should not be used for service repair and the caller should handle
        /// switching the web service access
        /// NOTE: Side effect of running these tests will be new entries in the
        /// process log database
        /// </summary>
        /// <param name="serialNumber">Serial number to use for test requests</param>
        /// <param name="serialNumberIsImei">True for IMEI lookup, false for MEID lookup</param>
        /// <param name="uat">True to run tests against UAT server, false for MMS</param>
        /// <param name="login">The MASC login attributes</param>
        /// <returns>List of request/response pairs for each service</returns>
        public SortedList<string, string> TestWebServices(string serialNumber, bool serialNumberIsImei, bool uat, Login login)
        {
            // Uses its own clients built from ServiceServerType and the login passed in rather
            // than the Login property, so this instance's AccessType and clients are left
            // unchanged.
            StationDescriptor rsd = Torlalio.Rsd.GetStationDescriptor();
            string mascid = rsd.ToId();
            ServiceServerType sst = ServiceServerType.UAT;
            if (!uat) sst = ServiceServerType.MMS;
            WarrantyCheckService warranty = new WarrantyCheckService(sst);
            CameraWhisperService whisper = new CameraWhisperService(sst);
            SignDataBlockService dbs = new SignDataBlockService(sst);
            UpdateProcessLogService log = new UpdateProcessLogService(sst);
            BoardSwapService boardSwap = new BoardSwapService(sst);
            // Recorded before any request so that the logged duration covers all five probes.
            DateTime startTime = DateTime.Now;
            SortedList<string, string> status = new SortedList<string, string>();
            string snType = "IMEI";
            if (!serialNumberIsImei) snType = "MEID";

            #region Test warranty
            // Each probe below resets success and resultMessage and catches its own exceptions, so
            // one failing service never stops the ones after it.
            bool success = false;
            string resultMessage = "Unknown";
            try
            {
                WarrantyCheckInput input = new WarrantyCheckInput(serialNumber, snType);
                WarrantyCheckOutput output = warranty.WarrantyCheck(input, login);
                ServiceAccessType accessType = warranty.AccessType;
                string statusCode = string.Empty;
                // Any non-empty status_code counts as success, whatever its value.
                if (output.Fields.TryGetValue("status_code", out statusCode) && statusCode != null && statusCode != string.Empty)
                {
                    resultMessage = statusCode;
                    success = true;
                }
                else
                {
                    resultMessage = "No status field returned";
                }
            }
            catch (Exception e)
            {
                success = false;
                resultMessage = e.Message;
                ServiceAccessType accessType = warranty.AccessType;
                Log.Error(TAG, e.Message);
                Log.Debug(TAG, e.ToString());
            }
            status.Add("Warranty", SuccessToString(success) + resultMessage);
            #endregion

            #region Test camera whisper
            success = false;
            resultMessage = "Unknown";
            try
            {
                // Uses the static HardwareToken.Validate rather than the shared token, so this
                // probe does not take tokenLock.
                TokenInfo info = HardwareToken.Validate();
                CameraWhisperInput input = new CameraWhisperInput("01", mascid, info.HwDongleIp);
                CameraWhisperOutput output = whisper.CameraWhisper(input, login);
                resultMessage = output.ResponseDescription;
                success = true;
            }
            catch (Exception e)
            {
                success = false;
                resultMessage = e.Message;
                Log.Error(TAG, e.Message);
                Log.Debug(TAG, e.ToString());
            }
            status.Add("CameraWhisper", SuccessToString(success) + resultMessage);
            #endregion

            #region Test SignDataBlock
            bool dbsResult = false;
            resultMessage = "Unknown";
            string dbsLogId = string.Empty;
            try
            {
                TokenInfo info = HardwareToken.Validate();

                // A separate HardwareToken instance builds the test message; the shared token
                // field and its lock are not involved.
                HardwareToken token = new HardwareToken();
                string testLogId = "UNKNOWN-TEST";
                // The key argument is 64 × 4 = 256 'F' characters, and a fixed placeholder log id
                // is sent.
                byte[] message = token.BuildPkiMessage(serialNumber, HardwareToken.PkiType.Janus3014, new string('F', 64 * 4), login.UserName);
                SignDataBlockInput input = new SignDataBlockInput(mascid, info.HwDongleIp, "0x05", serialNumber, serialNumber, "0x00", testLogId, message);
                SignDataBlockOutput output = dbs.SignDataBlock(input, login);
                resultMessage = string.Format("{0}: {1}", output.StatusCode, output.StatusData);
                // Only "8049" counts here, although DbsRequest also accepts "8022".
                dbsResult = (output.StatusCode == "8049");
                // Kept for the process log probe, which needs a transaction id from this step.
                dbsLogId = output.TransactionId;
            }
            catch (Exception e)
            {
                dbsResult = false;
                resultMessage = e.Message;
                Log.Error(TAG, e.Message);
                Log.Debug(TAG, e.ToString());
            }
            status.Add("SignDataBlock", SuccessToString(dbsResult) + resultMessage);
            #endregion

            #region Test ProcessLogUpdate
            success = false;
            resultMessage = "Unknown";
            try
            {
                // Without a DBS transaction id the process log probe is skipped and recorded as a
                // failure.
                if (dbsLogId == string.Empty)
                {
                    throw new NotSupportedException("DBS request failed, no transaction ID available");
                }

                TokenInfo info = HardwareToken.Validate();
                string resultString = "PASS";
                // An id can come back with a rejected status; the log entry is then written as
                // FAIL.
                if (!dbsResult) resultString = "FAIL";
                string dateTimeStamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");

                UpdateProcessLogInput input = new UpdateProcessLogInput(mascid, info.HwDongleIp, serialNumber, resultString, dateTimeStamp, dbsLogId);
                UpdateProcessLogOutput output = log.UpdateProcessLog(input, login);
                resultMessage = string.Format("{0}: {1}", output.ResponseCode, output.ResponseMessage);
                success = (output.ResponseCode == "8027");
            }
            catch (Exception e)
            {
                success = false;
                resultMessage = e.Message;
                Log.Error(TAG, e.Message);
                Log.Debug(TAG, e.ToString());
            }
            status.Add("UpdateProcessLog", SuccessToString(success) + resultMessage);
            #endregion

            #region Test board swap
            success = false;
            resultMessage = "Unknown";
            try
            {
                TokenInfo info = HardwareToken.Validate();
                // "V" in the last slot, where BoardSwapRequest sends "D".
                BoardSwapInput input = new BoardSwapInput(serialNumber, mascid, login.UserName, null, "PROD", "V");
                BoardSwapOutput output = boardSwap.BoardSwap(input, login);
                resultMessage = string.Format("{0}: {1}", output.ResponseCode, output.ResponseMessage);
                // Uses the same accepted codes as BoardSwapRequest, though there is no check for a
                // new serial number here.
                success = (output.ResponseCode == "5000" || output.ResponseCode == "5008");
            }
            catch (Exception e)
            {
                success = false;
                resultMessage = e.Message;
                Log.Error(TAG, e.Message);
                Log.Debug(TAG, e.ToString());
            }
            status.Add("BoardSwap", SuccessToString(success) + resultMessage);
            #endregion
            // Print results
            TimeSpan duration = DateTime.Now.Subtract(startTime);
            Log.Info(TAG, string.Format("Tested Serial number {0} ({1})", serialNumber, snType));
            Log.Info(TAG, string.Format("Completed in {0} seconds", duration.TotalSeconds));

            // The SortedList orders entries by service name, not by the order the probes ran.
            return status;
        }
        #endregion
    }
}
