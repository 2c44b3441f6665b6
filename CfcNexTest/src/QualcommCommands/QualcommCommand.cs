using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Pritatro.DraleBex.Conversions;
using Pritatro.NexTestEquipment.TestSet;
using testcommandsharp;
using System.Diagnostics;
using PnPDeviceManagement;

namespace QualcommCommands
{
	/// <summary>
	/// QualcommCommand class handles sending all Qualcomm commands.
	/// </summary>
	public class QualcommCommand : testcommandclass, ICloneable, IComparable
	{
		// Q_HW_BOVERA_9, Q_HW_SLIDER_9, Q_HW_DIESEL_1 ONLY:
		protected bool CacheResponsesEnabled = false;
		/// <summary>
		/// Each port's partial packet and cached packets, keyed by port number, so they carry over
		/// between command instances on that port and commands on other ports neither see nor
		/// change them.
		/// </summary>
		protected static ConcurrentDictionary<int, List<byte>> PortIncompleteResponses = new ConcurrentDictionary<int, List<byte>>();
		protected static ConcurrentDictionary<int, List<List<byte>>> PortCachedResponses = new ConcurrentDictionary<int, List<List<byte>>>();
		/// <summary>
		/// This command's copies of its port's entries; ReceiveData takes them and stores them back
		/// under the port's lock.
		/// </summary>
		protected List<byte> IncompleteResponse = null;
		protected List<List<byte>> CachedResponses = null;

		// Q_HW_SLIDER_9, Q_HW_DIESEL_1 ONLY:
		public static bool UsinQPSTCommandRouter = false;

		// Q_HW_APQ7797AA_1 ONLY:
		protected bool UsingFtmSequencer = false;
		/// <summary>
		/// This queue is static and shared by all commands. It holds instance references, not
		/// copies.
		/// </summary>
		protected static List<QualcommCommand> FtmSequencerQueuedCommands = null;
		public int FtmSequencerStepIndex = -1;
		
		// Q_HW_CHICAGO_1 ONLY:
		public bool UsingP2kTestCommandRouter = false;
		
		// Protected command lock to prevent simultaneous  writes or reads.
		private static object QMSL_UsbLock = new Object();
		/// <summary>
		/// These events start in the signaled (send) and non-signaled (receive) states
		/// respectively.
		/// </summary>
		internal static ManualResetEvent QMSL_sendEvent = new ManualResetEvent(true);
		internal static ManualResetEvent QMSL_receiveEvent = new ManualResetEvent(false);

		// Q_HW_DIESEL_1 ONLY:
		public static QmslCommand QmslInterface = null;
		
		protected byte CommandCode {get; set;}
		
		protected ushort CRC {get; set;}
		protected byte StopFlag
		{
			get {return 0x7E;} 
		}
		protected byte EscapeCharacter
		{
			get {return 0x7D;} 
		}
		protected byte EscapeComplement
		{
			get {return 0x20;} 
		}
		
		// Send and receive data byte lists.
		internal List<byte> SendDataBytes {get; set;}
		protected List<byte> ReceivedDataBytes {get; set;}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		protected QualcommCommand() 
		{
			OpCodeGroup = OpCodeGroupType.QualcommDiagnostic;
			// Byte order is a static conversion setting, so it is set again before every build and
			// parse.
			Conversion.ByteArrayOrder = ByteOrder.LittleEndian;
			SendDataBytes = new List<byte>(100);
			ReceivedDataBytes = new List<byte>(100);
			// The interface type defaults to the active interface until Execute supplies one.
			cq = ActiveInterface;
		}
		
		/// <summary>
		/// Adds the header bytes to the send data byte list.
		/// </summary>
		protected override void AddHeader()
		{		
			SendDataBytes.Add(CommandCode);
		}

		/// <summary>
		/// Adds the tail and any necessary escape bytes to the send data byte list.
		/// </summary>
		protected void AddTailAndEscapeBytes()
		{
			// Add the CRC bytes to the tail of the data packet.
			CRC = QualcommCRC.CalculateCRC(SendDataBytes, SendDataBytes.Count);
			// Two CRC bytes are appended low byte first and are computed over the unescaped
			// payload. For example, CRC 0x1234 appends 0x34 then 0x12, and those two bytes are
			// then escaped like the rest.
			List<byte> tempList = new List<byte>(4); 
			tempList.Add((byte)(CRC & 0xFF));
			tempList.Add((byte)(CRC >> 8));
			SendDataBytes.AddRange(tempList);
			
			// Iterate through the send data bytes and slip all special characters.
			AddEscapeBytes(SendDataBytes, EscapeCharacter);
			AddEscapeBytes(SendDataBytes, StopFlag);
			
			// Append the stop flag to finish packet.
			SendDataBytes.Add(StopFlag);
		}
		
