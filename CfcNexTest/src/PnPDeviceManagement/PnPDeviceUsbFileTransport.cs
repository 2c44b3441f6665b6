/*
 * Drives a USB_SCU device through two pipes under its device path, opened for overlapped I/O:
 * PIPE01 carries writes and PIPE00 carries reads. Create builds an instance and records the path,
 * and Connect wraps each pipe in a SafeFileHandle and an async FileStream. Write and both Read
 * paths return false while the matching handle is null or invalid. Write starts a BeginWrite and
 * polls the shared AsyncComplete flag, which the completion callback sets through the State event.
 * The Read overloads loop over ReadWithTimeout, which gives each read only the time left on one
 * Stopwatch.
 */
using LoggingLibrary;
using Microsoft.Win32.SafeHandles;
using Pritatro.DraleBex.Conversions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace PnPDeviceManagement
{
	public class PnPDeviceUsbFileTransport : PnPDeviceTransport
	{
		private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();

		/// <summary>
		/// Evaluated inside the static initializer, so the declaring type is this class and its
		/// name becomes the log group for every message.
		/// </summary>
		private static String LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

		/// <summary>
		/// Holds -1, the Win32 INVALID_HANDLE_VALUE sentinel.
		/// </summary>
		protected static IntPtr InvalidHandleValue = new IntPtr(-1);

		/// <summary>
		/// The raw handle is kept alongside its SafeFileHandle so that Disconnect can close it
		/// directly when no SafeFileHandle was ever built for it.
		/// </summary>
		private IntPtr writeHandle;
		private SafeFileHandle writeTransportHandle;
		private FileStream writeTransportDataStream;
		private IntPtr readHandle;
		private SafeFileHandle readTransportHandle;
		private FileStream readTransportDataStream;

		/// <summary>
		/// Calls Win32Api.GetLastError on every get; no value is stored by this class.
		/// </summary>
		public int LastErrorCode
		{
			get
			{
				return Win32Api.GetLastError();
			}
		}

		/// <summary>
		/// Set from PnPDbccName in Create. Connect appends the PIPE01 and PIPE00 suffixes to it to
		/// open the two pipes.
		/// </summary>
		private String devicePath { get; set; }

		/// <summary>
		/// Returns null when devInterface is null, and also when its descriptor type is not
		/// USB_SCU. The success message is logged in both of those cases. Exceptions are logged and
		/// swallowed, and whatever object was built by then is returned.
		/// </summary>
		internal static PnPDeviceUsbFileTransport Create(PnPDeviceInterface devInterface)
		{
			PnPDeviceUsbFileTransport newObject = null;

			if (null == devInterface)
				return null;

			String currentMethodName = MethodBase.GetCurrentMethod().Name;
			String retErrMsg = String.Empty;
			try
			{
				//Create Transport only if Type is USB SCU Device
				if (devInterface.InterfaceDescriptorType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_SCU)
				{
					newObject = new PnPDeviceUsbFileTransport();
					newObject.deviceInterface = devInterface;
					newObject.devicePath = devInterface.PnPDbccName;
				}

				retErrMsg = string.Format("Created Usb Transport For Dbcc Name {0}", devInterface.PnPDbccName);
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Verbose);
			}
			catch (Exception ex)
			{
				retErrMsg = string.Format("Exception Message {0}, Stack Trace {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
			}

			return newObject;
		}

		private PnPDeviceInterface deviceInterface;
		public PnPDeviceInterface PnPDeviceInterface
		{
			get
			{
				return this.deviceInterface;
			}
		}

		/// <summary>
		/// Stored so that Write can call Connect again with the same argument after the write
		/// handle has been closed.
		/// </summary>
		private Object myConnectionProperties;

		public override bool Connect(Object connectionProperties)
		{
			myConnectionProperties = connectionProperties;
			String currentMethodName = MethodBase.GetCurrentMethod().Name;
			String retErrMsg = String.Empty;

			// PIPE01 is the write pipe. It is opened with FILE_FLAG_OVERLAPPED, which is why the
			// FileStream built on it must be created with isAsync set to true.
			writeHandle = Win32Api.CreateFile(
				this.devicePath + @"\PIPE01",
				Win32Api.GENERIC_WRITE | Win32Api.GENERIC_READ,
				FileShare.ReadWrite,
				IntPtr.Zero,
				FileMode.Open,
				(FileAttributes)Win32Api.FILE_FLAG_OVERLAPPED,
				IntPtr.Zero);
			// PIPE00 is the read pipe, opened the same way as the write pipe.
			readHandle = Win32Api.CreateFile(
				this.devicePath + @"\PIPE00",
				Win32Api.GENERIC_WRITE | Win32Api.GENERIC_READ,
				FileShare.ReadWrite,
				IntPtr.Zero,
				FileMode.Open,
				(FileAttributes)Win32Api.FILE_FLAG_OVERLAPPED,
				IntPtr.Zero);

			// With ownsHandle set to true, the SafeFileHandle closes writeHandle when it is
			// closed. A failed CreateFile shows up here as IsInvalid.
			writeTransportHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(writeHandle, true);
			if ((null == writeTransportHandle) ||
				(null != writeTransportHandle && writeTransportHandle.IsInvalid))
			{
				retErrMsg = "No serial diagnostic interface found to send data to.";
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
				return false;
			}

			//Create Stream
			writeTransportDataStream = new System.IO.FileStream(writeTransportHandle, FileAccess.ReadWrite, 4095, true);
			// This point is reached only after the write pipe has been wrapped in its stream. The
			// read pipe gets the same check and a stream of the same 4095-byte buffer size.
			readTransportHandle = new Microsoft.Win32.SafeHandles.SafeFileHandle(readHandle, true);
			if ((null == readTransportHandle) ||
				(null != readTransportHandle && readTransportHandle.IsInvalid))
			{
				retErrMsg = "No serial diagnostic interface found to read data from.";
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
				return false;
			}

			//Create Stream
			readTransportDataStream = new System.IO.FileStream(readTransportHandle, FileAccess.ReadWrite, 4095, true);
			// True only when both pipes produced valid handles and streams.
			return true;
		}

		public override bool Disconnect()
		{
			String currentMethodName = MethodBase.GetCurrentMethod().Name;
			String retErrMsg = String.Empty;

			// The raw handles are closed here only when no SafeFileHandle below owns them.
			if (null == writeTransportHandle)
				Win32Api.CloseHandle(writeHandle);

			if (null == readTransportHandle)
				Win32Api.CloseHandle(readHandle);

			if (null != writeTransportHandle)
			{
				try
				{
					writeTransportHandle.Close();
					// The PortName lookup sits inside the try block. If it throws after Close has
					// succeeded, the close is still logged as an error.
					retErrMsg = string.Format("Successfully closed Write handle on USB port {0}", PnPDeviceInterface.SerialConfiguration.PortName);
					Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Verbose);
				}
				catch (Exception ex)
				{
					retErrMsg = string.Format("Error closing Write Handle on USB port {0}.  Error message = {1}", PnPDeviceInterface.SerialConfiguration.PortName, ex.Message);
					Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Warning);
				}
			} //End If (null != transportHandle)

			if (null != readTransportHandle)
			{
				try
				{
					readTransportHandle.Close();
					retErrMsg = string.Format("Successfully closed Read Handle on USB port {0}", PnPDeviceInterface.SerialConfiguration.PortName);
					Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Verbose);
				}
				catch (Exception ex)
				{
					retErrMsg = string.Format("Error closing Read Handle on USB port {0}.  Error message = {1}", PnPDeviceInterface.SerialConfiguration.PortName, ex.Message);
					Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Warning);
				}
			} //End If (null != transportHandle)
			// Returns true whatever happens during the closes.
			return true;
		}

		/// <summary>
		/// A no-op: nothing is discarded from either pipe.
		/// </summary>
		public override bool Clear()
		{
			return true;
		}

		#region Write Commands

		/// <summary>
		/// Converts the hex text to bytes with the HexStringToByteArray extension, then uses the
		/// byte overload.
		/// </summary>
		public override bool Write(String sBuffer, int millisecondsTimeout, out String errMsg, out int errCode)
		{
			return this.Write(sBuffer.HexStringToByteArray(), millisecondsTimeout, out errMsg, out errCode);
		}

		/// <summary>
		/// Returns true once the bytes are written, or once the async completion is seen within
		/// millisecondsTimeout. Any exception sets errCode to -9109990, copies its message into
		/// errMsg, and closes the write stream.
		/// </summary>
		public override bool Write(byte[] dataToWrite, int millisecondsTimeout, out String errMsg, out int errCode)
		{
			bool retStatus = false;
			errMsg = String.Empty;
			errCode = 0;


			String currentMethodName = MethodBase.GetCurrentMethod().Name;
			String retErrMsg = String.Empty;

			if ((null == writeTransportHandle) ||
				(null != writeTransportHandle && writeTransportHandle.IsInvalid))
			{
				errCode = (int)PnPErrorCode.NoInterfaceFoundToSendDataTo;
				retErrMsg = "No serial diagnostic interface found to send data to.";
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
				return false;
			}

			try
			{
				// A handle closed by an earlier failed Write is reopened here. This reopens both
				// pipes, because Connect always opens both.
				if (writeTransportHandle.IsClosed)
				{
					if (!this.Connect(myConnectionProperties))
						throw new Exception("Unable to connect to USB Transport");
				}

				// Connect builds the stream with isAsync set to true, so streams from Connect
				// always take the BeginWrite branch.
				if (writeTransportDataStream.IsAsync == false)
				{
					writeTransportDataStream.Write(dataToWrite, 0, dataToWrite.Length);
				}
				else
				{
					//-------------------------------------------
					// Start of AsynStreamWrite
					//-------------------------------------------
					AsyncComplete = false;
					// The State passes the stream and bytes to the static callback. Its event is
					// the only route back to this instance's AsyncComplete flag.
					State state = new State(writeTransportDataStream, dataToWrite);
					state.CompleteHandle += new State.CompleteHandler(this.EventListener);
					this.writeTransportDataStream.BeginWrite(dataToWrite, 0, dataToWrite.Length,
						new AsyncCallback(OperationCompleteCallback), state);

					// A busy-wait that polls the flag. With a timeout of 500, the loop gives up at
					// about 500 ms unless the callback has run. With a timeout of 0, the loop
					// exits at once, and the flag must already be set for the write to count.
					Stopwatch stopWatch = new Stopwatch();
					stopWatch.Start();
					do
					{
					} while (stopWatch.ElapsedMilliseconds < millisecondsTimeout && !this.AsyncComplete);
					if (AsyncComplete == false)
					{
						throw new Exception("Write Command Timeout");
					}
					//-------------------------------------------
					// End of AsynStreamWrite
					//-------------------------------------------
				}

				retStatus = true;
			}
			catch (Exception ex)
			{
				retStatus = false;
				errCode = -9109990;
				errMsg = ex.Message;

				retErrMsg = string.Format("Send data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);

				// FileStream closes the SafeFileHandle it wraps. As a result the next Write sees
				// IsClosed and takes the reconnect path.
				if (null != writeTransportDataStream && writeTransportHandle.IsClosed == false)
				{
					writeTransportDataStream.Flush();
					writeTransportDataStream.Close();
				}
			}
			return retStatus;
		}

		/// <summary>
		/// Carries the stream and the written bytes through BeginWrite's state argument, and
		/// signals completion through its event.
		/// </summary>
		public class State
		{
			public event CompleteHandler CompleteHandle;
			public EventArgs e;
			public int ID;
			public byte[] command;
			public FileStream fs;

			public delegate void CompleteHandler(State s, EventArgs e);

			public State(FileStream stream, byte[] data)
			{
				this.fs = stream;
				command = data;

				Random rnd1 = new Random();
				ID = rnd1.Next();
			}
			/// <summary>
			/// Raises CompleteHandle only when something has subscribed to it.
			/// </summary>
			public void Complete()
			{
				if (CompleteHandle != null)
				{
					this.CompleteHandle(this, e);
				}
			}
		}

		/// <summary>
		/// Runs on the thread that completes the write, and sets the flag that Write is polling.
		/// </summary>
		public void EventListener(State s, EventArgs e)
		{
			AsyncComplete = true;
		}

		/// <summary>
		/// Completes the write, logs the bytes, flushes the handle, and only then signals
		/// completion. If EndWrite or the flush throws, the error is logged and Complete is never
		/// called. Write then keeps polling until its timeout and reports "Write Command Timeout".
		/// </summary>
		public static void OperationCompleteCallback(IAsyncResult asyncResult)
		{
			try
			{
				State state = (State)asyncResult.AsyncState;
				FileStream stream = state.fs;
				stream.EndWrite(asyncResult);
				List<byte> lstIntToByte = new List<byte>();
				lstIntToByte.AddRange(state.command);
				// Each byte becomes two uppercase hex digits joined by spaces; for example, the
				// bytes 0x01 and 0xAB log as "01 AB".
				String[] strBytes = lstIntToByte.ConvertAll(x => x.ToString("X2")).ToArray();
				String retErrMsg = "Successfully sent command to USB_SCU: " + String.Join(" ", strBytes);
				Logger.LogMessage(LogGroup, "OperationCompleteCallback", retErrMsg, TraceEventType.Verbose);

				Win32Api.FlushFileBuffers(stream.SafeFileHandle);

				//Status : Transport Write Complete
				state.Complete();
			}
			catch (Exception ex)
			{
				String errMsg = string.Format("Send data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace);
				Logger.LogMessage(LogGroup, "OperationCompleteCallback", errMsg, TraceEventType.Error);
			}
		}

		/// <summary>
		/// Returns the count from EndRead, which can be 0. It returns -1 only when a read that
		/// timed out and was cancelled throws in EndRead. For example, with a 1000 ms timeout and
		/// 800 ms already elapsed, the wait is capped at 200 ms. Once the time is used up, the wait
		/// is 0.
		/// </summary>
		private int ReadWithTimeout(byte[] buffer, int count, Stopwatch stopWatch, int millisecondsTimeout)
		{
			IAsyncResult ar = readTransportDataStream.BeginRead(buffer, 0, count, null, null);
			long remaining = millisecondsTimeout - stopWatch.ElapsedMilliseconds;
			if (remaining < 0)
				remaining = 0;
			// IsCompleted skips the wait handle for a read that has already finished.
			if (!ar.IsCompleted && !ar.AsyncWaitHandle.WaitOne((int)remaining, false))
			{
				// The read left pending is cancelled, so a late reply is not taken by it; one that
				// completed meanwhile is still returned.
				Win32Api.CancelIo(readHandle);
				try
				{
					return readTransportDataStream.EndRead(ar);
				}
				catch (Exception)
				{
					return -1;
				}
			}
			return readTransportDataStream.EndRead(ar);
		}

		#endregion Write Commands

		#region Read Commands

		/// <summary>
		/// Passing a null func makes nBytesToRead the expected total.
		/// </summary>
		public override bool Read(int millisecondsTimeout, int nBytesToRead, out String sBuffer, out String errMsg, out int errCode)
		{
			return Read(millisecondsTimeout, nBytesToRead, null, out sBuffer, out errMsg, out errCode);
		}

		/// <summary>
		/// The result is the hex text of every chunk concatenated into sBuffer. When func is given,
		/// it sets the expected total from the first chunk only. For example, with func null and
		/// nBytesToRead set to 10, reads of 4 and then 6 bytes stop the loop at 10. When
		/// nBytesToRead is 0 or less, each read asks for 255 bytes, and the first read ends the
		/// loop because any total is at least that expected count.
		/// </summary>
		public override bool Read(int millisecondsTimeout, int nBytesToRead, CalculateDataToExpect func, out String sBuffer, out String errMsg, out int errCode)
		{
			bool retStatus = false;
			sBuffer = String.Empty;
			errMsg = String.Empty;
			errCode = 0;
			int readCount = nBytesToRead;
			if (readCount <= 0)
				readCount = 255;

			byte[] buffer = null;
			string currentMethodName = MethodBase.GetCurrentMethod().Name;
			string retErrMsg = string.Empty;
			int readBytes = 0;
			// The value -1 means the total is not known. In that case the loop runs until the
			// timeout, or until ReadWithTimeout returns -1.
			int totalExpectBytesToRead = -1;
			int totalBytesRead = 0;
			string hexString = null;
			bool startToCalExpect = true;
			StringBuilder retStr = new StringBuilder(String.Empty);
			Stopwatch stopWatch = new Stopwatch();


			if (null == func)
				totalExpectBytesToRead = nBytesToRead;


			if ((null == readTransportHandle) ||
				(null != readTransportHandle && readTransportHandle.IsInvalid))
			{
				errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
				retErrMsg = "No serial diagnostic interface found to read data from.";
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);

				return false;
			}

			try
			{
				stopWatch.Start();
				do
				{
					// Each pass asks for the full readCount, even when fewer bytes are still
					// expected.
					buffer = new byte[readCount];
					readBytes = ReadWithTimeout(buffer, readCount, stopWatch, millisecondsTimeout);
					if (readBytes < 0)
						break;
					totalBytesRead += readBytes;

					// Only the first readBytes bytes of the chunk are converted, so any unused
					// tail of the buffer is left out.
					hexString = Conversion.AsciiBytesToHexString(buffer, readBytes);
					retStr.Append(hexString);

					if (func != null && startToCalExpect)
					{
						// Called once, on the first chunk's hex text, so that chunk must contain
						// whatever func needs to compute the length.
						totalExpectBytesToRead = func(hexString);
						startToCalExpect = false;
					}

					//Stopping criteria
					if ((totalExpectBytesToRead != -1) && (totalBytesRead >= totalExpectBytesToRead))
						break;

				} while (stopWatch.ElapsedMilliseconds < millisecondsTimeout);

				sBuffer = retStr.ToString();


				// When no total is known and some data arrived, the read counts as a success.
				if (totalBytesRead == 0)
				{
					errCode = (int)PnPErrorCode.NoDataRead;
					errMsg = "Timed out due to no data read";
					Logger.LogMessage(LogGroup, currentMethodName, errMsg, TraceEventType.Error);

				}
				else if ((totalBytesRead < totalExpectBytesToRead) && (totalExpectBytesToRead > -1))
				{
					errCode = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead;
					errMsg = "Time out reached before reading expected total bytes to read of " + totalExpectBytesToRead.ToString() + "; only read " + totalBytesRead.ToString() + "bytes";
					Logger.LogMessage(LogGroup, currentMethodName, errMsg, TraceEventType.Error);
				}
				else
					retStatus = true;
			}
			catch (Exception ex)
			{
				// The fixed code for any exception in the read paths, distinct from the -9109990
				// used by Write.
				errCode = -9109989;
				errMsg = ex.Message;
				retErrMsg = string.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace); ;
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
			}


			return retStatus;
		}

		/// <summary>
		/// Read Data from port until the stop byte is found or the expected total bytes are read
		/// </summary>
		/// <param name="millisecondsTimeout">Milliseconds time out</param>
		/// <param name="expectedTotalBytesToRead">The expected total bytes to read</param>
		/// <param name="stopByte">Byte that ends a message; 0 when not used</param>
		/// <param name="dataRead">Output data as list of byte lists</param>
		/// <returns>True: Read Successful; False: Read Failed</returns>
		public override bool Read(int millisecondsTimeout, int expectedTotalBytesToRead, byte stopByte, out List<List<byte>> dataRead, out String errMsg, out int errCode)
		{
			// The loop ends once the stop byte shows up in a chunk. Without a stop byte, it ends
			// once expectedTotalBytesToRead bytes have arrived, or at the timeout. dataRead is
			// filled even when the method returns false. When stopByte is nonzero, the expected
			// count only sets the buffer size.
			bool retStatus = false;
			String currentMethodName = MethodBase.GetCurrentMethod().Name;
			String retErrMsg = string.Empty;
			errMsg = string.Empty;
			errCode = 0;

			int totalReadCounter = 0;
			int totalBytesRead = 0;
			int stopByteIndex = 0;
			// One buffer of 1024 bytes is used when no positive expected total is given.
			int readBufferSize = 1024;
			if (expectedTotalBytesToRead > 0)
				readBufferSize = expectedTotalBytesToRead;

			List<byte> localList = new List<byte>(readBufferSize);
			byte[] localBuffer = new byte[readBufferSize];
			dataRead = null; //not read result

			Stopwatch stopWatch = new Stopwatch();


			if ((null == readTransportHandle) ||
				(null != readTransportHandle && readTransportHandle.IsInvalid))
			{
				errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
				retErrMsg = "No serial diagnostic interface found to read data from.";
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
				return false;
			}

			try
			{
				stopWatch.Start();

				// Each read waits at most for the time left before millisecondsTimeout.
				while (!retStatus && stopWatch.ElapsedMilliseconds < millisecondsTimeout)
				{
					int nbytes = ReadWithTimeout(localBuffer, readBufferSize, stopWatch, millisecondsTimeout);
					if (nbytes < 0)
						break;
					totalReadCounter++;
					totalBytesRead += nbytes;

					for (int i = 0; i < nbytes; i++)
					{
						localList.Add(localBuffer[i]);
					}

					// stopByteIndex is searched in the newest chunk only, so it is an index within
					// that chunk, not within localList.
					if (stopByte > 0)
					{
						stopByteIndex = Array.IndexOf<byte>(localBuffer, stopByte, 0, nbytes);
						if (stopByteIndex >= 0)
						{
							retStatus = true;
						}
					}
					else if (totalBytesRead >= expectedTotalBytesToRead)
					{
						// With expectedTotalBytesToRead at 0 or less, the first read satisfies
						// this test even when it returns 0 bytes.
						retStatus = true;
					}
				}


				//Message Split
				if (totalReadCounter == 1 && (stopByteIndex == totalBytesRead - 1 || stopByte == 0))
				{
					// One list is returned when there was a single read and either no stop byte
					// was used or the stop byte is the last byte received. For example, a single
					// 5-byte read whose stop byte is at index 4 qualifies. Every other case goes
					// through the Split extension.
					dataRead = new List<List<byte>>(1);
					dataRead.Add(localList);
				}
				else
				{
					dataRead = localList.Split(stopByte, 5);
				}

				// The checks run in order: no data first, then a missing stop byte, then a short
				// count. Only the first match sets errCode.
				if (retStatus == false)
				{
					if (totalBytesRead == 0)
					{
						errCode = (int)PnPErrorCode.NoDataRead;
						errMsg = "Timed out due to no data read";
					}
					else if (stopByte > 0)
					{
						errCode = (int)PnPErrorCode.StopFlagNotFoundInResponseData;
						errMsg = "Timed out due to stop flag 0x" + stopByte.ToString("X") + " not found in received data";
					}
					else if (totalBytesRead < expectedTotalBytesToRead)
					{
						errCode = (int)PnPErrorCode.TimeoutReachedBeforeExpectedTotalBytesWereRead;
						errMsg = "Time out reached before reading expected total bytes to read of " + expectedTotalBytesToRead.ToString() + "; only read " + totalBytesRead.ToString() + "bytes";
					}
					else
					{
						errCode = (int)PnPErrorCode.UnknownReadDataError;
						errMsg = "Unknown error";
					}

					retErrMsg = string.Format("{0}\tReceive data error: {1}", currentMethodName, errMsg);
					Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
				}
				else
				{
					// The only path that returns true. Every failure and every exception falls
					// through to the final false.
					return retStatus;
				}
			}
			catch (Exception ex)
			{
				errCode = -9109989;
				errMsg = ex.Message;
				retErrMsg = string.Format("Receive data error: Exception Message = {0}, Stack Trace = {1}", ex.Message, ex.StackTrace); ;
				Logger.LogMessage(LogGroup, currentMethodName, retErrMsg, TraceEventType.Error);
			}
			return false;
		}
		#endregion
		/// <summary>
		/// Returns the raw write handle. The SafeFileHandle still owns it and will close it.
		/// </summary>
		public override IntPtr getHandle()
		{
			return writeTransportHandle.DangerousGetHandle();
		}

		/// <summary>
		/// Written by the completion callback's thread and read by the polling loop in Write. Write
		/// resets it to false before each async write.
		/// </summary>
		private bool AsyncComplete;
	}
}
