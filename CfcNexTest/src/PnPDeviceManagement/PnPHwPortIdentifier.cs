using System;
using System.Runtime.InteropServices;
using CfcNexTest.Hardware;

namespace PnPDeviceManagement
{
    /// <summary>
    /// Works out which physical USB port an interface came up on, as the hub port id
    /// "hubprefix&amp;port", and which NexTest "PathPrefixN" that port is mapped to
    /// (NexTestUsbMapper; a port seen for the first time gets the next free PathPrefixN).
    /// </summary>
    public static class PnPHwPortIdentifier
    {
        /// <summary>
        /// "PathPrefixN" for the port the interface named by the notification is enumerated on, or
        /// an empty string when no port can be found for it.
        /// </summary>
        public static string IdentifyNexTestDefinedPathForPnPDevice(string dbccName)
        {
            string portId = IdentifyPortInterfaceEnumeratedOn(dbccName);
            if (string.IsNullOrEmpty(portId))
            {
                return string.Empty;
            }
            return NexTestUsbMapper.Instance.FindNexTestMappingForUsbPort(portId);
        }

        /// <summary>
        /// "PathPrefixN" for a USB 3.0 hub port id ("hubportid&amp;port").
        /// </summary>
        public static string IdentifyNexTestDefinedPathForUsb30Device(string hwPortId)
        {
            if (string.IsNullOrEmpty(hwPortId))
            {
                return string.Empty;
            }
            return NexTestUsbMapper.Instance.FindNexTestMappingForUsbPort(hwPortId);
        }

        /// <summary>
        /// Hub port id of the USB device an interface belongs to, "hubprefix&amp;port" (the port
        /// number is after the last '&amp;'). A device without a serial number is enumerated under
        /// that id already; for one with a serial number it is the hub's ParentIdPrefix and the
        /// device's Address. Names that are not USB device interface paths
        /// ("\\?\USB#VID_x&amp;PID_y[&amp;MI_nn]#instance#{guid}") give an empty string.
        /// </summary>
        public static string IdentifyPortInterfaceEnumeratedOn(string dbccName)
        {
            if (string.IsNullOrEmpty(dbccName))
            {
                return string.Empty;
            }
            string[] parts = dbccName.Split('#');
            if (parts.Length < 4 || !parts[0].EndsWith("USB", StringComparison.OrdinalIgnoreCase) || !parts[parts.Length - 1].StartsWith("{"))
            {
                return string.Empty;
            }

            try
            {
                uint devInst;
                if (Win32Api.CM_Locate_DevNode(out devInst, "USB\\" + parts[1] + "\\" + parts[2], 0) != Win32Api.CR_SUCCESS)
                {
                    return string.Empty;
                }
                // An interface of a composite device hangs off the device itself.
                if (parts[1].IndexOf("&MI_", StringComparison.OrdinalIgnoreCase) != -1)
                {
                    uint parent;
                    if (Win32Api.CM_Get_Parent(out parent, devInst, 0) != Win32Api.CR_SUCCESS)
                    {
                        return string.Empty;
                    }
                    devInst = parent;
                }
                string deviceId = GetDeviceId(devInst);
                string instance = deviceId.Substring(deviceId.LastIndexOf('\\') + 1);
                int port;
                string[] fields = instance.Split('&');
                if (fields.Length == 4 && int.TryParse(fields[3], out port))
                {
                    return instance;
                }

                uint hubInst;
                if (Win32Api.CM_Get_Parent(out hubInst, devInst, 0) != Win32Api.CR_SUCCESS)
                {
                    return string.Empty;
                }
                string hubPrefix = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\" + GetDeviceId(hubInst), "ParentIdPrefix");
                string address = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\" + deviceId, "Address");
                if (string.IsNullOrEmpty(hubPrefix) || string.IsNullOrEmpty(address))
                {
                    return string.Empty;
                }
                return hubPrefix + "&" + address;
            }
            catch (Exception)
            {
                // No configuration manager (not Windows) or a node that went away meanwhile.
                return string.Empty;
            }
        }

        static string GetDeviceId(uint devInst)
        {
            const int idLength = 1024;
            IntPtr buffer = Marshal.AllocHGlobal(idLength * Marshal.SystemDefaultCharSize);
            try
            {
                Win32Api.CM_Get_Device_ID(devInst, buffer, idLength, 0);
                return Marshal.PtrToStringAuto(buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
