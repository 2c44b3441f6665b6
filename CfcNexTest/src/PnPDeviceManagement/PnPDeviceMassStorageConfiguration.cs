/*
 * Carries a device's PnP ID, from which the ParentIdPrefix registry value is read lazily, together
 * with the USB configurations and interface names recorded for its WPD and disk interfaces.
 */
using System;
using CfcNexTest.Hardware;

namespace PnPDeviceManagement
{
    /// <summary>
    /// This class helps in discovery of disk drives on the system.
    /// </summary>
    public class PnPDeviceMassStorageConfiguration
    {
        private readonly string pnpdeviceid;
        private string parentidprefix;

        public string ParentIdPrefix
        {
            get
            {
                // The value is cached after the first non-empty read; a missing value leads to
                // another registry read on each access.
                if (string.IsNullOrEmpty(this.parentidprefix))
                {
                    this.parentidprefix = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\" + this.pnpdeviceid,"ParentIdPrefix");
                }
                return this.parentidprefix;
            }
        }

        /// <summary>
        /// These four properties are only stored here; this class neither fills nor checks them.
        /// </summary>
        public PnPDeviceUsbConfiguration WPDUsbConfiguration { get; set; }
        public string WPDPnPDbccName { get; set; }

        public PnPDeviceUsbConfiguration DiskUsbConfiguration { get; set; }
        public string DiskPnPDbccName { get; set; }
        public PnPDeviceMassStorageConfiguration(string pnpDeviceID)
        {
            this.pnpdeviceid = pnpDeviceID;
        }
    }
}
