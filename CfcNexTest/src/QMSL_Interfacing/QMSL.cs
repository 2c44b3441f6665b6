using System;
using System.Linq;
using System.Diagnostics;
using testapplication;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Serialization;

namespace QMSL_Interfacing
{
    public partial class QMSL
    {
        #region Constant Definitions
        public const int QMSL_GSM_MAX_TX_GAIN_STATES = 8;
        public const int QMSL_GSM_MAX_TX_CAL_CHANNELS = 3;
        public const int QMSL_GSM_MAX_RGI_STEPS = 32;
        public const int DIAG_NV_ITEM_DATA_SIZE = 128;
        public const int QMSL_NV_MANAGER_NV_ITEM_NAME_LENGTH = 50;
        public const uint QMSL_NV_MANAGER_PREDIST_CAL_TABLE_NUM = 2;
        public const int QMSL_GSM_MAX_PREDIST_SAMPLES = 64000;
        public const int QMSL_GSM_MAX_NON_IQ_PREDIST_SAMPLES = 512;
        public const int QMSL_NV_MANAGER_PREDISTORTION_CAL_AMAM_AMPM_TABLE_SIZE = 64;
        public const uint QLIB_COM_AUTO_DETECT = 0xFFFF;
        public const int QMSL_NV_MANAGER_COMPRESSED_VALUE_MAX_SIZE = 3800;
        public const int QMSL_GSM_MAX_PCL_STEPS = 16;
        public const int QMSL_NV_MANAGER_ENH_CAL_DIG_GAIN_TABLE_SIZE = 64;
        public const int QMSL_NV_MANAGER_POLAR_CAL_AMAM_TABLE_SIZE = 64;
        public const int QMSL_GSM_NUM_DAC_AMAM_TABLE = 128;
        public const int QMSL_GSM_RGI_PYLD_SIZE = 37;
        public const int QMSL_GSM_PMEAS_PYLD_SIZE = 69;
        public const int QMSL_GSM_DPD_AMAM_PYLD_SIZE = 260;
        public const int QMSL_GSM_DPD_AMPM_PYLD_SIZE = 260;
        public const int QMSL_GSM_PwrErr_PCL_PYLD_SIZE = 36;
        public const int GSM_TX_CAL_NV_REV0_MAX_PAYLOAD_SIZE = 5680;
        public const int GSM_TX_CAL_NV_REV0_NUM_BYTES_IN_PAYLOAD_HEADER = 14;
        public const int GSM_TX_CAL_NV_REV0_NUM_BYTES_CHANSIZE = 1;
        public const int GSM_TX_CAL_NV_REV0_NUM_BYTES_CHAN = 2;
        public const int GSM_TX_CAL_NV_REV0_NUM_BYTES_AMAM_MAX = 2;
        public const int GSM_TX_CAL_NV_REV0_NUM_BYTES_RGI_PRED = 1;
        public const int GSM_TX_CAL_NV_REV0_NUM_BYTES_VERSION = 2;
        public const int GSM_TX_CAL_NV_REV0_NUM_BYTES_NUMELEM = 2;

        public const uint QLIB_COM_NULL = 0xFFFE;
        #endregion

        public const string QPST_FILE_NAME = "QPSTConfig";
        public const uint DEFAULT_QPST_COM_PORT = 40001;

        static QMSL_UserDefinedFlushTxRxBridgeDelegate UserDefinedFlushTxRxBridgeHandler;
        static QMSL_UserDefinedSendBridgeDelegate UserDefinedSendBridgeHandler;
        static QMSL_UserDefinedReceiveBridgeDelegate UserDefinedReceiveBridgeHandler;
        static QMSL_AsyncMessageBridgeDelegate AsyncMessageBridgeHandler;

        static QMSL_UserDefinedFlushTxRxClientDelegate UserDefinedFlushTxRxClientHandler;
        static QMSL_UserDefinedSendClientDelegate UserDefinedSendClientHandler;
        static QMSL_UserDefinedReceiveClientDelegate UserDefinedReceiveClientHandler;

        public static bool IsQmslConnectionEstablished
        {
            // The connection state is tracked only by this handle, so every connect path must
            // assign qmslResource and every disconnect path must reset it to IntPtr.Zero.
            get { return qmslResource != IntPtr.Zero; }
        }

        #region QMSL API Calls
        private static void Log(string group, string message, TraceEventType eventType)
        {
            // Logging is skipped while no handler has been set, for example before the first
            // connect.
            if (LoggingHandler != null)
            {
                LoggingHandler("QMSL", group, message, eventType);
            }
        }

        /// <summary>
        /// This will set the Library mode to either Server or PhoneMS.  Please check log for more info.
        /// </summary>
        /// <param name="libraryMode">Library Type to use.  QMSL or QPST.</param>
        public static void QLIB_SetLibraryMode(LibraryModeType libraryMode)
        {
            // The library mode can only change while nothing is connected, so the open connection
            // is closed before switching. Asking for the mode that is already loaded does nothing
            // and keeps the connection open.
            if (libraryMode != QLIB_GetLibraryMode())
            {
                QLIB_DisconnectServer();
                QMSL_ILBridge._QLIB_SetLibraryMode((byte)libraryMode);
            }
        }

