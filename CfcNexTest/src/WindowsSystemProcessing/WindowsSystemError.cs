using System;
using System.Net.Sockets;

namespace WindowsSystemProcessing
{
    /// <summary>
    /// Names of Windows system and socket error codes, for log messages.
    /// </summary>
    public static class WindowsSystemError
    {
        /// <summary>
        /// The name of a Windows Sockets error code (e.g. 10060 gives "TimedOut"); for other codes
        /// the system's text for that code.
        /// </summary>
        public static string GetErrorName(int errorCode)
        {
            if (Enum.IsDefined(typeof(SocketError), errorCode))
            {
                return ((SocketError)errorCode).ToString();
            }
            return new System.ComponentModel.Win32Exception(errorCode).Message;
        }
    }
}
