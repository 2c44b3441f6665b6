/*
 * Builds a description of one USB device interface from its dbcc name and reads details about it
 * from Windows. CreatePnPDeviceInterface first looks up the matching Win32_PnPEntity through WMI.
 * It then uses the entity's service name to attach exactly one network, serial, FTDI, ADB or
 * mass-storage configuration, and adds a transport. Hub name, hub port number and hub symbolic
 * name are worked out lazily through WMI, the registry and SetupAPI. Descriptors, serial number
 * and speed are read by opening that hub and sending IOCTLs for the port, so they depend on those
 * three values. Static dictionaries cache results, and the enablecaching flag decides whether they
 * are read back.
 */
using System;
using CfcNexTest.Hardware;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Reflection;
using LoggingLibrary;


namespace PnPDeviceManagement
{
    /// <summary>
    /// One USB device interface, identified by its dbcc name. CreatePnPDeviceInterface fills in the
    /// class-specific configuration and transport; the public constructor only derives the entity
    /// device ID. Most properties compute their value on first read and keep it only while it is
    /// non-empty, so an empty result is computed again on the next read.
    /// </summary>
    public class PnPDeviceInterface
    {
        #region private members
        private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();

        /// <summary>
        /// This runs in the static initializer, so GetCurrentMethod is the type initializer and
        /// DeclaringType.Name yields this class's name. Every log message in the class uses it as
        /// its group.
        /// </summary>
        private static string LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// This flag gates only reads of the three static caches; GetUsbConfiguration, DetermineHub
        /// and the synchronous network lookup store into them either way. When it is true,
        /// GetNetworkConfiguration hands the WMI work to a pool thread and returns at once.
        /// </summary>
        internal static bool enablecaching = false;
        /// <summary>
        /// Keyed by the PNPDeviceID exactly as the caller passes it, unlike the other two caches,
        /// which use lowercase keys. Every access in this class happens under _networksearchlock.
        /// </summary>
        private static readonly Dictionary<string, PnPDeviceNetworkConfiguration> cachednetworkconfiguration = new Dictionary<string, PnPDeviceNetworkConfiguration>();
        /// <summary>
        /// Hub name per lowercased entity device ID; DetermineHub writes it.
        /// </summary>
        private static readonly Dictionary<string, string> cachedhubname = new Dictionary<string, string>();
        /// <summary>
        /// USB configuration per lowercased WMI device ID, derived from the dbcc name in
        /// GetUsbConfiguration.
        /// </summary>
        private static readonly Dictionary<string, PnPDeviceUsbConfiguration> cachedusbconfiguration = new Dictionary<string, PnPDeviceUsbConfiguration>();

        internal ManualResetEvent arrivalEvent = new ManualResetEvent(true);
        internal ManualResetEvent removalEvent = new ManualResetEvent(false);

        /// <summary>
        /// Guards cachednetworkconfiguration and networkconfigurationqueue. The synchronous network
        /// lookup also holds it for its whole WMI query, while the background worker takes it only
        /// for bookkeeping.
        /// </summary>
        private static readonly object _networksearchlock = new object();
        /// <summary>
        /// Maps each dbcc name whose background network lookup is running to its PNPDeviceID. A
        /// second worker for the same dbcc name finds the entry and returns without querying.
        /// </summary>
        private static readonly Dictionary<string, string> networkconfigurationqueue = new Dictionary<string, string>();

        private PnPDeviceUsbConfiguration usbConfiguration;
        private PnPDeviceNetworkConfiguration networkConfiguration;
        private PnPDeviceSerialConfiguration serialConfiguration;
        private PnPDeviceFTDISerialConfiguration ftdiSerialConfiguration;
        private PnPDeviceAdbConfiguration adbConfiguration;
        private PnPDeviceMassStorageConfiguration usbstorConfiguration;
        private PnPDeviceTransport transport;

        private string dbccName;
        /// <summary>
        /// The values below start empty or -1 and are filled in on first read by the matching
        /// properties.
        /// </summary>
        private string hubName = null;
        private string hubsymbolicname = null;
        private string pnpEntityDeviceId = null;
        /// <summary>
        /// -1 means not determined yet; PortNumberOnHub retries the lookup for as long as it stays
        /// -1.
        /// </summary>
        private int hubPortNumber = -1;
        private string productDescriptor = null;
        private string configurationDescriptor = null;
        private string interfaceDescriptor = null;
        internal string serialNumber = null;
        private string deviceSpeed = null;

        /// <summary>
        /// The values that DetermineUsbProtocol returns; unknown covers an empty hub name and any
        /// name without a recognised root-hub prefix.
        /// </summary>
        public enum USB_PROTOCOL { unknown = -1, usb11 = 0, usb20 = 1, usb30 = 2 };
        #endregion

        /// <summary>
        /// wrapper for constructor, to return error code on input error.
        /// </summary>
        /// <param name="pnpDbccName"></param>
        /// <returns></returns>
        public static PnPDeviceInterface CreatePnPDeviceInterface(string pnpDbccName)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;

            try
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("CreatePnPDeviceInterface Enter for DBCC {0}", pnpDbccName), TraceEventType.Information);
                // Gives null when the dbcc name has no "USB" or no "{", when no Win32_PnPEntity
                // matches, or when WMI throws. In that case no object is built, though the finally
                // block still logs the exit.
                PnPDeviceUsbConfiguration currentusbconfiguration = GetUsbConfiguration(pnpDbccName);
                if (currentusbconfiguration == null)
                {
                    return null;
                }
                PnPDeviceInterface pnpDevice = new PnPDeviceInterface(pnpDbccName);
                pnpDevice.UsbConfiguration = currentusbconfiguration;

