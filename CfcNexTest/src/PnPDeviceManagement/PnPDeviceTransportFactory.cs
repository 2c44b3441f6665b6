/*
 * Picks and builds the transport object for a device interface by checking which configuration it
 * carries. The order is fixed: network, then serial, then FTDI serial, then ADB, then USB. Serial
 * interfaces of the DIAGNOSTIC or DIAGNOSTIC_5G descriptor type get the diagnostic transport, and
 * USB_SCU interfaces get the USB file transport. The chosen class's Create builds the instance,
 * and a null from it is passed straight back.
 */
using System;

namespace PnPDeviceManagement
{
    class PnPDeviceTransportFactory
    {
        internal static PnPDeviceTransport CreateTransport(PnPDeviceInterface deviceInterface)
        {
            if (deviceInterface == null)
            {
                return null;
            }

            // Every interface needs a USB service name, even one that ends up on a serial or
            // network transport. One without a USB configuration gets no transport.
            if (deviceInterface.UsbConfiguration == null || String.IsNullOrEmpty(deviceInterface.UsbConfiguration.Service))
            {
                return null;
            }

            PnPDeviceTransport devTransport = null;
            // The first non-null configuration wins, so an interface with both network and serial
            // configurations gets a network transport.
            if (deviceInterface.NetworkConfiguration != null)
            {
                devTransport = PnPDeviceNetworkTransport.Create(deviceInterface);
            }
            else if (deviceInterface.SerialConfiguration != null)
            {
                if (deviceInterface.InterfaceDescriptorType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC
                    || deviceInterface.InterfaceDescriptorType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G)
                {
                    devTransport = PnPDeviceDiagnosticTransport.Create(deviceInterface);
                }
                else
                {
                    devTransport = PnPDeviceSerialTransport.Create(deviceInterface);
                }
            }
            else if (deviceInterface.FTDISerialConfiguration != null)
            {
                devTransport = PnPDeviceFTDISerialTransport.Create(deviceInterface);
            }
            else if (deviceInterface.AdbConfiguration != null)
            {
                devTransport = PnPDeviceAdbTransport.Create(deviceInterface);
            }
            else if (deviceInterface.UsbConfiguration != null)
            {
                if (deviceInterface.InterfaceDescriptorType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_SCU)
                {
                    devTransport = PnPDeviceUsbFileTransport.Create(deviceInterface);
                }
                else
                {
                    devTransport = PnPDeviceUsbTransport.Create(deviceInterface);
                }
            }

            return devTransport;
        }
    }
}
