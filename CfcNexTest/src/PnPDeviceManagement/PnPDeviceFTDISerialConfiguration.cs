/*
 * Finds the COM port name that the FTDI bus driver assigned to a USB serial device by rewriting
 * its PnP device ID into an FTDIBUS registry key name. The port name is read from the registry
 * only on first use.
 */
using System;
using CfcNexTest.Hardware;

namespace PnPDeviceManagement
{
    public class PnPDeviceFTDISerialConfiguration
    {
        private readonly string pnpdeviceid;
        private string ftdibuspnpid;
        private string comport;
        public PnPDeviceFTDISerialConfiguration(string pnpDeviceID)
        {
            this.pnpdeviceid = pnpDeviceID;
            // "USB\VID_0403&PID_6001\A1B2" becomes "VID_0403&PID_6001\A1B2", then
            // "VID_0403+PID_6001\A1B2", and finally "VID_0403+PID_6001+A1B2", the form used under
            // the FTDIBUS key.
            this.ftdibuspnpid = this.pnpdeviceid.Replace("USB\\","");
            this.ftdibuspnpid = this.ftdibuspnpid.Replace("&PID", "+PID");
            this.ftdibuspnpid=this.ftdibuspnpid.Replace("\\", "+");
        }

        public string PortName
        {
            get
            {
                // The registry is read again while the cached value is null or empty, so a port
                // that shows up later is still found.
                if (string.IsNullOrEmpty(this.comport))
                {
                    this.comport = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\FTDIBUS\" + this.ftdibuspnpid + "\\0000\\Device Parameters", "PortName");
                }
                return this.comport;
            }
        }
    }
}
