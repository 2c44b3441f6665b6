/*
 * Drives a USB device through a driver that is reached by DeviceIoControl, with one handle for
 * writes and one for reads, both opened on the same device path. Create builds the transport from
 * a device interface's dbcc name, and Connect opens the two handles; it must run before Write or
 * the string-returning Read, and Disconnect closes the handles. issue_jump, SendSUaddr and
 * get_ram_checksum each frame a short ASCII command, write it and then read one reply.
 * download_brdl chains these to push an image in chunks, request a checksum over the loaded range
 * and jump to the load address. The stop-byte Read overload works differently: it pulls raw bytes
 * from readTransportDataStream and splits them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LoggingLibrary;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Pritatro.DraleBex.Conversions;

namespace PnPDeviceManagement
{
    public class PnPDeviceUsbTransport : PnPDeviceTransport
	{
		private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();
		private static String LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		/// <summary>
		/// Desired-access flags for CreateFile; Connect always passes both together.
		/// </summary>
		private const uint GENERIC_READ = 0x80000000;
		private const uint GENERIC_WRITE = 0x40000000;
		/// <summary>
		/// Passed to CreateFile as the flags-and-attributes argument through a FileAttributes cast;
		/// it has the same value as GENERIC_WRITE but goes to a different parameter.
		/// </summary>
		private const uint FILE_FLAG_OVERLAPPED = 0x40000000;
		
		// Handle to this instance of the driver
		private IntPtr writeHandle = IntPtr.Zero;
		private SafeFileHandle writeTransportHandle;
		private FileStream writeTransportDataStream;
		/// <summary>
		/// Raw handle that the read control code is issued on; it is kept apart from writeHandle so
		/// reads and writes each use their own handle.
		/// </summary>
		private IntPtr readHandle = IntPtr.Zero;
		private SafeFileHandle readTransportHandle;
		/// <summary>
		/// Stream that the stop-byte Read overload reads from; that overload checks
		/// readTransportHandle before touching it.
		/// </summary>
		private FileStream readTransportDataStream;
		private PnPDeviceInterface deviceInterface = null;

        /// <summary>
        /// Returns whatever Win32Api.GetLastError gives at the moment of the get, so it reflects
        /// the most recent failing call rather than a stored value.
        /// </summary>
        public int LastErrorCode
		{
			get
			{
				return Win32Api.GetLastError();
			}
		}

        /// <summary>
        /// The value -1 (INVALID_HANDLE_VALUE), which CreateFile returns on failure; Connect treats
        /// both this and IntPtr.Zero as a failed open.
        /// </summary>
        protected static IntPtr InvalidHandleValue = new IntPtr(-1);
        private object myConnectionProperties = null;
        private bool AsyncComplete;
        /// <summary>
        /// Defaults to false, which selects the overlapped branches of Write and Read; when true,
        /// those methods pass no OVERLAPPED structure.
        /// </summary>
        private bool NonOverlapped;
		/// <summary>
		/// Connect opens this path and the error messages quote it; Create sets it from the
		/// interface's PnPDbccName.
		/// </summary>
		private String devicePath
		{
            get;
            set;
        }

		/// <summary>
		/// Packs an I/O control code as DeviceType&lt;&lt;16 | Access&lt;&lt;14 | Function&lt;&lt;2
		/// | Method; for example, CTL_CODE(0x8000, 0x806, 0, 0) = 0x80000000 | 0x2018 = 0x80002018.
		/// </summary>
		internal static uint CTL_CODE( uint DeviceType, uint Function, uint Method, uint Access ) 
		{
			return (((DeviceType) << 16) | ((Access) << 14) | ((Function) << 2) | (Method));
		}

		/// <summary>
		/// Returns null for a null interface, and also returns null (after logging) if construction
		/// throws; no handle is opened here.
		/// </summary>
		internal static PnPDeviceUsbTransport Create(PnPDeviceInterface devInterface)
		{
			PnPDeviceUsbTransport returnVal = null;

            if (devInterface == null)
            {
                return returnVal;
            }

            String methodName = MethodBase.GetCurrentMethod().Name;
            String msg = String.Empty;

            try
            {
                returnVal = new PnPDeviceUsbTransport();
                returnVal.deviceInterface = devInterface;
                returnVal.devicePath = devInterface.PnPDbccName;
                msg = String.Format("{0}", string.Format("Created Usb Transport For Dbcc Name {0}", devInterface.PnPDbccName));
                Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Verbose);
			}
			catch (Exception ex)
			{
                msg = String.Format("{0}", string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace));
                Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error);
            }

			return returnVal;
		}


		public PnPDeviceInterface PnPDeviceInterface
		{
			get
			{
				return deviceInterface;
			}
		}

		/// <summary>
		/// connectionProperties is only stored; the result depends solely on both CreateFile calls
		/// returning usable handles.
		/// </summary>
		public override Boolean Connect(Object connectionProperties)
		{
			myConnectionProperties = connectionProperties;

			String methodName = MethodBase.GetCurrentMethod().Name;
			String msg = String.Empty;

			Boolean isSuccessful = true;

			try
			{
                if (NonOverlapped == true)
                {
                    writeHandle = Win32Api.CreateFile(this.devicePath, 
                        GENERIC_READ | GENERIC_WRITE, 
                        FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                    readHandle = Win32Api.CreateFile(this.devicePath, 
                        GENERIC_READ | GENERIC_WRITE, 
                        FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                }
                else
                {
                    writeHandle = Win32Api.CreateFile(this.devicePath, 
                        GENERIC_READ | GENERIC_WRITE, 
                        FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                    readHandle = Win32Api.CreateFile(this.devicePath, 
                        GENERIC_READ | GENERIC_WRITE,
                        FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                }

                // If either handle is zero or -1, the whole connect fails, but a handle that did
                // open stays in its field.
                if (writeHandle.Equals(IntPtr.Zero) || readHandle.Equals(IntPtr.Zero) ||
                    writeHandle.Equals(InvalidHandleValue) || readHandle.Equals(InvalidHandleValue))
                {
                    // Process the connect failure.
                    isSuccessful = false;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;                
                // Unknown exception
                isSuccessful = false;
            }

			return isSuccessful;
		}

		/// <summary>
		/// Closes both raw handles and returns true whatever CloseHandle reports.
		/// </summary>
		public override Boolean Disconnect()
		{
			String methodName = MethodBase.GetCurrentMethod().Name;
			String msg = String.Empty;

		    if (writeHandle != null)
		    {
		        bool result = Win32Api.CloseHandle(writeHandle);
	        }
		    if (readHandle != null)
		    {
		        bool result = Win32Api.CloseHandle(readHandle);
	        }

		    return true;
		}

		/// <summary>
		/// This transport has nothing to clear, so Clear returns true without doing anything.
		/// </summary>
		public override bool Clear()
		{
			return true;
		}

		/// <summary>
		/// Copies the first SizeOf(type) bytes into unmanaged memory, marshals them into a new
		/// instance and frees the memory in finally; bytes must hold at least that many bytes.
		/// </summary>
		public static object BytesToStruct(byte[] bytes, Type strcutType)
		{
			int size = Marshal.SizeOf(strcutType);
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.Copy(bytes, 0, buffer, size);
				return Marshal.PtrToStructure(buffer, strcutType);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

        /// **************************************************************************
        public bool issue_jump(UInt32 dwAddress, int millisecondsTimeout, out String errMsg, out int errCode)
        {
	        // Builds a 17-byte frame: start byte 0x02, "JUMP", separator 0x1E, eight ASCII hex
	        // address digits, two ASCII hex checksum digits and end byte 0x03.
	        Byte[] SendData = new Byte[17];
	        // Uppercase hex with no leading zeros; the copy below takes exactly eight of these
	        // bytes, so the address is expected to have eight digits, as 0x86FA0000 does.
	        byte[] addressHexDigits = Encoding.ASCII.GetBytes(dwAddress.ToString("X").ToCharArray());
	        bool success;
	        Byte checksum = 0x00;
	        int idx;
	        string Rxdata = string.Empty;

	        SendData[0] = 0x02; // start
	        SendData[1] = Convert.ToByte('J'); // 'J'
	        SendData[2] = Convert.ToByte('U'); // 'U'
	        SendData[3] = Convert.ToByte('M'); // 'M'
	        SendData[4] = Convert.ToByte('P'); // 'P'
	        SendData[5] = 0x1E;
	        Array.Copy(addressHexDigits, 0, SendData, 6, 8);
	        // Byte sum of the eight address digits, wrapping at 256; for "86FA0000" it is
	        // 0x38+0x36+0x46+0x41+4×0x30 = 0x1B5, which wraps to 0xB5 and is sent as "B5".
	        for (idx = 6; idx < 14; idx++) { checksum += SendData[idx]; }
	        Array.Copy(Encoding.ASCII.GetBytes(checksum.ToString("X2")), 0, SendData, 14, 2);
            SendData[16] = 0x03;
            // One read follows a successful write; the reply text in Rxdata is not examined, and
            // only whether Read succeeded counts.
            success = Write(SendData, millisecondsTimeout, out errMsg, out errCode);
	        if (success)
	        {
                success = success = Read(millisecondsTimeout, 255, out Rxdata, out errMsg, out errCode);
	        }

	        return success;
        }
        //**************************************************************************
        public bool SendSUaddr(UInt32 dwAddress, int millisecondsTimeout, out String errMsg, out int errCode)
        {
	        // Same 17-byte frame and checksum as issue_jump, but with the command "ADDR";
	        // download_brdl sends it before every data chunk with that chunk's address.
	        Byte[] SendData = new Byte[17];
	        int idx;
            bool success = false;
	        byte[] addressHexDigits = Encoding.ASCII.GetBytes(dwAddress.ToString("X").ToCharArray());
	        Byte checksum = 0x00;
	        string Rxdata = string.Empty;
	        SendData[0] = 0x02; // start
	        SendData[1] = Convert.ToByte('A'); // 'A'
	        SendData[2] = Convert.ToByte('D'); // 'D'
	        SendData[3] = Convert.ToByte('D'); // 'D'
	        SendData[4] = Convert.ToByte('R'); // 'R'
	        SendData[5] = 0x1E;
	        Array.Copy(addressHexDigits, 0, SendData, 6, 8);
	        for (idx = 6; idx < 14; idx++) { checksum += SendData[idx]; }
	        Array.Copy(Encoding.ASCII.GetBytes(checksum.ToString("X2")), 0, SendData, 14, 2);
            SendData[16] = 0x03;
            success = Write(SendData, millisecondsTimeout, out errMsg, out errCode);
	        // A failed write returns at once with Write's errMsg and errCode, and no read is
	        // attempted.
	        if (!success) return success;

            success = Read(millisecondsTimeout, 255, out Rxdata, out errMsg, out errCode);
            return success;
        }
        //**************************************************************************
        public bool get_ram_checksum(byte[] dwStartAddr, byte[] dwEndAddr, int millisecondsTimeout, out String errMsg, out int errCode)                                 
        {
	        // Builds a 24-byte frame: 0x02, "RQRC", 0x1E, eight start-address bytes, a comma,
	        // eight end-address bytes and 0x03; unlike the other commands it carries no checksum
	        // digits.
	        Byte[] SendData = new Byte[24];
	        bool success;
	        string Rxdata = string.Empty;

	        SendData[0] = 0x02; // start
	        SendData[1] = Convert.ToByte('R'); // 'R'
	        SendData[2] = Convert.ToByte('Q'); // 'Q'
	        SendData[3] = Convert.ToByte('R'); // 'R'
	        SendData[4] = Convert.ToByte('C'); // 'C'
	        SendData[5] = 0x1E;
	        // The address arrays are copied as they are, so callers pass ASCII hex text of at
	        // least eight bytes, as download_brdl does.
	        Array.Copy(dwStartAddr, 0, SendData, 6, 8);
	        SendData[14] = Convert.ToByte(',');
	        Array.Copy(dwEndAddr, 0, SendData, 15, 8);
            SendData[23] = 0x03;
            success = Write(SendData, millisecondsTimeout, out errMsg, out errCode);
	        if (!success) { return success; }
	        
	        success = Read(millisecondsTimeout, 255, out Rxdata, out errMsg, out errCode);
	        return success;
        }
        //**************************************************************************
        public override bool download_brdl(byte[] data, uint size, int millisecondsTimeout, out String errMsg, out int errCode)
        {
            errMsg = String.Empty;
            errCode = 0;

	        // Each chunk frame carries nine bytes of framing, so one frame holds at most 2048 − 9
	        // = 2039 data bytes.
	        int DLPACKET_PACKET_LENGTH = 2048;
	        uint DATA_SIZE_TO_SEND = (uint)(DLPACKET_PACKET_LENGTH - 9);

	        // ASCII hex text of the fixed load address; it is used later as the start of the
	        // checksum range.
	        byte[] dwAddr = Encoding.ASCII.GetBytes(0x86FA0000.ToString("X").ToCharArray());

	        byte[] sendBuffer = new Byte[DLPACKET_PACKET_LENGTH];

	        uint dwStartAddr = 0x86FA0000;

	        uint ulTmpLocation = 0x00;
	        uint realBytesToSend = 0x00;
	        uint remindData = 0x00;
	        bool dataCorrect = false;
	        string Rxdata = String.Empty;

	        // Five-byte header shared by every chunk: 0x02, "BIN", 0x1E; the length, data and
	        // trailer follow in each chunk's own frame.
	        sendBuffer[0] = 0x02; // start
	        sendBuffer[1] = Convert.ToByte('B'); // 'B'
	        sendBuffer[2] = Convert.ToByte('I'); // 'I'
	        sendBuffer[3] = Convert.ToByte('N'); // 'N'
	        sendBuffer[4] = 0x1E;

	        Byte[] LstData = new Byte[DLPACKET_PACKET_LENGTH];

	        uint dwLength = size; //file image

            // inform base radio the start address
            uint dwEndAddr2 = dwStartAddr + dwLength;
	        // Walks the load range in chunks; for example, size 5000 sends 2039, 2039 and then 922
	        // bytes, ending at 0x86FA0000 + 0x1388.
	        while (dwStartAddr < dwEndAddr2)
	        {
                // Each chunk's address is sent before the chunk itself, and any failure ends the
                // download with that error.
                dataCorrect = SendSUaddr(dwStartAddr, millisecondsTimeout, out errMsg, out errCode);
                if(!dataCorrect)
                {
                    return dataCorrect;
                }
			    // Bytes still to send; the last chunk takes whatever is left, which is less than
			    // 2039.
			    remindData = dwEndAddr2 - dwStartAddr;
			    if (remindData > DATA_SIZE_TO_SEND)
			    {
				    realBytesToSend = DATA_SIZE_TO_SEND;
			    }
			    else
			    {
				    realBytesToSend = remindData;
			    }

			    // Frame layout: header (0–4), two length bytes (5–6), data (from 7), then 0xFF and
			    // 0x03, for realBytesToSend + 9 bytes in all.
			    LstData = new Byte[(int)realBytesToSend + 9];
			    Array.Copy(sendBuffer, 0, LstData, 0, 5);
			    // The length goes high byte first; 2039 = 0x07F7 is written as 0x07, 0xF7.
			    LstData[5] = (byte)(realBytesToSend >> 8);
			    LstData[6] = (byte)(realBytesToSend & 0xFF);
			    // ulTmpLocation moves in step with dwStartAddr, so data byte k goes to address
			    // 0x86FA0000 + k.
			    Array.Copy(data, ulTmpLocation, LstData, 7, realBytesToSend);
			    LstData[7 + realBytesToSend] = 0xFF;
			    LstData[7 + realBytesToSend + 1] = 0x03;

                // A chunk counts as delivered only after its write succeeds and one reply is read.
                dataCorrect = Write(LstData, millisecondsTimeout, out errMsg, out errCode);
			    // If a chunk fails to write or read, the download stops and reports the failure.
			    if (dataCorrect)
                {
                    dataCorrect = Read(millisecondsTimeout, 255, out Rxdata, out errMsg, out errCode);
                }
                if (!dataCorrect)
                {
                    return dataCorrect;
                }
                // Both the device address and the source offset advance by the bytes just sent, so
                // the loop ends exactly at dwEndAddr2.
                dwStartAddr = dwStartAddr + realBytesToSend;
			    ulTmpLocation = ulTmpLocation + realBytesToSend;
            }


            	// The end address as ASCII hex; for a 5000-byte image it is "86FA1388".
            	byte[] dwAddr2 = Encoding.ASCII.GetBytes(dwEndAddr2.ToString("X").ToCharArray());
    			
	        // When size is zero the loop never runs and dataCorrect is still false, so no checksum
	        // or jump is sent and false is returned with an empty errMsg and errCode 0.
	        if (dataCorrect)
	        {
                // get checksum
                dataCorrect = get_ram_checksum(dwAddr, dwAddr2, millisecondsTimeout, out errMsg, out errCode);
            }
   
            // jump to start address
	        if (dataCorrect)
	        {
                // The jump target is the same fixed address the image was loaded at.
                dataCorrect = issue_jump(0x86FA0000, millisecondsTimeout, out errMsg, out errCode);
	        }

            return dataCorrect;
        }

        /// <summary>
        /// Copies structSize + length − 1 bytes from pData into a 512-byte buffer and returns that
        /// raw buffer; the decoded WRITE_ASYNC_DATA stays local. The total copied must not exceed
        /// 512.
        /// </summary>
        public byte[] GetData(IntPtr pData, int length)
        {
            Win32Api.WRITE_ASYNC_DATA writeRet = new Win32Api.WRITE_ASYNC_DATA();
            byte[] Aux = new byte[512];
            int structSize;
            structSize = Marshal.SizeOf(writeRet);
            Marshal.Copy(pData, Aux, 0, structSize + length - 1);
            writeRet = (Win32Api.WRITE_ASYNC_DATA)BytesToStruct(Aux, writeRet.GetType());

            return Aux;
        }


        /// <summary>
        /// Turns the hex text into bytes and hands them to the byte-array Write, which does all the
        /// error reporting.
        /// </summary>
        public override Boolean Write(String sBuffer, int millisecondsTimeout, out String errMsg, out int errCode)
        {
			byte[] dataToWrite = Pritatro.DraleBex.Conversions.Conversion.HexStringToByteArray(sBuffer);

			return Write(dataToWrite, millisecondsTimeout, out errMsg, out errCode);
		}

        /// <summary>
        /// Sends the bytes with one control call on writeHandle; in the overlapped branch it then
        /// waits for completion. Errors come back through errMsg and errCode, and exceptions are
        /// caught.
        /// </summary>
        public override Boolean Write(byte[] dataToWrite, int millisecondsTimeout, out String errMsg, out int errCode)
		{
			Boolean isSuccessful = false;
			UInt32 bytesWritten;

            errMsg = String.Empty;
            errCode = 0;
			String methodName = MethodBase.GetCurrentMethod().Name;
			String msg = String.Empty;

			UInt32 deviceType = 0x8000;
			UInt32 METHOD_BUFFERED = 0;
			UInt32 FILE_ANY_ACCESS = 0;
			UInt32 ioControlCode = 0;
			IntPtr pOut = IntPtr.Zero;
			UInt32 OutLen = 0;
			int lastError = 0;

            NativeOverlapped overlapped = new NativeOverlapped();
            // Input block layout: byte 0 is the transfer type, bytes 1–4 hold the payload length,
            // and the payload starts at byte 5; the payload must fit in the remaining space.
            byte[] writeData = new byte[Marshal.SizeOf(typeof(Win32Api.WRITE_ASYNC_DATA)) + 4096];
			try
			{
				// A null or empty payload uses function 0x80E with an input length of zero; any
				// other payload uses 0x806.
				if (dataToWrite == null || dataToWrite.Length == 0)
				{
					ioControlCode = CTL_CODE(deviceType, 0x80E, METHOD_BUFFERED, FILE_ANY_ACCESS);
				}
				else
				{
					// https://msdn.microsoft.com/en-us/library/windows/hardware/ff541557.aspx
					// Append data to struct.
					int numBytes = Marshal.SizeOf(dataToWrite[0]) * dataToWrite.Length;
					ioControlCode = CTL_CODE(deviceType, 0x806, METHOD_BUFFERED, FILE_ANY_ACCESS);
					// The input length is the WRITE_ASYNC_DATA size plus the payload size, which
					// is not the same as the 5 + payload bytes actually filled in.
					OutLen = (uint)(Marshal.SizeOf(typeof(Win32Api.WRITE_ASYNC_DATA)) + numBytes);
					writeData[0] = (byte)Win32Api.usb_transactions_enum.BULK_OR_INTR_TRANSACTION;
					// BitConverter writes the int in machine byte order, which is little-endian on
					// x86/x64, so 2048 becomes 00 08 00 00.
					Buffer.BlockCopy(BitConverter.GetBytes(numBytes), 0, writeData, 1, 4);
					Buffer.BlockCopy(dataToWrite, 0, writeData, 5, numBytes);
				}

                if (NonOverlapped == true)
                {
                    isSuccessful = Win32Api.DeviceIoControl(writeHandle, ioControlCode, pOut, OutLen, IntPtr.Zero, 0, out bytesWritten, IntPtr.Zero);
                    if (!isSuccessful)
                    {
                        errCode = Win32Api.GetLastError();
                        errMsg = String.Format("Non Overlapped Write had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, writeHandle, this.devicePath);
                    }
                }
                else
                {
                    // Overlapped call: writeData is pinned by the marshaller for the call, and the
                    // local overlapped structure receives the completion state.
                    isSuccessful = Win32Api.DeviceIoControl(writeHandle, ioControlCode, writeData, OutLen, IntPtr.Zero, 0, out bytesWritten, ref overlapped);
                    
                    if (!isSuccessful)
                    {
                        lastError = Win32Api.GetLastError();
                        // 997 is ERROR_IO_PENDING, the normal result for a queued overlapped
                        // request; any other error cancels I/O on the handle and fails.
                        if (997 != lastError)
                        {
                                Win32Api.CancelIo(writeHandle);
                                isSuccessful = false;
                                errCode = lastError;
                                errMsg = String.Format("Write had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, writeHandle, this.devicePath);
                        }
                        else
                        {
                            isSuccessful = true;  // Indicate Pending is ok.
                        }
                    }
                    if (isSuccessful)
                    {
                        UInt32 wfsoResult = 0;

                        // Waits on the file handle itself for a fixed 6000 ms, regardless of
                        // millisecondsTimeout; a return of 0 (WAIT_OBJECT_0) means the request
                        // finished.
                        wfsoResult = Win32Api.WaitForSingleObject(writeHandle, 6000);
                        if (wfsoResult == 0)
                        {
                            UInt32 bytesReturned;
                            // Does not block, because the wait above has already completed; this
                            // call supplies the request's final success or error.
                            isSuccessful = Win32Api.GetOverlappedResult(writeHandle, ref overlapped, out bytesReturned, false);
                            if (!isSuccessful)
                            {
                                lastError = Win32Api.GetLastError();
                                isSuccessful = false;
                                errCode = lastError;
                                errMsg = String.Format("Write had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, writeHandle, this.devicePath);
                            }
                            else
                            {
                                isSuccessful = true;
                            }
                        }
                        else
                        {
                            isSuccessful = false;
                            // The error is captured before CancelIo; the blocking
                            // GetOverlappedResult then lets the cancelled request finish before
                            // the local overlapped structure goes out of scope.
                            errCode = Win32Api.GetLastError();
                            Win32Api.CancelIo(writeHandle);
                            UInt32 bytesCancelled;
                            Win32Api.GetOverlappedResult(writeHandle, ref overlapped, out bytesCancelled, true);
                            errMsg = String.Format("Write had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, writeHandle, this.devicePath);
                        }
                    }
                    else
                    {
                        errCode = Win32Api.GetLastError();
                        errMsg = String.Format("Write had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, writeHandle, this.devicePath);
                    }
                }
            }
			catch (Exception ex)
			{
                isSuccessful = false;
                // Exceptions, such as a payload too large for writeData, are reported as
                // USB_PORT_ERROR_SEND with the exception message.
                errCode = (int)Win32Api.ErrorCode.USB_PORT_ERROR_SEND;
                errMsg = ex.Message;
				msg = String.Format("Send data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error);
			}
			finally
			{
				// pOut is still IntPtr.Zero here, and FreeHGlobal does nothing for a zero pointer.
				Marshal.FreeHGlobal(pOut);
            }

            return isSuccessful;
		}

        /// <summary>
        /// nBytesToRead is passed through as it is; the overload below fixes the request size
        /// itself.
        /// </summary>
        public override Boolean Read(int millisecondsTimeout, int nBytesToRead, out String sBuffer, out String errMsg, out int errCode)
        {
            return Read(millisecondsTimeout, nBytesToRead, null, out sBuffer, out errMsg, out errCode);
        }

        /// <summary>
        /// Issues one read control request on readHandle; on success it returns the data after the
        /// READ_ASYNC_DATA_OUT header as hex text in sBuffer.
        /// </summary>
        public override Boolean Read(int millisecondsTimeout, int nBytesToRead, CalculateDataToExpect func, out String sBuffer, out String errMsg, out int errCode)
		{
			Boolean isSuccessful = false;

            String methodName = MethodBase.GetCurrentMethod().Name;
            string msg = String.Empty;

            sBuffer = String.Empty;
            errMsg = String.Empty;
            errCode = 0;

			UInt32 deviceType = 0x8000;
			UInt32 METHOD_BUFFERED = 0;
			UInt32 FILE_ANY_ACCESS = 0;
			
			// With the values here this is 0x80000000 | (0x807 << 2) = 0x8000201C.
			UInt32 ioControlCode = CTL_CODE(deviceType, 0x807, METHOD_BUFFERED, FILE_ANY_ACCESS);
			IntPtr pInp = IntPtr.Zero;
			IntPtr pOut = IntPtr.Zero;
			int OutLen = 0;
			UInt32 numBytesRet = 0;

            NativeOverlapped overlapped = new NativeOverlapped();

			//Maximum length 65535 bytes
			UInt16 readBufferSize = (UInt16)(4096 + Marshal.SizeOf(typeof(Win32Api.CLASS_OR_VENDOR_REQUEST_OUT_STRUCT)));

			try
			{
                Win32Api.READ_ASYNC_DATA_IN dataIn = new Win32Api.READ_ASYNC_DATA_IN();
                Win32Api.READ_ASYNC_DATA_OUT dataOut = new Win32Api.READ_ASYNC_DATA_OUT();

                dataIn.bTransferType = (sbyte)Win32Api.usb_transactions_enum.BULK_OR_INTR_TRANSACTION;
				// Bytes requested: the whole output buffer minus the READ_ASYNC_DATA_OUT header
				// that comes before the data in pOut.
				dataIn.dwLength = (uint)(readBufferSize - Marshal.SizeOf(typeof(Win32Api.READ_ASYNC_DATA_OUT)));
				
				OutLen = Marshal.SizeOf(dataOut);
				pInp = Marshal.AllocHGlobal(OutLen);
				Marshal.StructureToPtr(dataIn, pInp, true);
				
				// The output block receives the header and then the data; both unmanaged blocks
				// are freed in finally on every path.
				pOut = Marshal.AllocHGlobal(readBufferSize);
								
                UInt32 NumberOfBytesRead = 0;

                if (NonOverlapped == true)
                {
                    // Non-overlapped call: the byte count lands in numBytesRet, and success leads
                    // straight to parsing pOut.
                    isSuccessful = Win32Api.DeviceIoControl(readHandle, ioControlCode, pInp, (UInt32)OutLen, pOut, (UInt32)readBufferSize, out numBytesRet, IntPtr.Zero);
                    if (!isSuccessful)
                    {
                        errCode = Win32Api.GetLastError();
                        errMsg = String.Format("Non Overlapped Read had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, readHandle, this.devicePath);
                    }
                }
                else
                {
                    // One read is made, so func is not used.
                    isSuccessful = Win32Api.DeviceIoControl(readHandle, ioControlCode, pInp, (UInt32)OutLen, pOut, (UInt32)readBufferSize, out numBytesRet, ref overlapped);

                    // If the call completes at once and returns true, the wait is skipped and pOut
                    // is parsed directly.
                    if (!isSuccessful)
                    {
                        int result = Win32Api.GetLastError();
                        // 997 (ERROR_IO_PENDING) is the only case that is waited on, again for a
                        // fixed 6000 ms on the handle.
                        if (997 == result)
                        {
                            // Ok the IO is not yet complete. wait for it a while and report.
                            if (Win32Api.WaitForSingleObject(readHandle, 6000) == 0)
                            {
                                // Everything OK... Operation is complete, so report.
                                isSuccessful = true;
                            }
                            else
                            {
                                isSuccessful = false;
                                errCode = Win32Api.GetLastError();
                                Win32Api.CancelIo(readHandle);
                                UInt32 bytesCancelled;
                                // The blocking GetOverlappedResult lets the cancelled request
                                // complete before overlapped and pOut are released.
                                Win32Api.GetOverlappedResult(readHandle, ref overlapped, out bytesCancelled, true);
                                errMsg = String.Format("Read had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, readHandle, this.devicePath);
                            }
                        }
                        else
                        {
                            isSuccessful = false;
                            errCode = Win32Api.GetLastError();
                            errMsg = String.Format("Read had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, readHandle, this.devicePath);
                        }
                        if (isSuccessful)
                        {
                            // Confirms the final status of the completed request;
                            // NumberOfBytesRead is filled but the data length comes from the
                            // header instead.
                            if (!Win32Api.GetOverlappedResult(readHandle, ref overlapped, out NumberOfBytesRead, false))
                            {
                                isSuccessful = false;
                                errCode = Win32Api.GetLastError();
                                errMsg = String.Format("Read had Error errCode <{0}> occured on Handle <{1}> for device <{2}>", errCode, readHandle, this.devicePath);
                            }
                            else
                            {
                                isSuccessful = true;
                            }
                        }
                    }
                }

                if (isSuccessful)
                {
                    // The received bytes follow the READ_ASYNC_DATA_OUT header, whose dwLength
                    // gives their count; they are returned as hex text.
                    dataOut = (Win32Api.READ_ASYNC_DATA_OUT)Marshal.PtrToStructure(pOut, typeof(Win32Api.READ_ASYNC_DATA_OUT));
                    byte[] received = new byte[dataOut.dwLength];
                    Marshal.Copy(IntPtr.Add(pOut, OutLen), received, 0, received.Length);
                    sBuffer = Conversion.AsciiBytesToHexString(received, received.Length);
                }
            }
			catch (Exception ex)
			{
                // Exceptions, such as a bad header length during the copy, are reported as
                // USB_PORT_ERROR_RECEIVE, and isSuccessful stays false.
                errCode = (int)Win32Api.ErrorCode.USB_PORT_ERROR_RECEIVE;
                errMsg = ex.Message;
				msg = String.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error);
			}
			finally
			{
				Marshal.FreeHGlobal(pInp);
				Marshal.FreeHGlobal(pOut);
			}

            return isSuccessful;
		}


        /// <summary>
        /// Reads repeatedly until the stop byte appears (when stopByte &gt; 0) or
        /// expectedTotalBytesToRead bytes have arrived (when stopByte is 0), or until the timeout
        /// passes.
        /// </summary>
        public override Boolean Read(int millisecondsTimeout, int expectedTotalBytesToRead, byte stopByte, out List<List<byte>> dataRead, out String errMsg, out int errCode)
        {
            Boolean isSuccessful = false;

            String methodName = MethodBase.GetCurrentMethod().Name;
            string msg = String.Empty;

            errMsg = String.Empty;
            errCode = 0;
            
            int currentCount = 0;
            int totalRead = 0;
            int stopIndex = 0;
            
            int bufferSize = 1024;
            // Each read asks for expectedTotalBytesToRead bytes, or for 1024 when no positive
            // total is given, as with a stop-byte-only read.
            if(expectedTotalBytesToRead > 0)
            {
                bufferSize = expectedTotalBytesToRead;
            }

            List<byte> read = new List<byte>(bufferSize);
            byte[] tempBuffer = new byte[bufferSize];
            dataRead = null;

            Stopwatch stopwatch = new Stopwatch();

            // Without a usable read handle it fails at once with dataRead null and errMsg empty;
            // only errCode and the log carry the reason.
            if (readTransportHandle == null || (readTransportHandle != null && readTransportHandle.IsInvalid))
            {
                errCode = (int)Win32Api.ErrorCode.NO_DIAG_SERIAL_INTERFACE_TO_READ_FROM;
                msg = "No serial diagnostic interface found to read data from.";
                Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error);
                return false;
            }
            try
            {
                stopwatch.Start();
                // The timeout is checked only between reads, so a blocking stream read can run
                // past millisecondsTimeout.
                while (!isSuccessful && stopwatch.ElapsedMilliseconds < millisecondsTimeout)
                {
                    int bytesRead = readTransportDataStream.Read(tempBuffer, 0, bufferSize);
                    currentCount++;
                    totalRead += bytesRead; 
                                      
                    for (int i = 0; i < bytesRead; i++)
                    {
                        read.Add(tempBuffer[i]);
                    }

                    // A nonzero stopByte takes priority; for example, with stopByte 0 and a total
                    // of 10, reads of 4 and then 6 bytes finish the loop.
                    if (stopByte > 0)
                    {
                        stopIndex = Array.IndexOf(tempBuffer, stopByte);

                        if (stopIndex >= 0)
                        {
                            //We got our stop value, so stop reading.
                            isSuccessful = true;
                        }
                    }
                    else if (totalRead >= expectedTotalBytesToRead)
                    {
                        //We read what was expected
                        isSuccessful = true;
                    }
                }

                // The data comes back as one list when it all arrived in one read and ended with
                // the stop byte, or when no stop byte was used; otherwise it is split on stopByte
                // by the List<byte> Split extension.
                if(currentCount == 1 )
                {
                    if (stopIndex == totalRead - 1 || stopByte == 0)
                    {
                        dataRead = new List<List<byte>>(1);
                        dataRead.Add(read);
                    }
                    else
                    {
                        dataRead = read.Split(stopByte, 5);
                    }
                }
                else
                {
                    dataRead = read.Split(stopByte, 5);
                }

                // Checked in this order, so an empty read always reports TIMEOUT_NO_DATA_READ,
                // even when a stop byte was expected.
                if (!isSuccessful)
                {
                    if (totalRead == 0)
                    {
                        errCode = (int)Win32Api.ErrorCode.TIMEOUT_NO_DATA_READ;
                        errMsg = "Timed out due to no data read";
                    }
                    else if (stopByte > 0)
                    {
                        errCode = (int)Win32Api.ErrorCode.TIMEOUT_STOP_FLAG_NOT_FOUND;
                        errMsg = "Timed out due to stop flag 0x" + stopByte.ToString("X") + " not found in received data";
                    }
                    else if (totalRead < expectedTotalBytesToRead)
                    {
                        errCode = (int)Win32Api.ErrorCode.TIMEOUT_TOTAL_EXPECTED_BYTES_NOT_MET;
                        errMsg = "Time out reached before reading expected total bytes to read of " + expectedTotalBytesToRead.ToString() + "; only read " + totalRead.ToString() + "bytes";
                    }
                    else
                    {
                        errCode = (int)Win32Api.ErrorCode.TIMEOUT_UNKNOWN_CONDITION;
                        errMsg = "Unknown error";
                    }

                    msg = String.Format("{0}\tReceive data error: {1}", methodName, errMsg);
                    Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                errCode = (int)Win32Api.ErrorCode.USB_PORT_ERROR_RECEIVE;
                errMsg = ex.Message;
                msg = String.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);
                Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Error);
            }

            return false;
        }
        
        /// <summary>
        /// DangerousGetHandle adds no reference, so writeTransportHandle must stay open while the
        /// caller uses the returned value.
        /// </summary>
        public override IntPtr getHandle()
	    {
		    return this.writeTransportHandle.DangerousGetHandle();
	    }
    }
}
