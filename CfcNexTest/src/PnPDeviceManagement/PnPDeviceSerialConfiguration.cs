/*
 * Gets a serial device's COM port name from the Device Parameters subkey of its PnP device ID
 * under the Enum registry key.
 */
using System;
using CfcNexTest.Hardware;

namespace PnPDeviceManagement
{
    public class PnPDeviceSerialConfiguration
    {
        private readonly string pnpdeviceid;
        private string comport;
        public PnPDeviceSerialConfiguration(string pnpDeviceID)
        {
            this.pnpdeviceid = pnpDeviceID;
        }

        public string PortName
        {
            get
            {
                // The port name is cached once it is non-empty; until then, each access reads the
                // registry again.
                if (string.IsNullOrEmpty(this.comport))
                {
                    this.comport = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\" + this.pnpdeviceid + "\\Device Parameters",
                                                             "PortName");
                }
                return this.comport;
            }
        }
    }
}
