/*
 * Models one physical USB device as the set of interface arrivals reported for it, keyed by each
 * interface's PnPDbccName. Add and Remove update that set under listlock and drive three layers of
 * ManualResetEvent: one per interface, one per interface descriptor type, and
 * arrivalEvent/removalEvent for the whole device. Callers can wait on these events. The hub name
 * and port number come from the interfaces as they are added, and are cleared once the last one is
 * removed. HubPortId, HubSymbolicName and ExpectedInterfaceCount build on the hub name and port
 * number in turn, so the USB configuration descriptor can be read to learn how many interfaces the
 * device should expose.
 */
using System;
using CfcNexTest.Hardware;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.Threading;
using LoggingLibrary;

namespace PnPDeviceManagement
{
    public class PnPDevice
    {
        private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();
        /// <summary>
        /// Evaluates to the declaring type's name, so every log entry from this class is grouped
        /// under "PnPDevice".
        /// </summary>
        private static String LogGroup = MethodBase.GetCurrentMethod().DeclaringType.Name;

        internal string nextestRegistryPrefix;
        internal string userDefinedPrefix = "PathPrefix0";
        /// <summary>
        /// Device-level arrival event: set whenever any interface is added, and reset only when the
        /// list becomes empty in Remove.
        /// </summary>
        internal ManualResetEvent      arrivalEvent = new ManualResetEvent(false);
        internal ManualResetEvent      removalEvent = new ManualResetEvent(false);
        /// <summary>
        /// Maps the interface descriptor type's ToString() text to the event that
        /// RegisterForInterfaceType hands out, so all waiters on one type share one event.
        /// </summary>
        private Dictionary<string, ManualResetEvent>  pnpDeviceInterfaceEventRegistration = new Dictionary<string, ManualResetEvent>(5);
        internal Dictionary<string, PnPDeviceInterface> pnpDeviceInterfaceList = new Dictionary<string, PnPDeviceInterface>(5) ;
        /// <summary>
        /// Guards pnpDeviceInterfaceList and pnpDeviceInterfaceEventRegistration; C# lock is
        /// reentrant, which is why Add and Remove can call RegisterForInterfaceType while already
        /// holding it.
        /// </summary>
        internal Object listlock = new Object();
        /// <summary>
        /// -1 means not known yet; ExpectedInterfaceCount fills it in lazily and Remove resets it
        /// when the last interface goes.
        /// </summary>
        private int   expectedinterfacecount = -1;
        /// <summary>
        /// Cache for HubSymbolicName; an empty value makes the getter rebuild it on the next read.
        /// </summary>
        private string hubsymbolicname = String.Empty;

        public PnPDevice()
        {
            PnPHubName = String.Empty;
            PortNumberOnHub = -1;
        }

        /// <summary>
        /// Does not set PnPHubName or PortNumberOnHub, so they stay null and 0 until the first Add
        /// copies them from an interface.
        /// </summary>
        public PnPDevice(string registryprefix, string userdefinedprefix)
        {
            pnpDeviceInterfaceList = new Dictionary<string, PnPDeviceInterface>(5) ;
            nextestRegistryPrefix = registryprefix;
            userDefinedPrefix = userdefinedprefix;
        }

        /// <summary>
        /// Returns the same event on every call for a given type, creating it unset on first use; a
        /// caller may register before any interface of that type has arrived and then wait for Add
        /// to set it.
        /// </summary>
        public ManualResetEvent RegisterForInterfaceType(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
            ManualResetEvent handle = null;
            lock (listlock)
            {
                // Locate Event for this Type 
                pnpDeviceInterfaceEventRegistration.TryGetValue(type.ToString(), out handle);

                // if not locate, create event 
                if (handle == null)
                {
                    handle = new ManualResetEvent(false);
                    pnpDeviceInterfaceEventRegistration[type.ToString()] = handle;
                }
            }

            return handle;
        }