        /// <summary>
        /// Gets the library mode (via string parse of the library version string) that is currently loaded.  Will either be QPST or QPHONEMS.
        /// </summary>
        /// <returns>Library Type loaded.  Either QPST or QPHONEMS.</returns>
        public static LibraryModeType QLIB_GetLibraryMode()
        {
            // The mode is taken from the version text, so any version string containing "QPST"
            // counts as QPST mode. Every call also repeats the wrapper version check in
            // QLIB_GetLibraryVersion.
            if (QLIB_GetLibraryVersion().Contains("QPST"))
            {
                return LibraryModeType.QPST;
            }
            return LibraryModeType.QPHONEMS;
        }

        /// <summary>
        /// <para>Connects to one of the communication servers running on the host computer.  When connecting to QPST server, a successful connection does not guarantee the QCN files are compatible with the connecting phone.  Only local port COM1 is supported on the host computer.  User must also check QLIB_IsPhoneConnected() to verify the phone is properly connected.</para>
        /// <para>Set library mode by calling QLIB_SetLibraryMode() before calling this API.  Default mode is phoneMS.  Please check the QPST documentation to see if additional setup is required for QPST server.</para>
        /// </summary>
        /// <param name="comPort">COM port number, one of these distinct values: QLIB_COM_1, QLIB_COM_2, QLIB_COM_3, QLIB_COM_4, QLIB_COM_5, QLIB_COM_6, QLIB_COM_7, QLIB_COM_8, QLIB_COM_9, QLIB_COM_10, QLIB_COM_11, QLIB_COM_12, QLIB_COM_13, QLIB_COM_14, QLIB_COM_15, QLIB_COM_16, QLIB_COM_17, QLIB_COM_18, QLIB_COM_19, QLIB_COM_20, QLIB_COM_21, QLIB_COM_22, QLIB_COM_23, QLIB_COM_24, QLIB_COM_25, QLIB_COM_26, QLIB_COM_27, QLIB_COM_28, QLIB_COM_29, QLIB_COM_30, QLIB_COM_31, QLIB_COM_32, QLIB_COM_33, QLIB_COM_34, QLIB_COM_35, QLIB_COM_36, QLIB_COM_37, QLIB_COM_38, QLIB_COM_39, QLIB_COM_40, QLIB_COM_NULL, QLIB_COM_AUTO_DETECT</param>
        /// <param name="loggingHandler">LoggingHandlerType to receive QMSL_Interfacing log messages.</param>
        /// <returns>Pointer to the phoneMs or server resource where commands and responses are sent. IntPtr.Zero is returned if there is a problem connecting.</returns>
        public static IntPtr QLIB_ConnectServer(uint comPort, LoggingHandlerType loggingHandler)
        {
            LibraryModeType libraryMode = QLIB_GetLibraryMode();
            // Connecting to a different port while a connection is open first closes it.
            // Connecting again to the same port keeps the existing resource and returns it without
            // reconnecting.
            if (IsQmslConnectionEstablished && (comPort != ConnectedComPort))
            {//We need to disconnect because the server is already connected, but we want to connect to a different comport.
                QLIB_DisconnectServer();
            }

            if (!IsQmslConnectionEstablished)
            {
                // The logging handler is replaced only when a new connection is attempted. A call
                // that reuses an open connection keeps the earlier handler.
                LoggingHandler = loggingHandler;

                // In QPST mode the library needs the QPST server process running. Without this
                // check the connect call is skipped and IntPtr.Zero is returned.
                if (libraryMode == QMSL_Interfacing.LibraryModeType.QPST && !QMSL.IsQpstServerRunning())
                {
                    QMSL.Log("Connect", string.Format("Failed to connected to QMSL on com port {0} in QPST server mode because QPST server is not running.", comPort), TraceEventType.Error);
                    return IntPtr.Zero;
                }

                qmslResource = QMSL_ILBridge._QLIB_ConnectServer(comPort);
                if (qmslResource != IntPtr.Zero)
                {
                    ConnectedComPort = comPort;
                    QMSL.Log("Connect", string.Format("Successfully connected to QMSL on com port {0}.", comPort), TraceEventType.Information);
                }
                else
                {
                    QMSL.Log("Connect", string.Format("Failed to connected to QMSL on com port {0}.", comPort), TraceEventType.Error);
                }
            }

            return qmslResource;
        }

