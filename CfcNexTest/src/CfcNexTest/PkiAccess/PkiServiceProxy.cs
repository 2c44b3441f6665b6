/*
 * Wraps a PKI transport so callers can get device unlock codes and signed DBS or DRM responses
 * through a hardware dongle, and can check that such a dongle works. A single shared instance
 * comes from CreatePkiServiceProxy. Its constructor builds a transport with
 * CreatePkiCommInterface, which picks the transport from the dongle's token source type, and then
 * reads retry, subsidy-lock and IMEI-override settings from a configuration section. The request
 * methods first check their inputs, then rebuild the transport if it is null, sign the request,
 * send it through the transport with retries, and report failure through an error code and
 * message. RetrieveDbsResponseFor runs one call at a time behind its own lock, while Connect
 * shares the lock used for creating the instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

using System.Management;
using RemoteDebugger = LoggingLibrary.LoggingProxy;
using LoggingLibrary;
using IxmeZo;
using System.Globalization;

namespace CfcNexTest.PkiAccess
{
	/// <summary>
	/// web pki service proxy
	/// </summary>
	public class PkiServiceProxy
	{
		/// <summary>
		/// ConnectionStatusDelegate delegate
		/// </summary>
		/// <param name="b"></param>
		public delegate void ConnectionStatusDelegate(string servicename, bool b);

		/// <summary>
		/// private member varibles locks
		/// </summary>
		private static readonly object _proxycreatelock = new object();
		/// <summary>
		/// Held for the whole of RetrieveDbsResponseFor, so DBS and DRM requests through this class
		/// run one after another and never overlap.
		/// </summary>
		private static readonly object _proxyexecutedbslock = new object();
        /// <summary>
        /// The shared instance handed out by CreatePkiServiceProxy; it stays null until the first
        /// call.
        /// </summary>
        private static PkiServiceProxy pkiserviceproxy = null;

        /// <summary>
        /// static logger proxy for this class
        /// </summary>
        private static String loggroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Taken by reflection from the declaring type, so every log entry from this class is
        /// grouped under the class name.
        /// </summary>
        private static String LogGroup { get { return loggroup; } }
        /// <summary>
        /// Passed to every LogMessage call in this class; being static, a change affects all
        /// instances at once.
        /// </summary>
        protected static Boolean AddTimeToLogMessage = true;

        /// <summary>
        /// member varibles
        /// </summary>
        private string regenerateSubsidyLock = "yes";
        /// <summary>
        /// When not empty, RetrieveDbsResponseFor replaces both the old and the new IMEI with this
        /// value.
        /// </summary>
        private string imeiToUse = string.Empty;
        /// <summary>
        /// Starts true and is set false in the constructor when the transport is a TLS transport;
        /// it gates the subsidy-lock regeneration and the error 8011 IMEI handling.
        /// </summary>
        private bool isWebDongle = true;
        /// <summary>
        /// The transport in use; it may be null when creating it failed, and the request methods
        /// then try to create it again.
        /// </summary>
        private IPkiTransport pkiTransport = null;
        /// <summary>
        /// Holds the TLS-side transport while the Hancock choice is active, so switching back can
        /// restore it.
        /// </summary>
        private IPkiTransport pkiTlsTransport = null;
        /// <summary>
        /// Holds the Hancock-side transport while the TLS choice is active; it stays null until a
        /// Hancock transport has once been the active one.
        /// </summary>
        private IPkiTransport pkiHancockTransport = null;
        /// <summary>
        /// Called with "PKI" and the connect result after every connect attempt made by Connect or
        /// by RetrieveDbsResponseFor.
        /// </summary>
        public ConnectionStatusDelegate ConnectionStatus { get; set; }
        /// <summary>
        /// Upper bound on attempts in the retry loops; when it is not configured it stays 0, and
        /// since the loops are do-while they still make one attempt.
        /// </summary>
        private int maxDbsRetry;
        private bool useHancockPki;

        /// <summary>
        /// fully-qualified web server pki service section name
        /// e.g. "pkiservice/webpkiservicesection" or
        ///      "cfcnextestdbs/pkiservice/webpkiservicesection"
        /// </summary>
        public static string WebPkiServiceSectionName {
            // Built anew on each read, so a change to CommandLineArguments.SystemName changes
            // which section later lookups use.
            get
            {
                string sectionname = @"pkiservice/webpkiservicesection";
                if (!String.IsNullOrEmpty(CommandLineArguments.SystemName))
                {
                    // Prefixes the system name so that each named system can have its own section.
                    sectionname = CommandLineArguments.SystemName + @"/" + sectionname;
                }
                return sectionname;
            }
        }

        public bool UseHancockPki
        {
            get
            {
                return useHancockPki;
            }
            set
            {
                // The active transport is kept as the cached one of the current choice.
                if (useHancockPki)
                {
                    // Saves the transport of the choice being left before the flag changes;
                    // without this step a switch away and back would lose the transport.
                    pkiHancockTransport = pkiTransport;
                }
                else
                {
                    pkiTlsTransport = pkiTransport;
                }
                useHancockPki = value;
                // Copies the new flag into the utilities' static setting so that both classes
                // follow the same choice.
                PkiServiceProxyUtilities.UseHancockPki = useHancockPki;
                // The transport saved for the new choice becomes the active one; when none has
                // been saved, for example on the first switch to Hancock, pkiTransport becomes
                // null and the next request rebuilds it with CreatePkiCommInterface, which picks
                // by token source type and not by this flag.
                if (useHancockPki)
                {
                    pkiTransport = pkiHancockTransport;
                }
                else
                {
                    pkiTransport = pkiTlsTransport;
                }
            }
        }

        /// <summary>
        /// static factory interface of this class
        /// </summary>
        /// <returns></returns>
        public static PkiServiceProxy CreatePkiServiceProxy()
        {
            // Double-checked locking: the outer test avoids taking the lock once the instance
            // exists, and the inner test stops two threads that both passed the outer test from
            // each building an instance.
            if (pkiserviceproxy == null)
            {
                lock (_proxycreatelock)
                {
                    if (pkiserviceproxy == null)
                    {
                        pkiserviceproxy = new PkiServiceProxy();
                    }
                }
            }
            return pkiserviceproxy;
        }

        /// <summary>
        /// ctor
        /// </summary>
        public PkiServiceProxy() 
        {
            // Each method gets its logger from the logging library's factory rather than keeping
            // one in a field.
            RemoteDebugger logger = RemoteDebugger.CreateLoggingProxy();
            // The transport is built before the configuration is read, so the TLS check at the end
            // of the constructor sees the transport that was actually chosen.
            pkiTransport = CreatePkiCommInterface();
            String methodname = MethodBase.GetCurrentMethod().Name;
            logger.LogMessage(LogGroup, methodname, string.Format("using section name {0}", WebPkiServiceSectionName), TraceEventType.Information, AddTimeToLogMessage);
            // The "as" cast gives null both when the section is missing and when it is of another
            // type; either way the field defaults stay in force.
            PkiServiceSection pkiserviceSection = ConfigurationManager.GetSection(WebPkiServiceSectionName) as PkiServiceSection;
            if (pkiserviceSection != null)
            {
                if (!string.IsNullOrEmpty(pkiserviceSection.WebPkiService.MaxDbsServiceAttempts))
                {
                    // If parsing fails, TryParse writes 0 into maxDbsRetry, which still leaves one
                    // attempt in every retry loop.
                    int.TryParse(pkiserviceSection.WebPkiService.MaxDbsServiceAttempts, out maxDbsRetry);
                }
                if (!string.IsNullOrEmpty(pkiserviceSection.WebPkiService.RegenerateSubsidyLock))
                {
                    regenerateSubsidyLock = pkiserviceSection.WebPkiService.RegenerateSubsidyLock;
                }
                if (!string.IsNullOrEmpty(pkiserviceSection.WebPkiService.ImeiToUse))
                {
                    imeiToUse = pkiserviceSection.WebPkiService.ImeiToUse;
                }
                logger.LogMessage(LogGroup, methodname, string.Format("MaxDbServiceAttempts {0}, RegenerateSubsidyLock {1}, ImeiToUse {2}",
                    maxDbsRetry, regenerateSubsidyLock, imeiToUse), TraceEventType.Information, AddTimeToLogMessage);
            }
            else
            {
                logger.LogMessage(LogGroup, methodname, string.Format("unable to find section name {0}, using default configuration",
                    WebPkiServiceSectionName), TraceEventType.Error, AddTimeToLogMessage);
            }

            // Runs after the configuration is read, so a TLS transport always turns subsidy-lock
            // regeneration off and clears isWebDongle, whatever the section says.
            if(pkiTransport != null)
            {
                if(pkiTransport.GetType().Equals(typeof(PkiTlsServiceTransport)))
                {
                    regenerateSubsidyLock = "no";
                    isWebDongle = false;
                }
            }
        }

        /// <summary>
        /// create the right transport layer for connecting to pki service
        /// </summary>
        /// <returns></returns>
        public static IPkiTransport CreatePkiCommInterface()
        {
            RemoteDebugger logger = RemoteDebugger.CreateLoggingProxy();
            String methodname = MethodBase.GetCurrentMethod().Name;
            logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            string sLocalIPAddress = string.Empty;
            string sMascId = string.Empty;
            string sSourceType = string.Empty;
            string sBenchId = string.Empty;
            int errorCode;
            string sErrorMessage;
            try
            {
                // When the dongle fails validation no transport is built and null is returned;
                // callers treat null as "transport unavailable".
                if (!GetHWDongleInfo(out sLocalIPAddress, out sMascId, out sSourceType, out sBenchId, out errorCode, out sErrorMessage))
                {
                    return null;
                }
                else
                {
                    // The match ignores case because of ToUpper, so "htsc" or "Esc" also select
                    // the production web service transport.
                    if (sSourceType.ToUpper().Equals(@"HTSC") || sSourceType.ToUpper().Equals(@"ESC"))
                    {
                        logger.LogMessage(LogGroup, methodname, string.Format("token source type is {0}, using production web service transport",
                            sSourceType), TraceEventType.Information, AddTimeToLogMessage);
                        return new PkiWebServiceTransport();
                    }
                    else if (sSourceType.ToUpper().Equals(@"TESTSERVER"))
                    {
                        logger.LogMessage(LogGroup, methodname, string.Format("token source type is {0}, using test web service transport",
                            sSourceType), TraceEventType.Information, AddTimeToLogMessage);
                        // Same web service transport, built with its flag set to true for the test
                        // server source type.
                        return new PkiWebServiceTransport(true);
                    }
                    else
                    {
                        // Any source type not matched above, including an empty one, falls through
                        // to the TLS transport.
                        bool isgoodnetref = false;
                        logger.LogMessage(LogGroup, methodname, string.Format("token source type is {0}, using tls service transport",
                            sSourceType), TraceEventType.Information, AddTimeToLogMessage);
                        // Only "GNPO", in any case, builds the TLS transport with its flag set to
                        // true.
                        if (sSourceType.ToUpper().Equals(@"GNPO"))
                        {
                            isgoodnetref = true;
                        }
                        return new PkiTlsServiceTransport(isgoodnetref);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while probing the dongle or building a transport is logged with
                // its message and stack trace, and null is returned instead of the exception.
                logger.LogMessage(LogGroup, methodname, string.Format("Exception raised"),
                    TraceEventType.Error, AddTimeToLogMessage);
                string sMessage = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                logger.LogMessage(LogGroup, methodname, sMessage, TraceEventType.Error, AddTimeToLogMessage);
                return null;
            }
            finally
            {
                logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);                
            }
        }

        /// <summary>
        /// Get Dongle Information
        /// </summary>
        /// <param name="ipAddress">local ip address</param>
        /// <param name="mascId">computername</param>
        /// <param name="sourceType">token source type</param>
        /// <param name="benchId">token benchid</param>
        /// <param name="errorCode">error code</param>
        /// <param name="errorMessage">information string on failure</param>
        /// <returns>bool success/failure</returns>
        public static bool GetHWDongleInfo(out string sIpAddress, out string sMascId, out string sSourceType, out string sBenchId, out int nErrorCode, out string sErrorMessage)
        {
            RemoteDebugger logger = RemoteDebugger.CreateLoggingProxy();
            String methodname = MethodBase.GetCurrentMethod().Name;
            logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);
            
            try
            {
                // All outputs are set before validation, so every out parameter has a value even
                // on the failure path.
                sIpAddress = string.Empty;
                sMascId = string.Empty;
                sSourceType = string.Empty;
                sBenchId = string.Empty;
                nErrorCode = 0;
                sErrorMessage = string.Empty;

                // ValidateHWDongle takes the machine id before the IP address, the reverse of this
                // method's own parameter order; the arguments are matched to it.
                if(!PkiServiceProxyUtilities.ValidateHWDongle(out sMascId, out sIpAddress, out sSourceType, out sBenchId))
                {
                    // -4 is the error code this class uses for a dongle that fails validation,
                    // here and in RetrieveUnlockCodeFor.
                    nErrorCode = -4;
                    sErrorMessage = @"Invalid hw dongle";
                    return false;
                }

                logger.LogMessage(LogGroup, methodname, string.Format("valid dongle, mascid {0}, ipaddress {1}, sourcetype {2}, benchid {3}", 
                    sMascId, sIpAddress, sSourceType, sBenchId), TraceEventType.Information, AddTimeToLogMessage);
                return true;
            }
            finally
            {
                logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);             
            }
        }

        /// <summary>
        /// check dbs connection correctly after a new pki dongle has been inserted. As of July 2015, we are testing
        /// if the connection to the server works, then proceed. If not, do not proceed.
        /// </summary>
        /// <returns></returns>
        public bool CheckPkiDongle()
        {
            RemoteDebugger logger = RemoteDebugger.CreateLoggingProxy();
            String methodname = MethodBase.GetCurrentMethod().Name;
            logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            // Write position in the byte array; it advances by one for every two hex characters
            // read.
            int i = 0;
            string connectionCheckMessage = @"00000105000F33353634353330343030373337333700000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000967D912EFB5AECD03C24B5F9213DD2EC01000000000000000000000000000000000000000000000000000000000000000000000000000000000100F000010000006254CB4700020000000000000000000000000000000000000000000000000000000000000000003A65540304707373000654413330303032454857000000000000000000000001FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
            string sLocalIpAddress = string.Empty;
            string sMascId = string.Empty;
            string sSourceType = string.Empty;
            string sBenchId = string.Empty;

            try
            {
                //convert connection string to byte array;
                byte[] byteConnectionCheckMsg = new byte[connectionCheckMessage.Length / 2];
                // Each pair of hex characters becomes one byte; for example "3A" parses to 58, and
                // the round trip through Convert.ToChar keeps that value because it is below 256.
                for (int ix = 0; ix <= connectionCheckMessage.Length - 2; ix += 2)
                    byteConnectionCheckMsg[i++] = (byte)Convert.ToChar(int.Parse(connectionCheckMessage.Substring(ix, 2), System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                {

                    // This block runs once, after the loop has finished, and writes the array
                    // length into the first two bytes, high byte first; a 300-byte array would get
                    // 1 and 44.
                    byteConnectionCheckMsg[0] = (byte)(byteConnectionCheckMsg.Length / 256);
                    byteConnectionCheckMsg[1] = (byte)(byteConnectionCheckMsg.Length % 256);
                }

                //run dbs
                int iDbsAttempt = 0;
                bool doMore;
                bool isDbsSuccessful = true;
                do
                {
                    doMore = false;
                    // From the second attempt on, each attempt waits one second before signing
                    // again.
                    var sleepInterval = 1000;
                    if (iDbsAttempt > 0)
                    {
                        System.Threading.Thread.Sleep(sleepInterval);
                    }

                    Token.TOKEN_ERROR tokenError;

                    //Building Dbs Request Message
                    if (PkiServiceProxyUtilities.BuildDbsSignedMessage(null, byteConnectionCheckMsg, "LATAMBSMIA001", out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError) == null)
                    {
                        // Set on every failure, so it only becomes true again if a later attempt
                        // signs the message.
                        isDbsSuccessful = false;
                        logger.LogMessage(LogGroup, methodname, string.Format("unable to sign dbs request, token error {0}", tokenError.ToString()),
                            TraceEventType.Error, AddTimeToLogMessage);
                        // Only TOKEN_OPEN_FAIL is retried; any other token error ends the check at
                        // once with false.
                        if (tokenError == Token.TOKEN_ERROR.TOKEN_OPEN_FAIL)
                        {
                            // this token failure appears to be transient if the dongle is already in use,
                            // create a new token instance as well and try again
                            PkiServiceProxyUtilities.CreateNewTokenInstance();
                            doMore = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        isDbsSuccessful = true;
                        logger.LogMessage(LogGroup, methodname, string.Format("valid dongle, mascid {0}, ipaddress {1}, sourcetype {2}, benchid {3}",
                        sMascId, sLocalIpAddress, sSourceType, sBenchId), TraceEventType.Information, AddTimeToLogMessage);
                    }
                    // A successful signing leaves doMore false and leaves the loop, so the message
                    // is signed at most once.
                    if (!doMore)
                        break;
                } while (++iDbsAttempt < maxDbsRetry);
                
                // If every attempt failed with TOKEN_OPEN_FAIL, this is still false from the last
                // failure.
                return isDbsSuccessful;
            }
            finally
            {
                logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
            }
        }

        /// <summary>
        /// connect to the service(s)
        /// </summary>
        /// <param name="pkitype"></param>
        /// <param name="proxylogger"></param>
        /// <param name="errormsg"></param>
        /// <returns></returns>
        public bool Connect(PkiType pkitype, LoggingLibrary.LoggingProxy proxylogger, out string errormsg)
        {
            errormsg = string.Empty;
            bool bPkiVal = false;

            // Uses the same lock as instance creation, so two connects, or a connect and the first
            // creation, do not run at the same time.
            lock (_proxycreatelock)
            {
                if (pkiTransport != null)
                {
                    // With no transport, bPkiVal stays false and errormsg stays empty.
                    bPkiVal = pkiTransport.Connect(pkitype, proxylogger, out errormsg);
                }

                // The status callback fires even when there is no transport, reporting false.
                if (ConnectionStatus != null)
                {
                    ConnectionStatus("PKI", bPkiVal);
                }
            }

            return bPkiVal;
        }

        /// <summary>       
        /// Retrieve Unlock codes for given user id and imei number
        /// used by mission for servicing device trident emcs typing events
        /// </summary>
        /// <param name="sImei">imei number</param>
        /// <param name="sUserId">userid number</param>
        /// <param name="unlockCode">unlock code for device</param>
        /// <param name="lockCode4">4-digit lock code for sl4x hp typing event</param>
        /// <param name="apcCode">apc code for device such as mtp850, xpr6550</param>
        /// <param name="bluetoothAddress">bluetooth address for mtp850, xpr6550</param>
        /// <param name="servicePasscode">service passcode for presto type typing event</param>
        /// <param name="serverid">identifies the pki service that serviced this request</param>
        /// <param name="errorCode">error code</param>
        /// <param name="errorMessage">detailed error information</param>
        /// <returns>bool success/failure</returns>
        public bool RetrieveUnlockCodeFor(string sImei, string sUserId, string sPasscode, out string sUnlockCode, out string sLockCode4, out string sApcCode, out string sBluetoothAddress, out string sServicePasscode, out string ServerId, out int nErrorCode, out string sErrorMessage)
        {
            RemoteDebugger logger = RemoteDebugger.CreateLoggingProxy();
            String methodname = MethodBase.GetCurrentMethod().Name;
            logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                sUnlockCode = "";
                sLockCode4 = "";
                sApcCode = "";
                sBluetoothAddress = "";
                sServicePasscode = "";
                sErrorMessage = "";
                nErrorCode = 0;
                ServerId = string.Empty;
                string sLocalIPAddress = string.Empty;
                string sMascId = string.Empty;
                string sSourceType = string.Empty;
                string sBenchId = string.Empty;

                // This overload only checks the dongle and passes its details on; the other
                // overload replaces those details with the ones returned when it signs the
                // request.
                if (!PkiServiceProxyUtilities.ValidateHWDongle(out sMascId, out sLocalIPAddress, out sSourceType, out sBenchId))
                {
                    logger.LogMessage(LogGroup, methodname, string.Format("invalid dongle, mascid {0}, ipaddress {1}, sourcetype {2}, benchid {3}",
                        sMascId, sLocalIPAddress, sSourceType, sBenchId), TraceEventType.Error, AddTimeToLogMessage);
                    // Same code and message as GetHWDongleInfo uses for a dongle that fails
                    // validation.
                    nErrorCode = -4;
                    sErrorMessage = @"Invalid hw dongle";
                    return false;
                }
                else
                {
                    return RetrieveUnlockCodeFor(sImei, sUserId, sPasscode, sLocalIPAddress, sMascId, sSourceType, sBenchId,
                        out sUnlockCode, out sLockCode4, out sApcCode, out sBluetoothAddress, out sServicePasscode,
                        out ServerId, out nErrorCode, out sErrorMessage);
                }
            }
            finally
            {
                logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);  
            }
        }

        /// <summary>
        /// Retrieve Unlock codes for given user id and imei number
        /// used by mission for servicing device trident emcs typing events
        /// </summary>
        /// <param name="sImei">imei number</param>
        /// <param name="sUserId">userid number</param>
        /// <param name="sLocalIPAddress">pki dongle ipaddress</param>
        /// <param name="sMascId">pki dongle machine name</param>
        /// <param name="sSourceType">pki dongle token source type HTSC</param>
        /// <param name="sBenchId">pki dongle bench id</param>
        /// <param name="unlockCode">unlock code for device</param>
        /// <param name="lockCode4">4-digit lock code for sl4x hp typing event</param>
        /// <param name="apcCode">apc code for device such as mtp850, xpr6550</param>
        /// <param name="bluetoothAddress">bluetooth address for mtp850, xpr6550</param>
        /// <param name="servicePasscode">service passcode for presto type typing event</param>
        /// <param name="serverid">identifies the pki service that serviced this request</param>
        /// <param name="errorCode">error code</param>
        /// <param name="errorMessage">detailed error information</param>
        /// <returns>bool success/failure</returns>
        public bool RetrieveUnlockCodeFor(string sImei, string sUserId, string sPasscode, string sLocalIPAddress, string sMascId, string sSourceType, string sBenchId, out string sUnlockCode, out string sLockCode4, out string sApcCode, out string sBluetoothAddress, out string sServicePasscode, out string ServerId, out int nErrorCode, out string sErrorMessage)
        {
            RemoteDebugger logger = RemoteDebugger.CreateLoggingProxy();
            String methodname = MethodBase.GetCurrentMethod().Name;
            logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

            try
            {
                PerformanceTimer performancetimer = new PerformanceTimer();
                performancetimer.Start();
                logger.LogMessage(LogGroup, methodname, string.Format("retrieve unlock code for IMEI {0}", sImei),
                    TraceEventType.Information, AddTimeToLogMessage);

                sUnlockCode = "";
                sLockCode4 = "";
                sApcCode = "";
                sBluetoothAddress = "";
                sServicePasscode = "";
                sErrorMessage = "";
                nErrorCode = 0;
                ServerId = string.Empty;

                // Every missing input is named in one message; for example, an empty IMEI and
                // passcode give "Invalid input param(s) imei passcode ".
                StringBuilder validateinputsb = new StringBuilder("");
                if (String.IsNullOrEmpty(sImei)) { validateinputsb.Append("imei "); }
                if (String.IsNullOrEmpty(sUserId)) { validateinputsb.Append("userid "); }
                if (String.IsNullOrEmpty(sPasscode)) { validateinputsb.Append("passcode "); }
                if (validateinputsb.Length > 0)
                {
                    nErrorCode = -2;
                    sErrorMessage = "Invalid input param(s) " + validateinputsb.ToString();
                    logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return false;
                }

                // The transport is rebuilt here but, unlike in RetrieveDbsResponseFor, Connect is
                // not called on the new transport.
                if(pkiTransport == null)
                {
                    int iPkiAttempt = 0;
                    do
                    {
                        pkiTransport = CreatePkiCommInterface();
                        if (pkiTransport != null)
                        {
                            break;
                        }
                        ++iPkiAttempt;
                    } while (iPkiAttempt < maxDbsRetry);
                    if (pkiTransport == null)
                    {
                        // -10 means no transport could be built, the same code
                        // RetrieveDbsResponseFor uses.
                        nErrorCode = -10;
                        sErrorMessage = "PKITransport is unavailable";
                        logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                        return false;
                    }
                }

                #region build unlock device code request message
                byte[] unlockdevicecodereqpkimsg = null;
                // The dongle details passed in are overwritten by the ones the signing call
                // returns, and those are the values sent to the transport.
                if ((unlockdevicecodereqpkimsg = PkiServiceProxyUtilities.BuildPkiSignedMessage(sImei, sUserId, out sMascId, out sLocalIPAddress, out sSourceType, out sBenchId)) == null)
                {
                    nErrorCode = -6;
                    sErrorMessage = "Failure to build PKI Signed Message";
                    logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return false;
                }
                #endregion build unlock device code request message

                #region execute web service for unlock code
                //execute unlock device code request web service; i.e. receive signed machine id,ip address etc
                byte[] unlockdevicecoderespdatamsg;
                // The transport may set its own code and message; -9 and a generic message are
                // used only when it returned null and gave no message.
                if ((unlockdevicecoderespdatamsg = pkiTransport.ExecuteUnlockDeviceRequest(sLocalIPAddress, sMascId, sImei, unlockdevicecodereqpkimsg, out ServerId, out nErrorCode, out sErrorMessage)) == null)
                {
                    if (String.IsNullOrEmpty(sErrorMessage))
                    {
                        nErrorCode = -9;
                        sErrorMessage = "Failure to make web service call";
                    }
                    logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return false;
                }
                //build unlock device code response token encrypted data; i.e. 128-byte rsa encrypted data block
                int i = 0; byte[] unlockdevicecoderespencmsg = new byte[128];
                // Copies the 128 bytes at indexes 330 to 457, so the response must be at least 458
                // bytes long.
                for (int ix = 330; ix < 458; ++ix) // extract index 330-458 from the digitally signed response message
                {
                    unlockdevicecoderespencmsg[i++] = unlockdevicecoderespdatamsg[ix];
                }
                #endregion execute web service for unlock code

                #region decrypt unlock code
                //decrypt unlock device code response message                    
                Token token = new Token();
                // Starts at TOKEN_NOT_PRESENT and is replaced by the result of Decrypt.
                Token.TOKEN_ERROR tokenErrorLatched = Token.TOKEN_ERROR.TOKEN_NOT_PRESENT;
                byte[] unlockdevicecodetoken = new byte[128];
                if ((tokenErrorLatched = token.Decrypt(unlockdevicecoderespencmsg, ref unlockdevicecodetoken)) != Token.TOKEN_ERROR.SUCCESS)
                {
                    // Any result other than SUCCESS is returned as its numeric enum value, so
                    // callers see the token error itself as the error code.
                    nErrorCode = (int)tokenErrorLatched;
                    sErrorMessage = "Failure to decrypt web service response";
                    logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                    return false;
                }
                #endregion decrypt unlock code

                #region decrypt unlock device pki response message
                // The result of decoding the decrypted block decides the return value; the timing
                // is logged whether or not decoding succeeded.
                bool bValue = PkiServiceProxyUtilities.DecryptPkiResponseForUnlockDeviceCode(unlockdevicecodetoken,
                    out sUnlockCode, out sLockCode4, out sApcCode, out sBluetoothAddress, out sServicePasscode);
                #endregion decrypt unlock device pki response message
                performancetimer.Stop();
                double duration = performancetimer.Duration;
                string sDuration = string.Format("Total Time for <RetrieveUnlockCodeFor> IMEI <{0}> is {1} sec",
                    sImei, duration.ToString("F",CultureInfo.InvariantCulture));
                logger.LogMessage(LogGroup, methodname, sDuration, TraceEventType.Information, AddTimeToLogMessage);
                
                return bValue;
            }
            finally
            {
                logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);             
            }
        }

        /// <summary>
        /// Retrieve DBS response for given user id and imei number
        /// switch dongle, change group id and group key triggered by imei change if needed/configured
        /// used by mission to make end-to-end web service call for sl5x fy8 & later devices
        /// </summary>
        /// <param name="sUserId">Person entering data into products</param>
        /// <param name="productiontype">true for SERV_PROD, false for SERV_TEST</param>
        /// <param name="sOldImei">current imei of the device</param>
        /// <param name="sNewImei">new imei of the device</param>
        /// <param name="sClientRequestType">request type supported by web service</param>
        /// <param name="sPasswordChangeReq">Set to no by default, set to "Yes" on certain specific devices</param>
        /// <param name="dbsRequest">Client DBS request message</param>
        /// <param name="bReadSubsidyLock">true/false indicator to retrieve subsidy lock</param>
        /// <param name="sSubsidyLock">subsidy lock code retrieved from dbs server</param>
        /// <param name="dbsResponse">Client DBS response message</param>
        /// <param name="nDbsResponseSize">Client DBS response messge size</param>
        /// <param name="ServerId">identifies the pki service that serviced this request</param>
        /// <param name="nErrorCode">Numeric error code > 0 if error</param>
        /// <param name="sErrorMessage">Detailed information on error</param>
        /// <returns>bool success/failure</returns>
        public bool RetrieveDbsResponseFor(string sUserId, bool productiontype, string sOldImei, string sNewImei, string sClientRequestType, string sPasswordChangeReq, byte[] dbsRequest, string logId, out bool bReadSubsidyLock, out string sSubsidyLock, out byte[] dbsResponse, out int nDbsResponseSize, out string ServerId, out int nErrorCode, out string sErrorMessage)
        {
        	RemoteDebugger logger = RemoteDebugger.CreateLoggingProxy();
        	String methodname = MethodBase.GetCurrentMethod().Name;
        	logger.LogMessage(LogGroup, methodname, "enter...", TraceEventType.Information, AddTimeToLogMessage);

			// Logged before and after taking the lock, so the time spent waiting for another
			// caller shows in the log.
			logger.LogMessage(LogGroup, methodname, "waiting for dbs execute lock...", TraceEventType.Information, AddTimeToLogMessage);
            // Only one DBS or DRM exchange runs at a time across all callers, since the lock
            // object is static.
            lock (_proxyexecutedbslock)
            {
				logger.LogMessage(LogGroup, methodname, "acquired dbs execute lock...", TraceEventType.Information, AddTimeToLogMessage);
				try
				{
					PerformanceTimer performancetimer = new PerformanceTimer();
					performancetimer.Start();
					logger.LogMessage(LogGroup, methodname, string.Format("retrieve dbs response for Old IMEI {0}, New Imei {1}, Client Request Type {2}, Password Change Req {3}",
						sOldImei, sNewImei, sClientRequestType, sPasswordChangeReq),
						TraceEventType.Information, AddTimeToLogMessage);

					#region init message parameters
					// Outputs are reset first, so a caller never sees values left from an earlier
					// call; nErrorCode is set later on every path.
					dbsResponse = null;
					nDbsResponseSize = 0;
					sErrorMessage = string.Empty;
					sSubsidyLock = string.Empty;
					bReadSubsidyLock = false;
					ServerId = string.Empty;
					#endregion init message parameters

					#region validate message parameters
					StringBuilder validateinputsb = new StringBuilder("");
					if (String.IsNullOrEmpty(sUserId)) { validateinputsb.Append("Userid "); }
					if (String.IsNullOrEmpty(sOldImei)) { validateinputsb.Append("Old Imei "); }
					if (String.IsNullOrEmpty(sNewImei)) { validateinputsb.Append("New Imei "); }
					if (String.IsNullOrEmpty(sClientRequestType)) { validateinputsb.Append("Client Request Type "); }
					if (String.IsNullOrEmpty(sPasswordChangeReq)) { validateinputsb.Append("Password Change Request "); }
					if (dbsRequest == null) { validateinputsb.Append("Dbs Request Param "); }
					if (validateinputsb.Length > 0)
					{
						nErrorCode = -2;
						sErrorMessage = "Invalid input param(s) " + validateinputsb.ToString();
						logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
						return false;
					}
					#endregion validate message parameters

					#region services imei override
					// The override is applied after validation, so callers must still supply
					// non-empty IMEIs even when this setting replaces them.
					if (!String.IsNullOrEmpty(imeiToUse))
					{
						sOldImei = imeiToUse;
						sNewImei = imeiToUse;
						logger.LogMessage(LogGroup, methodname, string.Format("Imei to use is set in configuration, using Old IMEI {0}, New Imei {1}",
							sOldImei, sNewImei), TraceEventType.Information, AddTimeToLogMessage);
					}
					#endregion services imei override

                    // A transport is rebuilt and connected only when none exists; an existing
                    // transport is used as it is, with no new connect.
                    if(pkiTransport == null)
                    {
                        int iPkiAttempt = 0;
                        do
                        {
                            pkiTransport = CreatePkiCommInterface();
                            if (pkiTransport != null)
                            {
                                break;
                            }
                            ++iPkiAttempt;
                        } while (iPkiAttempt < maxDbsRetry);
                        if(pkiTransport == null)
                        {
                            nErrorCode = -10;
                            sErrorMessage = "PKITransport is unavailable";
                            logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
                            return false;
                        }
                        PkiType pkitype = PkiType.DBS;
                        // Request type "0x05" connects as PKI; every other request type connects
                        // as DBS.
                        if (sClientRequestType.Equals(@"0x05"))
                            pkitype = PkiType.PKI;
                        // A failed connect returns -12 along with the message the transport gave.
                        bool bpkiok = pkiTransport.Connect(pkitype, logger, out sErrorMessage);
                        if (ConnectionStatus != null)
                        {
                            ConnectionStatus("PKI", bpkiok);
                        }
                        if (!bpkiok)
                        {
                            nErrorCode = -12;
                            logger.LogMessage(LogGroup, methodname, "unable to connect to pki server", TraceEventType.Error, AddTimeToLogMessage);
                            return false;
                        }
                    }

					#region build dbs|drm request message
					string sLocalIpAddress = String.Empty;
					string sMascId = String.Empty;
					string sSourceType = String.Empty;
					string sBenchId = String.Empty;

					int iDbsAttempt = 0;
					byte[] dbssignedrequestmsg = null;
					// Overwritten by every signing attempt and reported in the error message when
					// all attempts fail.
					Token.TOKEN_ERROR tokenError = Token.TOKEN_ERROR.SOCKET_NOT_OPEN;
					string logVariantStr = "Dbs";
					do
					{
						// Attempts after the first wait one second, as in CheckPkiDongle.
						if (iDbsAttempt > 0)
						{
							System.Threading.Thread.Sleep(1000);
						}

						// "0x05" is signed as a DRM message and every other request type as a DBS
						// message; logVariantStr names the kind in the failure message.
						if (sClientRequestType.Equals(@"0x05"))
						{
							logVariantStr = "Drm";
							dbssignedrequestmsg = pkiTransport.BuildDrmSignedMessage(dbsRequest, sUserId, productiontype, out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError);
						}
						else
						{
							dbssignedrequestmsg = pkiTransport.BuildDbsSignedMessage(dbsRequest, sUserId, productiontype, out sMascId, out sLocalIpAddress, out sSourceType, out sBenchId, out tokenError);
						}

						if (dbssignedrequestmsg != null)
						{
							break;
						}
					} while (++iDbsAttempt < maxDbsRetry);

					// -7 means signing still failed after all attempts, and the message carries
					// the last token error.
					if (dbssignedrequestmsg == null)
					{
						nErrorCode = -7;
						sErrorMessage = String.Format("Failure to build {0} Signed Message, reason {1}", logVariantStr, tokenError.ToString());
						logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
						return false;
					}
					#endregion build dbs|drm request message

					#region services imei password subsidy lock regenerate
					// Needs all three: the setting is "yes" in any case, the request type is
					// exactly "0x01", and the dongle is a web dongle; otherwise the caller's
					// password change request is sent unchanged.
					if (regenerateSubsidyLock.Equals(@"yes", StringComparison.OrdinalIgnoreCase) && sClientRequestType.Equals(@"0x01") && isWebDongle)
					{
					    sPasswordChangeReq = "0x01";
					    logger.LogMessage(LogGroup, methodname, string.Format("setting password change req to 0x01, Read Subsidy Lock to 0x01"),
							TraceEventType.Information, AddTimeToLogMessage);
					}
					#endregion services imei password change subsidy lock regenerate

					#region execute web service for dbs|drm response

					byte[] dbsresponsedata = null;
					// The attempt counter is reused, so sending gets its own maxDbsRetry attempts
					// apart from the signing ones.
					iDbsAttempt = 0;
					do
					{
						// The transport sets ServerId, nErrorCode and sErrorMessage on every
						// attempt, so after the loop they hold the values from the last attempt
						// made.
						dbsresponsedata = pkiTransport.ExecuteDbsRequest(sLocalIpAddress, sMascId, sClientRequestType, productiontype, sOldImei, sNewImei, sPasswordChangeReq, dbssignedrequestmsg, logId, out ServerId, out nErrorCode, out sErrorMessage);
						if (sClientRequestType.Equals(@"0x00"))
						{
							// For request type "0x00" on a web dongle, error 8011 makes the later
							// attempts send the new IMEI as the old IMEI as well.
							if (nErrorCode == 8011 && isWebDongle)
							{
								logger.LogMessage(LogGroup, methodname, string.Format("error code 8011 is returned, changing old imei {0} to match new imei {1} in subsequent requests",
									sOldImei, sNewImei), TraceEventType.Error, AddTimeToLogMessage);
								sOldImei = sNewImei;
							}
						}

						// There is no pause between send attempts, unlike the signing loop.
						if (dbsresponsedata != null)
						{
							break;
						}
					} while (++iDbsAttempt < maxDbsRetry);

					// Success is judged by the last error code being zero; a non-zero code with no
					// message becomes -9 with a generic message.
					if (nErrorCode != 0)
					{
						if (String.IsNullOrEmpty(sErrorMessage))
						{
							nErrorCode = -9;
							sErrorMessage = "Failure to make web service call";
						}
						logger.LogMessage(LogGroup, methodname, sErrorMessage, TraceEventType.Error, AddTimeToLogMessage);
						return false;
					}

					// The response size is simply the length of the returned array.
					nDbsResponseSize = dbsresponsedata.Length;
					dbsResponse = dbsresponsedata;
					
					#endregion execute web service for dbs|drm response

					logger.LogMessage(LogGroup, methodname, string.Format("success. IMEI <{0}> sClientRequestType <{1}>, server data length {2}",
						sNewImei, sClientRequestType, nDbsResponseSize), TraceEventType.Information, AddTimeToLogMessage);
					performancetimer.Stop();
					double duration = performancetimer.Duration;
					string sDuration = string.Format("Total Time for <RetrieveDbsResponseFor> IMEI <{0}> sClientRequestType <{1}> is {2} sec",
						sNewImei, sClientRequestType, duration.ToString("F",CultureInfo.InvariantCulture));
					logger.LogMessage(LogGroup, methodname, sDuration, TraceEventType.Information, AddTimeToLogMessage);

					return true;
				}
				finally
				{
					logger.LogMessage(LogGroup, methodname, "exit...", TraceEventType.Information, AddTimeToLogMessage);
				}
			}
		}
    }
}