        // this method only add an Interface that is part of the device, its does not
        // add a PnpDevice!!
        public void Add(PnPDeviceInterface devInterface)
        {
            // Unlike the field of the same name, the local arrivalEvent declared next holds the
            // per-type event; the device-level event is reached through this.arrivalEvent.
            string methodName = MethodBase.GetCurrentMethod().Name;
            string logentry = string.Empty;
            ManualResetEvent arrivalEvent = null;
            if (devInterface != null &&
                devInterface.PnPDbccName != null)
            {
                lock (listlock)
                {
                    // Make sure it is not in the list more than once 
                    pnpDeviceInterfaceList.Remove(devInterface.PnPDbccName);

                    // Locate Event for this Type 
                    arrivalEvent = RegisterForInterfaceType(devInterface.InterfaceDescriptorType);

                    // Store hub name and port number on hub 
                    if (string.IsNullOrEmpty(PnPHubName) ||
                        !string.IsNullOrEmpty(devInterface.PnPHubName))
                    {
                        // Only reached when the device has no hub yet or the incoming interface
                        // carries one, so an interface with an empty hub name never clears a known
                        // hub and port.
                        PnPHubName = devInterface.PnPHubName;
                        PortNumberOnHub = devInterface.PortNumberOnHub;
                    }

                    // Add device interface to list 
                    pnpDeviceInterfaceList.Add(devInterface.PnPDbccName, devInterface);

                    logentry = string.Format("Port <{0}>, Adding Interface Type <{1}>, DBCC: {2}",
                                              nextestRegistryPrefix,
                                              devInterface.InterfaceDescriptorType,
                                              devInterface.PnPDbccName);

                    Logger.LogMessage(LogGroup, methodName, logentry, TraceEventType.Information);
                }

                // Clear the removal event for this particular interface type 
                devInterface.removalEvent.Reset();
                // Trigger the arrival event for this particular interface type 
                devInterface.arrivalEvent.Set();

                // now set arrival events 
                if (arrivalEvent != null)
                {
                    // Events are signalled after the lock is released, and the interface's own
                    // event comes first, then the type event, then the device event, so a thread
                    // woken by a broader event finds the narrower ones already set.
                    arrivalEvent.Set();
                }

                // Reset removal event for PnPDevice 
                removalEvent.Reset();
                // Set arrival event for PnPDevice 
                this.arrivalEvent.Set();
            }
        }

        // this method removes an interface from the device list of interface 
        // it does not remove the device from a list of devices
        public void Remove(PnPDeviceInterface devInterface)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            string logentry = String.Empty;

            PnPDeviceInterface pnpDeviceInterface = null;
            ManualResetEvent handle = null;
            if (devInterface != null && devInterface.PnPDbccName != null)
            {
                lock (listlock)
                {
                    // The event changes use the stored instance, found by PnPDbccName, not the
                    // passed-in object, because only the stored one has been signalled by Add.
                    if (pnpDeviceInterfaceList.TryGetValue(devInterface.PnPDbccName, out pnpDeviceInterface))
                    {
                        // Locate Event for this Type 
                        handle = RegisterForInterfaceType(pnpDeviceInterface.InterfaceDescriptorType);
                        if (handle != null)
                        {
                            // Resets the shared per-type event even if another listed interface
                            // has the same type.
                            handle.Reset();
                        }

                        // Reset arrival event for this particular interface type 
                        pnpDeviceInterface.arrivalEvent.Reset();
                        // Trigger the removal event for this particular interface type 
                        pnpDeviceInterface.removalEvent.Set();
                    }

                    // Runs even when the lookup failed; status is then false and only shows up in
                    // the log.
                    bool status = pnpDeviceInterfaceList.Remove(devInterface.PnPDbccName);

                    logentry = string.Format("Port <{0}>, Removed Interface Type <{1}>, DBCC: {2}, RemoveListStatus <{3}>",
                                              nextestRegistryPrefix,
                                              devInterface.InterfaceDescriptorType,
                                              devInterface.PnPDbccName,
                                              status);
                    Logger.LogMessage(LogGroup, methodName, logentry, TraceEventType.Information);
                }
            }

            // if interface list is 0 reset the hub name and port number 
            lock (listlock)
            {
            // This block runs on every call, including a null argument, so removing from an
            // already empty device still re-signals removalEvent and clears the hub data.
            if (pnpDeviceInterfaceList.Count == 0)
            {
                expectedinterfacecount = -1;
                PnPHubName = string.Empty;
                hubsymbolicname = string.Empty;
                PortNumberOnHub = -1;

                // Reset arrival event for PnPDevice 
                arrivalEvent.Reset();
                // Set removal event for PnPDevice 
                removalEvent.Set();
                logentry = String.Format("Port <{0}>, Resetting arrival events for Device",
                                          nextestRegistryPrefix);
                    
                Logger.LogMessage(LogGroup, methodName, logentry, TraceEventType.Information);
            }
            }
        }

        public int Count
        {
            get 
            {
                return pnpDeviceInterfaceList.Count;
            }
        }

        public string PnPHubName { get; set; }
        public int PortNumberOnHub { get; set; }