                // Applies on Windows major version 6 and above. For a USB 3 root hub, the port id
                // and port number are copied into the configuration, which forces PnPHubName,
                // HubPortId and PortNumberOnHub to be resolved now. For other hubs they are
                // cleared to null and -1. Below version 6 they are left as the configuration built
                // them.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    if (DetermineUsbProtocol(pnpDevice.PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb30)
                    {
                        pnpDevice.usbConfiguration.HubPortId = pnpDevice.HubPortId;
                        pnpDevice.usbConfiguration.PortNumberOnHub = pnpDevice.PortNumberOnHub;
                    }
                    else
                    {
                        pnpDevice.usbConfiguration.HubPortId = null;
                        pnpDevice.usbConfiguration.PortNumberOnHub = -1;
                    }
                }
                // An empty service name returns here, so that interface gets neither a
                // class-specific configuration nor a transport.
                string name = pnpDevice.UsbConfiguration.Service;
                if (string.IsNullOrEmpty(name))
                {
                    return pnpDevice;
                }

                Logger.LogMessage(LogGroup, methodname, string.Format("USB Configuration Service is '{0}'.", name), TraceEventType.Information);

                // The service name is compared case-insensitively against fixed lists, and at most
                // one branch runs. A name found in no list still reaches the transport factory
                // with every class-specific configuration left null.
                if (name.Equals("motousbnet", StringComparison.OrdinalIgnoreCase) ||
                    name.Equals("mot3gdcnet", StringComparison.OrdinalIgnoreCase) ||
                    name.Equals("motcdcecm", StringComparison.OrdinalIgnoreCase))
                {
                    // With caching on, this returns a placeholder that a pool thread fills in
                    // later, so IPAddress can still be empty right after creation;
                    // RefreshUntilValidIpAddress waits for it.
                    var ncfg = GetNetworkConfiguration(pnpDevice.UsbConfiguration.PNPDeviceID, pnpDbccName);
                    pnpDevice.NetworkConfiguration = ncfg;
                    Logger.LogMessage(LogGroup, methodname, string.Format("Created NETWORK configuration for this interface service of '{0}' with serial number of '{1}'.", name, pnpDevice.SerialNumber), TraceEventType.Information);
                }
                else if (name.Equals("motport", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("modem", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("qcusbser", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("usbser", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("leusbser", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("ser2pl", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("wdm_usb", StringComparison.OrdinalIgnoreCase))
                {
                    var scfg = GetSerialConfiguration(pnpDevice.UsbConfiguration.PNPDeviceID);
                    pnpDevice.SerialConfiguration = scfg;
                    Logger.LogMessage(LogGroup, methodname, string.Format("Created SERIAL configuration for this interface service of '{0}'.", name), TraceEventType.Information);
                }
                else if (name.Equals("ftdibus", StringComparison.OrdinalIgnoreCase))
                {
                    var ftdiscfg = GetFTDISerialConfiguration(pnpDevice.UsbConfiguration.PNPDeviceID);
                    pnpDevice.FTDISerialConfiguration = ftdiscfg;
                    Logger.LogMessage(LogGroup, methodname, string.Format("Created FTDI SERIAL configuration for this interface service of '{0}'.", name), TraceEventType.Information);
                }
                else if (name.Equals("motandroidusb", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("WinUSB", StringComparison.OrdinalIgnoreCase) ||
                         name.Equals("androidusb", StringComparison.OrdinalIgnoreCase))
                {
                    // Reading SerialNumber here opens the hub and issues descriptor IOCTLs, so the
                    // ADB configuration gets an empty string if the hub or port cannot be
                    // resolved.
                    var acfg = GetAdbConfiguration(pnpDevice.SerialNumber);
                    pnpDevice.AdbConfiguration = acfg;
                    Logger.LogMessage(LogGroup, methodname, string.Format("Created ADB configuration for this interface service of '{0}' with serial number of '{1}'.", name, pnpDevice.SerialNumber), TraceEventType.Information);
                }
                else if (name.Equals("usbstor", StringComparison.OrdinalIgnoreCase))
                {
                    PnPDeviceMassStorageConfiguration cfg = GetMassStorageConfiguration(pnpDevice.UsbConfiguration.PNPDeviceID);
                    pnpDevice.usbstorConfiguration = cfg;
                    Logger.LogMessage(LogGroup, methodname, string.Format("Created USBSTOR configuration for this interface service of '{0}'.", name), TraceEventType.Information);
                }

                // Runs after the configuration fields are set, so the factory sees whichever one
                // the service name chose.
                pnpDevice.transport = PnPDeviceTransportFactory.CreateTransport(pnpDevice);

                return pnpDevice;
            }
            finally
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("CreatePnPDeviceInterface Exit for DBCC {0}", pnpDbccName), TraceEventType.Information);
            }
            
        }


        #region constructor/helpers

        /// <summary>
        /// returns null if something went wrong or if the input was invalid
        /// </summary>
        /// <param name="pnpDbccName"></param>
        /// <returns></returns>
        static PnPDeviceUsbConfiguration GetUsbConfiguration(string pnpDbccName)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            // Example: for "\\?\USB#VID_1&PID_2#SN1#{g}", the text runs from "USB" to just before
            // the '#' that precedes "{", giving "USB#VID_1&PID_2#SN1". Each '#' then becomes two
            // backslashes, "USB\\VID_1&PID_2\\SN1", which is the escaped form a WQL string literal
            // needs.
            var dbccidx1 = pnpDbccName.IndexOf("USB", StringComparison.OrdinalIgnoreCase);
            var dbccidx2 = pnpDbccName.IndexOf("{", StringComparison.OrdinalIgnoreCase);
            if (dbccidx1 == -1 || dbccidx2 == -1)
            {
                return null;
            }
            string dbccpnpdeviceid = pnpDbccName.Substring(dbccidx1, dbccidx2 - dbccidx1 - 1);
            dbccpnpdeviceid = dbccpnpdeviceid.Replace("#", @"\\");
            if ((pnpDbccName.ToLower()).Contains("wpdbusenumroot"))
            {
                dbccidx1 = pnpDbccName.ToLower().IndexOf("wpdbusenumroot", StringComparison.OrdinalIgnoreCase);
                dbccidx2 = pnpDbccName.IndexOf("{", StringComparison.OrdinalIgnoreCase);
                dbccpnpdeviceid = (pnpDbccName.Substring(dbccidx1, dbccidx2 - dbccidx1 - 1)).ToLower();
                dbccpnpdeviceid = dbccpnpdeviceid.Replace("#umb#", @"\\umb\\");
            }

            // A lowercase key lets IDs that differ only in case share one entry.
            string cachekey = dbccpnpdeviceid.ToLower();

            if (enablecaching && cachedusbconfiguration.ContainsKey(cachekey))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Returning from cached for {0}", dbccpnpdeviceid), TraceEventType.Information);
                return cachedusbconfiguration[cachekey];
            }
            PnPDeviceUsbConfiguration currentusbconfiguration = null;
            // The ID goes into the WQL literal unchanged, so its backslashes must already be
            // doubled, as done above.
            string selectquery = "select * from Win32_PnPEntity WHERE DeviceID='" + dbccpnpdeviceid + "'";
            try
            {
                var query = new ManagementObjectSearcher(@"root\cimv2", selectquery);
                // Only the first match is used. It refreshes the cache entry even when caching is
                // off. Exceptions are written to the console and the method then returns null.
                foreach (ManagementObject mo in query.Get())
                {
                    currentusbconfiguration = new PnPDeviceUsbConfiguration(pnpDbccName, mo.Properties);


                    if (cachedusbconfiguration.ContainsKey(cachekey))
                    {
                        cachedusbconfiguration[cachekey] = currentusbconfiguration;
                    }
                    else
                    {
                        cachedusbconfiguration.Add(cachekey, currentusbconfiguration);
                    }
                    break;
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
            return currentusbconfiguration;
        }
                                               
        

        static void GetNetworkConfigurationWorkerFunction(object workerobj)
        {
            // Pool-thread body for the cached network path. It gets the placeholder that
            // GetNetworkConfiguration has already returned and fills that same object through
            // SetNetworkConfigurationProperties, so callers holding it see the values once this
            // finishes. After its queue entry is added, exceptions from the WMI queries are
            // swallowed and the entry is removed at the end.
            PnPDeviceNetworkConfiguration workeritem = (PnPDeviceNetworkConfiguration)workerobj;
            try
            {
                lock (_networksearchlock)
                {
                    // A null item, or a dbcc name already in the queue, ends the call here, so
                    // only one worker per dbcc name does the lookup at a time.
                    if (workeritem == null ||networkconfigurationqueue.ContainsKey(workeritem.PnPDbccName))
                    {
                        return;
                    }
                    networkconfigurationqueue.Add(workeritem.PnPDbccName, workeritem.PnPDeviceID);
                }
                string associatorsquery = "";
                string adapterquery = @"SELECT * FROM "
                        + "  Win32_NetworkAdapter WHERE "
                        + " PNPDeviceID =\"" + workeritem.PnPDeviceID + "\"";
                // The string is not verbatim, so this doubles every backslash for the WQL literal,
                // e.g. USB\VID_1 becomes USB\\VID_1.
                adapterquery = adapterquery.Replace("\\", "\\\\");
                var adaptersearcher = new ManagementObjectSearcher(@"root\cimv2", adapterquery);
                foreach (ManagementObject adapterobj in adaptersearcher.Get())
                {
                    // The adapter's DeviceID goes into an associators query that reaches its
                    // Win32_NetworkAdapterConfiguration.
                    associatorsquery = "{Win32_NetworkAdapter.DeviceID="
                    + adapterobj.Properties["DeviceID"].Value.ToString() + "}";

                    associatorsquery = "Associators of " + associatorsquery + " Where ResultClass=Win32_NetworkAdapterConfiguration";

                    var configurationsearcher = new ManagementObjectSearcher(@"root\cimv2", associatorsquery);
                    foreach (ManagementObject configurationobj in configurationsearcher.Get())
                    {
                        // Only the first adapter and its first configuration are used; the two
                        // breaks leave both loops after one pass. The cache entry is set under the
                        // lock to the same object the caller holds.
                        workeritem.SetNetworkConfigurationProperties(adapterobj.Properties, configurationobj.Properties);

                        lock (_networksearchlock)
                        {
                            if (cachednetworkconfiguration.ContainsKey(workeritem.PnPDeviceID))
                            {
                                cachednetworkconfiguration[workeritem.PnPDeviceID] = workeritem;
                            }
                            else
                            {
                                cachednetworkconfiguration.Add(workeritem.PnPDeviceID, workeritem);
                            }
                        }
                        break;
                    }
                    break;
                }
            }
            catch(Exception )
            {

            }
            lock (_networksearchlock)
            {
                networkconfigurationqueue.Remove(workeritem.PnPDbccName);
            }
        }
        /// <summary>
        /// Use   WMI to get the network configuration for a PnP Device
        /// Return null if error occurs
        /// </summary>
        /// <param name="pnpdeviceid"></param>
        /// <returns></returns>
        static PnPDeviceNetworkConfiguration GetNetworkConfiguration(string pnpdeviceid, string pnpdbccname)
        {
            string methodname = MethodBase.GetCurrentMethod().Name;
            PnPDeviceNetworkConfiguration currentNetworkConfiguration = null;
            // A null or empty ID gives null without touching the cache.
            if (string.IsNullOrEmpty(pnpdeviceid))
            {
                return null;
            }
            try
            {
                if (enablecaching)
                {
                    lock (_networksearchlock)
                    {
                        if (cachednetworkconfiguration.ContainsKey(pnpdeviceid))//if cache contains 
                        {
                            PnPDeviceNetworkConfiguration chachednwconfig = cachednetworkconfiguration[pnpdeviceid];
                            if(!string.IsNullOrEmpty(chachednwconfig.IPAddress) && chachednwconfig.DHCPEnabled.ToLower().Equals("false") && !chachednwconfig.IPAddress.StartsWith("0."))
                            {
                                Logger.LogMessage(LogGroup, methodname, string.Format("Returning from cached for {0}", pnpdeviceid), TraceEventType.Information);
                                return cachednetworkconfiguration[pnpdeviceid];
                            }
                        }
                        //no ip address in cache, get by executing a separate worker thread
                        //so query can be skipped this time
                        currentNetworkConfiguration = new PnPDeviceNetworkConfiguration(null, null);
                        currentNetworkConfiguration.PnPDbccName = pnpdbccname;
                        currentNetworkConfiguration.PnPDeviceID = pnpdeviceid;
                        cachednetworkconfiguration[currentNetworkConfiguration.PnPDeviceID] = currentNetworkConfiguration;
                    }
                    // Queued after the lock is released, so the worker can take the lock.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(GetNetworkConfigurationWorkerFunction), currentNetworkConfiguration);
                    return currentNetworkConfiguration;
                }
                lock (_networksearchlock)
                {
                    // Synchronous path: the whole WMI lookup runs while holding the lock.
                    string entityquery = "{Win32_PnpEntity.DeviceID=\"" + pnpdeviceid + "\"}";
                    entityquery = entityquery.Replace("\\", "\\\\");
                    string associatorsquery = "Associators of " + entityquery + " Where ResultClass=Win32_NetworkAdapter";
                    var adaptersearcherassociators = new ManagementObjectSearcher(@"root\cimv2", associatorsquery);
                    var adaptercollection = adaptersearcherassociators.Get();
                    // This associators result only decides whether the fallback query runs and
                    // what gets logged.
                    if (adaptercollection.Count == 0)
                    {
                        //wmi sometimes returns zero results for associators query, so reverting back to wmi adapter base query, more foolproof.
                        Logger.LogMessage(LogGroup, methodname, string.Format("query {0} returned 0 count", entityquery), TraceEventType.Error);
                        string adapterquery = "SELECT * FROM   Win32_NetworkAdapter WHERE  PNPDeviceID =\"" + pnpdeviceid + "\"";
                        adapterquery = adapterquery.Replace("\\", "\\\\");
                        Logger.LogMessage(LogGroup, methodname, string.Format("running wimiadapterquery {0}", adapterquery), TraceEventType.Error);
                        var adaptersearcher = new ManagementObjectSearcher(@adapterquery);
                        adaptercollection = adaptersearcher.Get();
                        Logger.LogMessage(LogGroup, methodname, string.Format("wimiadapterquery returned count {0}", adaptercollection.Count), TraceEventType.Error);
                    }
                    // The collection iterated below always comes from this direct
                    // Win32_NetworkAdapter query, which replaces whatever the queries above
                    // produced.
                    string adapterquerycompelemnt = "SELECT * FROM   Win32_NetworkAdapter WHERE  PNPDeviceID =\"" + pnpdeviceid + "\"";
                    adapterquerycompelemnt = adapterquerycompelemnt.Replace("\\", "\\\\");
                    var adaptersearcherassociatorscomplement = new ManagementObjectSearcher(@"root\cimv2", adapterquerycompelemnt);
                    adaptercollection = adaptersearcherassociatorscomplement.Get();
                    Logger.LogMessage(LogGroup, methodname, string.Format("pnpdevice id {0} wimiadapterquery returned count {1}", pnpdeviceid, adaptercollection.Count), TraceEventType.Information);
                    foreach (ManagementObject adapterobj in adaptercollection)
                    {
                        associatorsquery = "{Win32_NetworkAdapter.DeviceID="
                        + adapterobj.Properties["DeviceID"].Value.ToString() + "}";

                        associatorsquery = "Associators of " + associatorsquery + " Where ResultClass=Win32_NetworkAdapterConfiguration";

                        var configurationsearcher = new ManagementObjectSearcher(@"root\cimv2", associatorsquery);
                        foreach (ManagementObject configurationobj in configurationsearcher.Get())
                        {
                            // The first adapter and its first configuration become the result and
                            // the cache entry. With no adapter or configuration found, or after a
                            // swallowed exception, the value returned is null.
                            currentNetworkConfiguration = new PnPDeviceNetworkConfiguration(pnpdeviceid, pnpdbccname, adapterobj.Properties, configurationobj.Properties);

                            if (cachednetworkconfiguration.ContainsKey(pnpdeviceid))
                            {
                                cachednetworkconfiguration[pnpdeviceid] = currentNetworkConfiguration;
                            }
                            else
                            {
                                cachednetworkconfiguration.Add(pnpdeviceid, currentNetworkConfiguration);
                            }
                            break;
                        }
                        break;
                    }
                }
            }
            catch (Exception )
            {
            }
            return currentNetworkConfiguration;
        }

        /// <summary>
        /// These four factories pass their argument straight to the configuration's constructor;
        /// any lookup happens there.
        /// </summary>
        static PnPDeviceSerialConfiguration GetSerialConfiguration(string pnpdeviceid)
        {
            return new PnPDeviceSerialConfiguration(pnpdeviceid);
        }
         static PnPDeviceFTDISerialConfiguration GetFTDISerialConfiguration(string pnpdeviceid)
        {
            return new PnPDeviceFTDISerialConfiguration(pnpdeviceid);
        }

        static PnPDeviceAdbConfiguration GetAdbConfiguration(string usbSerialNumber)
        {
            return new PnPDeviceAdbConfiguration(usbSerialNumber);
        }

        static PnPDeviceMassStorageConfiguration GetMassStorageConfiguration(string pnpdeviceid)
        {
            return new PnPDeviceMassStorageConfiguration(pnpdeviceid);
        }

        static string GetProperty(string pnpid, string propertyname)
        {
            // Queries the entity with pnpid placed in a WQL literal, so its backslashes must
            // already be doubled. It returns the named property (case-sensitive name) as text:
            // "<null>" for a null value, and for arrays the value's own text followed by ",item"
            // per element. With no entity or no such property it returns an empty string. If
            // several entities match, the last one wins.
            var str = string.Empty;
            var searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity Where DeviceID ='" + pnpid + "'");
            foreach (var entity in searcher.Get().Cast<ManagementObject>().ToList())
            {
                foreach (PropertyData property in entity.Properties)
                {
                    var value = property.Value != null ? property.Value.ToString() : "<null>";
                    if (property.IsArray)
                    {
                        var array = (Array)(property.Value);
                        if (array == null)
                            value = "<null>";
                        else
                            foreach (var item in array)
                            {
                                value = value + ("," + item);
                            }
                    }
                    if (property.Name.Equals(propertyname))
                    {
                        str = value;
                        break;
                    }
                }
            }
            return str;
        }

        
        static string GetParentId(string classguid, string deviceinstanceid)
        {
            var guid = new Guid(classguid);
            var result = "";
            // Opens a SetupAPI device list for the given class GUID. A handle of -1 means failure,
            // and the method then returns an empty string.
            var nativevoid = Win32Api.SetupDiGetClassDevs(ref guid, IntPtr.Zero, IntPtr.Zero, 0x2 | 0x4 | 0x10);
            if (nativevoid.ToInt32() != -1)
            {
                var more = true;
                var i = 0U;
                // Enumeration stops at the first result or when SetupDiEnumDeviceInfo reports no
                // more devices.
                while (more == true && string.IsNullOrEmpty(result))
                {
                    Win32Api.SP_DEVICE_INTERFACE_DATA interfacedata;
                    interfacedata = new Win32Api.SP_DEVICE_INTERFACE_DATA();

                    interfacedata.cbSize = Marshal.SizeOf(interfacedata);

                    Win32Api.SP_DEVINFO_DATA info;
                    info = new Win32Api.SP_DEVINFO_DATA();

                    // cbSize has to be set to the struct size before SetupDiEnumDeviceInfo will
                    // fill it.
                    info.cbSize = Marshal.SizeOf(info);

                    if (more = (Win32Api.SetupDiEnumDeviceInfo(nativevoid, i, ref info) == true))
                    {

                        // A 4096-byte buffer per device holds the instance ID; it is freed right
                        // after conversion.
                        var space = 4096U;
                        var nativedevice = Marshal.AllocHGlobal((int)space);

                        Win32Api.CM_Get_Device_ID(info.DevInst, nativedevice, (int)space, 0);
                        var deviceid = Marshal.PtrToStringAuto(nativedevice);
                        Marshal.FreeHGlobal(nativedevice);

                        // The device is matched by instance ID ignoring case; from it the walk
                        // climbs parent by parent until it meets an ancestor whose WMI Service is
                        // "usbhub".
                        if (deviceid.ToLower().Equals(deviceinstanceid.ToLower()))
                        {
                            var yes = false;
                            uint pdevInst = info.DevInst;
                            uint parentdevinstid = 0;
                            do
                            {
                                deviceid = GetParentId(pdevInst, (int)space, out parentdevinstid);
                                // Backslashes are doubled for GetProperty's WQL literal, and the
                                // returned hub ID keeps that doubled form.
                                deviceid = deviceid.Replace("\\", "\\\\");
                                var stver = GetProperty(deviceid, "Service");

                                if (stver.ToLower().Equals("usbhub"))
                                {
                                    yes = true;
                                    result = deviceid;
                                }
                                pdevInst = parentdevinstid;
                            } while (yes == false);

                        }
                    }
                    i += 1;
                }
            }

            Win32Api.SetupDiDestroyDeviceInfoList(nativevoid);
            return result;
        }

        static string GetParentId(uint devinst, int idlength, out uint parentdevinstid)
        {
            // Gets the parent devinst through CM_Get_Parent and returns its device ID, read into a
            // buffer of idlength bytes that is freed before returning.
            parentdevinstid = 0;
            var nativedevice = Marshal.AllocHGlobal(idlength);
            Win32Api.CM_Get_Parent(out parentdevinstid, devinst, 0);
            Win32Api.CM_Get_Device_ID(parentdevinstid, nativedevice, idlength, 0);
            var deviceid = Marshal.PtrToStringAuto(nativedevice);
            Marshal.FreeHGlobal(nativedevice);
            return deviceid;
        }

        static string FindHubName(string pnpid)
        {
            // Reads the ClassGuid through WMI, then looks for the usbhub ancestor through
            // SetupAPI. The caller's doubled backslashes are collapsed to single ones, because
            // SetupAPI instance IDs use single backslashes. Exceptions are swallowed, and the
            // method returns whatever hubname holds at that point.
            var classguid = string.Empty;
            var hubname = string.Empty;
            var inpnpid = string.Empty;
            try
            {
                classguid = GetProperty(pnpid, "ClassGuid");
                if (string.IsNullOrEmpty(classguid))
                {
                    return string.Empty;
                }
                inpnpid = pnpid.Replace(@"\\", @"\");
                hubname = GetParentId(classguid, inpnpid);
            }
            catch (Exception)
            {
            }
            return hubname;
        }


        static string DetermineHub(string pnpid)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (string.IsNullOrEmpty(pnpid))
            {
                return string.Empty;
            }
            // Finds the root hub of the controller the device hangs on. The lowercased ID is the
            // cache key.
            string pid = pnpid.ToLower();
            if (enablecaching && cachedhubname.ContainsKey(pid))
            {
                Logger.LogMessage(LogGroup, methodname, string.Format("Returning hub name {0} from cached for {1}", cachedhubname[pid], pnpid), TraceEventType.Verbose);
                return cachedhubname[pid];
            }
            string str = string.Empty;

            string hostname = System.Net.Dns.GetHostName();

            // Win32_USBControllerDevice references carry a machine prefix, so the code builds
            // three candidate paths from the DNS host name, COMPUTERNAME and the NetBIOS name. An
            // empty name falls back to the DNS host name.
            string computername = Environment.GetEnvironmentVariable("COMPUTERNAME");
            string netbiosname = Environment.MachineName;

            Logger.LogMessage(LogGroup, methodname, 
                                string.Format("host name {0} computername {1}  netbiosname {2}", hostname, computername, netbiosname),
                                TraceEventType.Verbose);

            if (string.IsNullOrEmpty(computername))
                computername = hostname;
            if (string.IsNullOrEmpty(netbiosname))
                netbiosname = hostname;

            string PCName1 = @"\\" + hostname + @"\root\cimv2:Win32_PnPEntity.DeviceID=""";
            string PCName2 = @"\\" + computername + @"\root\cimv2:Win32_PnPEntity.DeviceID=""";
            string PCName3 = @"\\" + netbiosname + @"\root\cimv2:Win32_PnPEntity.DeviceID=""";

            // pnpid must be in the escaped form with doubled backslashes, as the constructor
            // produces, to equal the Dependent reference text.
            string someid1 = PCName1 + pnpid.ToString() + @"""";
            string someid2 = PCName2 + pnpid.ToString() + @"""";
            string someid3 = PCName3 + pnpid.ToString() + @"""";

            string query = "select * from Win32_USBControllerDevice";
            var mos = new ManagementObjectSearcher(@"root\cimv2", query);
            // First pass: find the association whose Dependent is this device; its Antecedent
            // names the controller.
            foreach (ManagementObject moo in mos.Get())
            {
                if (moo["dependent"].ToString().Equals(someid1, StringComparison.OrdinalIgnoreCase) ||
                    moo["dependent"].ToString().Equals(someid2, StringComparison.OrdinalIgnoreCase) ||
                    moo["dependent"].ToString().Equals(someid3, StringComparison.OrdinalIgnoreCase))
                {
                    var antecedent = moo["antecedent"].ToString();
                    query = "select * from Win32_USBControllerDevice";
                    var mosagain = new ManagementObjectSearcher(@"root\cimv2", query);
                    // Second pass: scan every association of that controller for a dependent whose
                    // lowercased reference contains "\root_hub".
                    foreach (ManagementObject mooagain in mosagain.Get())
                    {
                        if (mooagain["antecedent"].ToString().Equals(antecedent, StringComparison.OrdinalIgnoreCase))
                        {
                            var dependent = mooagain["dependent"].ToString().ToLower();
                            if (dependent.Contains(@"\root_hub"))
                            {
                                var pnpdelim = new char[] { '=', '"' };
                                // Example: the reference
                                // \\host\root\cimv2:win32_pnpentity.deviceid="usb\\root_hub20\\4&x&0"
                                // splits on '=' and '"' into the path part and
                                // usb\\root_hub20\\4&x&0. The second piece is taken as the hub
                                // name, lowercase and with doubled backslashes.
                                var pnpdevice = dependent.Split(pnpdelim, StringSplitOptions.RemoveEmptyEntries);
                                if (pnpdevice.Length > 1)
                                {


                                    str = pnpdevice[1];

                                    // The cache entry is written even when caching is off.
                                    if (cachedhubname.ContainsKey(pid))
                                    {
                                        cachedhubname[pid] = str;
                                    }
                                    else
                                    {
                                        cachedhubname.Add(pid, str);
                                    }
                                    // This break leaves only the inner scan; the outer scan
                                    // carries on over the remaining associations.
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            return str;
        }
        static int DeterminePortNumberOnHub(string dbccname, string pnphubname)
        {
            int portnumber = -1;
            string hubinterface;

            // For a USB 3 root hub on major version 6 and above, the port comes from the registry.
            // Example: "\\?\USB#VID_1&PID_2#SN1#{g}" splits on '#' into four parts, which gives
            // the key Enum\USB\VID_1&PID_2\SN1. A LocationInformation of "Port_#0003.Hub_#0001" is
            // cut at the first '.', loses "Port_#", and "0003" parses to 3.
            if (Environment.OSVersion.Version.Major >= 6 &&
                DetermineUsbProtocol(pnphubname) == PnPDeviceInterface.USB_PROTOCOL.usb30)
            {
                var dbccids = dbccname.Split(new char[] { '#' }) ;
                if (dbccids.Count() > 2)
                {
                    string locationInformation = RegistryHelper.ReadRegistryItem("SYSTEM\\CurrentControlSet\\Enum\\USB\\" + dbccids[1] + @"\" + dbccids[2], "LocationInformation");
                    if (!string.IsNullOrEmpty(locationInformation))
                    {
                        if (locationInformation.StartsWith("Port_#"))
                        {
                            var dots = locationInformation.Split(new char[] { '.' });
                            if (dots.Count() > 0)
                            {
                                if (Int32.TryParse(dots[0].Replace("Port_#", ""), out portnumber))
                                {
                                    return portnumber;
                                }
                                else
                                {
                                    portnumber = -1;
                                }
                            }
                        }
                    }
                }
            }

            // Fallback for all other cases, or when the registry value is missing or unparsable:
            // take the number after the last '&' of the enumerated-port text. For example, text
            // ending in "&4" gives 4, and a non-numeric last part gives -1.
            hubinterface = PnPHwPortIdentifier.IdentifyPortInterfaceEnumeratedOn(dbccname);
            if (string.IsNullOrEmpty(hubinterface))
            {
                return -1;
            }
            var hids = hubinterface.Split(new char[] { '&' });
            //return number after the last '&'
            if (hids.Length > 0)
            {
                if (!Int32.TryParse(hids[hids.Length - 1], out portnumber))
                {
                    portnumber = -1;
                }
            }
            return portnumber;
        }


        #endregion
        public PnPDeviceUsbConfiguration UsbConfiguration
        {
            get { return usbConfiguration; }
            set { usbConfiguration = value; }
        }
        public PnPDeviceMassStorageConfiguration UsbMassStorageConfiguration
        {
            get { return usbstorConfiguration; }
            set { usbstorConfiguration = value; }
        }

        //useful for setting static ip address on a cdc ethernet device, during testing.
        public void RefreshNetworkConfiguration()
        {
            // With caching on this can swap in a fresh placeholder that a pool thread fills later;
            // with it off, the lookup runs synchronously and may give null.
            networkConfiguration = GetNetworkConfiguration(UsbConfiguration.PNPDeviceID,UsbConfiguration.PnPDbccName);
        }

        //wait till ip address becomes valid.
        public bool RefreshUntilValidIpAddress(int millisecondsTimeout)
        {
            // Polls in rounds of about 250 ms until IPAddress is set and does not start with
            // "0.0.". Because the loop is a do-while, a timeout of 0 or less still gets one check.
            bool found = false;
            int localtimeout = millisecondsTimeout;
            do
            {
                string ip=networkConfiguration?.IPAddress;
                if (!string.IsNullOrEmpty(ip) && !ip.StartsWith("0.0."))
                {
                    found = true;
                    break;
                }
                DateTime entertime = DateTime.Now;
                Thread.Sleep(250);
                // With caching on, no refresh is made, because the background worker fills the
                // current object in place.
                if (!enablecaching)
                {
                    RefreshNetworkConfiguration();
                }
                // Each round subtracts the time measured around the sleep and the refresh, so slow
                // WMI queries count against the timeout. Example: a 1000 ms timeout with quick
                // refreshes goes 750, 500, 250, 0, giving four checks; the sleep in the last round
                // is not followed by another check.
                TimeSpan diffspan = DateTime.Now - entertime;
                localtimeout = localtimeout - (int)diffspan.TotalMilliseconds;
            }
            while (found == false && localtimeout > 0);
            return found;
        }

        public PnPDeviceNetworkConfiguration NetworkConfiguration 
        {
            get { return networkConfiguration; }
            set { networkConfiguration = value; }

        }
        public PnPDeviceSerialConfiguration SerialConfiguration
        {
            get { return serialConfiguration; }
            set { serialConfiguration = value; }
        }
        public PnPDeviceFTDISerialConfiguration FTDISerialConfiguration
        {
            get { return ftdiSerialConfiguration; }
            set { ftdiSerialConfiguration = value; }
        }
        public PnPDeviceAdbConfiguration AdbConfiguration
        {
            get { return adbConfiguration; }
            set { adbConfiguration = value; }
        }
        public PnPDeviceTransport DeviceTransport
        {
            set { transport = value; }
            get { return transport; }
        }

        #region methods

        #region Device Descriptors

        /// <summary>
        /// returns null for error
        /// </summary>
        /// <returns></returns>
        public string ProductDescriptor
        {
            get
            {
                if (string.IsNullOrEmpty(productDescriptor))
                {
                    // Always asks for string descriptor index 2 of the device on this hub port. A
                    // null result leaves the field empty, so the next read asks again.
                    productDescriptor = (string)GetDescriptor(this.HubSymbolicName,this.PortNumberOnHub,Win32Api.USB_STRING_DESCRIPTOR_TYPE,2);
                }
                return productDescriptor;
            }
        }
        public string ConfigurationDescriptor
        {
            get
            {
                if (string.IsNullOrEmpty(configurationDescriptor))
                {
                    // Two steps: fetch the configuration descriptor, then the string its
                    // iConfiguration index points to.
                    var boxedConfigDescriptor = GetDescriptor(this.HubSymbolicName, this.PortNumberOnHub, Win32Api.USB_CONFIGURATION_DESCRIPTOR_TYPE, 0);
                    if (boxedConfigDescriptor != null)
                    {
                        Win32Api.USB_CONFIGURATION_DESCRIPTOR configdescriptor = (Win32Api.USB_CONFIGURATION_DESCRIPTOR)boxedConfigDescriptor;
                        configurationDescriptor = (string)GetDescriptor(this.HubSymbolicName, this.PortNumberOnHub, Win32Api.USB_STRING_DESCRIPTOR_TYPE, configdescriptor.iConfiguration);
                    }
                }
                return configurationDescriptor;
                
            }
        }
        public string InterfaceDescriptor
        {
            get
            {
                if (string.IsNullOrEmpty(interfaceDescriptor))
                {
                    // 597 is the value used when the dbcc name carries no "mi_" number;
                    // GetDescriptor treats it as "first interface found".
                    int interfacenumberinpath = 597;
                    int mi = -1;
                    int slash = -1;
                    string pnpname = this.PnPDbccName.ToLower();
                    mi = pnpname.IndexOf("mi_", StringComparison.OrdinalIgnoreCase);
                    if (mi != -1)
                    {
                        slash = pnpname.IndexOf('#', mi);
                    }
                    if (mi != -1 && slash != -1)
                    {
                        // Example: "...&mi_02#..." gives "02" between "mi_" and the next '#',
                        // which parses to 2. Text that is not a decimal number makes int.Parse
                        // throw out of this getter.
                        interfacenumberinpath = int.Parse(pnpname.Substring(mi + 3, slash - (mi + 3)));
                    }
                    // Interface descriptor first, then the string its iInterface index points to.
                    var boxedInterfaceDescriptor = GetDescriptor(this.HubSymbolicName, this.PortNumberOnHub, Win32Api.USB_INTERFACE_DESCRIPTOR_TYPE, interfacenumberinpath);
                    if (boxedInterfaceDescriptor != null)
                    {
                        Win32Api.USB_INTERFACE_DESCRIPTOR descriptor = (Win32Api.USB_INTERFACE_DESCRIPTOR)boxedInterfaceDescriptor;
                        interfaceDescriptor = (string)GetDescriptor(this.HubSymbolicName, this.PortNumberOnHub, Win32Api.USB_STRING_DESCRIPTOR_TYPE, descriptor.iInterface);
                    }
                }
                return interfaceDescriptor;
                
            }
        }
        InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE _interfacedescriptortype = InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.UNKNOWN;
        public InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE InterfaceDescriptorType
        {
            get
            {
                // UNKNOWN doubles as the not-yet-computed marker, so a device whose type really is
                // UNKNOWN is worked out again on every read.
                if (_interfacedescriptortype == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.UNKNOWN)
                {
                    _interfacedescriptortype = InterfaceDescriptorTypeHelper.DetermineInterfaceDescriptorType(this);
                }
                return _interfacedescriptortype;
            }
        }


        #endregion Device Descriptors
        #endregion methods

        #region properties

        public PnPDeviceInterface(string pnpDbccName)
        {
            // The stored dbcc name is lowercase, but the entity ID below is cut from the name as
            // given, in its original case and without the WPD branch of GetUsbConfiguration. It
            // stays null when "USB" or "{" is missing, and PnPHubName then returns an empty
            // string.
            IsDirty = false;
            this.dbccName = pnpDbccName.ToLower();
            var dbccidx1 = pnpDbccName.IndexOf("USB", StringComparison.OrdinalIgnoreCase);
            var dbccidx2 = pnpDbccName.IndexOf("{", StringComparison.OrdinalIgnoreCase);
            if (dbccidx1 != -1 && dbccidx2 != -1)
            {
                string dbccpnpdeviceid = pnpDbccName.Substring(dbccidx1, dbccidx2 - dbccidx1 - 1);
                dbccpnpdeviceid = dbccpnpdeviceid.Replace("#", @"\\");
                this.pnpEntityDeviceId = dbccpnpdeviceid;

            }
        }

        public string PnPDbccName
        {
            get { return dbccName; }
        }
        public string PnPHubName
        {
            //need to get hub name from device instance id
            get 
            {
                // Only a non-empty hub name is kept, so a failed lookup repeats the full WMI scan
                // on every read.
                if (string.IsNullOrEmpty(this.hubName))
                {
                    this.hubName = DetermineHub(pnpEntityDeviceId);
                }
                return this.hubName;
            }
        }
        public int PortNumberOnHub
        {
            get
            {
                if (hubPortNumber == -1)
                {
                    // A result of -1 is not kept, so the lookup runs again on the next read.
                    hubPortNumber = DeterminePortNumberOnHub(this.PnPDbccName, PnPHubName);
                }
                return hubPortNumber;
            }
        }
        public string HubSymbolicName
        {
            //need to get symbolic name of hub from PnPHubName
            get
            {
                // With no hub name there is no symbolic name, and every descriptor and connection
                // query built on it then fails early.
                if (string.IsNullOrEmpty(PnPHubName))
                {
                    return null;
                }
                if (string.IsNullOrEmpty(hubsymbolicname))
                {
                    // For a USB 3 root hub, version 6.0 or 6.1 builds an "IUSB3#ROOT_HUB30" path
                    // and later versions a "USB#ROOT_HUB30" path, both from HubPortId. Other hubs,
                    // and all versions below 6, read SymbolicName from the hub's registry key
                    // instead.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        if (DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb30)
                        {
                            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor <= 1)
                            {
                                hubsymbolicname = @"\??\IUSB3#ROOT_HUB30#" + HubPortId + @"#{f18a0e88-c30c-11d0-8815-00a0c906bed8}";
                            }
                            else
                            {
                                hubsymbolicname = @"\??\USB#ROOT_HUB30#" + HubPortId + @"#{f18a0e88-c30c-11d0-8815-00a0c906bed8}";
                            }
                        }
                        else
                        {
                            hubsymbolicname = RegistryHelper.ReadRegistryItem("SYSTEM\\CurrentControlSet\\Enum\\" + PnPHubName + @"\Device Parameters", "SymbolicName");
                        }
                    }
                    else
                    {
                        hubsymbolicname = RegistryHelper.ReadRegistryItem("SYSTEM\\CurrentControlSet\\Enum\\" + PnPHubName + @"\Device Parameters", "SymbolicName");
                    }
                    // Cuts off any characters after the last '}', so the name ends at the closing
                    // brace of its interface GUID.
                    var hclchars = hubsymbolicname.ToCharArray();
                    if (!hubsymbolicname.EndsWith("}") || hclchars[hclchars.Length - 1] != '}')
                    {
                        int hcl = hubsymbolicname.LastIndexOf('}');
                        hubsymbolicname = hubsymbolicname.Substring(0, hcl + 1);
                    }

                    // Collapses repeated closing braces. For example, "...{g}}}" keeps text up to
                    // the first '}' of its last "}}" pair, giving "...{g}}", and a second pass
                    // gives "...{g}".
                    if (!string.IsNullOrEmpty(hubsymbolicname) && hubsymbolicname.EndsWith("}}"))
                    {
                        do {
                            int hcl = hubsymbolicname.LastIndexOf(@"}}");
                            hubsymbolicname = hubsymbolicname.Substring(0, hcl + 1);
                        } while (hubsymbolicname.EndsWith("}}"));
                    }
                }
                return hubsymbolicname;
            }
        }

        public string HubPortId
        {
            get
            {
                if (string.IsNullOrEmpty(PnPHubName))
                {
                    return null;
                }
                // Strips the root-hub prefix, which is written with doubled backslashes.
                // "usb\\root_hub30\\" and "usb\\root_hub20\\" are 17 characters,
                // "iusb3\\root_hub30\\" is 19, and "usb\\root_hub\\" is 15. So
                // "usb\\root_hub20\\4&x&0" yields "4&x&0". An unknown protocol gives an empty
                // string.
                if (PnPDeviceInterface.DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb30)
                {
                    if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1))
                    {
                        return PnPHubName.Substring(17);
                    }
                    else
                    {
                        return PnPHubName.Substring(19);
                    }
                }
                else if (PnPDeviceInterface.DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb20)
                {
                    return PnPHubName.Substring(17);
                }
                else if (PnPDeviceInterface.DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb11)
                {
                    return PnPHubName.Substring(15);
                }
                return string.Empty;
            }
        }

        public static USB_PROTOCOL DetermineUsbProtocol(string hubname)
        {
            if (string.IsNullOrEmpty(hubname))
            {
                return USB_PROTOCOL.unknown;
            }
            
            // The prefixes are compared case-sensitively and with literal doubled backslashes,
            // matching the lowercase escaped hub names that DetermineHub returns.
            if (hubname.StartsWith(@"iusb3\\root_hub30" + @"\\") ||
                hubname.StartsWith(@"usb\\root_hub30" + @"\\") ||
                hubname.StartsWith(@"nusb3\\root_hub30" + @"\\"))
            {
                return USB_PROTOCOL.usb30;
            }
            else if (hubname.StartsWith(@"usb\\root_hub20" + @"\\"))
            {
                return USB_PROTOCOL.usb20;
            }
            else if (hubname.StartsWith(@"usb\\root_hub" + @"\\"))
            {
                return USB_PROTOCOL.usb11;
            }
            return USB_PROTOCOL.unknown;
        }

        /// <summary>
        /// returns null for error
        /// </summary>
        /// <param name="hubdbccname"></param>
        /// <param name="ConnectionIndex"></param>
        /// <param name="usDescriptorType"></param>
        /// <param name="DescriptorIndex"></param>
        /// <returns></returns>
        internal static object GetDescriptor(string hubdbccname, int ConnectionIndex, int usDescriptorType, int DescriptorIndex)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            IntPtr buf = IntPtr.Zero;
            IntPtr hubdevice = IntPtr.Zero;
            try
            {
                // Returns null when the port is -1 or there is no hub name; each later failure
                // path also ends in null.
                if (ConnectionIndex == -1 || string.IsNullOrEmpty(hubdbccname))
                {
                    return null;
                }

                // Turns a symbolic name into a Win32 device path. Example:
                // "\??\USB#ROOT_HUB30#x#{g}" loses its first three characters and any text after
                // the last '}', then gains a "\\." prefix, giving "\\.\USB#ROOT_HUB30#x#{g}".
                string hubsymbolicname = hubdbccname;
                if (hubsymbolicname.StartsWith(@"\??"))
                {
                    hubsymbolicname = hubsymbolicname.Substring(3);
                    var hclchars = hubsymbolicname.ToCharArray();
                    if (!hubsymbolicname.EndsWith("}") || hclchars[hclchars.Length - 1] != '}')
                    {
                        int hcl = hubsymbolicname.LastIndexOf('}');
                        hubsymbolicname = hubsymbolicname.Substring(0, hcl + 1);
                    }
                }
                else if (hubsymbolicname.StartsWith(@"\\?"))
                {
                    hubsymbolicname = hubsymbolicname.Substring(3);
                    if (!hubsymbolicname.EndsWith("}"))
                    {
                        int hcl = hubsymbolicname.LastIndexOf('}');
                        hubsymbolicname = hubsymbolicname.Substring(0, hcl + 1);
                    }
                }
                string devName = @"\\." + hubsymbolicname;
                hubdevice = Win32Api.CreateFile(
                      devName,
                      Win32Api.GENERIC_WRITE | Win32Api.GENERIC_READ,
                      FileShare.ReadWrite,
                      IntPtr.Zero,
                      FileMode.Open,
                      (FileAttributes)0,
                      IntPtr.Zero);
                if (hubdevice.ToInt32() == Win32Api.INVALID_HANDLE_VALUE)
                {
                    Logger.LogMessage(LogGroup, methodname,
                                    string.Format("Unable to create file using path {0}", devName),
                                    TraceEventType.Error);
                    return null;
                }

                Win32Api.USB_DESCRIPTOR_REQUEST Request;
                Request = new Win32Api.USB_DESCRIPTOR_REQUEST();

                // The buffer holds the request header followed by room for the descriptor; each
                // case below adds its payload size.
                var nRequestSizeInBytes = (UInt32)Marshal.SizeOf(Request);
                UInt16 Value = 0;
                short wLanguage = 0;

                switch (usDescriptorType)
                {
                    case Win32Api.USB_STRING_DESCRIPTOR_TYPE:
                        // String requests reserve a further header size plus 255 bytes for the
                        // returned text.
                        nRequestSizeInBytes += (UInt32)(Marshal.SizeOf(Request) + 255);
                        // As in a USB GET_DESCRIPTOR setup packet, the descriptor type goes in the
                        // high byte of wValue and the index in the low byte. Example: type T with
                        // index 2 becomes (T<<8)|2.
                        Value = (UInt16)((Win32Api.USB_STRING_DESCRIPTOR_TYPE << 8) | DescriptorIndex);
                        // Language ID for the string request; the other request types leave wIndex
                        // at 0.
                        wLanguage = 0x0409;
                        break;
                    case Win32Api.USB_CONFIGURATION_DESCRIPTOR_TYPE:
                        nRequestSizeInBytes += (UInt32)Marshal.SizeOf(new Win32Api.USB_CONFIGURATION_DESCRIPTOR());
                        DescriptorIndex = 0;
                        Value = (UInt16)((Win32Api.USB_CONFIGURATION_DESCRIPTOR_TYPE << 8) | DescriptorIndex);
                        break;

                    case Win32Api.USB_INTERFACE_DESCRIPTOR_TYPE:
                        // Interface lookups first fetch the configuration header to learn
                        // wTotalLength, then request the whole configuration block, index 0, and
                        // search it for the interface.
                        var objdesc = GetDescriptor(hubdbccname, ConnectionIndex, Win32Api.USB_CONFIGURATION_DESCRIPTOR_TYPE, 0);
                        if (objdesc == null)
                        {
                            return null;
                        }
                        Win32Api.USB_CONFIGURATION_DESCRIPTOR config = (Win32Api.USB_CONFIGURATION_DESCRIPTOR)objdesc;
                        nRequestSizeInBytes += config.wTotalLength;
                        Value = (Win32Api.USB_CONFIGURATION_DESCRIPTOR_TYPE << 8);
                        break;
                }
                var rc = new Win32Api.USB_DESCRIPTOR_REQUEST
                {
                    ConnectionIndex = ConnectionIndex
                };
                rc.SetupPacket.wValue = (short)Value;
                rc.SetupPacket.wIndex = wLanguage;
                // wLength is the payload size alone: the total minus the request header.
                rc.SetupPacket.wLength = (short)(nRequestSizeInBytes - Marshal.SizeOf(Request));
                // A string of NUL characters gives a zero-filled unmanaged buffer of about
                // nRequestSizeInBytes bytes.
                buf = Marshal.StringToHGlobalAuto(new String('\0', (int)nRequestSizeInBytes / Marshal.SystemDefaultCharSize));

                var g = rc;
                // The request is written at the start of the buffer, and the same buffer receives
                // the reply, so every descriptor is read from just past the header.
                Marshal.StructureToPtr(g, buf, true);
                uint nBytesReturned = 0;
                if (Win32Api.DeviceIoControl(hubdevice,
                    Win32Api.IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION,
                    buf, nRequestSizeInBytes,
                    buf, nRequestSizeInBytes,
                    out nBytesReturned,
                    IntPtr.Zero))
                {
                    IntPtr pDescrip = IntPtr.Zero;
                    switch (usDescriptorType)
                    {
                        case Win32Api.USB_STRING_DESCRIPTOR_TYPE:
                            pDescrip = new IntPtr(buf.ToInt64() + Marshal.SizeOf(g));

                            var strDesc = (Win32Api.USB_STRING_DESCRIPTOR)Marshal.PtrToStructure(pDescrip, typeof(Win32Api.USB_STRING_DESCRIPTOR));
                            // Returns only the text field of the string descriptor.
                            return strDesc.bString;

                        case Win32Api.USB_CONFIGURATION_DESCRIPTOR_TYPE:
                            pDescrip = new IntPtr(buf.ToInt64() + Marshal.SizeOf(Request));
                            return (Win32Api.USB_CONFIGURATION_DESCRIPTOR)Marshal.PtrToStructure(pDescrip, typeof(Win32Api.USB_CONFIGURATION_DESCRIPTOR));

                        case Win32Api.USB_INTERFACE_DESCRIPTOR_TYPE:
                        case Win32Api.USB_ENDPOINT_DESCRIPTOR_TYPE:
                            pDescrip = new IntPtr(buf.ToInt64() + Marshal.SizeOf(Request));
                            Win32Api.USB_CONFIGURATION_DESCRIPTOR configdesc = (Win32Api.USB_CONFIGURATION_DESCRIPTOR)Marshal.PtrToStructure(pDescrip, typeof(Win32Api.USB_CONFIGURATION_DESCRIPTOR));

                            //
                            // Locate the Interface or Endpoint Descriptor
                            //
                            IntPtr pEnd = new IntPtr(pDescrip.ToInt64() + configdesc.wTotalLength);

                            // Walks the configuration block entry by entry from its start, using
                            // each entry's bLength.
                            IntPtr pCurrent = new IntPtr(pDescrip.ToInt64());

                            var currentitem = (Win32Api.USB_COMMON_DESCRIPTOR)Marshal.PtrToStructure(pCurrent, typeof(Win32Api.USB_COMMON_DESCRIPTOR));
                            // The loop goes on while another common header fits before the end and
                            // the current entry does not run past wTotalLength.
                            while ((pCurrent.ToInt64() + Marshal.SizeOf(new Win32Api.USB_COMMON_DESCRIPTOR()) < pEnd.ToInt64()) &&
                                   (pCurrent.ToInt64() + currentitem.bLength <= pEnd.ToInt64()))
                            {
                                if (currentitem.bDescriptorType == usDescriptorType)
                                {
                                    if (usDescriptorType == Win32Api.USB_INTERFACE_DESCRIPTOR_TYPE)
                                    {
                                        var intf = (Win32Api.USB_INTERFACE_DESCRIPTOR)Marshal.PtrToStructure(pCurrent, typeof(Win32Api.USB_INTERFACE_DESCRIPTOR));
                                        // Interface entries whose length differs from the managed
                                        // struct size are not taken as matches.
                                        // 597 is the value InterfaceDescriptor passes when the
                                        // interface path holds no "mi_" number; it makes this
                                        // check take the first full-length interface descriptor
                                        // found, whatever its bInterfaceNumber.
                                        if (currentitem.bLength == Marshal.SizeOf(intf) && (DescriptorIndex == intf.bInterfaceNumber || DescriptorIndex == 597))
                                        {
                                            return intf;
                                        }
                                    }
                                    if (usDescriptorType == Win32Api.USB_ENDPOINT_DESCRIPTOR_TYPE)
                                    {
                                        var ed = (Win32Api.USB_ENDPOINT_DESCRIPTOR)Marshal.PtrToStructure(pCurrent, typeof(Win32Api.USB_ENDPOINT_DESCRIPTOR));
                                        // Endpoints match by bEndpointAddress, and only entries
                                        // whose length equals the managed struct size are taken.
                                        if (currentitem.bLength == Marshal.SizeOf(ed) && DescriptorIndex == ed.bEndPointAddress)
                                        {
                                            return ed;
                                        }
                                    }
                                }
                                // Moves to the next entry by the current entry's length, then
                                // reads its header.
                                pCurrent = new IntPtr(pCurrent.ToInt64() + currentitem.bLength);
                                currentitem = (Win32Api.USB_COMMON_DESCRIPTOR)Marshal.PtrToStructure(pCurrent, typeof(Win32Api.USB_COMMON_DESCRIPTOR));
                            }
                            // Null when no entry in the block matched.
                            return null;

                    }
                }
                else
                {
                    Logger.LogMessage(LogGroup, methodname,
                                            string.Format("DeviceIOControl api using path {0} failed with last error {1}", devName, Win32Api.GetLastError()),
                                            TraceEventType.Error);
                }
            }
            catch(Exception exc)
            {
                Logger.LogMessage(LogGroup, methodname,
                                      string.Format("unknown exception {0}", exc.StackTrace),
                                      TraceEventType.Error);
            }
            finally
            {
                // The buffer and the hub handle are released on every path, including early
                // returns.
                if (buf != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buf);
                }
                if (hubdevice != IntPtr.Zero)
                {
                    Win32Api.CloseHandle(hubdevice);
                }
            }
            return null;
        }


        public bool IsDirty { get; set; }

        #endregion properties

        private static Win32Api.USB_NODE_CONNECTION_INFORMATION_EX GetNodeConnectionInformation(string hubdbccname, int portNumber, out string error)
        {
            string methodname = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // error stays empty only on success. Every failure returns a default struct and sets
            // error, which SerialNumber and DeviceSpeed check instead of the struct.
            error = string.Empty;
            Win32Api.USB_NODE_CONNECTION_INFORMATION_EX info;
            info = new Win32Api.USB_NODE_CONNECTION_INFORMATION_EX();
            try
            {
                if (hubdbccname == null)
                {
                    error = "input hubdbccname is null";
                    return info;
                }

                string hubsymbolicname = hubdbccname;
                // Same symbolic-name to device-path conversion as in GetDescriptor.
                if (hubsymbolicname.StartsWith(@"\??"))
                {
                    hubsymbolicname = hubsymbolicname.Substring(3);
                    var hclchars = hubsymbolicname.ToCharArray();
                    if (!hubsymbolicname.EndsWith("}") || hclchars[hclchars.Length - 1] != '}')
                    {
                        int hcl = hubsymbolicname.LastIndexOf('}');
                        hubsymbolicname = hubsymbolicname.Substring(0, hcl + 1);
                    }
                }
                else if (hubsymbolicname.StartsWith(@"\\?"))
                {
                    hubsymbolicname = hubsymbolicname.Substring(3);
                    if (!hubsymbolicname.EndsWith("}"))
                    {
                        int hcl = hubsymbolicname.LastIndexOf('}');
                        hubsymbolicname = hubsymbolicname.Substring(0, hcl + 1);
                    }
                }
                string devName = @"\\." + hubsymbolicname;
                IntPtr hubdevice = Win32Api.CreateFile(
                      devName,
                      Win32Api.GENERIC_WRITE | Win32Api.GENERIC_READ,
                      FileShare.ReadWrite,
                      IntPtr.Zero,
                      FileMode.Open,
                      (FileAttributes)0,
                      IntPtr.Zero);

                if (hubdevice.ToInt32() != Win32Api.INVALID_HANDLE_VALUE)
                {
                    uint nBytesReturned;
                    uint nBytes = (uint)Marshal.SizeOf(typeof(Win32Api.USB_NODE_CONNECTION_INFORMATION_EX));
                    IntPtr ptrNodeConnection = Marshal.AllocHGlobal((int)nBytes);
                    // ConnectionIndex selects the hub port. The struct is marshalled into the
                    // buffer, and the IOCTL overwrites it in place with the port's connection
                    // data.
                    info.ConnectionIndex = portNumber;
                    Marshal.StructureToPtr(info, ptrNodeConnection, true);
                    if (Win32Api.DeviceIoControl(hubdevice,
                                                Win32Api.IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX,
                                                ptrNodeConnection, nBytes,
                                                ptrNodeConnection, nBytes,
                                                out nBytesReturned,
                                                IntPtr.Zero))
                    {
                        info = (Win32Api.USB_NODE_CONNECTION_INFORMATION_EX)
                                Marshal.PtrToStructure(ptrNodeConnection,
                                typeof(Win32Api.USB_NODE_CONNECTION_INFORMATION_EX));
                    }
                    else
                    {
                        error = string.Format("Unable to get node connection information for {0}, WinApiLastError {1}, hub port number {2}", devName, Win32Api.GetLastError(),portNumber);
                        Logger.LogMessage(LogGroup, methodname, error, TraceEventType.Error);
                    }
                    Marshal.FreeHGlobal(ptrNodeConnection);
                    Win32Api.CloseHandle(hubdevice);
                }
                else
                {
                    error = string.Format("Unable to CreateFile for {0}, hub port number {1}", devName, portNumber);
                    Logger.LogMessage(LogGroup, methodname, error, TraceEventType.Error);

                }
            }
            catch(Exception ex)
            {
                // The stack trace serves as the error text, so a caller sees a non-empty error
                // after any exception.
                error=ex.StackTrace;
                Logger.LogMessage(LogGroup, methodname, error, TraceEventType.Error);
            }
            return info;

        }

        /// <summary>
        /// SerialNumber
        /// returns empty string for error
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // Takes iSerialNumber from the port's device descriptor and fetches that string
                // descriptor. An empty string is not kept apart from an unset one, so each read
                // repeats the IOCTLs until a serial comes back.
                if (string.IsNullOrEmpty(serialNumber))
                {
                    string error = string.Empty;
                    var info = GetNodeConnectionInformation(this.HubSymbolicName,PortNumberOnHub,out error);

                    if (!string.IsNullOrEmpty(error))
                    {
                        return string.Empty;
                    }
                    var devdecsriptor = info.DeviceDescriptor;
                    var serialNumberDescriptor=GetDescriptor(this.HubSymbolicName, this.PortNumberOnHub, Win32Api.USB_STRING_DESCRIPTOR_TYPE, (int)(devdecsriptor.iSerialNumber));
                    if (serialNumberDescriptor == null)
                    {
                        this.serialNumber = string.Empty;
                    }
                    else
                    {
                        this.serialNumber = serialNumberDescriptor.ToString();
                    }
                }
                return this.serialNumber;
            }
        }
        /// <summary>
        /// LOW,FULL,HIGH,SUPER
        /// </summary>
        public string DeviceSpeed
        {
            get
            {
                // Maps the port's reported speed to LOW, FULL, HIGH or SUPER. Any other value
                // leaves the field null and returns null, and a connection error returns an empty
                // string; in both cases the next read queries the hub again.
                if (string.IsNullOrEmpty(deviceSpeed))
                {
                    string error = string.Empty;
                    var info = GetNodeConnectionInformation(this.HubSymbolicName, PortNumberOnHub, out error);

                    if (!string.IsNullOrEmpty(error))
                    {
                        return string.Empty;
                    }

                    switch (info.Speed)
                    {
                        case Win32Api.USB_SPEED.UsbLowSpeed:
                            this.deviceSpeed = "LOW";
                            break;
                        case Win32Api.USB_SPEED.UsbFullSpeed:
                            this.deviceSpeed = "FULL";
                            break;
                        case Win32Api.USB_SPEED.UsbHighSpeed:
                            this.deviceSpeed = "HIGH";
                            break;
                        case Win32Api.USB_SPEED.UsbSuperSpeed:
                            this.deviceSpeed = "SUPER";
                            break;
                    }

                }
                return deviceSpeed;
            }
        }
        
        
    }
}
