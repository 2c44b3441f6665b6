using System;
using System.Collections.Generic;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Base transport whose members all succeed without doing anything. Subclasses override only
    /// what they support, so a call that is not overridden reports success without any I/O.
    /// </summary>
    public class PnPDeviceTransport
    {

        /// <summary>
        /// Receives the first chunk of a reply and returns the total size expected. In the serial
        /// transport the chunk is hex text, and a return of -1 means keep reading.
        /// </summary>
        public delegate int CalculateDataToExpect(string dataReceived);

        public virtual bool Connect(Object connectionProperties)
        {
            return true;
        }

        public virtual bool Disconnect()
        {
            return true;
        }

        public virtual bool Clear()
        {
            return true;
        }

        /// <summary>
        /// Sends a binary blob, useful for sending complicated packets of bytes not easily transmitted as a string
        /// </summary>
        /// <param name="data"> Byte array of data to send</param>
        /// <param name="size"> The length of the array to send</param>
        /// <param name="millisecondsTimeout"> not used for most transports</param>
        /// <param name="errMsg"> an error message if the send fails </param>
        /// <param name="errCode"> a error code associated with error</param>
        public virtual bool download_brdl(byte[] data, uint size, int millisecondsTimeout, out String errMsg, out int errCode)
        {
            errMsg = String.Empty;
            errCode = 0;
            return true;
        }

        public virtual bool Write(String sBuffer, int millisecondsTimeout, out String errMsg, out int errCode)
        {
            errMsg = String.Empty;
            errCode = 0;
            return true;
        }

        /// <summary>
        /// Sends an array of bytes, useful for sending complicated packets of bytes not easily transmitted as a string
        /// </summary>
        /// <param name="dataToWrite"> The array of bytes to send </param>
        /// <param name="millisecondsTimeout"> not used for most transports </param>
        /// <param name="errMsg"> an error message corrisponding to a failed send </param>
        /// <param name="errCode"> and error code corrisponding to a failed send</param>
        public virtual bool Write(Byte[] dataToWrite, int millisecondsTimeout, out String errMsg, out int errCode)
        {
            errMsg = String.Empty;
            errCode = 0;
            return true;
        }

        public virtual bool Read(int millisecondsTimeout, int nBytesToRead, out String sBuffer, out String errMsg, out int errCode)
        {
            sBuffer = String.Empty;
            errMsg = String.Empty;
            errCode = 0;
            return true;
        }

        public virtual bool Read(int millisecondsTimeout, int nBytesToRead, CalculateDataToExpect calculateDataToExpectFunc, out String sBuffer, out String errMsg, out int errCode)
        {
            sBuffer = String.Empty;
            errMsg = String.Empty;
            errCode = 0;
            return true;
        }

        /// <summary>
        /// stopByte 0 means no stop byte. An expectedTotalBytesToRead of 0 or less means no size
        /// limit.
        /// </summary>
        public virtual bool Read(int millisecondsTimeout, int expectedTotalBytesToRead, 
                                    byte stopByte, out List<List<byte>> dataRead,
                                    out String errMsg, out int errCode)
        {
            dataRead = null;
            errMsg = String.Empty;
            errCode = 0;
            return true;
        }

        /// <summary>
        /// The base transport has no native handle and returns IntPtr.Zero.
        /// </summary>
        public virtual IntPtr getHandle()
        {
            return IntPtr.Zero;
        }
    }
}