        public static byte QLIB_ConnectQpstServer(uint comPort, OnOffState loggingState, string logFilePath, LoggingHandlerType loggingHandler, bool checkIfDutConnected)
        {
            byte isPhoneConnectedState = 0;

            //Switches to the QPST library if it is not already loaded.
            QLIB_SetLibraryMode(LibraryModeType.QPST);

            //Connect to QPST server on the given port.
            QLIB_ConnectServer(comPort, loggingHandler);
            // The result is read from qmslResource rather than from the return value. This gives
            // the same handle, including one that was already connected.
            if (qmslResource != IntPtr.Zero)
            {
                if (loggingState == OnOffState.On)
                {
                    //Set log file(s) for data sent to and received from the phone.
                    QLIB_SetLogFlags(QLIB_COM_AUTO_DETECT);

                    //Start logging all log messages to the log file(s).
                    QLIB_StartLogging(logFilePath);
                }
                else
                {
                    QLIB_SetLogFlags(0);
                }

                if (checkIfDutConnected)
                {
                    //Verify phone is connected and responding.
                    isPhoneConnectedState = QLIB_IsPhoneConnected();
                    // Only a status of exactly 1 counts as connected. Any other value throws, and
                    // when the check is skipped the method returns 0.
                    if (isPhoneConnectedState != 1)
                    {
                        throw new TestApplicationException(TestAppErrorCode.QMSL_FailedIsPhoneConnected, "", TraceEventType.Error);
                    }
                }
            }
            else
            {
                // A failed connection throws here, even though QLIB_ConnectServer itself only logs
                // the failure and returns IntPtr.Zero.
                throw new TestApplicationException(TestAppErrorCode.QMSL_ApiFunctionFailedDuringExecution,
                    string.Format("QLIB_ConnectServer failed to connect to COM port {0} using QPST server.  Check that the QPST server is configured with a vaid port to the DUT.", comPort),
                    TraceEventType.Error);
            }

            return isPhoneConnectedState;
        }

        /// <summary>
        /// Connect to server (QMSL/QPST) using user defined transport layer. Calling this function requires callback APIs, {QMSL_UserDefinedFlushTxRxClientDelegate(), QMSL_UserDefinedSendClientDelegate(), QMSL_UserDefinedReceiveClientDelegate()} to be implemented and passed to this library.
        /// </summary>
        /// <param name="flushTxRxHandler">User defined API for flushing the Tx/Rx direction communication buffers.</param>
        /// <param name="sendHandler">User defined API for sending request via transport layer.</param>
        /// <param name="receiveHandler">User defined API for receiving response via transport layer.</param>
        /// <param name="loggingHandler">LoggingHandlerType to receive QMSL_Interfacing log messages.</param>
        /// <returns>Pointer to the phoneMs or server resource where commands and responses are sent. IntPtr.Zero is returned if there is a problem connecting.</returns>
        public static IntPtr QLIB_ConnectServer_UserDefinedTransport(QMSL_UserDefinedFlushTxRxClientDelegate flushTxRxHandler, QMSL_UserDefinedSendClientDelegate sendHandler, QMSL_UserDefinedReceiveClientDelegate receiveHandler, LoggingHandlerType loggingHandler)
        {
            LoggingHandler = loggingHandler;

            //The following is used to force the QMSL library to be loaded immeidately.  This is needed because we have bridge delegates that need thefunction pointer to be valid, and the function pointer isn't valid until the library is loaded.  We are assuming that QMSL will be the library loaded and used, but we are make no garantees that it will be the library loaded, because we can't guarantee nobody else is using the library at the time this function is called.
            //This function does nothing except force the library to be loaded, by calling a QMSL API.
            QLIB_GetLibraryVersion();

            // The client handlers are stored statically because the bridge callbacks are static
            // and read these fields on every send, receive and flush. A second call to this method
            // replaces them for every callback from then on.
            UserDefinedFlushTxRxClientHandler = new QMSL_UserDefinedFlushTxRxClientDelegate(flushTxRxHandler);
            UserDefinedSendClientHandler = new QMSL_UserDefinedSendClientDelegate(sendHandler);
            UserDefinedReceiveClientHandler = new QMSL_UserDefinedReceiveClientDelegate(receiveHandler);

            // The bridge delegates are kept in static fields so the garbage collector cannot
            // collect them while native code still holds their function pointers. If they were
            // locals, a later callback from the library could jump into freed memory.
            UserDefinedFlushTxRxBridgeHandler = new QMSL_UserDefinedFlushTxRxBridgeDelegate(UserDefinedFlushTxRxCallbackBridge);
            UserDefinedSendBridgeHandler = new QMSL_UserDefinedSendBridgeDelegate(UserDefinedSendCallbackBridge);
            UserDefinedReceiveBridgeHandler = new QMSL_UserDefinedReceiveBridgeDelegate(UserDefinedReceiveCallbackBridge);

            // The native library receives this buffer as the user context pointer and may hold it
            // for the life of the connection. It is freed only in QLIB_DisconnectServer, after the
            // native disconnect, so it must not be freed earlier.
            userHandle = Marshal.AllocHGlobal(4);
            Marshal.WriteInt32(userHandle, 0x5);

            QMSL.Log("Connect", "Connecting to QMSL in user defined transport mode.", TraceEventType.Information);
            // The send, receive and flush bridges are passed in a fixed order that the bridge
            // signature expects. The last two arguments are passed through unchanged.
            qmslResource = QMSL_ILBridge._QLIB_ConnectServer_UserDefinedTransport(userHandle, UserDefinedSendBridgeHandler, UserDefinedReceiveBridgeHandler, UserDefinedFlushTxRxBridgeHandler, 1, 1);
            if (qmslResource != IntPtr.Zero)
            {
                QMSL.Log("Connect", "Successfully connected to QMSL in user defined transport mode.", TraceEventType.Information);
            }
            else
            {
                QMSL.Log("Connect", "Failed to connected to QMSL in user defined transport mode.", TraceEventType.Error);
            }

            return qmslResource;
        }

