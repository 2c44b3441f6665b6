/*
 * Carries the data for a USB arrival or removal: the event kind, the device interface, the path as
 * it was given, and a second path built from it.
 */
using System;

namespace PnPDeviceManagement
{
	public class PnPEventArgs : EventArgs
    {
		public enum PnPEventType { USB_ARRIVAL = 1, USB_REMOVAL = 2 }

		private PnPDeviceInterface deviceInterface;
		private String registryPrefix;
        private String userDefinedUSBPath;
        private PnPEventType eventType;

		public PnPEventArgs(PnPEventType type, PnPDeviceInterface devprops, String path)
        {
			this.deviceInterface = devprops;
			this.registryPrefix = path;
			// Replaces each "PathPrefix" with "\USB", so "PathPrefix3" becomes "\USB3"; path must
			// not be null.
			this.userDefinedUSBPath = path.Replace("PathPrefix", "\\USB");
			this.eventType = type;
		}

		public PnPDeviceInterface PnPDeviceInterface
        {
		    get { return deviceInterface; }
		}

		public String NexTestRegistryPrefix
        {
			get { return registryPrefix; }
		}

		public String NexTestDefinedUSBPath
        {
			get { return userDefinedUSBPath; }
		}

		public PnPEventType Type
        {
		    get { return eventType; }
        }
	}
}
