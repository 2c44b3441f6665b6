/*
 * Watches for Windows device-interface plug-and-play events and passes them to a shared
 * PnPEventHandler. The single instance registers a window handle for notifications on the GUIDs in
 * Win32Api.GUID_DEVINTERFACES. HandlePnPMessage then decodes each forwarded window message and
 * starts a new thread that runs handler.DoHandlePnPEvent with the event code and device name.
 * FindConnectedDevices covers devices that are already attached: FindDeviceFromGuid lists their
 * paths through SetupDi calls, and each path is reported to handler.HandlePnPEvent asynchronously
 * as an arrival.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace PnPDeviceManagement
{
	/// <summary>
	/// Helper class implementing singleton pattern
	/// </summary>
	internal class PnPEventMonitor
	{
		/// <summary>
		/// Created once in the private constructor and used by both the message path and the
		/// enumeration path.
		/// </summary>
		internal PnPEventHandler handler;

		private PnPEventMonitor()
		{
            handler = new PnPEventHandler();
        }

		public static PnPEventMonitor Instance { get { return instance; } }

		/// <summary>
		/// The static initializer builds the only instance when the type initializes, since the
		/// constructor is private.
		/// </summary>
		private static readonly PnPEventMonitor instance = new PnPEventMonitor();

		static LoggingLibrary.LoggingProxy Logger = LoggingLibrary.LoggingProxy.CreateLoggingProxy();

		/// <summary>
		/// Resolves to the declaring type's name, PnPEventMonitor, because the current method here
		/// is the static initializer.
		/// </summary>
		static string LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

		/// <summary>
		/// Registers one notification per GUID in order. It stops at the first failure and returns
		/// false with that error in win32lasterror, so GUIDs after the failing one are not
		/// registered.
		/// </summary>
		public bool RegisterPnPNotification(IntPtr Handle, out int win32lasterror)
		{
			string heading = System.Reflection.MethodBase.GetCurrentMethod().Name;
			string message = string.Empty;

			IntPtr returnValue = IntPtr.Zero;
			win32lasterror = 0;

			foreach (Guid usbGuid in Win32Api.GUID_DEVINTERFACES)
			{
				Win32Api.DEV_BROADCAST_DEVICEINTERFACE2 deviceInterface = new Win32Api.DEV_BROADCAST_DEVICEINTERFACE2();
				// dbcc_size carries the marshalled size so the OS can tell which structure layout
				// it was given.
				int size = System.Runtime.InteropServices.Marshal.SizeOf(deviceInterface);
				deviceInterface.dbcc_size = size;
				deviceInterface.dbcc_devicetype = Win32Api.DBT_DEVTYP_DEVICEINTERFACE;
				deviceInterface.dbcc_reserved = 0;
				deviceInterface.dbcc_classguid = usbGuid;
				deviceInterface.dbcc_name = 0;

				// The unmanaged copy exists only for the registration call and is freed right
				// after that call returns.
				IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
				System.Runtime.InteropServices.Marshal.StructureToPtr(deviceInterface, buffer, true);

				returnValue = Win32Api.RegisterDeviceNotification(Handle, buffer, 0);

				System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);

				if (returnValue == IntPtr.Zero)
				{
					win32lasterror = Win32Api.GetLastError();
				}
				// win32lasterror starts at 0 and is set only on failure, so a nonzero value here
				// marks the failing GUID.
				if (win32lasterror != 0)
				{
					message = string.Format("{0}\tRegisterDeviceNotification failed  for GUID {1} with Win32LastError {2}", heading, usbGuid, win32lasterror);
					Logger.LogMessage(LogGroup, heading, message, TraceEventType.Error);
					break;
				}
			}
			if (win32lasterror == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// WParam carries the event code, such as DBT_DEVICEARRIVAL. Messages with a null LParam,
		/// or with a device type other than DBT_DEVTYP_DEVICEINTERFACE, are ignored.
		/// </summary>
		public void HandlePnPMessage(ref System.Windows.Forms.Message msg)
		{
			
			int code = (int)msg.WParam;

			//This is the lParam
			if (msg.LParam == IntPtr.Zero)
				return;

			string heading = System.Reflection.MethodBase.GetCurrentMethod().Name;
			string message = string.Empty;

			Win32Api.DEV_BROADCAST_HEADER deviceInterfaceHeader = new Win32Api.DEV_BROADCAST_HEADER();
			//Marshal the lparam to the Header			
			System.Runtime.InteropServices.Marshal.PtrToStructure(msg.LParam, deviceInterfaceHeader);

			Win32Api.DEV_BROADCAST_DEVICEINTERFACE deviceInterface;
			switch (((Win32Api.DEV_BROADCAST_HEADER)msg.GetLParam(typeof(Win32Api.DEV_BROADCAST_HEADER))).dbcc_devicetype)
			{
				//==================================================================================================================
				case Win32Api.DBT_DEVTYP_DEVICEINTERFACE:
					deviceInterface = (Win32Api.DEV_BROADCAST_DEVICEINTERFACE)msg.GetLParam(typeof(Win32Api.DEV_BROADCAST_DEVICEINTERFACE));
					System.Runtime.InteropServices.Marshal.PtrToStructure(msg.LParam, deviceInterface);
					message = string.Format("OS triggered Event for Dbcc Name {0}", deviceInterface.dbcc_name);
					Logger.LogMessage(LogGroup, heading, message, TraceEventType.Information);
					PnPEventHandlerStruct e = new PnPEventHandlerStruct() { eventType = code, pnpDbccName = deviceInterface.dbcc_name };
					// Each event gets its own thread, so the window procedure returns without
					// waiting for the handler.
					Thread t = new Thread(new ParameterizedThreadStart(this.handler.DoHandlePnPEvent));
					t.Start(e);
					break;
			}

		}

		delegate void ProcessPnPEventDelegate(int pnpEventType, string pnpDbccName);

		/// <summary>
		/// Completes a BeginInvoke started in FindConnectedDevices. The delegate arrives as the
		/// async state so EndInvoke can be called on that same instance.
		/// </summary>
		void HandlePnPEventDelegateCallback(IAsyncResult iar)
		{

			ProcessPnPEventDelegate del = (ProcessPnPEventDelegate)iar.AsyncState;
			del.EndInvoke(iar);
		}

		/// <summary>
		/// Reports every present device path as a DBT_DEVICEARRIVAL, so already-attached devices go
		/// through the same handler code as newly plugged ones.
		/// </summary>
		internal bool FindConnectedDevices()
		{
			bool bDeviceFound = false;
			foreach (Guid usbGuid in Win32Api.GUID_DEVINTERFACES)
			{
				List<string> returnedList = FindDeviceFromGuid(usbGuid);

				if (returnedList != null && returnedList.Count > 0)
				{
					foreach (string dbccName in returnedList)
					{
						AsyncCallback callback = new AsyncCallback(HandlePnPEventDelegateCallback);
						ProcessPnPEventDelegate del = new ProcessPnPEventDelegate(this.handler.HandlePnPEvent);
						// Passing del as the state object lets HandlePnPEventDelegateCallback end
						// this call.
						del.BeginInvoke(Win32Api.DBT_DEVICEARRIVAL, dbccName, callback, del);
					}
				}
			}
			return bDeviceFound;
		}

		/// <summary>
		/// Returns the paths of present interfaces of class myGuid. The list is empty if none are
		/// found, and the result is null if an exception was caught.
		/// </summary>
		internal List<string> FindDeviceFromGuid(Guid myGuid)
		{
			int bufferSize = 0;
			IntPtr hDevInfo = IntPtr.Zero;
			IntPtr deviceInterfaceDetailData = IntPtr.Zero;
			bool bLastDevice = false;
			Int32 memberIndex = 0;
			Win32Api.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new Win32Api.SP_DEVICE_INTERFACE_DATA();

			List<string> returnVolumeList = new List<string>(40);

			string heading = System.Reflection.MethodBase.GetCurrentMethod().Name;
			string message = string.Empty;

			try
			{
				// DIGCF_PRESENT limits the set to devices attached now.
				hDevInfo = Win32Api.SetupDiGetClassDevs(ref myGuid,
												IntPtr.Zero,
												IntPtr.Zero,
												(Win32Api.DIGCF_DEVICEINTERFACE | Win32Api.DIGCF_PRESENT));
				memberIndex = 0;
				deviceInterfaceData.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(deviceInterfaceData);

				do
				{
					// Enumeration ends when the call fails for memberIndex, which is taken to mean
					// the index is past the last device.
					if (Win32Api.SetupDiEnumDeviceInterfaces(
										hDevInfo,
										IntPtr.Zero,
										ref myGuid,
										memberIndex,
										ref deviceInterfaceData) == false)
					{
						bLastDevice = true;
					}
					else
					{
						// Build a device interface detail data structure
						bool bStat = Win32Api.SetupDiGetDeviceInterfaceDetail(
														hDevInfo,
														ref deviceInterfaceData,
														IntPtr.Zero,
														0,
														ref bufferSize,
														IntPtr.Zero);

						// Allocate memory for the buffer
						deviceInterfaceDetailData = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufferSize);

						///Store cbsize for structure in first 4 bytes
						System.Runtime.InteropServices.Marshal.WriteInt32(deviceInterfaceDetailData,
                            IntPtr.Size == 4 ? (4 + System.Runtime.InteropServices.Marshal.SystemDefaultCharSize) : 8);

						// The earlier call, with a null buffer and size 0, only reports the needed
						// bufferSize; this call fills the buffer. The cbSize written first is 8 on
						// 64-bit and 4 plus the character size (6 for Unicode) on 32-bit, matching
						// the detail structure, not the buffer length.
						Win32Api.SetupDiGetDeviceInterfaceDetail(
														hDevInfo,
														ref deviceInterfaceData,
														deviceInterfaceDetailData,
														bufferSize,
														ref bufferSize,
														IntPtr.Zero);

						// The path string starts right after the 4-byte cbSize field.
						IntPtr pDevicePath = new IntPtr(deviceInterfaceDetailData.ToInt64() + 4);

						returnVolumeList.Add(System.Runtime.InteropServices.Marshal.PtrToStringAuto(pDevicePath));

						System.Runtime.InteropServices.Marshal.FreeHGlobal(deviceInterfaceDetailData);
						// Zeroing the pointer keeps the finally block from freeing it a second
						// time.
						deviceInterfaceDetailData = IntPtr.Zero;
					}
					memberIndex++;
				} while (bLastDevice == false);
				return returnVolumeList;
			}
			catch (Exception e)
			{
				message = string.Format("Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
				Logger.LogMessage(LogGroup, heading, message, TraceEventType.Verbose);
			}
			finally
			{
				// A buffer is still held here only if an exception came between allocation and
				// free.
				if (deviceInterfaceDetailData != IntPtr.Zero)
				{
					//Free the memory we allocated earlier for the buffer
					System.Runtime.InteropServices.Marshal.FreeHGlobal(deviceInterfaceDetailData);
				}

				if (hDevInfo != IntPtr.Zero)
				{
					Win32Api.SetupDiDestroyDeviceInfoList(hDevInfo);
				}
			}
			// Reached only after an exception was caught and logged.
			return null;
		}
	}
}
