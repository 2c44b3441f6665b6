namespace CfcNexTest.Hardware
{
    /// <summary>
    /// The extender-board phone detector a host hands to the steps (BaseTest.PhoneDetector). The
    /// fixture calls (CreatePhoneDetector, IsBoardConnectedFor, the cable simulations) belong to the
    /// fixture hardware and come with it.
    /// </summary>
    public class CfcPhoneDetector
    {
    }

    /// <summary>
    /// The battery controller a host hands to the steps (BaseTest.BatteryController).
    /// </summary>
    public class CfcBatteryController
    {
    }

    /// <summary>
    /// A USB hub card of the station, as recorded in the USB_Card_Data_Set.
    /// </summary>
    public class USBHub
    {
        public string Vendor { get; set; }

        public string Model { get; set; }
    }

    /// <summary>
    /// The USB 1 and USB 2 location-path prefixes of one station port.
    /// </summary>
    public class PortPathPrefix
    {
        public string USB1 { get; set; }

        public string USB2 { get; set; }
    }
}