		/// <summary>
		/// Execute will build the command and then attempt to send it to the device on the specified interface type
		/// </summary>
		public override int Execute(int portNumber1,  InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
		{
			return Execute(portNumber1, type, SendTimeOut, ReceiveTimeOut);
		}

		public override int Execute(int portNumber1,  InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int sendTimeout, int receiveTimeout)
		{
			// This is used in LogOutputFile test command, because needs to ignore static port number, but most
			// other test commands will not.
			portNumber = portNumber1;
			cq = type;
			// _portNumber equals portNumber1 on both paths. It is taken from portNumber1, not read
			// back from the static portNumber, which a command on another thread may have set since.
			int _portNumber = portNumber1;

			if (IgnoreStaticPortNumber)
			{
				// This is used in LogOutputFile test command, because needs to ignore static port number, but most
				// other test commands will not.
				_portNumber = portNumber1;
			}
			
			int returnValue = 0;
			// The exception is held rather than thrown at once, so property logging and the timing
			// and end log lines still run before it is rethrown.
			Exception commandException = null;
			
			if (Timer == null)
			{
				Timer = new Stopwatch();
			}
			
			// The timer is shared per instance and restarted for each execution, so the logged
			// total covers only this call.
			Timer.Reset();
			Timer.Start();
			
			Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
			Log("Info", "Port #" + _portNumber + " | Send timeout = " + sendTimeout.ToString() + "msec | Receive timeout = " + receiveTimeout.ToString() + "msec", TraceEventType.Information);
			
			SendDataBytes.Clear();
			ReceivedDataBytes.Clear();
			// Clearing the port's partial packet here stops one left by an earlier command on this
			// port from being joined onto this command's first reply.
			PortIncompleteResponses[_portNumber] = null;
			
			// Ensure byte array order is little endian.
			Conversion.ByteArrayOrder = ByteOrder.LittleEndian;
			
			// Build the send data bytes.
			AddHeader();
			// Subclasses add their payload after the one-byte command code header.
			Build();
			
			// Perform any post build tasks possibly needed.
			PerformPostBuildTasks();
			
			// Packets sent through the P2K router get no CRC, escaping or stop flag here, because
			// TCMD_ROUTE does its own escaping of the routed bytes.
			if (!UsingP2kTestCommandRouter)
			{
				AddTailAndEscapeBytes();
			}
			
			// Send the command data and receive response data until we have an exception or valid response.
			try
			{
				// SendData may itself fill ReceivedDataBytes when a router is in use. ReceiveData
				// then reuses those bytes instead of reading the port.
				SendData(_portNumber, type, sendTimeout);
				ReceiveData(_portNumber, type, receiveTimeout);
				
				// Parse the response header and validate.
				ParseResponseHeaderAndValidate();

				// Parse the response data .
				ParseResponseData();
			}
			catch(Exception e)
			{
				LogExceptionErrorMessage(e);
				commandException = e;
			}
			
			// Log the output properties.
			LogPropertyValues();
			
			Log("Timer", string.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
			Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);

			if (commandException != null)
			{
				// Had an error, throw the error.
				throw commandException;
			}
			
			// This is always 0. Failures are reported only by the rethrown exception.
			return returnValue;
		}
		
		/// <summary>
		/// Performs any tasks NOT covered by Build() method that need to be completed after Build() method has 
		/// been called, i.e. needs to be performed after send and receive data byte lists are initialized and handled by
		/// the Build() method.  Typical use for overrides would be populating CRC's.
		/// </summary>
		protected virtual void PerformPostBuildTasks()
		{
			// Default implementation of PerformPostBuildTasks() does nothing.
		}
		
		/// <summary>
		/// Sends the Qualcomm diagnostic command data using the PnP interface manager.
		/// </summary>
		protected override void SendData(int portNumber , InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int timeout)
		{
			string status = string.Empty;
			int returnStatus = 0;
			
			SendString = Conversion.AsciiBytesToHexString(SendDataBytes, SendDataBytes.Count);
			Log("Send", string.Format("'{0}'", SendString), TraceEventType.Information);

			if (UsinQPSTCommandRouter)
			{			
				QmslInterface.QMSL_SendSync(SendDataBytes, timeout);
				ReceivedDataBytes = QmslInterface.ReceivedDataBytes;
			}
			else if (UsingP2kTestCommandRouter)
			{
				// Send the diagnostic command data using the P2K test command router (TCMD_ROUTE TESTCMD) using the proper P2K
				// interface type.
				SendDataUsingP2kTestCommandRouter(portNumber, type);
			}
			else
			{
				// Send the diagnostic command data through P2K.
				lock (GetPortSyncRoot(portNumber))
				{
					// SendData
					MyManager.Write(portNumber, type, SendDataBytes.ToArray(), timeout, out status, out returnStatus);
				}
				CheckPnPError("SendData", returnStatus, status);
			}
		}

		/// <summary>
		/// This SendDataUsingP2kTestCommandRouter method sends the necessary test command sequence to allow P2K test command TCMD_ROUTE to
		/// route a test command to the AP using one of its supported P2K interface types.
		/// </summary>
		private bool SendDataUsingP2kTestCommandRouter(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
		{
			bool returnValue = true;
			
			Log("Info", "Using P2K test command router command (TCMD_ROUTE) to send the Qualcomm command in order for AP to route it to specific test command engine.", TraceEventType.Information);
			
			// SendString is hex text with two characters per byte, so the length must be above 6,
			// which means at least 4 bytes are sent.
			if (SendString.Length > 6) 
			{
				// Create P2K test command that routes the Qualcomm command in the send data buffer to the proper P2K interface such 
				// that the AP will route the Qualcomm command to the diagnostics interface for local command processing.
				
				// Note!: The P2K test command TCMD_ROUTE escape conversions will be handled by the build method of the TCMD_ROUTE command itself,
				// so do not add escape byte conversions to the INTF_WRITE command.
				TCMD_ROUTE tcmdRouteCommand = new TCMD_ROUTE();
				tcmdRouteCommand.TCMD_ROUTEAction = TCMD_ROUTE.Action.Send_AP_FTM_Command_to_AP;
				// The routed command is given as hex text, not bytes.
				tcmdRouteCommand.FTM_Command = SendString;
				tcmdRouteCommand.Build();
				tcmdRouteCommand.Execute(portNumber, type, SendTimeOut, ReceiveTimeOut);
				
				// Get the response data, which should come in the form of the message retrieved from the specified interface.
				ReceiveString = tcmdRouteCommand.GetTestCommandDataStringHex();
				
				// Format response so it as if it came from diagnostics interface directly.
				ReceiveString = string.Format("{0}FFFF{1:X}", ReceiveString, StopFlag);
				
				// Convert back to bytes for parsing.
				ReceivedDataBytes = Conversion.HexStringToBytes(ReceiveString);
			}
			else
			{
				// Hex ID FFFF would need to be added and length would be 5, so the send data length is too short
				throw new TestCommandException(
					TestCommandResponseCode.DATA_LENGTH_INVALID,
					this, 
					"Command send data stream has an invalid length for routing to P2K test command router command TCMD_ROUTE.",
					TraceEventType.Critical);
			}
			
			return returnValue;
		}
				
		/// <summary>
		/// Executes the asynchrous read, reception of asynchronous messages from device.
		/// </summary>
		public int ExecuteAsynchronousRead()
		{
			return ExecuteAsynchronousRead(ReceiveTimeOut);
		}
		
		/// <summary>
		/// Executes the asynchronous read, reception of asynchronous messages from device.
		/// </summary>
		public virtual int ExecuteAsynchronousRead(int portNumber1,  int timeout)
		{
			// The command code is forced to 0x10 before the read, so only replies echoing 0x10 are
			// accepted as valid.
			CommandCode = 0x10;
			return ExecuteAsynchronousRead(portNumber1, cq, timeout);
		}

		public int ExecuteAsynchronousRead(int timeout)
		{
			return ExecuteAsynchronousRead(portNumber,  cq, timeout);
		}
		
		public int ExecuteAsynchronousRead(int portNumber1, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType, int timeout)
		{
			// This is used in LogOutputFile test command, because needs to ignore static port number, but most
			// other test commands will not.
			portNumber = portNumber1;
			cq = interfaceType;
			
			// In QPST mode there is no raw port read, so the method logs the reason and returns 0
			// without reading.
			if (UsinQPSTCommandRouter)
			{
				Log("Error", "Routing commands to QMSL in QPST mode, cannot do asynchrounous reads because QMSL does not support async reads using raw commands, so exit and return 0", TraceEventType.Error);
				return 0;
			}
						
			int _portNumber = portNumber1;

			if (IgnoreStaticPortNumber)
			{
				// This is used in LogOutputFile test command, because needs to ignore static port number, but most
				// other test commands will not.
				_portNumber = portNumber1;
			}

			int returnValue = 0;	
			Exception commandException = null;
			
			if (Timer == null)
			{
				Timer = new Stopwatch();
			}
			
			Timer.Reset();
			Timer.Start();

			Log("Start", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);
			Log("Timeout", "Receive timeout = " + timeout.ToString() + "msec", TraceEventType.Information);
			
			// Ensure byte array order is little endian.
			Conversion.ByteArrayOrder = ByteOrder.LittleEndian;
			ReceivedDataBytes.Clear();
			
			try
			{
				ReceiveData(_portNumber, cq, timeout);
				
				// Parse the response header and validate.
				ParseResponseHeaderAndValidate();

				// Parse the response data .
				ParseResponseData();
			}
			catch(Exception e)
			{
				LogExceptionErrorMessage(e);
				commandException = e;
			}
			
			// Log the output properties.
			LogPropertyValues();
			
			Log("Timer", string.Format("Total time to execute = {0} msec", Timer.ElapsedMilliseconds.ToString()), TraceEventType.Information);
			Log("End", "--------------------------------------------------------------------------------------------------------------------------------------------------------------------------", TraceEventType.Information);

			if (commandException != null)
			{
				throw commandException;
			}

			return returnValue;
		}
		
		/// <summary>
		/// Receives the Qualcomm data response using the PnP interface manager.
		/// </summary>
		protected override void ReceiveData(int portNumber , InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int timeout)
		{
			int returnStatus = 0;
			bool foundValidResponse = false;
			bool readingFromCache = false;
			
			ReceiveString = string.Empty;
			ReceivedStringList = new List<string>();
			
			string status = string.Empty;
			List<List<byte>> readBytes = null;
			List<List<byte>> newCachedResponses = null; 
			
			Stopwatch watch = new Stopwatch();

			lock (GetPortSyncRoot(portNumber))
			{
				PortIncompleteResponses.TryGetValue(portNumber, out IncompleteResponse);
				PortCachedResponses.TryGetValue(portNumber, out CachedResponses);
				watch.Start();
				
				// Read packets until we find a valid response or packet read fails (i.e. due to buffer empty), or we timeout.
				while(!foundValidResponse && returnStatus == 0 && watch.ElapsedMilliseconds < timeout)
				{
					// Cached replies are used at most once. The port's cache is taken and then
					// nulled, so a later pass in this loop reads the port again.
					if(CacheResponsesEnabled && CachedResponses != null && CachedResponses.Count > 0)
					{
						readBytes = CachedResponses;
						readingFromCache = true;
						CachedResponses = null;
					}
					else if (UsingP2kTestCommandRouter || UsinQPSTCommandRouter)
					{
						// Note! When UsingP2kTestCommandRouter is true, or the lower we already did a read from the P2K test command TCMD_ROUTE, 
						// so just use it's response instead of doing another actual read.
						readBytes = new List<List<byte>>(1);
						// The same router reply list is offered on every pass. If it is not valid,
						// the loop runs until the timeout without reading anything new.
						readBytes.Add(ReceivedDataBytes);
					}
					else
					{
						// No cached responses, read new ones from diagnostics interface!
						MyManager.Read(portNumber, type, timeout, 0, StopFlag, out readBytes, out status, out returnStatus);
						readingFromCache = false;
					}
					
					if (returnStatus == 0)
					{
						for (int i = 0; i < readBytes.Count; i++)
						{
							// Does this response represent two responsed joined?
							if (i == 0 && IncompleteResponse != null)
							{
								// Join the responses!
								List<byte> tempList = readBytes[0];
								readBytes[0] = new List<byte>(IncompleteResponse.Count + tempList.Count);
								readBytes[0].AddRange(IncompleteResponse);
								readBytes[0].AddRange(tempList);
								
								// Cleaup.
								IncompleteResponse = null;

							}
							
							// Don't process this response in the case our read returned an incomplete response.
							if (i == readBytes.Count - 1)
							{
								// Only the last packet of a read can be partial. One that does not
								// end in 0x7E is held for the next read and skipped on this pass.
								if (readBytes[i][readBytes[i].Count - 1] != StopFlag)
								{
									// Last response doesn't end in stop flag, assume incomplete, save it for the next read.
									IncompleteResponse = readBytes[i];
								}
								else
								{
									// Last response does end with stop flag, not incomplete, don't cache.
									IncompleteResponse = null;
								}
							}
							
							if (IncompleteResponse == null)
							{
								// We don't have an incomplete response to process, so process the response.
								if (!UsingP2kTestCommandRouter)
								{
									// Bytes are unescaped before validation so that the CRC and
									// the command code are checked on the original payload. Router
									// replies come back already unescaped from TCMD_ROUTE.
									RemoveEscapeBytes(readBytes[i]);
								}

								string asciibytes = Pritatro.DraleBex.Conversions.Conversion.AsciiBytesToHexString(readBytes[i], readBytes[i].Count);
								
								if (readingFromCache)
								{
									Log("Receive", string.Format("Retrieved from cache: '{0}'", asciibytes), TraceEventType.Information);
								}
								else
								{
									Log("Receive", string.Format("'{0}'", asciibytes), TraceEventType.Information);
								}

								bool isValidResponse = false;
								// After a valid reply is found, any later packets from the same
								// read are only logged, never validated.
								if (!foundValidResponse) 
								{
									// Haven't found a valid response yet, so see if we found one now!
									isValidResponse = IsResponseValid(readBytes[i], true);
									if (isValidResponse)
									{
										// Save valid response.
										foundValidResponse = true;
										ReceivedDataBytes = readBytes[i];
										ReceiveString = asciibytes;
	
										// Add valid response to response string list to log.
										ReceivedStringList.Add(ReceiveString);
									}
								}
								else
								{
									ReceivedStringList.Add(asciibytes);
								}

								// With caching enabled, every fresh packet that did not validate
								// is kept for the next command, which lets an unsolicited or
								// out-of-order reply still be matched later.
								if (CacheResponsesEnabled && !isValidResponse && !readingFromCache)
								{
									// Cache the response objects if we're not reading from the cache, 
									// since we're here we know it's not valid, and we don't have 
									// an incomplete response.
									
									if (newCachedResponses == null)
									{
										// One time assignment, newCachedResponses maybe assigned non-null value
										// below if storing cached responses.
										newCachedResponses = new List<List<byte>>(readBytes.Count);
									}
									
									newCachedResponses.Add(readBytes[i]);
									
									Log("Receive", string.Format("Cached response '{0}'", asciibytes), TraceEventType.Information);
								}
							}
						}
					}
				}
				
				// New unmatched packets replace the port's cache. With caching enabled and nothing
				// new, any cache left from before is kept.
				if (newCachedResponses != null)
				{
					// Assign cached responses to newly found responses.
					CachedResponses = newCachedResponses;
				}
				else
				{
					if (!CacheResponsesEnabled)
					{
						CachedResponses = null;
					}
				}
				PortIncompleteResponses[portNumber] = IncompleteResponse;
				PortCachedResponses[portNumber] = CachedResponses;
			}
			
			// Alert in log if extra unused responses were used.
			if(foundValidResponse && readBytes.Count > 1)
			{
				Log("Receive", string.Format("Final response used: '{0}'", ReceiveString), TraceEventType.Information);
				Log("Receive", string.Format("Final response List:"), TraceEventType.Information);
				for (int i = 0; i < ReceivedStringList.Count; i++)
				{
					Log("Receive", string.Format("'{0}'", ReceivedStringList[i]), TraceEventType.Information);
				}
			}
			
			if (!foundValidResponse && returnStatus == 0 && readBytes != null && readBytes.Count > 0)
			{
				// When no reply matched, the last packet read is kept so that the header check
				// that follows reports the actual error on real data.
				ReceivedDataBytes = readBytes[readBytes.Count - 1];
				Log("Receive", "Error: No response found with matching command code of 0x" + CommandCode.ToString("X2"), TraceEventType.Error);
			}

			// A nonzero read status raises an error here, after the lock is released.
			CheckPnPError("ReceiveData", returnStatus, status);
		}

		/// <summary>
		/// Determines if the response is a valid response to the current command.
		/// </summary>
		/// <param name="receivedDataBytes">Bytes of the response to validate is a valid response.</param>
		/// <param name="validateHeader">True = header of the valid response must also contain a valid response code, false = just the command code is validated.</param>
		/// <returns>True if received valid response, otherwise false.</returns>
		protected virtual bool IsResponseValid(List<byte> receivedDataBytes, bool validateHeader)
		{
			bool isValidResponse = false;
			
			// Check to make sure the response data and command codes are valid.
			if (receivedDataBytes != null && receivedDataBytes.Count >= 1)
			{
				if (receivedDataBytes[0] == CommandCode)
				{
					isValidResponse = true;
				
					if (validateHeader)
					{
						// Validating the header works on the ReceivedDataBytes property, so it is
						// set as a side effect here. It is nulled again when the header check
						// fails, and stays set to this packet when the check passes.
						ReceivedDataBytes = receivedDataBytes;
						
						try
						{
							ParseResponseHeaderAndValidate();
						}
						catch(TestCommandException)
						{
							// If the response is a valid response to Qualomm command, but the response has an invalid response code, 
							// then discard the response.
							isValidResponse = false;
						}
						
						if (!isValidResponse)
						{
							ReceivedDataBytes = null;
						}
					}
				}
				else if (receivedDataBytes.Count >= 2 && receivedDataBytes[0] != 0x42)
				{
					// Here the first byte is an error code from 0x13 to 0x18 and the second byte
					// echoes the command code. Such a reply counts as a match so that the header
					// check can turn it into a specific error.
					if (receivedDataBytes[0] >= 0x13 && receivedDataBytes[0] <= 0x18 && receivedDataBytes[1] == CommandCode)
					{
						// Specific error response, bad command, bad param, bad length, write not allowed, and device test mode command response.
						isValidResponse = true;
					}
				}
				else if (receivedDataBytes[0] == 0x42)
				{
					// DIAG_BAD_SPC_MODE_F = 66 (0x42), 
					// DIAG_PARM_RETRIEVE_F, 
					// DIAG_SPC_F, 
					// FTM response to command attempting to write NV data when write protection is turned on. 
					// Typically appears when QXDM has SPC default value of 40 2000 40 4000 and trying to perform write when SPC protected.
					isValidResponse = true;
				}
			}
			
			return isValidResponse;
		}
		
		/// <summary>
		/// Parses and validates the response header.
		/// </summary>
		protected virtual void ParseResponseHeaderAndValidate()
		{
			Conversion.ByteArrayOrder = ByteOrder.LittleEndian;
		
			// A reply needs at least 4 bytes: one command code byte, two CRC bytes and the stop
			// flag.
			if (ReceivedDataBytes.Count < 4)
			{
				throw new TestCommandException(
					TestCommandResponseCode.RESPONSE_LENGTH_INVALID,
					this, 
					string.Empty,
					TraceEventType.Error);
			}
			
			// Check for missing stop flag.
			if (ReceivedDataBytes[ReceivedDataBytes.Count - 1] != StopFlag)
			{
				throw new TestCommandException(
					TestCommandResponseCode.STOP_FLAG_MISSING,
					this, 
					"Stop flag not at end of the response data bytes.",
					TraceEventType.Error);
			}
			
			// Check for Unrecognized command response bytes.
			if (ReceivedDataBytes[1] == CommandCode)
			{
				if (ReceivedDataBytes[0] == DIAGNOSTIC_COMMANDS.DIAG_BAD_CMD_F)
				{
					throw new TestCommandException(
						TestCommandResponseCode.COMMAND_UNRECOGNIZED,
						this, 
						"Unrecognized command sent to device.", 
						TraceEventType.Error);
				}
				else if (ReceivedDataBytes[0] == DIAGNOSTIC_COMMANDS.DIAG_BAD_PARM_F)
				{
					throw new TestCommandException(
						TestCommandResponseCode.COMMAND_PARAMETERS_INVALID,
						this, 
						"Invalid parameters for command were sent to device.", 
						TraceEventType.Error);
				}
				else if (ReceivedDataBytes[0] == DIAGNOSTIC_COMMANDS.DIAG_BAD_LEN_F)
				{
					throw new TestCommandException(
						TestCommandResponseCode.DATA_LENGTH_INVALID,
						this, 
						"Invalid command length sent to device.", 
						TraceEventType.Error);
				}
				else if (ReceivedDataBytes[0] == 0x18)
				{
					throw new TestCommandException(
						TestCommandResponseCode.DEVICE_COMMAND_MODE_INVALID,
						this, 
						"Device is in wrong mode for command sent to device.", 
						TraceEventType.Error);
				}
				else if (ReceivedDataBytes[0] == DIAGNOSTIC_COMMANDS.DIAG_BAD_SPC_MODE_F)
				{
					throw new TestCommandException(
						TestCommandResponseCode.SPC_MODE_INVALID,
						this, 
						"SPC Passcode is not unlocked, command cannot be sent without first unlocking SPC.", 
						TraceEventType.Error);
				}
			}

			// Sequencer, P2K-routed and QMSL-routed replies carry no real CRC tail, so only direct
			// replies are checked.
			if (!UsingFtmSequencer && !UsingP2kTestCommandRouter && !UsinQPSTCommandRouter)
			{
				// Validate CRC checksum.
				ushort calculatedCRC = QualcommCRC.CalculateCRC(ReceivedDataBytes, ReceivedDataBytes.Count - 3);
				ushort responseCRC = ReceivedDataBytes.ToUInt16(ReceivedDataBytes.Count - 3);
				if (calculatedCRC != responseCRC)
				{
					throw new TestCommandException(
						TestCommandResponseCode.CHECKSUM_FAILED,
						this, 
						"Response CRC does not match calculated CRC.", 
						TraceEventType.Error);
				}
			}
			
			// Validate response command code matches sent.
			if (CommandCode != ReceivedDataBytes[0])
			{
				throw new TestCommandException(
					TestCommandResponseCode.COMMAND_ECHO_INVALID,
					this, 
					"Send command code does not match response command code.", 
					TraceEventType.Error);
			}
		}
		
		/// <summary>
		/// Parses the response data.
		/// </summary>
		protected virtual void ParseResponseData()
		{
			// Default implementation does nothing.
		}

		/// <summary>
		/// This builds the command without a CRC, escaping or stop flag and stores this instance in
		/// the static queue. The sequence ID logged is the queue count before the add, so IDs run
		/// from 0 in queue order. Reusing the same instance for another step changes the entry
		/// already queued.
		/// </summary>
		public void AddToFtmSequencerQueue(int stepIndex)
		{
			if(FtmSequencerQueuedCommands == null)
			{
				FtmSequencerQueuedCommands = new List<QualcommCommand>();
			}

			UsingFtmSequencer = true;
			FtmSequencerStepIndex = stepIndex;
			
			SendDataBytes.Clear();

			AddHeader();

			Build();

			PerformPostBuildTasks();
			
			Log("FtmSeq", string.Format("Adding command to FTM sequencer queue with step index = {0}, sequence ID = {1}", FtmSequencerStepIndex, FtmSequencerQueuedCommands.Count), TraceEventType.Information);

			LogPropertyValues();

			FtmSequencerQueuedCommands.Add(this);
		}
		
		/// <summary>
		/// Gets the FTM sequencer queued command.
		/// </summary>
		/// <returns>The FTM sequencer queued command.</returns>
		/// <param name="commandId">The command identifier.</param>
		public static QualcommCommand GetFtmSequencerQueueCommand(int commandId)
		{
			QualcommCommand command = null;
			if(FtmSequencerQueuedCommands != null)
			{
				// An out-of-range commandId makes the list indexer throw. A queue that was never
				// created returns null.
				command = FtmSequencerQueuedCommands[commandId];	
			}
			return command;
		}

		public static int FtmSequencerQueueCount
		{
			get
			{
				if(FtmSequencerQueuedCommands != null)
				{
					return FtmSequencerQueuedCommands.Count;
				}
				
				return 0;
			}
		}

		/// <summary>
		/// This reads all sequencer results at once. The port's cache must be non-null after the
		/// log read, because the log reply is appended to it.
		/// </summary>
		public static void ReadFtmSequencerResponses()
		{
			TestCommandException receiveException = null;
			
			FtmSequencerFtmLog ftmLog = new FtmSequencerFtmLog();
			string propertyValues = null;

			List<uint> startExpectedTimes = new List<uint>();
			List<string> results = new List<string>();
			List<string> responseResults = new List<string>();
			
			string runtimeStatus = string.Empty;

			ftmLog.Log("FtmSeq", "Reading all FTM sequencer responses...", TraceEventType.Information);

			// Set the bogus FTM sequencer FTM log response as a cache.
			PortCachedResponses[portNumber] = null;
			// The first read expects the log for the last queued ID, which is Count - 1.
			ftmLog.ExpectedIdNumber = (uint)(FtmSequencerQueuedCommands.Count - 1);
			ftmLog.ExecuteAsynchronousRead();
			List<List<byte>> CachedResponses = ftmLog.CachedResponses;
			if (CachedResponses == null)
			{
				CachedResponses = new List<List<byte>>();
			}
			CachedResponses.Add(ftmLog.ReceivedDataBytes);
			PortCachedResponses[portNumber] = CachedResponses;

			// Create array of responses in the order they were stored.
			int commandId = 0;
			// responseIndex is not reset between commands. Logs must therefore appear in the same
			// order as the queue, because a log for an earlier ID that is found later is never
			// matched.
			int responseIndex = 0;
			foreach (QualcommCommand command in FtmSequencerQueuedCommands)
			{
				bool responseFound = false;
				for(;!responseFound && (responseIndex < CachedResponses.Count); responseIndex++)
				{
					propertyValues = string.Empty;

					// Check to see if this is a valid FTM sequencer FTM log response or not.
					ftmLog.ExpectedIdNumber = (uint)commandId;
					if(ftmLog.IsResponseValid(CachedResponses[responseIndex], true))
					{
						responseFound = true;
						
						// Parse the FTM sequencer FTM log response.
						ftmLog.ParseResponseData(CachedResponses[responseIndex]);
						ftmLog.LogPropertyValues();
						
						// Assign the command response result in order based on it's ID.
						runtimeStatus = "Passed";
						try
						{
							// The sequencer returns each command's reply inside the log entry.
							// Here it is validated and parsed as if the command had received it
							// directly.
							command.ReceivedDataBytes = ftmLog.CommandResponse;
							command.ParseResponseHeaderAndValidate();
							command.ParseResponseData();
							propertyValues = command.LogPropertyValues();
						}
						catch(TestCommandException e)
						{
							runtimeStatus = "Failed";
							
							// Only save the very first exception to be returned.
							if(receiveException == null)
							{
								receiveException = e;
							}
						}
					
						// For computing durations.
						if(ftmLog.ActualStartTime == 0)
						{
							// A zero actual start time falls back to the expected time, so that
							// durations can still be computed.
							startExpectedTimes.Add(ftmLog.ExpectedStartTime);
						}
						else
						{
							startExpectedTimes.Add(ftmLog.ActualStartTime);
						}

						// Add the results of this command's response.
						results.Add(string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t", command.FtmSequencerStepIndex, commandId, command.GetType().Name, ftmLog.ExpectedStartTime, ftmLog.ActualStartTime));
						responseResults.Add(string.Format("\t{0}\t{1}\t{2}\t{3}", ftmLog.TimeOverrun, runtimeStatus, propertyValues, ftmLog.CommandResponse));
						
						// Next command.
						commandId++;
					}
				}

				// Sanity, verify the command response has a corresponding FTM sequencer response.
				if(!responseFound)
				{
					throw new TestCommandException(TestCommandErrorCode.CoundNotFindQueuedCommandResponsesAssociatedFtmSequencerFtmLog,
						command,
						string.Format("Could not find FTM sequencer queued command response for command ID {0} because associated FTM sequencer FTM log for this command ID was not found.", commandId), TraceEventType.Error);
				}
			}
			
			// Create results.
			ftmLog.Log("CmdResponses", "Step\tCmdId\tCmdName\tExpectedStartTime\tActualStartTime\tDuration\tTimeOverrun\tStatus\tCommandResponsePropertyValues\tCommandResponse", TraceEventType.Information);
			uint duration = 0;
			for(int i = 0; i < results.Count; i++)
			{
				if(i < results.Count - 1)
				{
					// Duration is the next command's start minus this one's. For example, starts
					// of 1000 and 1250 give 250. The last command gets 0. These values are uint,
					// so a later start that is smaller wraps to a large number.
					duration = startExpectedTimes[i + 1] - startExpectedTimes[i];
				}
				else
				{
					duration = 0;
				}
				ftmLog.Log("CmdResponses", string.Format("{0}{1}{2}", results[i], duration, responseResults[i]), TraceEventType.Information);
			}
			
			// Check and throw if any errors were found when reading the return command responses.
			// Note: This must be the last thing we do.
			if(receiveException != null)
			{
				// Only the first failure is rethrown, after every result row has been logged.
				throw receiveException;
			}
		}
		
		/// <summary>
		/// Clears the static FTM sequencer queue.
		/// </summary>
		public static void ClearFtmSequencerQueue()
		{
			// Entries are cleared, but a queue that was never created stays null.
			if(FtmSequencerQueuedCommands != null)
			{
				FtmSequencerQueuedCommands.Clear();
			}
		}
		
		/// <summary>
		/// Hide the test command data string of base class because this property only relevant to the data response string
		/// from a GPIB command.
		/// </summary>
		[TestCommandOutput]
		[LogIgnore]
		public override string TestCommandDataStringHex {get { return null;}}

		/// <summary>
		/// Adds the escape characters for valueToAddEscapeByteTo out of the send bytes list.
		/// </summary>
		/// <param name='dataBytes'>
		/// dataBytes List of bytes to add escape bytes to.
		/// </param>
		/// <param name='valueToAddEscapeByteTo'>
		/// valueToAddEscapeByteTo Byte value to add escape byte value to.
		/// </param>
		private void AddEscapeBytes(List<byte> dataBytes, byte valueToAddEscapeByteTo)
		{
			int startSearchIndex = 0;
			int foundByteIndex = -1;
			bool addedAllEscapeBytes = false;
			
			while (!addedAllEscapeBytes)
			{
				// The search restarts just past the escape byte, at the XORed byte. That byte no
				// longer holds the searched value, so each match is escaped only once.
				foundByteIndex = dataBytes.IndexOf(valueToAddEscapeByteTo, startSearchIndex);
				if (foundByteIndex > -1)
				{
					dataBytes[foundByteIndex] = (byte) (dataBytes[foundByteIndex] ^ EscapeComplement);
					dataBytes.Insert(foundByteIndex, EscapeCharacter);
					
					// Start search one byte furhter than we just found so that we don't find inserted byte.
					startSearchIndex = foundByteIndex + 1;
				}
				else
				{
					addedAllEscapeBytes = true;
				}
			}
		}
		
		/// <summary>
		/// Removes the escape bytes from the list.
		/// </summary>
		/// <param name="dataBytes">Data bytes.</param>
		private void RemoveEscapeBytes(List<byte> dataBytes)
		{
			int startSearchIndex = 0;
			int foundByteIndex = -1;
			bool removedAllEscapeBytes = false;
			
			while (!removedAllEscapeBytes)
			{
				foundByteIndex = dataBytes.IndexOf(EscapeCharacter, startSearchIndex);
				
				// Check if the escape byte was found, but only remove the escape byte if it is valid, otherwise we
				// can leave the escaped byte as escaped and not remove the escape byte because CRC check will fail
				// because CRC included escape bytes in CRC calculation, and the send and valid response would
				// be required to have the matching escape bytes to calculate correct CRC.
				if (foundByteIndex > -1 && foundByteIndex < dataBytes.Count - 1)
				{
					// Check that next byte is a valid replacement for an escape byte, otherwise this must not be an escape byte, because
					// it does not have a valid corresponding replacement byte with the escape complement xored.
					// 0x5D = 0x7D ^ 0x20
					// 0x5E = 0x7E ^ 0x20
					if (dataBytes[foundByteIndex + 1] == 0x5D || dataBytes[foundByteIndex + 1] == 0x5E)
					{
						// Turn escaped byte back to original character value, this value is assume to be valid because
						// it was stored with the escape bytes used in the CRC calculation, and now we have removed it.
						dataBytes[foundByteIndex + 1] = (byte) (dataBytes[foundByteIndex + 1] ^ EscapeComplement);
						
						// Remove the escape character.
						dataBytes.RemoveAt(foundByteIndex);
					}
					
					// Start search one byte further than we just found so that we don't find previous escape byte we just found.
					startSearchIndex = foundByteIndex + 1;
				}
				else
				{
					removedAllEscapeBytes = true;
				}
			}
		}

		public override int Build()
		{
			// Dummy Qualcomm method for QualcommCommand base class.
			return 0;
		}

		/// <summary>
		/// Clone the instance of this Qualcomm command.  Note a shallow copy copies only the objects that
		/// this object references, not the objects referenced by the source QualcommCommand object.
		/// Object references by the source QualcommCommand are assigned to new target object just created.
		/// The memberwise clone method just copies reference to message parameter object instances from
		/// source instance to target instance.  So we must manually clone the message parameter object
		/// using the clone method of each message parameter.
		/// </summary>
		public object Clone()
		{
			// Create a shallow copy instance, this copies the value types like CommandCode.
			// The message object references are copied, the reference type members (ValueType) are copied.
			QualcommCommand clone = (QualcommCommand)this.MemberwiseClone();
			
			// Create brand new send and receive data bytes lists, don't use the send from
			// this command object as it could very well be full of data from a previous
			// execute command.
			clone.SendDataBytes = new List<byte>(100);
			clone.ReceivedDataBytes = new List<byte>(100);
			
			return clone;
		}
		
		
		/// <summary>
		/// Since Qualcomm command bases don't have a band selection parameter this method will convert the
		/// Qualcomm command bases band class parameter value to a corresponding RfBand value.
		/// </summary>
		/// <param name="bandClass">bandClass the band class value.</param>
		/// <returns>The corresponding RF band.</returns>
		protected RfBand convertBandClassToBand(byte bandClass)
		{
			// The -1 value is always overwritten. Band classes without a mapping give RfBand.NONE
			// rather than an error.
			RfBand band = (RfBand)(-1);    // default to not valid
			if (bandClass == DIAGNOSTIC_COMMANDS.CAI_BAND_CLASS_0)
				band = RfBand.CDMA_800;
			else if (bandClass == DIAGNOSTIC_COMMANDS.CAI_BAND_CLASS_1)
				band = RfBand.CDMA_1900;
			else if (bandClass == DIAGNOSTIC_COMMANDS.CAI_BAND_CLASS_15)
				band = RfBand.CDMA_AWS;
			else if (bandClass == DIAGNOSTIC_COMMANDS.CAI_BAND_CLASS_10)
				band = RfBand.CDMA_BC10;
			else if (bandClass == DIAGNOSTIC_COMMANDS.CAI_BAND_CLASS_14)
				band = RfBand.CDMA_BC14;
			else
			{
				band = RfBand.NONE;
			}
			
			return band;
		}
		
		/// <summary>
		/// Maps a test-set band to the FTM RF mode enum. Any band without a case throws instead of
		/// returning a default.
		/// </summary>
		public static FTM_RF_Mode_Enum ConvertRfBandToRfMode(RfBand band)
		{
			FTM_RF_Mode_Enum mode;
			
			switch (band)
			{
				case RfBand.CDMA_800:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_CDMA_800;
					break;

				case RfBand.CDMA_1900:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_CDMA_1900;
					break;

				case RfBand.CDMA_AWS:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_CDMA_BC15;
					break;

				case RfBand.CDMA_BC10:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_CDMA_800_SEC;
					break;

				case RfBand.CDMA_BC14:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_CDMA_1900_EXT;
					break;

				case RfBand.CDMA_1800:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_CDMA_1800;
					break;

				case RfBand.WCDMA_2100:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_IMT;
					break;

				case RfBand.WCDMA_1900:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_1900B;
					break;

				case RfBand.WCDMA_900:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_BC8;
					break;

				case RfBand.WCDMA_850:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_800;
					break;

				case RfBand.WCDMA_1700:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_BC4;
					break;

				case RfBand.WCDMA_BAND_11:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_1500;
					break;

				case RfBand.WCDMA_1800:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_1800;
					break;

				case RfBand.WCDMA_BAND_6:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_800A;
					break;

				case RfBand.WCDMA_BAND_9:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_BC9;
					break;

				case RfBand.WCDMA_BAND_19:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_WCDMA_BC19;
					break;

				case RfBand.GSM_850:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_GSM_850;
					break;

				case RfBand.GSM_900:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_GSM_900;
					break;

				case RfBand.GSM_1800:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_GSM_1800;
					break;

				case RfBand.GSM_1900:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_GSM_1900;
					break;
					
				case RfBand.BAND_1:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B1;
					break;
					
				case RfBand.BAND_2:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B2;
					break;
					
				case RfBand.BAND_3:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B3;
					break;
					
				case RfBand.BAND_4:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B4;
					break;
					
				case RfBand.BAND_5:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B5;
					break;
					
				case RfBand.BAND_6:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B6;
					break;
					
				case RfBand.BAND_7:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B7;
					break;
					
				case RfBand.BAND_8:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B8;
					break;
					
				case RfBand.BAND_9:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B9;
					break;
				
				case RfBand.BAND_10:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B10;
					break;
					
				case RfBand.BAND_11:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B11;
					break;
					
				case RfBand.BAND_12:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B12;
					break;
					
				case RfBand.BAND_13:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B13;
					break;
					
				case RfBand.BAND_14:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B14;
					break;
					
				case RfBand.BAND_15:
				 	mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B15;
				 	break;
				 	
				case RfBand.BAND_16:
				 	mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B16;
				 	break;
				 	
				case RfBand.BAND_17:
				 	mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B17;
				 	break;
				 	
				case RfBand.BAND_18:
				 	mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B18;
				 	break;
				
				case RfBand.BAND_19:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B19;
					break;
					
				case RfBand.BAND_20:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B20;
					break;
					
				case RfBand.BAND_21:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B21;
					break;
					
				case RfBand.BAND_22:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B22;
					break;
					
				case RfBand.BAND_23:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B23;
					break;
					
				case RfBand.BAND_24:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B24;
					break;
					
				case RfBand.BAND_25:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B25;
					break;
					
				case RfBand.BAND_26:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B26;
					break;
					
				case RfBand.BAND_27:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B27;
					break;
				
				case RfBand.BAND_28:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B28;
					break;
					
				case RfBand.BAND_29:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B29;
					break;
					
				case RfBand.BAND_30:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B30;
					break;
					
				case RfBand.BAND_31:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B31;
					break;
					
				case RfBand.BAND_32:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B32;
					break;
					
				case RfBand.BAND_33:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B33;
					break;
					
				case RfBand.BAND_34:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B34;
					break;
					
				case RfBand.BAND_35:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B35;
					break;
					
				case RfBand.BAND_36:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B36;
					break;

				case RfBand.BAND_37:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B37;
					break;
				case RfBand.BAND_38:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B38;
					break;

				case RfBand.BAND_39:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B39;
					break;

				case RfBand.BAND_40:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B40;
					break;

				case RfBand.BAND_41:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B41;
					break;

				case RfBand.BAND_42:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B42;
					break;

				case RfBand.BAND_45:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B45;
					break;

				case RfBand.BAND_66:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_LTE_B66;
					break;

				case RfBand.TD_SCDMA_BAND_34:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_TDSCDMA_B34;
					break;
					
				case RfBand.TD_SCDMA_BAND_39:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_TDSCDMA_B39;
					break;
					
				case RfBand.TD_SCDMA_BAND_40:
					mode = FTM_RF_Mode_Enum.PHONE_MODE_TDSCDMA_B40;
					break;

				default:
					throw new TestCommandException(TestCommandErrorCode.QualcommSetModeBandDoesNotHaveModeIdEnum,
						"QualcommCommand.ConvertRfBandToRfMode error: RF band '" + band + "' does not have an associated RF mode enum value in order to set the RF mode.");
			}
			
			return mode;
		}
		
		/// <summary>
		/// This is an equality test by payload CRC, not an ordering. It returns 0 for an equal
		/// payload, 1 for a different one, and -1 for null or non-Qualcomm objects. It also
		/// rebuilds this command's SendDataBytes as a side effect.
		/// </summary>
		public int CompareTo(object testCommandToCompare)
		{
			int returnValue = -1;
			if (testCommandToCompare != null && testCommandToCompare is QualcommCommand) 
			{
				QualcommCommand diag = (QualcommCommand)testCommandToCompare;

				// Check for diag last CRC being zero, if so build send data bytes.
				if (diag.CRC == 0) 
				{
					diag.SendDataBytes.Clear();
					diag.AddHeader();
					diag.Build();
					diag.CRC = QualcommCRC.CalculateCRC(diag.SendDataBytes, diag.SendDataBytes.Count);
				}
				
				SendDataBytes.Clear();
			
				// Ensure byte array order is litle endian.
				Conversion.ByteArrayOrder = ByteOrder.LittleEndian;
	
				// Build the send data bytes.
				AddHeader();
				Build();
				
				// Get this diag command's CRC.
				CRC = QualcommCRC.CalculateCRC(SendDataBytes, SendDataBytes.Count);
				
				if (CRC == diag.CRC) 
				{
					returnValue = 0;
				}
				else 
				{
					returnValue = 1;
				}
			}
			return returnValue;
		}
	}
}
