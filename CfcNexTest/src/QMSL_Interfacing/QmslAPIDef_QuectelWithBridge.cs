using System;
using System.Runtime.InteropServices;

namespace QMSL_Interfacing
{
    /// <summary>
    /// Backed by a byte so it matches a one-byte mode argument.
    /// </summary>
    public enum LibraryModeType : byte
    {
        /// <summary>
        /// QUALCOMM Handset Mode - Commonly used when in external DLOADs or
        /// doing anything requiring a QPST service for the QCOM device.
        /// </summary>
        QPHONEMS = 0,

        /// <summary>
        /// Qualcomm QPST Mode - Used for most EFS sync processes.
        /// </summary>
        QPST = 1,
    };

#region Delegates: QMSL_Interfacing with MOT Proxy
    /// <summary>
    /// Delegate used to send data to the device over a user defined transport.
    /// </summary>
    /// <param name="portNumber">Port number of the device.</param>
    /// <param name="dataToSend">Data to be sent to the device.</param>
    /// <param name="timeoutInMsec">Timeout value for sending data.</param>
    /// <param name="errorMessage">Error message in case send operation fails.</param>
    /// <param name="errorCode">Error code in case send operation fails.</param>
    /// <returns>True when operation is successful. False, otherwise.</returns>
    public delegate bool QMSL_UserDefinedSendClientDelegate(int portNumber, byte[] dataToSend, int timeoutInMsec, out String errorMessage, out int errorCode);

    /// <summary>
    /// Delegate used to read data from the device over a user defined transport.
    /// </summary>
    /// <param name="portNumber">Port number of the device.</param>
    /// <param name="timeoutInMsec">Timeout value for reading data.</param>
    /// <param name="bytesToRead">Number of bytes to be read from the device.</param>
    /// <param name="dataReceived">Data read from the device.</param>
    /// <param name="errorMessage">Error message in case read operation fails.</param>
    /// <param name="errorCode">Error code in case read operation fails.</param>
    /// <returns>True when operation is successful. False, otherwise.</returns>
    public delegate bool QMSL_UserDefinedReceiveClientDelegate(int portNumber, int timeoutInMsec, int bytesToRead, out byte[] dataReceived, out String errorMessage, out int errorCode);

    /// <summary>
    /// Delegate used to flush the transmit and receive buffers of a user defined transport.
    /// </summary>
    /// <returns>True when operation is successful. False, otherwise.</returns>
    public delegate bool QMSL_UserDefinedFlushTxRxClientDelegate();
#endregion Delegates: QMSL_Interfacing with MOT Proxy

#region DLL Import to QMSL_Interfacing.dll file  (special version for Pritatro)
    // QMSL API

    internal delegate void QMSL_AsyncMessageBridgeDelegate(UInt16 iMessageSize, System.IntPtr iMessageBuffer, System.IntPtr hContextID);

    /// <summary>
    /// Cdecl must match how the native library calls this function; a mismatch corrupts the stack.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate UInt32 QMSL_UserDefinedSendBridgeDelegate(System.IntPtr hQMSL_ContextID, System.IntPtr hUserContextID, UInt32 iRequestSize, System.IntPtr piRequestBytes, out UInt32 piActualWriteSize);

    /// <summary>
    /// The response size is passed by ref, so the callee can read the buffer capacity and write
    /// back the number of bytes it actually received.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate UInt32 QMSL_UserDefinedReceiveBridgeDelegate(System.IntPtr hQMSL_ContextID, System.IntPtr hUserContextID, ref UInt32 piResponseSize, System.IntPtr piResponseBytes);

    /// <summary>
    /// A nonzero or zero return is passed straight back to the native library as its status.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate UInt32 QMSL_UserDefinedFlushTxRxBridgeDelegate(System.IntPtr hQMSL_ContextID, System.IntPtr hUserContextID);
#endregion DLL Import to QMSL_Interfacing.dll file  (special version for Pritatro)
}