        /// <summary>
        /// Disconnect from QMSL / QPST server.
        /// </summary>
        public static void QLIB_DisconnectServer()
        {
            if (IsQmslConnectionEstablished)
            {
                QMSL.Log("Connect", "Disconnecting from QMSL.", TraceEventType.Information);
                // The native disconnect must run while qmslResource still holds the live handle.
                // It is cleared right after, so IsQmslConnectionEstablished turns false and a
                // repeated disconnect does nothing.
                QMSL_ILBridge._QLIB_DisconnectServer(qmslResource);
                qmslResource = IntPtr.Zero;

                if (userHandle != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(userHandle);
                    userHandle = IntPtr.Zero;
                }
                // Zero marks that no COM port is connected. QLIB_ConnectServer compares against
                // this value to decide whether it must reconnect.
                ConnectedComPort = 0;
                QMSL.Log("Connect", "Successfully disconnected from QMSL.", TraceEventType.Information);
            }
        }

        public static void QLIB_ConfigureLibraryTextLogCallBack()
        {
            // The delegate is kept in a static field so its function pointer stays valid for as
            // long as the library may call it. This method should be called after a connection
            // exists, because it passes the current qmslResource.
            AsyncMessageBridgeHandler = new QMSL_AsyncMessageBridgeDelegate(AsyncMessage);
            QMSL_ILBridge._QLIB_ConfigureLibraryTextLogCallBack(qmslResource, AsyncMessageBridgeHandler);
        }

        public static string QLIB_GetLibraryVersion()
        {
            //gets Library version of QMSL library loaded including native api version and wrapper dll version numbers 
            IntPtr pLibraryVersion = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            QMSL_ILBridge._QLIB_GetLibraryVersion(pLibraryVersion);
            String LibraryVersion = Marshal.PtrToStringAnsi(pLibraryVersion);
            // Each buffer is copied into a managed string before it is freed. Reading it after the
            // free would use released memory.
            Marshal.FreeHGlobal(pLibraryVersion);

            //gets version of wrapper dll (must match Library version from QLIB_GetLibraryVersion())
            IntPtr pWrapper_Dll_Version = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            QMSL_ILBridge._QMSL_Wrapper_Dll_Version(pWrapper_Dll_Version);
            String Wrapper_Dll_Version = Marshal.PtrToStringAnsi(pWrapper_Dll_Version);
            Marshal.FreeHGlobal(pWrapper_Dll_Version);

            // The version number is the text between the first " V" and the first comma. For
            // example, "Lib V6.0.12, build" gives "6.0.12". If either marker is missing, Substring
            // throws instead of returning a result.
            int start_index = LibraryVersion.IndexOf(" V") + 2;
            int end_index = LibraryVersion.IndexOf(",");

            String Version = LibraryVersion.Substring(start_index, end_index - start_index);
            // The comparison is an exact, culture-sensitive string match. Any difference from the
            // wrapper DLL version is treated as critical, because the marshalled structures and
            // signatures must match.
            if (Version.CompareTo(Wrapper_Dll_Version) != 0)
            {
                throw new testapplication.TestApplicationException(testapplication.TestAppErrorCode.QualcommQMSL_wrapperDLLversionMismatch,
                                                                   "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions are mismatched\n   QMSL version number = " + LibraryVersion + "\n   Wrapper Version number = " + Wrapper_Dll_Version,
                                                                   TraceEventType.Critical);
            }
            QMSL.Log("Version", string.Format("QMSL library version is {0}.", LibraryVersion), TraceEventType.Information);

            return LibraryVersion;
        }

        public static byte QLIB_IsPhoneConnected()
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            byte returnValue = QMSL_ILBridge._QLIB_IsPhoneConnected(qmslResource);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        public static byte QLIB_PauseDataReceive()
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            byte returnValue = QMSL_ILBridge._QLIB_PauseDataReceive(qmslResource);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        public static byte QLIB_ResumeDataReceive()
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            byte returnValue = QMSL_ILBridge._QLIB_ResumeDataReceive(qmslResource);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        public static byte QLIB_IsFTM_Mode(out byte isFtmMode)
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            // The value is set before the call so that a known value is sent when the native side
            // reads this ref argument.
            isFtmMode = 2;
            byte returnValue = QMSL_ILBridge._QLIB_IsFTM_Mode(qmslResource, ref isFtmMode);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        public static byte QLIB_ChangeFTM_ModeRuntime(byte ftmMode)
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            byte returnValue = QMSL_ILBridge._QLIB_ChangeFTM_ModeRuntime(qmslResource, ftmMode);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        public static byte QLIB_FTM_GET_ADC_VAL(UInt16 iADC_type, out UInt16 piADC_value)
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            // The out argument must be assigned before the call is made, and the native call
            // overwrites it.
            piADC_value = 0;
            byte returnValue = QMSL_ILBridge._QLIB_FTM_GET_ADC_VAL(qmslResource, iADC_type, out piADC_value);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;

        }

