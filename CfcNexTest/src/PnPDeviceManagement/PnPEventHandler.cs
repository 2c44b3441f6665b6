using System;
using System.Collections.Generic;
using System.Diagnostics;
using LoggingLibrary;
using System.Reflection;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Turns device-notification arrivals and removals into PnPEvent notifications, and runs the
    /// events for any one device one at a time.
    /// </summary>
    internal class PnPEventHandler
	{
		private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();
		private static String LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Handles PnP Events
        /// </summary>
        /// <param name="sender">
        /// A <see cref="Object"/>
        /// </param>
        /// <param name="args">
        /// A <see cref="PnPEventArgs"/>
        /// </param>
        internal delegate void ProcessPnPEvent(object sender, PnPEventArgs args);

        internal event ProcessPnPEvent PnPEvent;

      /// <summary>
      /// The key is the lower-cased dbcc name, so names that differ only in letter case share one
      /// lock. The table grows without limit and is accessed only while holding a lock on itself.
      /// </summary>
      private Dictionary<string, object> lockTable = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="PnPDeviceManagement.PnPEventHandler"/> class.
		/// </summary>
		public PnPEventHandler()
		{
            // Load with an initial capacity of 75 to avoid reallocating space.
            lockTable = new Dictionary<string, object>(75);
		}

		/// <summary>
		/// Invoked By Driver.EventMgmt.  Unpacks the event object and handles the PnP event
		/// it describes.
		/// </summary>
		/// <param name="eventobject">
		/// A <see cref="System.Object"/>
		/// </param>
		public void DoHandlePnPEvent(Object eventobject)
		{
			PnPEventHandlerStruct pnpEvent = (PnPEventHandlerStruct) eventobject;
			this.HandlePnPEvent(pnpEvent.eventType, pnpEvent.pnpDbccName);
		}

		/// <summary>
		/// Invoked By Driver.EventMgmt. This method does the real work of the DoHandlePnPEvent
		/// method, it's counterpart.
		/// </summary>
		/// <param name="eventType">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="pnpDbccName">
		/// A <see cref="System.String"/>
		/// </param>
      public void HandlePnPEvent(int eventType, string pnpDbccName)
      {
         if (string.IsNullOrEmpty(pnpDbccName)) {
            return;
         }

         object lockobject = null;

         // Fetch a lock object.  One lock object is used to serialize the execution of arrival/removal 
         // events for a given target device (determined by its dbcc name)
         lock (lockTable)
         {
            if (!lockTable.TryGetValue(pnpDbccName.ToLower(), out lockobject))
            {
                lockobject = new object();
                lockTable.Add(pnpDbccName.ToLower(), lockobject);
            }
         }

         // The configured path is worked out before the event type is checked, so even event types
         // that are otherwise ignored pay for this lookup.
         string nextestpath = PnPHwPortIdentifier.IdentifyNexTestDefinedPathForPnPDevice(pnpDbccName);

         if (eventType == (int)Win32Api.DBT_DEVICE.ARRIVAL)
         {
            HandleArrivalEvent(pnpDbccName, nextestpath, ref lockobject);
         }

         else if (eventType == (int)Win32Api.DBT_DEVICE.REMOVECOMPLETE)
         {
            HandleRemovalEvent(pnpDbccName, nextestpath, ref lockobject);
         }
      }

		private void HandleArrivalEvent(string pnpDbccName, string nextestpath, ref object lockobject)
		{
            string methodName = MethodBase.GetCurrentMethod().Name;
            string msg = String.Empty;
            PnPEventArgs args = null;

			lock(lockobject)
			{
				try
				{
                    msg = String.Format("{0}", string.Format("NexTestPath {0} Handling Arrival Event for Dbcc Name {1}", nextestpath, pnpDbccName));
                    Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Information);

                    PnPDeviceInterface devInterface = PnPDeviceInterface.CreatePnPDeviceInterface(pnpDbccName);

					if (devInterface == null) { return; }

                    // Major version 6 and later also covers Windows 8 and 10, and those take the
                    // USB 3.0 path-resolution branch too.
                    if (Environment.OSVersion.Version.Major >= 6)   // Windows 7, Vista and Server 2012
					{
                        String targetNexTestDefinedUSBPath = nextestpath;

                        // If this is a USB30 device, use the method provided to determine its nextest defined path.
                        if (PnPDeviceInterface.DetermineUsbProtocol(devInterface.PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb30)
                        {
                            // On a USB 3.0 hub the port identity comes from the hardware port ID
                            // instead of the dbcc name. Arrival assumes UsbConfiguration is
                            // present, and if it is null the exception is caught and logged, and
                            // no event is raised.
                            targetNexTestDefinedUSBPath = PnPHwPortIdentifier.IdentifyNexTestDefinedPathForUsb30Device(devInterface.UsbConfiguration.HWPortId);
                            Logger.LogMessage(LogGroup, methodName, string.Format("Arrival Event, updated nextest predefined path is {0} for Dbcc Name {1}", targetNexTestDefinedUSBPath, pnpDbccName), TraceEventType.Information);
                        }

                        args = new PnPEventArgs(PnPEventArgs.PnPEventType.USB_ARRIVAL, devInterface, targetNexTestDefinedUSBPath);
					}
					else
                    {
						args = new PnPEventArgs(PnPEventArgs.PnPEventType.USB_ARRIVAL, devInterface, nextestpath);
					}

					this.OnPnPEvent(args);
				}
				catch(Exception ex)
				{
                    Logger.LogMessage(LogGroup, methodName, ex.StackTrace, TraceEventType.Error);
				}
			}
		}

		private void HandleRemovalEvent(string pnpDbccName, string nextestpath, ref object lockobject)
		{
			if (string.IsNullOrEmpty(pnpDbccName)) { return; }

            string methodName = MethodBase.GetCurrentMethod().Name;
            string msg = String.Empty;
            PnPEventArgs args = null;

			lock(lockobject)
			{
				try
				{
                    msg = String.Format("{0}", string.Format("NexTestPath {0} Handling Removal Event for Dbcc Name {1}", nextestpath, pnpDbccName));
                    Logger.LogMessage(LogGroup, methodName, msg, TraceEventType.Information);

                    PnPDeviceInterface devInterface = PnPDeviceInterface.CreatePnPDeviceInterface(pnpDbccName);

                    // Upon program start there can be 'Removal Events' raised for any distinct devices present and already connected to the system.  
                    // Since PnPDeviceInterface.CreatePnPDeviceInterface only deals with distinct SW Devices that are present, 
                    // control cannot proceed if it doesn't return a valid PnPDeviceInterface.

					if (devInterface == null)
					{
						// This message is built but never logged, so a skipped removal leaves
						// nothing in the log.
						msg = String.Format("{0}", string.Format("NexTestPath {0} Handling Removal Event for Dbcc Name {1} skipped, no device interface created", nextestpath, pnpDbccName));
						return;
					}

                    if (Environment.OSVersion.Version.Major >= 6)   // Windows 7, Vista and Server 2012
					{
                        String targetNexTestDefinedUSBPath = nextestpath;

                        // If this is a USB30 device, use the method provided to determine its nextest defined path.
                        if (PnPDeviceInterface.DetermineUsbProtocol(devInterface.PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb30)
                        {
                            // With no USB configuration available, falls back to a port ID built
                            // as the hub port ID, '&', and the port number on the hub.
                            if (devInterface.UsbConfiguration == null)
                            {
                                targetNexTestDefinedUSBPath = PnPHwPortIdentifier.IdentifyNexTestDefinedPathForUsb30Device(devInterface.HubPortId + "&" + devInterface.PortNumberOnHub );
                            }
                            else
                            {
                            targetNexTestDefinedUSBPath = PnPHwPortIdentifier.IdentifyNexTestDefinedPathForUsb30Device(devInterface.UsbConfiguration.HWPortId);
                            }
                            Logger.LogMessage(LogGroup, methodName, string.Format("Removal Event, updated nextest predefined path is {0} for Dbcc Name {1}", targetNexTestDefinedUSBPath, pnpDbccName), TraceEventType.Information);
                        }

                        args = new PnPEventArgs(PnPEventArgs.PnPEventType.USB_REMOVAL, devInterface, targetNexTestDefinedUSBPath);
					}
					else
                    {
						args = new PnPEventArgs(PnPEventArgs.PnPEventType.USB_REMOVAL, devInterface, nextestpath);
					}

					this.OnPnPEvent(args);
				}
				catch(Exception ex)
				{
                    Logger.LogMessage(LogGroup, methodName, ex.StackTrace, TraceEventType.Error);
				}
			}
		}

		/// <summary>
		/// Subscribers run on the caller's thread while the per-device lock is held, so a handler
		/// that waits for another event on the same device will deadlock.
		/// </summary>
		protected void OnPnPEvent(PnPEventArgs args)
		{
            if (PnPEvent != null)
            {
                PnPEvent(this, args);
            }
		}
	}
}
