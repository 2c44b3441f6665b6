/*
 * Holds process-wide hardware records in static fields and hands out one shared instance through
 * CreateHardwareEquipment. The static fields are set in declaration order on first use of the
 * class: the vendor list download, the hub cache, the port path prefixes, then the PC record.
 * Instance methods fill an out value and return 0, or return an error code; hubs are looked up
 * lazily and prefixes come from the prebuilt table.
 */
using System.Collections.Generic;

namespace CfcNexTest.Hardware
{
    public class CfcNexTestHardwareEquipment
    {
        public static int BDownloadPCICsv = USBHub.DownloadPCIVendorDeviceList();
        public static Dictionary<int, USBHub> hubs = new Dictionary<int, USBHub>();
        public static readonly Dictionary<int, PortPathPrefix> portpathprefixs = PortPathPrefix.CreatePortPathPrefixs();

        public static PCInfo PC = PCInfo.CreatePCEquipmentRecord();
        private static readonly CfcNexTestHardwareEquipment hwequipment = new CfcNexTestHardwareEquipment();

        protected static bool AddTimeToLogMessage = true;
        
        ////////////This is CFC Specific and is available to use by API client
        public static CfcNexTestHardwareEquipment CreateHardwareEquipment()
        {
            // PC is null when CreatePCEquipmentRecord failed, and then no instance is handed out.
            if (hubs == null || PC == null)
            {
                return null;
            }
            return hwequipment;
        }

        public int GetPCEquipmentInfo(out PCInfo pcinfo)
        {
            pcinfo = PC;
            if (pcinfo == null)
            {
                return (int)CfcNexTestHardwareErrorCodes.NoPCEquipmentInfo;
            }
            return 0;
        }

        public int GetHubPnPDeviceID(int portnumber, out USBHub usbhub)
        {
            int hr = 0;
            usbhub = null;
            // Port numbers above 21 are refused; no lower bound is checked.
            if (portnumber > 21)
            {
                return -7339990;
            }

            if (hubs == null || (hubs != null && !hubs.ContainsKey(portnumber)))
            {
                // A port missing from the cache is added by AddToUSBHubs, which replaces hubs
                // through its out parameter. A nonzero result leaves usbhub null, so NoUSBHubInfo
                // is returned instead of that code.
                hr = USBHub.AddToUSBHubs(portnumber, out hubs);
            }

            if (hr == 0)
            {
                hubs.TryGetValue(portnumber, out usbhub);
            }
            if (usbhub == null)
            {
                return (int)CfcNexTestHardwareErrorCodes.NoUSBHubInfo;
            }
            return 0;
        }

        public int GetPortPathPrefix(int portnumber, out PortPathPrefix portpathprefix)
        {
            portpathprefix = null;
            if (portnumber > 21)
            {
                return -7339990;
            }
            // The port number must be a key of portpathprefixs, because the Dictionary indexer
            // throws KeyNotFoundException otherwise; a key mapped to null returns
            // NoPortPathPrefixInfo.
            portpathprefix = portpathprefixs[portnumber];
            if (portpathprefixs[portnumber] == null)
            {
                return (int)CfcNexTestHardwareErrorCodes.NoPortPathPrefixInfo;
            }
            return 0;
        }
    }
}