        public static byte QLIB_SendSync(Int16 iRequestSize, IntPtr piRequestBytes, ref Int16 piResponseSize, IntPtr piResponseBytes, Int64 iTimeout)
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            byte returnValue = QMSL_ILBridge._QLIB_SendSync(qmslResource, iRequestSize, piRequestBytes, ref piResponseSize, piResponseBytes, iTimeout);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        public static byte QLIB_SetLogFlags(uint uiLogFlags)
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);
            byte returnValue = QMSL_ILBridge._QLIB_SetLogFlags(qmslResource, uiLogFlags);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        public static byte QLIB_StartLogging(string logFile)
        {
            String methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(methodName, string.Format("Executing API '{0}'.", methodName), TraceEventType.Information);

            IntPtr logFilePtr = IntPtr.Zero;
            // The log path is converted to an ANSI string in unmanaged memory, so non-ANSI
            // characters in the path can change.
            logFilePtr = Marshal.StringToHGlobalAnsi(logFile);
            byte returnValue = QMSL_ILBridge._QLIB_StartLogging(qmslResource, logFilePtr);
            QMSL.Log(methodName, string.Format("API '{0}' has completed with status value of {1}.", methodName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);

            return returnValue;
        }

        #endregion

        //***********************************************
        // These are callback API bridge definitions. The QMSL_ILBridge.cs API uses the C function pointer as a 
        // parameter, and here we are calling them. 
        //***********************************************
        /// <summary>
        /// This is the flush tx/rx callback function bridge to the client application. The is no user context interpretation available.
        /// </summary>
        /// <param name="hQMSL_ContextID">QMSL Client server context</param>
        /// <param name="hUserContextID">User defined context ID</param>
        /// <returns>0 on success</returns>
        private static uint UserDefinedFlushTxRxCallbackBridge(IntPtr hQMSL_ContextID, IntPtr hUserContextID)
        {
            int returnValue = 0;

            // Any client status is ignored here, so a flush always reports zero. An exception from
            // the handler is not caught and propagates through the native callback.
            UserDefinedFlushTxRxClientHandler();

            return (uint)returnValue;
        }
        private static uint UserDefinedSendCallbackBridge(IntPtr hQMSL_ContextID, IntPtr hUserContextID, UInt32 iRequestSize, IntPtr piRequestBytes, out UInt32 piActualWriteSize)
        {
            int returnValue = 1;
            String errorMsg = string.Empty;

            // The request is copied byte by byte out of native memory before the client handler
            // runs. The handler therefore works only on a managed copy and never on the native
            // buffer.
            Byte[] requestByteArray = new byte[iRequestSize];
            // The written size starts at zero, so any failure path reports that nothing was sent.
            piActualWriteSize = 0;
            try
            {
                for (int i = 0; i < (int)iRequestSize; i++)
                {
                    requestByteArray[i] = Marshal.ReadByte(piRequestBytes, i);
                }

                // The client reports its status through returnValue. Only zero counts as success,
                // and only then is the full request size reported as written.
                UserDefinedSendClientHandler((int)-1, requestByteArray, (int)(5000), out errorMsg, out returnValue);

                if (returnValue == 0)
                {
                    // The whole request is reported as written, even if the client sent only part
                    // of it.
                    piActualWriteSize = iRequestSize;
                }
                else
                {
                    returnValue = 29;
                }

            }
            catch (Exception ex)
            {
                // Any exception with a non-empty message replaces the client status. An exception
                // with an empty message leaves the last status that was set.
                if (!string.IsNullOrEmpty(ex.Message))
                {
                    returnValue = 310;
                }
            }

            return (uint)returnValue;
        }
        private static uint UserDefinedReceiveCallbackBridge(IntPtr hQMSL_ContextID, IntPtr hUserContextID, ref UInt32 piResponseSize, IntPtr piResponseBytes)
        {
            int returnValue = 1;
            int size = (int)piResponseSize;
            String errorMsg = string.Empty;
            byte[] response = null;

            try
            {
                UserDefinedReceiveClientHandler((int)(-1), (int)(10000), size, out response, out errorMsg, out returnValue);

                if (returnValue == 0)
                {
                    // The response is copied into the native buffer at its full managed length.
                    // The client handler must return no more bytes than the size it was given, or
                    // the write goes past the buffer.
                    for (int counter = 0; counter < response.Length; counter++)
                    {
                        Marshal.WriteByte(piResponseBytes, counter, response[counter]);
                    }
                    // On success the reported size becomes the real response length, which may be
                    // smaller than the capacity that was passed in.
                    piResponseSize = (UInt32)(response.Length);
                }
                else
                {
                    returnValue = 30;
                    // On failure or on an exception the size is set to zero, so the library sees
                    // no data.
                    piResponseSize = 0;
                }
            }
            catch (Exception)
            {
                returnValue = 310;
                piResponseSize = 0;
            }

            return (uint)returnValue;
        }
        private static void AsyncMessage(UInt16 iMessageSize, IntPtr iMessageBuffer, IntPtr hContextID)
        {
            String Message = string.Empty;

            if (iMessageBuffer != IntPtr.Zero)
            {//Message buffer was passed to us from QMSL API
                // PtrToStringAuto reads the buffer as Unicode on the Windows platforms this
                // targets. A null buffer shows an empty message.
                Message = Marshal.PtrToStringAuto(iMessageBuffer);
            }

            // The message box is modal and blocks whichever thread the library calls back on until
            // the user closes it.
            MessageBox.Show(Message);

        }

        #region QMSL API Calls
        #region Execute QMSL APIs with Strings (non-typesafe, parameter types must match API dll as documented in API 
        /// <summary>
        /// This API will execute the QLIB API function identified by the 'apiName' parameter using the passed in 
        /// API parameter input values specified by the 'apiCallParameters'.  This API also returns the all of the API output 
        /// parameters used by the QLIB API function.  If the API return value is not byte, this 
        /// API returns 0.  The returned results of an API are logged through the logging handler.
        /// </summary>
        /// <param name="apiName">The name of the QMSL dll API function to be called.</param>
        /// <param name="apiOutParameters">An object[] of the output parameters that were returned from the underlying API call.</param>
        /// <param name="apiCallParameters">An object[] containing the list of input parameters for the API function.  This object array
        /// must exactly match the number and types (in order) of parameters the underlying API expects.  This must exactly match the 
        /// underlying API or the results are unpredictable.</param>
        /// <returns>The byte status value returned from the underlying API call.</returns>
        public static byte Execute(string apiName, out object[] apiOutParameters, params object[] apiCallParameters)
        {
            byte returnValue = 0;
            string errorMessge = null;
            object[] apiCallInParameters = null;
            // Every bridge method takes the resource handle as its first argument. The caller's
            // parameters are therefore shifted up by one position, and a null params array gives a
            // call with only the handle.
            int inParamsArrayLength = 1; //QMSL always has at least 1 input parameter (pQmslResource)
            Object rValue = null;
            // Bridge methods are named with a leading underscore. For example, apiName
            // "QLIB_IsPhoneConnected" looks up "_QLIB_IsPhoneConnected".
            string methodName = string.Format("_{0}", apiName);

            //Logging Start
            QMSL.Log("Start", "==========================================================================================================================================================================", TraceEventType.Information);
            QMSL.Log(apiName, string.Format("Executing API '{0}'.", apiName), TraceEventType.Information);
            //End Logging Start 

            //----------------------------------------
            // Check for null parameters
            //----------------------------------------
            if (apiCallParameters != null)
            {
                inParamsArrayLength = apiCallParameters.Length + 1;
            }

            //----------------------------------------
            // Get the method info for the API using 
            // the passed in API name and check if the
            // call is supported
            //----------------------------------------
            MethodInfo methodInfo = typeof(QMSL_ILBridge).GetMethod(methodName);
            if (methodInfo == null)
            {
                errorMessge = string.Format("QMSL API function '{0}' is not supported because it does not exist in QMSL_ILBridge class.", methodName);
                QMSL.Log(apiName, errorMessge, TraceEventType.Critical);
                throw new TestApplicationException(TestAppErrorCode.QMSL_ApiFunctionNotSupported, errorMessge, TraceEventType.Critical);
            }

            //----------------------------------------
            // Parse the call input parameters into an
            // object array and place the qmslResource
            // as the first parameter.  All calls will
            // automatically include the pQmslResource
            // as the first parameter.  
            //----------------------------------------
            apiCallInParameters = new object[inParamsArrayLength];
            apiCallInParameters[0] = qmslResource;
            for (int index = 1; index < inParamsArrayLength; index++)
            {
                apiCallInParameters[index] = apiCallParameters[index - 1];
            }

            //----------------------------------------
            // Execute the method API function
            // with the specified input parameters
            //----------------------------------------
            try
            {
                // Invoke writes ref and out results back into apiCallInParameters. The out
                // parameters are read from that array afterwards.
                rValue = methodInfo.Invoke(null, apiCallInParameters);
            }
            catch (Exception e)
            {
                errorMessge = string.Format("QMSL API function '{0}' failed during the function execution.  The following exception was throw:\r\n{1}", methodName, e.ToString());
                QMSL.Log(apiName, errorMessge, TraceEventType.Error);
                // Exceptions from the invoked call arrive wrapped in TargetInvocationException.
                // The full text is logged, and a single error code is thrown in its place.
                throw new TestApplicationException(TestAppErrorCode.QMSL_ApiFunctionFailedDuringExecution, errorMessge, TraceEventType.Error);
            }

            //----------------------------------------
            // Get all API parameters that are have 
            // parameter attributes [Out] or "ref',
            // as these are parameters that have been
            // modified
            //----------------------------------------
            setApiOutParameters(methodInfo, apiCallInParameters, out apiOutParameters);


            //----------------------------------------
            // If the return value is not of type byte,
            // the function won't work.  The return must
            // be byte in order to be successfull.
            //----------------------------------------
            if (rValue is byte)
            {
                returnValue = (byte)rValue;
            }

            //Logging End
            QMSL.Log(apiName, string.Format("API '{0}' has completed with status value of {1}.", apiName, returnValue), TraceEventType.Information);
            QMSL.Log("End", "==========================================================================================================================================================================", TraceEventType.Information);
            //End Logging End 

            return returnValue;
        }


        /// <summary>
        /// Parses the parameters into 'out' parameters, if the method parameter attribute is out or the method parameter is passed as a 'ref' type
        /// </summary>
        /// <param name="methodInfo"></param>
        /// <param name="invokedParameters"></param>
        /// <param name="outParameters"></param>
        private static void setApiOutParameters(MethodInfo methodInfo, object[] invokedParameters, out object[] outParameters)
        {
            int parameterIndex = 0;
            int outParameterIndex = 0;

            outParameters = null;

            //---------------------------------------------------
            // if there were not parameters, return null
            //---------------------------------------------------
            if (invokedParameters == null)
            {
                return;
            }

            //---------------------------------------------------
            // Find parameters that have out attributes or are
            // passed by reference
            //---------------------------------------------------
            foreach (ParameterInfo pInfo in methodInfo.GetParameters())
            {
                // Ref and out parameters are copied in the order they appear. Their positions in
                // outParameters do not match their positions in the argument list.
                if ((pInfo.IsOut == true) || (pInfo.ParameterType.IsByRef == true))
                {
                    if (outParameters == null)
                    {
                        // The array is sized for every caller argument, so entries that are not
                        // ref, out or IntPtr stay null at the end. If no parameter qualifies,
                        // outParameters stays null.
                        outParameters = new object[invokedParameters.Length - 1];
                    }

                    outParameters[outParameterIndex] = invokedParameters[parameterIndex];

                    outParameterIndex++;
                }

                /**
                * the IntPtr parameters are used to pass strings and variable size values such as arrays to the QMSL api functions.  
                * IntPtrs are unmanaged and must be marshalled to managed values in order to get the correct returned value as a string.
                */
                else if (invokedParameters[parameterIndex] is IntPtr && parameterIndex > 0)  //skip hqmslResource (index==0) since that is not an output parameter
                {
                    if (outParameters == null)
                    {
                        outParameters = new object[invokedParameters.Length - 1];
                    }

                    outParameters[outParameterIndex] = Marshal.PtrToStringAnsi((IntPtr)(invokedParameters[parameterIndex]));
                    outParameterIndex++;
                }

                parameterIndex++;
            }
        }
        #endregion Execute QMSL APIs with Strings (non-typesafe, parameter types must match API dll as documented in API

        /// <summary>
        /// Calls the underlying dll function QMSL_Verify_StructureSize to ensure that the managed structure size and unmanaged structure size are 
        /// the same.  It is critical for the structure sizes to be the same or values in the structures will be corrupted.
        /// </summary>
        /// <param name="ManagedStructureName">the structure name to be passed to the QMSL dll function QMSL_Verify_StructureSize</param>
        /// <param name="iManagedSize">the managed side size of the structure.</param>
        /// <param name="iUnmanagedSize">the unmanaged size of the structure</param>
        /// <returns>the result of calling QMSL_Verify_StructureSize</returns>
        protected static int VerifyStructureSize(string ManagedStructureName, int iManagedSize, ref int iUnmanagedSize)
        {
            int result = -1;
            IntPtr pStructureNameString = IntPtr.Zero;

            pStructureNameString = Marshal.StringToHGlobalAnsi(ManagedStructureName);
            result = QMSL_ILBridge._QMSL_Verify_StructureSize(pStructureNameString, iManagedSize, ref iUnmanagedSize);
            // The name buffer is freed right after the call, so the native side must not keep the
            // pointer.
            Marshal.FreeHGlobal(pStructureNameString);

            return result;
        }

        #region Helper Methods
        #region Qpst Server Helper Methods
        public static string StartQpstServer()
        {
            String errorMessage = null;

            if (!IsQpstServerRunning())
            {
                // The 32-bit Program Files folder is tried first, then the native one. If neither
                // exists, the failure is returned as text instead of thrown.
                string qpstPath = @"C:\Program Files (x86)\Qualcomm\QPST\bin\" + QPST_FILE_NAME + ".exe";
                try
                {
                    if (!File.Exists(qpstPath))
                    {
                        qpstPath = @"C:\Program Files\Qualcomm\QPST\bin\" + QPST_FILE_NAME + ".exe";
                        if (!File.Exists(qpstPath)) //do not log error.  Handled by caller and exception is thrown
                            throw new System.IO.FileNotFoundException(string.Format("Cannot find QPST server exe file '{0}.exe'.  Please check to make sure QPST and QDART are installed on this PC.", QPST_FILE_NAME), qpstPath);
                    }
                    Process p = new Process();
                    p.StartInfo.FileName = qpstPath;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.CreateNoWindow = true;
                    // The method does not wait for the server to finish starting.
                    // IsQpstServerRunning may still return false for a short time after this call.
                    p.Start();
                }
                catch (Exception e)
                {
                    errorMessage = "Error starting QPST server process:  " + e.Message;
                }

            }

            // A null result means the server was already running or was started. Otherwise the
            // result holds the error text.
            return errorMessage;
        }

        public static bool IsQpstServerRunning()
        {
            // The lookup is by process name without the extension, so a process with the same name
            // from any location counts as running.
            Process[] pname = Process.GetProcessesByName(QPST_FILE_NAME);
            if (pname == null || pname.Length == 0)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region NVManager API Helpers
        public static byte QLIB_RFCAL_GSM_Tx_DA_Cal_Results(UInt16 iNvModeId, ref QMSL_GSM_DA_Cal_Result aGSM_DA_Cal, ref QMSL_GSM_DA_Cal_NV_Chan_struct aGSM_DA_Cal_NV, byte bCachedByNVManager)
        {
            byte bReturnValue;
            int iTemp = System.Runtime.InteropServices.Marshal.SizeOf(aGSM_DA_Cal);

            int unmanagedSize_of_DA_Cal = int.MinValue;

            int sizeof_DA_Cal_NV = System.Runtime.InteropServices.Marshal.SizeOf(aGSM_DA_Cal_NV);

            int unmanagedSize_of_DA_Cal_NV = int.MinValue;

            // The managed and native sizes of both structures are checked before anything is
            // marshalled. Copying into a layout with a different size would corrupt memory or
            // fields.
            if ((VerifyStructureSize(typeof(QMSL_GSM_DA_Cal_Result).Name, iTemp, ref unmanagedSize_of_DA_Cal) != 0) || (VerifyStructureSize(typeof(QMSL_GSM_DA_Cal_NV_Chan_struct).Name, sizeof_DA_Cal_NV, ref unmanagedSize_of_DA_Cal_NV) != 0))
            {
                throw new TestApplicationException(TestAppErrorCode.QualcommQMSL_StructSiseMismatch, "Qualcomm QMSL dll version and QMSL_NativeInterface wrapper versions size of DA Structures are MISMATCHED",
                    TraceEventType.Critical);
            }
            else
            {
                IntPtr pGSM_DA_Cal_NV_Managed = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof_DA_Cal_NV);
                IntPtr pGSM_RF_Cal_Result_Managed = System.Runtime.InteropServices.Marshal.AllocHGlobal(iTemp);

                try
                {
                    // The false argument is correct because both buffers are freshly allocated and
                    // hold no earlier structure whose fields would need to be freed.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(aGSM_DA_Cal, pGSM_RF_Cal_Result_Managed, false);
                    System.Runtime.InteropServices.Marshal.StructureToPtr(aGSM_DA_Cal_NV, pGSM_DA_Cal_NV_Managed, false);

                    bReturnValue = QMSL_ILBridge._QLIB_RFCAL_GSM_Tx_DA_Cal_Results(qmslResource, iNvModeId, pGSM_RF_Cal_Result_Managed, pGSM_DA_Cal_NV_Managed, bCachedByNVManager);

                    // Only the NV structure is read back after the call. Changes the native code
                    // makes to aGSM_DA_Cal are not copied back to the caller.
                    aGSM_DA_Cal_NV = (QMSL_GSM_DA_Cal_NV_Chan_struct)(System.Runtime.InteropServices.Marshal.PtrToStructure(pGSM_DA_Cal_NV_Managed, typeof(QMSL_GSM_DA_Cal_NV_Chan_struct)));
                }
                finally
                {
                    // DestroyStructure frees any memory that StructureToPtr allocated for fields,
                    // and it must come before FreeHGlobal. The finally block runs even when the
                    // native call throws, which keeps the buffers from leaking.
                    System.Runtime.InteropServices.Marshal.DestroyStructure(pGSM_DA_Cal_NV_Managed, typeof(QMSL_GSM_DA_Cal_NV_Chan_struct));
                    System.Runtime.InteropServices.Marshal.DestroyStructure(pGSM_RF_Cal_Result_Managed, typeof(QMSL_GSM_DA_Cal_Result));
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pGSM_RF_Cal_Result_Managed);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pGSM_DA_Cal_NV_Managed);
                }
            }

            return bReturnValue;
        }
        #endregion
        #endregion Helper Methods
        #endregion QMSL API Calls
    }
}
