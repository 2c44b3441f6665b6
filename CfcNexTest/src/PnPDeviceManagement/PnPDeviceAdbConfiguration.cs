/*
 * Holds the USB serial number that the ADB transport passes with the -s option to aim adb commands
 * at one device.
 */
namespace PnPDeviceManagement
{
    public class PnPDeviceAdbConfiguration
    {
        public string UsbSerialNumber { get; set; }

        public PnPDeviceAdbConfiguration(string usbSerialNumber)
        {
            this.UsbSerialNumber = usbSerialNumber;
        }
    }
}