        /// <summary>
        /// Strips a fixed-length prefix from PnPHubName, chosen by the USB protocol that
        /// DetermineUsbProtocol reports and, for usb30, by the OS version. Returns null with no hub
        /// and an empty string for any other protocol.
        /// </summary>
        public string HubPortId
        {
            get
            {
                if (String.IsNullOrEmpty(PnPHubName))
                    return null;

                if (PnPDeviceInterface.DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb30)
                {
                    // Version 6.2 or higher, or any major above 6, drops 17 characters; 6.0 and
                    // 6.1 drop 19.
                    if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 &&  // windows 7 is 6.1
                        Environment.OSVersion.Version.Minor > 1))
                        return PnPHubName.Substring(17); // windows 8 + is 6.2...
                    else 
                        return PnPHubName.Substring(19); // vista/windows7 is 6.0 or 6.1 for 3.0 port id
                }
                else if (PnPDeviceInterface.DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb20)
                    return PnPHubName.Substring(17);
                else if (PnPDeviceInterface.DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb11)
                    return PnPHubName.Substring(15);
                else
                    return String.Empty;

            }
        }

        public string HubSymbolicName // Constructed Device Symbolic Name 
        {
            get
            {
                // Built only while the cache is empty; once a non-empty name is stored, later
                // changes to PnPHubName are not reflected until Remove clears it.
                if (String.IsNullOrEmpty(hubsymbolicname))
                {
                    if (Environment.OSVersion.Version.Major >= 6 )  // Vista or better
                    {
                        // For usb30 the name is assembled from HubPortId with a root-hub prefix
                        // that depends on OS version 6.1 or lower; other protocols read
                        // SymbolicName from the hub's registry Enum key.
                        if (PnPDeviceInterface.DetermineUsbProtocol(PnPHubName) == PnPDeviceInterface.USB_PROTOCOL.usb30)
                        {
                            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor <= 1) // windows 7 is 6.1
                            {
                                hubsymbolicname = @"\??\IUSB3#ROOT_HUB30#" + HubPortId + "#{f18a0e88-c30c-11d0-8815-00a0c906bed8}";
                            }
                            else
                            {
                                hubsymbolicname = @"\??\USB#ROOT_HUB30#" + HubPortId + "#{f18a0e88-c30c-11d0-8815-00a0c906bed8}";
                            }
                        }
                        else
                        {
                            hubsymbolicname = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\" + PnPHubName + @"\Device Parameters", @"SymbolicName");
                        }
                    }
                    else // Xp 
                    {
                        hubsymbolicname = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\" + PnPHubName + @"\Device Parameters", @"SymbolicName");
                    }

                    // Work around, management object "GetDriverKeyName" return an incorrect ending 
                    // need to chop it off here
                    char[] c = hubsymbolicname.ToCharArray();
                    // Cuts everything after the last '}'; a name with no '}' at all gives
                    // LastIndexOf -1 and becomes empty, so it is not cached.
                    if (!hubsymbolicname.EndsWith("}") || c[c.Length - 1] != '}')
                    {
                        int end = hubsymbolicname.LastIndexOf('}');
                        hubsymbolicname = hubsymbolicname.Substring(0,end + 1);
                    }

                    if (!String.IsNullOrEmpty(hubsymbolicname) && hubsymbolicname.EndsWith("}}"))
                    {
                        // Trims repeated closing braces one at a time: "abc}}}" finds "}}" at
                        // index 4 and becomes "abc}}", then at index 3 becomes "abc}".
                        do
                        {
                            int end = hubsymbolicname.LastIndexOf("}}");
                            hubsymbolicname = hubsymbolicname.Substring(0, end + 1);
                        } while (hubsymbolicname.EndsWith("}}"));    
                    }
                }

                return hubsymbolicname;
            }
        }

        /// <summary>
        /// Returns -1 when the hub or port is unknown. Otherwise it reads the configuration
        /// descriptor at index 0 through HubSymbolicName and PortNumberOnHub and caches
        /// bNumInterfaces.
        /// </summary>
        public int ExpectedInterfaceCount { 
            get 
            {
                if (String.IsNullOrEmpty(PnPHubName) || PortNumberOnHub == -1)
                {
                    expectedinterfacecount = -1;
                    return expectedinterfacecount;
                }

                // Only a positive count is kept, so a failed read (null descriptor) or a reported
                // 0 makes the next get query the hub again.
                if (expectedinterfacecount <= 0)
                {
                    Object boxedConfigDescriptor = PnPDeviceInterface.GetDescriptor(HubSymbolicName, PortNumberOnHub, (int)Win32Api.USB_DESCRIPTOR_TYPE.USB_CONFIGURATION_DESCRIPTOR_TYPE, 0);
                    if (boxedConfigDescriptor != null)
                    {
                        Win32Api.USB_CONFIGURATION_DESCRIPTOR configDescriptor = (Win32Api.USB_CONFIGURATION_DESCRIPTOR)boxedConfigDescriptor;
                        expectedinterfacecount = configDescriptor.bNumInterfaces;
                    }

                }

                return expectedinterfacecount;
            }
          }

        /// <summary>
        /// Returns a copy of the keys taken under the lock, so callers can iterate it while
        /// interfaces are added or removed.
        /// </summary>
        public String[] PnPDbccNames
        {
            get 
            {
                lock(listlock)
                {
                    if (pnpDeviceInterfaceList.Keys == null)
                        return null;
    
                    return pnpDeviceInterfaceList.Keys.ToArray();
                }
            }
        }

        // Return the descriptor names associated with the objects in the 
        // PNPDeviceInterface List 
        public String[] InterfaceDescriptorNames
        {
            get
            {
                // Null, not an empty array, signals that no interfaces are present.
                if (pnpDeviceInterfaceList.Count == 0)
                    return null;
                else
                {
                    int index = 0;
                    string[] descriptorList = null;
                    lock (listlock)
                    {
                        // The array is sized and filled under the same lock, so its length matches
                        // the entries enumerated; order follows the dictionary's enumeration
                        // order.
                        descriptorList = new String[pnpDeviceInterfaceList.Count];
                        foreach(KeyValuePair<string,PnPDeviceInterface> pair in pnpDeviceInterfaceList)
                        {
                            descriptorList[index++] = pair.Value.InterfaceDescriptor;
                        }
                    }
                    return descriptorList;
                }
            }
        }

        // Return the descriptor types associated with the objects in the 
        // PNPDeviceInterface List 
        public InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] InterfaceDescriptorTypes
        {
            get
            {
                if (pnpDeviceInterfaceList.Count == 0)
                    return null;
                else
                {
                    int index = 0;
                    // Same null-when-empty rule as InterfaceDescriptorNames; each slot holds the
                    // type of the entry at the same enumeration position.
                    InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] descriptorList = new InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[pnpDeviceInterfaceList.Count];
                    lock (listlock)
                    {
                        foreach (KeyValuePair<string, PnPDeviceInterface> pair in pnpDeviceInterfaceList)
                        {
                            descriptorList[index++] = pair.Value.InterfaceDescriptorType;
                        }
                    }

                    return descriptorList;
                }
            }
        }

        // Find the PnPDeviceInterface matching the PnPDbccName 
        public PnPDeviceInterface FindInterface( string pnpDbccName )
        {
            try
            {
                if (String.IsNullOrEmpty(pnpDbccName))
                    return null;

                IEnumerable<PnPDeviceInterface> devices = null;
                lock (listlock)
                {
                    // Matches keys case-insensitively by lowering both sides, and the first match
                    // in enumeration order is returned.
                    devices = (from keyValuepair in pnpDeviceInterfaceList
                              where keyValuepair.Key.ToLower().Equals(pnpDbccName.ToLower())
                              select keyValuepair.Value);
                }

                if (devices == null || devices.Count() == 0)
                    return null;

                return devices.ElementAt(0);

            }
            catch (InvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return null;
        }


        public PnPDeviceInterface FindInterface( InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
            IEnumerable<PnPDeviceInterface> devices = null;

            lock (listlock)
            {
                try
                {
                    // Values.ToArray() runs here, inside the lock, so the filtering and the Count
                    // and ElementAt calls below work on that snapshot rather than on the live
                    // dictionary.
                    devices = from deviceInterface
                              in pnpDeviceInterfaceList.Values.ToArray()
                             where deviceInterface.InterfaceDescriptorType == type
                              select deviceInterface;
                }
                catch (InvalidOperationException)
                {
                    devices = null;
                }
                catch (Exception)
                {
                    devices = null;
                }
            }
            // When several interfaces share the type, the first one in enumeration order wins.
            if (devices == null || devices.Count() == 0)
                return null;

            return devices.ElementAt(0);
        }


        /// <summary>
        /// Takes the serial number from the first interface in enumeration order and returns an
        /// empty string when there are no interfaces. An exception is logged at Error level, and an
        /// empty string is returned then as well.
        /// </summary>
        public string GetSerialNumber()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            try
            {
                if (Count > 0)
                {
                    return pnpDeviceInterfaceList.ElementAt(0).Value.SerialNumber;
                }
            }
            catch (Exception exp)
            {
                string logtxt = string.Format("Exception Message {0}, Stack Trace {1}", exp.Message, exp.StackTrace);
                Logger.LogMessage(LogGroup, methodName, logtxt, TraceEventType.Error);
            }
            return string.Empty;
        }
    }
}
