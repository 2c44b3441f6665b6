/*
 * Tracks USB plug-and-play interfaces per test port and lets callers wait for them, connect to
 * them and exchange data with them. The constructor loads the registered port prefixes, starts an
 * STA background thread and blocks until that thread has hooked into the notification source.
 * Arrivals and removals then flow through ProcessPnPEvent. It files each interface under its
 * port's PnPDevice and under the catch-all PathPrefix0 device, posts status to an external UI
 * window and raises PnPEvent with a string dictionary. The public wait, connect, read and write
 * methods find an interface by port number and type and delegate to its DeviceTransport.
 */
namespace PnPDeviceManagement
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using NexTestEquipmentProxy;
    using LoggingLibrary;
    using CfcNexTest.Hardware;

    /// <summary>
    /// Class containing methods and properties to manage connections to PnP devices.
    /// </summary>
    public class PnPDeviceManager : INexTestEquipmentProxy
    {
        /// <summary>
        /// Logger object instance.
        /// </summary>
        private static LoggingProxy Logger = LoggingProxy.CreateLoggingProxy();

        /// <summary>
        /// Name of the LogGroup into which log messages are written.
        /// </summary>
        private static string LogGroup = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Flag controlling if windows DHCP client should be auto disabled or not.
        /// </summary>
        public static bool EnableAutoDhcpTurnOff = false;

        /// <summary>
        /// Flag controlling if caching should be enabled to store last function to speed up connectivity.
        /// </summary>
        public static bool EnableCaching = true;

        /// <summary>
        /// Flag controlling if HID enumeration should be seen at NexTest level or not.
        /// </summary>
        public static bool DisableQcomHidEnumeration = false;

        /// <summary>
        /// Delegate to post notification of device connection updates to the UI.
        /// </summary>
        public static DeviceConnectionUpdateDelegateDef UserInterfaceDeviceConnectionUpdateDelegate;

        /// <summary>
        /// Dictionary of pnp device list.
        /// </summary>
        private Dictionary<string, PnPDevice> pnpDeviceList;

        /// <summary>
        /// Dictionary of pnp assigned device list.
        /// </summary>
        public Dictionary<string, PnPDevice> pnpAssignedPortList;

        /// <summary>
        ///  UI object for PnP Registration display.
        /// </summary>
        public PnPRegistrationControl form;

        /// <summary>
        /// Generic proxy from NexTest app.
        /// </summary>
        private GENDEVPROXY myGenDevProxy;

        /// <summary>
        /// Handle of the display window from NexTest.
        /// </summary>
        private System.IntPtr pGenericDisplay;

        /// <summary>
        /// PathPrefix0, global device for all interfaces.
        /// </summary>
        private PnPDevice pathPrefix0Device;

        /// <summary>
        /// External UI to post information to.
        /// </summary>
        private string externalUiName;

        /// <summary>
        /// Port number to monitor for events.
        /// </summary>
        private int portNumberToMonitor;

        /// <summary>
        /// Background thread to handle PnP Device Manager events.
        /// </summary>
        private Thread uithread;

        /// <summary>
        /// Flag to indicate that background thread has started.
        /// </summary>
        private bool uithreadstarted;

        // Use this lock object when working with with pnpDeviceList or pnpAssignedPortList  
        private object lockObject = new object();

        // Dictionary to collect the USB Storage Interface in the case they are showup before the main interface.
        private Dictionary<string, PnPDeviceInterface> unhandledusbstoragedevicedbccnames = new Dictionary<string, PnPDeviceInterface>();

        // Data Arrival Callback Delegate handler
        public delegate void PublishPnPEvent(object sender, object args, Dictionary<string, string> values);

        /// <summary>
        /// PnP Engine Event handler for the app to handle. (PnPDeviceManager is PnP Engine, App's is app)
        /// </summary>
        internal event PublishPnPEvent PnPEvent;

        /// <summary>
        /// Passed to the logger in the argument where other calls pass the calling method's name,
        /// so the device dump written by LogAllUsbDeviceAndInterfaceDetails is labelled with this
        /// value instead of a method name.
        /// </summary>
        public const string DeviceAndInterfaceDetailsLogGroup = "UsbDevicesAndInterfaces";

        /// <summary>
        /// PnP Device Manager object constructor.
        /// </summary>
        public PnPDeviceManager()
        {
            // EnableAutoDhcpTurnOff and EnableCaching are static and are read here once per
            // instance, so they must be set before the manager is created. The network-card update
            // runs synchronously, before any device list exists.
            if (PnPDeviceManager.EnableAutoDhcpTurnOff)
            {
                NetworkDhcpAddressHandler.UpdateIpAddressForAllPritatroNetworkCards();
            }

            if (PnPDeviceManager.EnableCaching)
            {
                // The caching flag is only ever switched on here; clearing EnableCaching
                // afterwards does not turn caching off again for PnPDeviceInterface.
                PnPDeviceInterface.enablecaching = true;
            }

            PnPDevice pnpDevice = null;

            // Both dictionaries are keyed by the port prefix string, such as "PathPrefix3"; 50 is
            // only the initial capacity, not a limit on ports.
            this.pnpDeviceList = new Dictionary<string, PnPDevice>(50);
            this.pnpAssignedPortList = new Dictionary<string, PnPDevice>(50);

            // Each registry mapping becomes one PnPDevice that both dictionaries share by
            // reference, so interfaces filed through pnpDeviceList are visible through
            // pnpAssignedPortList as well. A mapping name that repeats, or one equal to
            // "PathPrefix0", makes a later Add throw and aborts construction.
            foreach (string mapping in NexTestUsbMapper.Instance.ReadAllNexTestMappingsInRegistry())
            {
                pnpDevice = new PnPDevice(mapping, mapping);
                pnpDeviceList.Add(mapping, pnpDevice);
                pnpAssignedPortList.Add(mapping, pnpDevice);
            }

            // Add global PathPrefix0 device
            this.pathPrefix0Device = new PnPDevice("PathPrefix0", "PathPrefix0");
            // PathPrefix0 is the catch-all device: ProcessPnPEvent adds every arriving interface
            // to it as well as to the port's own device, and port numbers of zero or below resolve
            // to it in GetDevice and the wait methods.
            this.pnpDeviceList.Add("PathPrefix0", this.pathPrefix0Device);
            this.pnpAssignedPortList.Add("PathPrefix0", this.pathPrefix0Device);

            // Notifications are handled on a dedicated thread, so they keep flowing while a
            // caller's thread blocks in the wait methods; IsBackground lets the process exit
            // without stopping this thread first.
            this.uithread = new Thread(new ThreadStart(this.RegisterForPnPEvents));
            this.uithread.IsBackground = true;
            // Windows Forms controls and the message loop created on this thread need a
            // single-threaded apartment.
            this.uithread.SetApartmentState(ApartmentState.STA);
            this.uithread.Name = "PNP UI Thread";
            this.uithread.Start();

            // Polls every 100 ms until RegisterForPnPEvents sets uithreadstarted. The event
            // handler is therefore attached before the constructor returns, and without Windows
            // the settings-file arrivals have already been filed.
            do
            {
                Thread.Sleep(100);
            }
            while (!this.uithreadstarted);
        }

        /// <summary>
        /// Method to monitor PnP events.
        /// </summary>
        private void RegisterForPnPEvents()
        {
            PnPEventHandler.ProcessPnPEvent eventHandler;

            // Runs on the background thread started by the constructor. The registration control
            // is created here so that its window and notifications belong to this thread, and
            // ProcessPnPEvent is subscribed before any event can be raised.
            this.form = new PnPRegistrationControl();
            eventHandler = new PnPEventHandler.ProcessPnPEvent(ProcessPnPEvent);
            this.form.monitor.handler.PnPEvent += eventHandler;

            // Without Windows device notifications the interfaces of the device settings file
            // arrive here, before the constructor returns, one at a time on this thread.
            if (!PnPRegistrationControl.IsWindows)
            {
                // Each entry read from the device settings file goes straight into ProcessPnPEvent
                // with this manager as sender, exactly as a live arrival notification would.
                foreach (PnPEventArgs arrival in PnPRegistrationControl.ReadDeviceSettings(PnPRegistrationControl.DeviceSettingsFile))
                {
                    ProcessPnPEvent(this, arrival);
                }
            }

            // Setting the flag releases the constructor's wait loop. It comes after the
            // subscription and after the settings replay, so the first caller already sees a
            // populated device list.
            this.uithreadstarted = true;

            // Only Windows delivers device notifications through this thread's message loop.
            if (PnPRegistrationControl.IsWindows)
            {
                // Application.Run without a form keeps this thread pumping messages; it blocks
                // here for as long as the message loop runs, and events are delivered on this
                // thread meanwhile.
                System.Windows.Forms.Application.Run();
            }
        }

        /// <summary>
        /// Added a publish event handler
        /// </summary>
        /// <param name="eventHandler"></param>
        public void AddPublishEventHandler(PublishPnPEvent eventHandler)
        {
            // Subscribers are invoked synchronously from ProcessPnPEvent on the notification
            // thread. Each call receives a dictionary with string fields such as Path,
            // PnPEventType, InterfaceType and ConnectionInfo.
            this.PnPEvent += eventHandler; 
        }

        /// <summary>
        /// Remove the event handler created with AddPublishEventHandler()
        /// </summary>
        /// <param name="eventHandler"></param>
        public void RemovePublishEventHandler(PublishPnPEvent eventHandler)
        {
            // Standard event removal: only a handler added with an equal delegate is removed, and
            // removing one that was never added has no effect.
            this.PnPEvent -= eventHandler;
        }
  
        /// <summary>
        /// Init method called before DUT activation. 
        /// </summary>
        /// <param name="proxy">GenericProxy object with information passed in from the test engine.</param>
        /// <param name="pDisplay">Window display handle passed in from test engine.</param>
        /// <returns>Status object</returns>
        public Status PreActivationInit(NexTestEquipmentProxy.GENDEVPROXY proxy, System.IntPtr pDisplay)
        {
            // store proxy and display for future sessionless calls
            myGenDevProxy = proxy;
            // The proxy and display handle are stored as given, with no validation.
            pGenericDisplay = pDisplay;

            // get client external user interface from NexTest
            PARAMETERSPROXY externalUserInterface = proxy.list.FirstOrDefault(paramproxy => paramproxy.token.Equals("EXTERNAL_UI_NAME"));
            // The token match is exact and case-sensitive. When the value is null or empty, the
            // externalUiName stored earlier is kept unchanged, and every later UI post uses that
            // name.
            if (!string.IsNullOrEmpty(externalUserInterface.value))
            {
                this.externalUiName = externalUserInterface.value;
            }

            // Reports OnLine whenever the method gets this far.
            Status status = Status.OnLine;
            return status;
        }

        /// <summary>
        /// Init method called after DUT activation. 
        /// </summary>
        /// <returns>Status object</returns>
        public Status PostActivationInit()
        {
            // There is nothing to set up after activation; the status is OnLine unconditionally.
            Status status = Status.OnLine;
            return status;
        }

        /// <summary>
        /// Port number to monitor for arrival and removal.
        /// </summary>
        public int PortNumberToMonitor
        {
            get
            {
                return this.portNumberToMonitor;
            }

            set
            {
                // The stored number also filters ProcessPnPEvent: UI posts happen there only when
                // it is 0 or when the event prefix equals "PathPrefix" plus this number, so 3
                // matches "PathPrefix3".
                this.portNumberToMonitor = value;

                // The setter probes interface types in a fixed order, NETWORK, DIAGNOSTIC,
                // DIAGNOSTIC_5G, ADB, MODEM and then SERIAL, and stops at the first one present on
                // the port. The result only decides whether the reset below is posted.
                PnPDeviceInterface networkInterface = this.FindInterfaceForDevice(this.portNumberToMonitor, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK);
                if (networkInterface == null)
                {
                    networkInterface = this.FindInterfaceForDevice(this.portNumberToMonitor, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC);
                }

                if (networkInterface == null)
                {
                    networkInterface = this.FindInterfaceForDevice(this.portNumberToMonitor, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G);
                }

                if (networkInterface == null)
                {
                    networkInterface = this.FindInterfaceForDevice(this.portNumberToMonitor, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                }

                if (networkInterface == null)
                {
                    networkInterface = this.FindInterfaceForDevice(this.portNumberToMonitor, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM);
                }

                if (networkInterface == null)
                {
                    networkInterface = this.FindInterfaceForDevice(this.portNumberToMonitor, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SERIAL);
                }

                // When the newly monitored port has none of those interfaces and an external UI
                // name is known, its status fields are reset. Without a UI name nothing is posted.
                if (networkInterface == null && this.externalUiName != null)
                {
                    // post '-' and 0
                    Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, " ");
                    Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);
                }
            }
        }

        /// <summary>
        /// Callback event for handling PnP events.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="args">PnP Event args containing information about the event.</param>
        private void ProcessPnPEvent(object sender, PnPEventArgs args)
        {
            // Holds every event while the external UI is "PRODUCTION_TEST_WINDOW" and no
            // UserInterfaceDeviceConnectionUpdateDelegate has been assigned, checking every 25 ms.
            // For any other UI name processing starts at once. Because this runs on the
            // notification thread, later events queue up behind the wait.
            while (null == UserInterfaceDeviceConnectionUpdateDelegate && "PRODUCTION_TEST_WINDOW" == this.externalUiName)
            {
                System.Threading.Thread.Sleep(25);
            }

            Dictionary<string, string> paramdict = null;
            String callerName = MethodBase.GetCurrentMethod().Name;
            Logger.LogMessage(LogGroup, callerName, String.Format(@"Port <{0}> Enter", args.NexTestRegistryPrefix), TraceEventType.Information);

            // default to global notification if the calling application does not have a composite device before it
            string nextestRegistryPrefix = args.NexTestRegistryPrefix;

            // pnpDevice is reused below. The storage scan leaves it on the last device examined,
            // and the TryGetValue after the scan overwrites it, setting it to null when the prefix
            // is not registered.
            PnPDevice pnpDevice = null;
            // Disk (usbstor) and portable-device (wpdbusenumroot) notifications belong to a
            // storage device that may already be filed under a port. This block tries to attach
            // them to that port's mass-storage interface instead of handling them as interfaces of
            // their own. Matching is done on lower-cased DBCC names.
            if (args.PnPDeviceInterface.PnPDbccName.ToLower().Contains("usbstor") || args.PnPDeviceInterface.PnPDbccName.ToLower().Contains("wpdbusenumroot"))
            {
                if (this.pnpDeviceList != null)
                {
                    bool found = false;
                    // Every registered port except the catch-all PathPrefix0 is scanned. The first
                    // port whose stored interface matches ends the method through the found check
                    // below.
                    foreach (string prefix in this.pnpDeviceList.Keys)
                    {
                        if (!prefix.Equals("PathPrefix0"))
                        {
                            pnpDevice = this.pnpDeviceList[prefix];
                            // found is reset for each port, so the check after the inner loop only
                            // reflects this port's interfaces.
                            found = false;
                            if (pnpDevice != null)
                            {
                                string[] dbccNames = pnpDevice.PnPDbccNames;
                                if (dbccNames != null)
                                {
                                    foreach (string deviceDbccName in dbccNames)
                                    {
                                        PnPDeviceInterface pnpDeviceInterface = null;
                                        // TryGetValue leaves pnpDeviceInterface null when a listed
                                        // name has no entry in the interface dictionary; the null
                                        // checks below then skip it.
                                        pnpDevice.pnpDeviceInterfaceList.TryGetValue(deviceDbccName, out pnpDeviceInterface);
                                        if (args.Type == PnPEventArgs.PnPEventType.USB_ARRIVAL)
                                        {
                                            if (pnpDeviceInterface != null && pnpDeviceInterface.UsbMassStorageConfiguration != null && args.PnPDeviceInterface.PnPDbccName.ToLower().Contains(pnpDeviceInterface.UsbMassStorageConfiguration.ParentIdPrefix.ToLower()))
                                            {
                                                // The event is redirected to the port that owns the
                                                // storage interface, replacing the prefix it arrived
                                                // with.
                                                nextestRegistryPrefix = prefix;
                                                found = true;

                                                if (args.PnPDeviceInterface.PnPDbccName.ToLower().Contains("wpdbusenumroot"))
                                                {
                                                    Logger.LogMessage(LogGroup, callerName, String.Format(@"USB Arrival Event Port<{0}> is for WPD interface {1} related to USB Mass Storage on Port {2}, skipping event", args.NexTestRegistryPrefix, args.PnPDeviceInterface.PnPDbccName, prefix), TraceEventType.Information);
                                                    // The WPD interface is not filed as an interface of
                                                    // its own. Its lower-cased DBCC name and its USB
                                                    // configuration are stored on the owning
                                                    // mass-storage configuration.
                                                    pnpDeviceInterface.UsbMassStorageConfiguration.WPDPnPDbccName = args.PnPDeviceInterface.PnPDbccName.ToLower();
                                                    pnpDeviceInterface.UsbMassStorageConfiguration.WPDUsbConfiguration = args.PnPDeviceInterface.UsbConfiguration;

                                                    // A WPD arrival is still published, but as the
                                                    // owning mass-storage interface under the port
                                                    // prefix. ConnectionInfo swaps "PathPrefix" for
                                                    // "\USB", so PathPrefix3 with device name "Phone"
                                                    // gives "\USB3 Phone".
                                                    paramdict = new Dictionary<string, string>(25);
                                                    paramdict.Add("Path", nextestRegistryPrefix);
                                                    paramdict.Add("PnPEventType", "USB_ARRIVAL");
                                                    paramdict.Add("ConnectionInfo", String.Format("{0} {1}", nextestRegistryPrefix.Replace("PathPrefix", "\\USB"), args.PnPDeviceInterface.UsbConfiguration.Name));

                                                    // newArgs carries the stored mass-storage interface,
                                                    // not the WPD one, so subscribers see an interface
                                                    // they already know for this port.
                                                    PnPEventArgs newArgs = new PnPEventArgs(args.Type, pnpDeviceInterface, nextestRegistryPrefix);
                                                    if (this.PnPEvent != null)
                                                    {
                                                        PnPEvent(this, newArgs, paramdict);
                                                    }
                                                }
                                                else if (args.PnPDeviceInterface.PnPDbccName.ToLower().Contains("usbstor"))
                                                {
                                                    Logger.LogMessage(LogGroup, callerName, String.Format(@"USB Arrival Event Port<{0}> is for DISK interface {1} related to USB Mass Storage on Port {2}, skipping event", args.NexTestRegistryPrefix, args.PnPDeviceInterface.PnPDbccName, prefix), TraceEventType.Information);
                                                    // The disk interface is likewise only recorded on
                                                    // the mass-storage configuration, and nothing is
                                                    // published for it.
                                                    pnpDeviceInterface.UsbMassStorageConfiguration.DiskPnPDbccName = args.PnPDeviceInterface.PnPDbccName.ToLower();
                                                    pnpDeviceInterface.UsbMassStorageConfiguration.DiskUsbConfiguration = args.PnPDeviceInterface.UsbConfiguration;
                                                }

                                                String usbLogMessage = String.Format("Port <{0}> Processed Arrival Event, DBCCName {1}", pnpDevice.userDefinedPrefix, args.PnPDeviceInterface.PnPDbccName);
                                                Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Information);

                                                // Stops scanning this port's interfaces. The found
                                                // check then returns, so the event never reaches the
                                                // generic handling below.
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // Every event type other than USB_ARRIVAL takes this
                                            // branch, and it uses the same ParentIdPrefix match.
                                            if (pnpDeviceInterface != null && pnpDeviceInterface.UsbMassStorageConfiguration != null && args.PnPDeviceInterface.PnPDbccName.ToLower().Contains(pnpDeviceInterface.UsbMassStorageConfiguration.ParentIdPrefix.ToLower()))
                                            {
                                                nextestRegistryPrefix = prefix;
                                                found = true;

                                                if (args.PnPDeviceInterface.PnPDbccName.ToLower().Contains("wpdbusenumroot"))
                                                {
                                                    Logger.LogMessage(LogGroup, callerName, String.Format(@"USB Removal Event Port<{0}> is for WPD interface {1} related to USB Mass Storage on Port {2}, skipping event", args.NexTestRegistryPrefix, args.PnPDeviceInterface.PnPDbccName, prefix), TraceEventType.Information);
                                                    if (pnpDeviceInterface.UsbMassStorageConfiguration != null)
                                                    {
                                                        // Clearing the stored WPD details undoes what the
                                                        // matching arrival recorded; no event is published
                                                        // for this removal.
                                                        pnpDeviceInterface.UsbMassStorageConfiguration.WPDPnPDbccName = string.Empty;
                                                    }

                                                    pnpDeviceInterface.UsbMassStorageConfiguration.WPDUsbConfiguration = null;
                                                }
                                                else if (args.PnPDeviceInterface.PnPDbccName.ToLower().Contains("usbstor"))
                                                {
                                                    Logger.LogMessage(LogGroup, callerName, String.Format(@"USB Removal Event Port<{0}> is for DISK interface {1} related to USB Mass Storage on Port {2}, skipping event", args.NexTestRegistryPrefix, args.PnPDeviceInterface.PnPDbccName, prefix), TraceEventType.Information);
                                                    if (pnpDeviceInterface.UsbMassStorageConfiguration != null)
                                                    {
                                                        // The disk details are cleared in the same way,
                                                        // again without publishing anything.
                                                        pnpDeviceInterface.UsbMassStorageConfiguration.DiskPnPDbccName = string.Empty;
                                                    }

                                                    pnpDeviceInterface.UsbMassStorageConfiguration.DiskUsbConfiguration = null;
                                                }

                                                String usbLogMessage = String.Format("Port <{0}> Processed Removal Event, DBCCName {1}", pnpDevice.userDefinedPrefix, args.PnPDeviceInterface.PnPDbccName);
                                                Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Information);

                                                break;
                                            }
                                        }
                                    }
                                }

                                // Returning here skips the generic lookup, the UI posts and the
                                // final PnPEvent, so a matched storage notification only updates
                                // the mass-storage configuration.
                                if (found)
                                {
                                    return;
                                }

                                // A usbstor disk that matched no stored mass-storage interface on
                                // this port is parked in unhandledusbstoragedevicedbccnames, keyed
                                // by its lower-cased DBCC name, so a USB_MASS_STORAGE arrival that
                                // comes later can claim it. A removal drops it instead. This step
                                // runs once for each port that fails to match, and the Remove
                                // before Add keeps a repeated key from throwing.
                                if (args.PnPDeviceInterface.PnPDbccName.ToLower().Contains("usbstor"))
                                {
                                    if (args.Type == PnPEventArgs.PnPEventType.USB_ARRIVAL)
                                    {
                                        String usbLogMessage = String.Format(@"Adding unhandled usbstor interface", args.PnPDeviceInterface.PnPDbccName.ToLower());
                                        Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Information);

                                        this.unhandledusbstoragedevicedbccnames.Remove(args.PnPDeviceInterface.PnPDbccName.ToLower());
                                        this.unhandledusbstoragedevicedbccnames.Add(args.PnPDeviceInterface.PnPDbccName.ToLower(), args.PnPDeviceInterface);
                                    }
                                    else
                                    {
                                        this.unhandledusbstoragedevicedbccnames.Remove(args.PnPDeviceInterface.PnPDbccName.ToLower());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // An unmatched storage notification falls through to this point with its original
            // prefix. An event with a null or empty prefix is filed under the catch-all
            // PathPrefix0.
            if (string.IsNullOrEmpty(nextestRegistryPrefix))
            {
                nextestRegistryPrefix = "PathPrefix0";
            }

            // throws no exception - TryGetValue is bool return
            this.pnpDeviceList.TryGetValue(nextestRegistryPrefix, out pnpDevice);
            // A prefix that was not registered at construction gets a new PnPDevice. It is added
            // only to pnpDeviceList, not to pnpAssignedPortList. Any failure of the Add is
            // ignored, and processing continues with the local object.
            if (pnpDevice == null)
            {
                pnpDevice = new PnPDevice(nextestRegistryPrefix, nextestRegistryPrefix);
                lock (lockObject)
                {
                    try
                    {
                        this.pnpDeviceList.Add(nextestRegistryPrefix, pnpDevice);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            string connectionStringNetwork = string.Empty;

            // uiCode and paramID are only defaults; each arrival case that posts to the UI sets
            // its own pair first.
            int uiCode = 0x02;
            int paramID = 17;

            // dbccName is read only by the QCOM_HID case, which builds registry paths from it.
            string dbccName = args.PnPDeviceInterface.PnPDbccName;

            // Arrival handling builds the subscriber dictionary, posts UI status for the monitored
            // port and then files the interface under both the port's device and PathPrefix0.
            if (args.Type == PnPEventArgs.PnPEventType.USB_ARRIVAL)
            {
                // A bare USB device node (USB_INTERFACE_DEVICE) is dropped without being filed or
                // published, unless it carries an FTDI serial configuration. Such a node is kept:
                // it falls into the switch default, so it is filed but not published.
                if (args.PnPDeviceInterface.InterfaceDescriptorType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_INTERFACE_DEVICE && args.PnPDeviceInterface.FTDISerialConfiguration == null)
                {
                    String usbLogMessage = String.Format("Port <{0}> Ignoring Arrival, Raw USB Device for Interface {1}, type <{2}>", pnpDevice.userDefinedPrefix, args.PnPDeviceInterface.PnPDbccName, args.PnPDeviceInterface.InterfaceDescriptorType);
                    Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                    return;
                }

                // The dictionary is built only when someone subscribes to PnPEvent. Each later Add
                // in this method is guarded by the same null check, because paramdict stays null
                // without subscribers.
                if (this.PnPEvent != null)
                {
                    paramdict = new Dictionary<string, string>(25);
                    paramdict.Add("Path", nextestRegistryPrefix);
                    paramdict.Add("PnPEventType", "USB_ARRIVAL");
                    // InterfaceType holds the enum member name, such as "NETWORK".
                    // DeviceManagerName and HWPortId are added only when the USB configuration
                    // supplies them.
                    paramdict.Add("InterfaceType", Enum.GetName(typeof(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE), args.PnPDeviceInterface.InterfaceDescriptorType));
                    if (args.PnPDeviceInterface.UsbConfiguration != null && args.PnPDeviceInterface.UsbConfiguration.Name != null)
                    {
                        paramdict.Add("DeviceManagerName", args.PnPDeviceInterface.UsbConfiguration.Name);
                    }

                    if (args.PnPDeviceInterface.UsbConfiguration != null && args.PnPDeviceInterface.UsbConfiguration.HWPortId != null)
                    {
                        paramdict.Add("HWPortId", args.PnPDeviceInterface.UsbConfiguration.HWPortId);
                    }

                    paramdict.Add("PnPDbccName", args.PnPDeviceInterface.PnPDbccName);
                    if (args.PnPDeviceInterface.UsbConfiguration != null)
                    {
                        // Service is added even when its value is null, unlike the name and the
                        // port id above.
                        paramdict.Add("Service", args.PnPDeviceInterface.UsbConfiguration.Service);
                    }
                    paramdict.Add("PnPSerialNumber", args.PnPDeviceInterface.SerialNumber);
                    paramdict.Add("DeviceSpeed", args.PnPDeviceInterface.DeviceSpeed);
                }

                // UI posts happen only for the monitored port, or for every port when
                // PortNumberToMonitor is 0. Events for other ports are still published, just
                // without ConnectionInfo.
                if (0 == this.portNumberToMonitor || nextestRegistryPrefix.Equals("PathPrefix" + this.portNumberToMonitor))
                {
                    String usbLogMessage = string.Empty;
                    string connectionInfo = string.Empty;
                    string portName = string.Empty;

                    // Each case derives connection text and posts it to the external UI. Cases
                    // that end with break go on to file the interface; QCOM_HID returns early, and
                    // the default case stops publishing by setting paramdict to null.
                    switch (args.PnPDeviceInterface.InterfaceDescriptorType)
                    {
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK:
                            string ipAddress = string.Empty;
                            // The IP address is polled while it still starts with "0.0.". count
                            // starts at 8 and the do-while runs until --count reaches 0, so there
                            // are at most 8 reads with a 1 s sleep after each unsettled one. An
                            // address that never settles holds this thread for about 8 s. Without
                            // a network configuration, ipAddress stays empty.
                            if (args.PnPDeviceInterface.NetworkConfiguration != null)
                            {
                                int count = 8;
                                do
                                {
                                    ipAddress = args.PnPDeviceInterface.NetworkConfiguration.IPAddress;
                                    if (ipAddress.StartsWith("0.0."))
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                    }

                                    if (!ipAddress.StartsWith("0.0."))
                                    {
                                        break;
                                    }
                                }

                                while (--count > 0);
                            }

                            string setting = string.Empty;
                            bool dhcpenabled = false;
                            // DHCPEnabled is a string, and it counts as enabled only when it reads
                            // "true" in any letter case.
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.NetworkConfiguration != null )
                            {
                                setting = args.PnPDeviceInterface.NetworkConfiguration.SettingID;
                                if (args.PnPDeviceInterface.NetworkConfiguration.DHCPEnabled.ToLower().Equals("true"))
                                {
                                    dhcpenabled = true;
                                }
                            }

                            // A static address is assigned only when auto DHCP turn-off is
                            // enabled, the adapter has a SettingID and DHCP is currently on, so an
                            // adapter that already has a static address is left alone.
                            if ((PnPDeviceManager.EnableAutoDhcpTurnOff && !string.IsNullOrEmpty(setting)) && dhcpenabled)
                            {
                                // this can have IOException/Access denied running as user
                                Logger.LogMessage(LogGroup, callerName, string.Format(@"Port <{0}> setting static ip for settingid {1}", pnpDevice.userDefinedPrefix, setting), TraceEventType.Information);
                                NetworkDhcpAddressHandler.SetNextStaticIPAddress(setting);
                            }

                            usbLogMessage = string.Format(@"Port <{0}> IP <{1}> Port 11000, dhcpenabled <{2}> setting id <{3}>", pnpDevice.userDefinedPrefix, ipAddress, dhcpenabled, setting);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Information);

                            // The network status text always names port 11000, for example "Unit
                            // IP: <address>,    Port: 11000".
                            connectionStringNetwork = string.Format("Unit IP: {0},    Port: {1}", ipAddress, 11000);
                            uiCode = 0x01;
                            paramID = 17;
                            if (this.PnPEvent != null)
                            {
                                paramdict.Add("ConnectionInfo", connectionStringNetwork);
                            }

                            // A network arrival sends three posts: the device name under parameter
                            // 25, uiCode 1 under parameter 17, and then the connection text under
                            // 0x12. UsbConfiguration must be present here, because its Name is
                            // read without a check.
                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 25, args.PnPDeviceInterface.UsbConfiguration.Name);
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionStringNetwork);
                            break;

                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM:
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.SerialConfiguration.PortName;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Port Name {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                            // MODEM builds connectionInfo with a space separator and never posts
                            // it; only the integer status under parameter 16 is sent.
                            connectionInfo = string.Format("{0} {1}", nextestRegistryPrefix, portName);
                            uiCode = 0x01;
                            paramID = 16;
                            if (this.PnPEvent != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                // The event reports the COM port name taken straight from
                                // SerialConfiguration. Without a serial configuration no
                                // ConnectionInfo is added.
                                paramdict.Add("ConnectionInfo", args.PnPDeviceInterface.SerialConfiguration.PortName);
                            }

                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            break;

                        // Both diagnostic types share parameter 24 with uiCode 0. The posted text
                        // is the prefix and the COM port, for example "PathPrefix3: COM7".
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G:
                            portName = string.Empty;
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.SerialConfiguration.PortName;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Port Name {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                            connectionInfo = string.Format("{0}: {1}", nextestRegistryPrefix, portName);
                            uiCode = 0x00;
                            paramID = 24;
                            if (this.PnPEvent != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                paramdict.Add("ConnectionInfo", args.PnPDeviceInterface.SerialConfiguration.PortName);
                            }

                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionInfo);
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            break;

                        // SERIAL posts under parameter 19 with uiCode 0, the same pair that the
                        // MTK preload and meta ports use below.
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SERIAL:
                            portName = string.Empty;
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.SerialConfiguration.PortName;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Port Name {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                            connectionInfo = string.Format("{0}: {1}", nextestRegistryPrefix, portName);
                            uiCode = 0x00;
                            paramID = 19;
                            if (this.PnPEvent != null)
                            {
                                paramdict.Add("ConnectionInfo", args.PnPDeviceInterface.SerialConfiguration.PortName);
                            }

                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionInfo);
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            break;

                        // QCOM_BLANK_FLASH, PELRIVEX_FTM_INTERFACE and FTDI all post under
                        // parameter 2. That is also the value
                        // ConvertInterfaceTypeToMessageParameter returns for the types it does not
                        // list.
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH:
                            portName = string.Empty;
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.SerialConfiguration.PortName;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Port Name {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                            connectionInfo = string.Format("{0}: {1}", nextestRegistryPrefix, portName);
                            uiCode = 0x00;
                            paramID = 2;
                            if (this.PnPEvent != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                paramdict.Add("ConnectionInfo", args.PnPDeviceInterface.SerialConfiguration.PortName);
                            }

                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionInfo);
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            break;

                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.PELRIVEX_FTM_INTERFACE:
                            portName = string.Empty;
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.SerialConfiguration.PortName;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Port Name {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                            connectionInfo = string.Format("{0}: {1}", nextestRegistryPrefix, portName);
                            uiCode = 0x00;
                            paramID = 2;
                            if (this.PnPEvent != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                paramdict.Add("ConnectionInfo", args.PnPDeviceInterface.SerialConfiguration.PortName);
                            }

                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionInfo);
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            break;

                        // QCOM_HID interfaces are never filed or published, because this case
                        // returns before the lists are updated. When DisableQcomHidEnumeration is
                        // set, it first updates the HID node's ConfigFlags in the registry.
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_HID:
                            if (PnPDeviceManager.DisableQcomHidEnumeration)
                            {
                                try
                                {
                                    // Access to the HID enumeration key is granted first, because
                                    // the ConfigFlags write below targets a key under it.
                                    RegistryHelper.GrantAllAccessPermission("SYSTEM\\CurrentControlSet\\Enum\\HID");
                                    int vidIdx = dbccName.ToLower().IndexOf("#vid");
                                    int guidIdx = dbccName.ToLower().IndexOf("#{");
                                    // The USB instance path is the part of the DBCC name between
                                    // "#vid" and "#{", with each '#' turned into '\'. For
                                    // "\\?\hid#vid_aaaa&pid_bbbb#inst#{guid}" this gives
                                    // "vid_aaaa&pid_bbbb\inst". A name that lacks either marker
                                    // makes Substring throw, and the catch logs it.
                                    string hidUsbPath = dbccName.ToLower().Substring(vidIdx + 1, guidIdx - vidIdx - 1).ToLower();
                                    hidUsbPath = hidUsbPath.Replace("#", @"\");
                                    // The USB node's ParentIdPrefix, followed by "&0000", names
                                    // the HID child key whose ConfigFlags is checked.
                                    string ParentIdPrefix = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\USB\" + hidUsbPath, "ParentIdPrefix");
                                    string ConfigFlags = RegistryHelper.ReadRegistryItem(@"SYSTEM\CurrentControlSet\Enum\HID\Vid_05c6&Pid_f006\" + ParentIdPrefix + @"&0000", "ConfigFlags");
                                    // Only a ConfigFlags value of exactly "0" is changed, to DWORD
                                    // 1. A missing value or any other value is left as it is.
                                    if (!string.IsNullOrEmpty(ConfigFlags) && ConfigFlags.Equals("0"))
                                    {
                                        RegistryHelper.WriteRegistryItem(@"SYSTEM\CurrentControlSet\Enum\HID\Vid_05c6&Pid_f006\" + ParentIdPrefix + @"&0000", "ConfigFlags", 1, Microsoft.Win32.RegistryValueKind.DWord);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Failures are logged as the stack trace only, and the event
                                    // is still dropped by the return below.
                                    Logger.LogMessage(LogGroup, callerName, ex.StackTrace, TraceEventType.Error);
                                }
                            }

                            return;

                        // WPD uses the USB device name as its label and posts nothing to the
                        // external UI. Subscribers get the event's defined USB path followed by
                        // that name.
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.WPD:
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.UsbConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.UsbConfiguration.Name;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Drive {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Information);

                            if (this.PnPEvent != null)
                            {
                                paramdict.Add("ConnectionInfo", string.Format("{0} {1}", args.NexTestDefinedUSBPath, portName));
                            }

                            break;

                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_MASS_STORAGE:
                            // The keys are copied into an ArrayList so that entries can be removed
                            // from the dictionary during the loop. Each parked usbstor disk whose
                            // name contains this interface's ParentIdPrefix, ignoring case,
                            // becomes the disk of the new mass-storage configuration and is
                            // unparked. This covers a disk notification that arrived before its
                            // parent.
                            ArrayList unhandledusbstorage = new ArrayList(this.unhandledusbstoragedevicedbccnames.Keys);
                            if (unhandledusbstorage != null && unhandledusbstorage.Count > 0)
                            {
                                foreach (string usbstorage in unhandledusbstorage)
                                {
                                    if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.UsbMassStorageConfiguration != null && usbstorage.ToLower().Contains(args.PnPDeviceInterface.UsbMassStorageConfiguration.ParentIdPrefix.ToLower()))
                                    {
                                        Logger.LogMessage(LogGroup, callerName, String.Format(@"DISK interface {0} related to USB Mass Storage on Port{1}", usbstorage, args.NexTestDefinedUSBPath), TraceEventType.Information);
                                        args.PnPDeviceInterface.UsbMassStorageConfiguration.DiskPnPDbccName = usbstorage.ToLower();
                                        args.PnPDeviceInterface.UsbMassStorageConfiguration.DiskUsbConfiguration = this.unhandledusbstoragedevicedbccnames[usbstorage].UsbConfiguration;
                                        this.unhandledusbstoragedevicedbccnames.Remove(usbstorage);
                                    }
                                }
                            }
                            
                            // For mass storage, ConnectionInfo is the defined USB path followed by
                            // "MSD".
                            if (this.PnPEvent != null)
                            {
                                paramdict.Add("ConnectionInfo", string.Format("{0} MSD", args.NexTestDefinedUSBPath));
                            }

                            break;

                        // MTK preload and meta ports are reported like SERIAL ports, with
                        // parameter 19 and uiCode 0.
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_PRELOAD_PORT:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_META_PORT:
                            portName = string.Empty;
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.SerialConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.SerialConfiguration.PortName;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Port Name {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                            connectionInfo = string.Format("{0}: {1}", nextestRegistryPrefix, portName);
                            uiCode = 0x00;
                            paramID = 19;
                            if (this.PnPEvent != null)
                            {
                                paramdict.Add("ConnectionInfo", args.PnPDeviceInterface.SerialConfiguration.PortName);
                            }

                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionInfo);
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            break;

                        // FTDI takes its port name from FTDISerialConfiguration instead of
                        // SerialConfiguration, the same configuration that lets a bare USB node
                        // through at the start of arrival handling.
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.FTDI:
                            portName = string.Empty;
                            if (args.PnPDeviceInterface != null && args.PnPDeviceInterface.FTDISerialConfiguration != null)
                            {
                                portName = args.PnPDeviceInterface.FTDISerialConfiguration.PortName;
                            }

                            usbLogMessage = string.Format(@"Port <{0}> Port Name {1}", pnpDevice.userDefinedPrefix, portName);
                            Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                            connectionInfo = string.Format("{0}: {1}", nextestRegistryPrefix, portName);
                            uiCode = 0x00;
                            paramID = 2;
                            if (this.PnPEvent != null)
                            {
                                paramdict.Add("ConnectionInfo", args.PnPDeviceInterface.FTDISerialConfiguration.PortName);
                            }

                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionInfo);
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, paramID, uiCode);
                            break;

                        // These types are filed and published with the common fields only. They
                        // post nothing to the external UI and add no ConnectionInfo.
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.CSR:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.INTEL_BLANK_FLASH:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_BOOTROM_PORT:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_AT_COMPORT:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_MASS_STORAGE:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.CFC_EXTENDER_BOX:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_SCU:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.TI_BLANK_FLASH:
                        case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DISK_DRIVE:
                            break;

                        // Any type not listed is still filed below, but it is not published
                        // because paramdict is set to null.
                        default:
                            paramdict = null;
                            break;
                    }
                }

                // The interface goes into the catch-all device first and then into the port's
                // device. For an event on PathPrefix0 both calls target the same object.
                this.pathPrefix0Device.Add(args.PnPDeviceInterface);
                pnpDevice.Add(args.PnPDeviceInterface);

                String logMessage = String.Format("Port <{0}> Processed Arrival Event, Interface {1}, DBCCName {2}", pnpDevice.userDefinedPrefix, args.PnPDeviceInterface.InterfaceDescriptorType, args.PnPDeviceInterface.PnPDbccName);
                Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Information);
            }
            else if (args.Type == PnPEventArgs.PnPEventType.USB_REMOVAL)
            {
                // Removal ignores every bare USB device node, including one that carried an FTDI
                // configuration on arrival.
                if (args.PnPDeviceInterface.InterfaceDescriptorType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_INTERFACE_DEVICE)
                {
                    String usbLogMessage = String.Format("Port <{0}> Ignoring Removal, Raw USB Device for Interface {1}, type <{2}>", pnpDevice.userDefinedPrefix, args.PnPDeviceInterface.PnPDbccName, args.PnPDeviceInterface.InterfaceDescriptorType);
                    Logger.LogMessage(LogGroup, callerName, usbLogMessage, TraceEventType.Verbose);

                    return;
                }

                if (this.PnPEvent != null)
                {
                    paramdict = new Dictionary<string, string>(25);
                    paramdict.Add("Path", nextestRegistryPrefix);
                    paramdict.Add("PnPEventType", "USB_REMOVAL");
                }

                // The removed interface is looked up by DBCC name in the port's device. Only an
                // interface that was filed there produces a published event; otherwise paramdict
                // is set to null below.
                PnPDeviceInterface removedInterface = pnpDevice.FindInterface(args.PnPDeviceInterface.PnPDbccName);
                if (removedInterface != null)
                {
                    if (this.PnPEvent != null)
                    {
                        // InterfaceType is taken from the stored interface, not from the event
                        // args.
                        paramdict.Add("InterfaceType", Enum.GetName(typeof(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE), removedInterface.InterfaceDescriptorType));
                    }

                    // The stored interface is flagged before it is taken out of the lists further
                    // down.
                    removedInterface.IsDirty = true;

                    // As on arrival, UI clearing happens only for the monitored port, or for every
                    // port when PortNumberToMonitor is 0. ConnectionInfo is set to empty for the
                    // types listed below.
                    if (0 == this.portNumberToMonitor || nextestRegistryPrefix.Equals("PathPrefix" + this.portNumberToMonitor))
                    {
                        switch (removedInterface.InterfaceDescriptorType)
                        {
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK:
                                // clear '-' and 0
                                Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x17, " ");
                                Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 25, " ");
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x11, -10);
                                Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, " ");
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                if (removedInterface.NetworkConfiguration != null)
                                {
                                    removedInterface.NetworkConfiguration.IPAddress = "0.0.0.1";
                                }

                                // An open network transport is disconnected here. Transports with
                                // a serial configuration are closed after the switch.
                                if (removedInterface.DeviceTransport != null)
                                {
                                    removedInterface.DeviceTransport.Disconnect();
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM:
                                // clear 0
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G:
                                // clear 0
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SERIAL:
                                // clear 0
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            // Blank-flash, FTM, mass-storage and WPD removals post nothing to the
                            // UI; they only clear ConnectionInfo for subscribers.
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.QCOM_BLANK_FLASH:
                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.PELRIVEX_FTM_INTERFACE:
                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB:
                                // clear 0
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.USB_MASS_STORAGE:
                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.WPD:
                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_PRELOAD_PORT:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_META_PORT:
                                // clear 0
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.FTDI:
                                // clear 0
                                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                                if (this.PnPEvent != null)
                                {
                                    paramdict.Add("ConnectionInfo", string.Empty);
                                }

                                break;

                            // These types are published with Path, PnPEventType and InterfaceType
                            // only.
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.CSR:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.INTEL_BLANK_FLASH:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_BOOTROM_PORT:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_AT_COMPORT:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MTK_MASS_STORAGE:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.CFC_EXTENDER_BOX:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.TI_BLANK_FLASH:
                            case InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DISK_DRIVE:
                                break;

                            // Types that are not listed are removed from the lists but not
                            // published.
                            default:
                                paramdict = null;
                                break;
                        }

                        // close port if device is disconnected without closing connection 
                        if (removedInterface.SerialConfiguration != null && removedInterface.DeviceTransport != null)
                        {
                            // Any interface that has both a serial configuration and a transport
                            // is disconnected, whatever its type, so its port is released. Like
                            // the switch, this runs only for the monitored port.
                            removedInterface.DeviceTransport.Disconnect();
                        }
                    }
                }
                else
                {
                    // No stored interface has this DBCC name, so the event is not published; the
                    // Remove calls below still run.
                    paramdict = null;
                }

                // Removal mirrors arrival: the interface leaves both the catch-all device and the
                // port's device.
                this.pathPrefix0Device.Remove(args.PnPDeviceInterface);
                pnpDevice.Remove(args.PnPDeviceInterface);

                String logMessage = String.Format("Port <{0}> Processed Removal Event, DBCCName {1}", pnpDevice.userDefinedPrefix, args.PnPDeviceInterface.PnPDbccName);
                Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Information);
            }

            // There is one publish per processed event, after the lists are updated, so a handler
            // that queries the manager sees the new state.
            if (this.PnPEvent != null && paramdict != null)
            {
                PnPEvent(this, args, paramdict);
            }
        }

        /// <summary>
        /// Returns an object to a PnP device
        /// </summary>
        /// <param name="portNumber">Port number for device</param>
        /// <returns>PnPDevice object for the device.</returns>
        public PnPDevice GetDevice(int portNumber)
        {
            // Zero and negative port numbers select the catch-all PathPrefix0 device. An
            // unregistered positive port returns null, because TryGetValue leaves pnpDevice at its
            // default.
            if (portNumber <= 0)
            {
                portNumber = 0;
            }

            PnPDevice pnpDevice = null;
            pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            return pnpDevice;
        }

        /// <summary>
        /// Finds an interface of a given type associated with a specific port.
        /// </summary>
        /// <param name="portNumber">Port number for device</param>
        /// <param name="type">Interface descriptor used to find device.</param>
        /// <returns>PnPDeviceInterface object for the device.</returns>
        public PnPDeviceInterface FindInterfaceForDevice(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
            // throws no exception 
            if (!FindInterfaceWithDescriptorType(portNumber, type))
            {
                return null;
            }

            // This point is reached only when the port's device reported the requested type. The
            // dictionary lookup is then repeated to get the device object itself.
            PnPDevice pnpDevice = null;
            pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            if (pnpDevice == null)
            {
                return null;
            }

            // When several interfaces share the type, PnPDevice.FindInterface decides which one is
            // returned.
            return pnpDevice.FindInterface(type);
        }

        /// <summary>
        /// Gets the count of interfaces found on a specific port
        /// </summary>
        /// <param name="portNumber">Port number for device</param>
        /// <returns>Interface count.</returns>
        public int GetInterfaceCount(int portNumber)
        {
            // An unknown port reports 0 rather than failing, and WaitForRemoval(port, timeout)
            // treats that as already removed.
            if (portNumber <= 0)
            {
                portNumber = 0;
            }

            PnPDevice pnpDevice = null;
            pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            if (pnpDevice == null)
            {
                return 0;
            }

            return pnpDevice.Count;
        }

        /// <summary>
        /// Get a list of interface descriptor types that are available on a given port.
        /// </summary>
        /// <param name="portNumber">Port to get list of avaialble interfaces.</param>
        /// <returns></returns>
        public string[] GetInterfaceDescriptorNames(int portNumber)
        {
            // Returns null, not an empty array, when no device is registered for the port, so
            // callers must check before iterating.
            if (portNumber <= 0)
            {
                portNumber = 0;
            }

            PnPDevice pnpDevice = null;
            pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            if (pnpDevice == null)
            {
                return null;
            }

            return pnpDevice.InterfaceDescriptorNames;
        }

        /// <summary>
        /// Determines if a given device contains an interface of a specific type.
        /// </summary>
        /// <param name="portNumber">Port number for device</param>
        /// <param name="type">Interface descriptor used to find device.</param>
        /// <returns>Flag indicating TRUE or FALSE</returns>
        public bool FindInterfaceWithDescriptorType(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
            // Only the dictionary lookup happens under lockObject; the device's type list is read
            // after the lock is released. Any exception while reading makes the method return
            // false.
            try
            {
                PnPDevice pnpDevice = null;
                lock (lockObject)
                {
                    if (portNumber <= 0)
                    {
                        portNumber = 0;
                    }

                    pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
                }

                if (pnpDevice == null)
                {
                    return false;
                }

                InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE[] arrayTypes = pnpDevice.InterfaceDescriptorTypes;
                if (arrayTypes == null)
                {
                    return false;
                }

                // Where followed by Count tests for at least one match, so a device that lists the
                // type more than once still yields true.
                IEnumerable<InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE> items = arrayTypes.Where(type1 => type1 == type);
                if (items == null || items.Count() == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (System.InvalidOperationException)
            {
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Converts interface descriptor type to postMessage parameter.
        /// </summary>
        /// <param name="interfaceType">Interface type to convert</param>
        /// <returns>Parameter number</returns>
        private int ConvertInterfaceTypeToMessageParameter(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType)
        {
            // Maps an interface type to the UI parameter id posted with it: NETWORK and FTDI give
            // 17, both diagnostic types 24, ADB 26, MODEM 16, SERIAL 19 and any other type 2.
            // PostDeviceAvailableMessage uses the same ids but has no FTDI entry.
            if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK)
            {
                return 17;
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC || interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G)
            {
                return 24;
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB)
            {
                return 26;
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM)
            {
                return 16;
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SERIAL)
            {
                return 19;
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.FTDI)
            {
                return 17;
            }

            return 2;
        }

        /// <summary>
        /// Wait until device of a specific type is found on a given port.
        /// </summary>
        /// <param name="portNumber">Portnumber of target device.</param>
        /// <param name="type">Interface type to wait for that define target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for target device.</param>
        /// <returns>Flag indicating devvice arrived (TRUE) or not (FALSE).</returns>
        public bool WaitForArrival(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int millisecondsTimeout)
        {
            // Waits for one interface type. It first accepts an interface that is present and not
            // flagged removed. Otherwise it waits on an arrival event registered with the port's
            // device and checks again after each signal until the time budget is spent.
            String callerName = MethodBase.GetCurrentMethod().Name;
            PnPDevice pnpDevice = null;
            lock (lockObject)
            {
                if (portNumber <= 0)
                {
                    portNumber = 0;
                }

                try
                {
                    // The indexer is used instead of TryGetValue, so a missing prefix reaches the
                    // catch. There it is logged and reported in a message box that blocks this
                    // caller until it is dismissed.
                    pnpDevice = pnpDeviceList["PathPrefix" + portNumber];
                }
                catch (KeyNotFoundException)
                {
                    // The message names the registry path under which the port prefix is expected.
                    // The caller then gets false below.
                    string validRegPath = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Pritatro\NexTest\CUsbCSequencer20\PathPrefix{0}", portNumber);
                    string errorMessage = string.Format(@"Port <{0}> WaitForArrival KeyNotFoundException: Check if registry path '{1}' is missing.", portNumber, validRegPath);
                    Logger.LogMessage(LogGroup, callerName, errorMessage, TraceEventType.Error);
                    System.Windows.Forms.MessageBox.Show(string.Format("WaitForArrival Setup Error: Check if registry is missing entry '{0}'.\r\n\r\nPlease run the USB_Util2010 app to assign USB ports.", validRegPath));
                }
            }

            // No device for the port: the UI receives 0 under parameter 0x01 on message 1274, and
            // the wait fails at once without using the timeout.
            if (pnpDevice == null)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, 0x01, 0x0);
                return false;
            }

            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);
            // WaitOne(0) checks the interface's removal event without blocking. An interface whose
            // removal event is still unset counts as present, and the wait ends at once with true.
            if (interf != null && interf.removalEvent.WaitOne(0) == false)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, ConvertInterfaceTypeToMessageParameter(type), 0);

                String logMessage = string.Format(@"Port <{0}>, Found Interface(removalEvent.WaitOne(0) returned false), DbccName {1}, Service {2}, type {3}", portNumber, interf.PnPDbccName, interf.UsbConfiguration.Service, type.ToString());
                Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Verbose);
                return true;
            }

            // Posts 0 under parameter 0 before the wait starts, with the time budget set to
            // millisecondsTimeout.
            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, 0x00, 0x0);

            int transdpan = millisecondsTimeout;
            // RegisterForInterfaceType returns a ManualResetEvent from the device for this type,
            // and the loop below waits on it.
            ManualResetEvent arrivalEvent = pnpDevice.RegisterForInterfaceType(type);

            do
            {
                // Each pass measures its own duration and subtracts it from the budget. With a
                // 3000 ms timeout, a signal after 1000 ms that finds no interface leaves about
                // 2000 ms for the next pass.
                DateTime timenow = System.DateTime.Now;
                String logMessage = string.Format(@"Port <{0}>, WaitOne for Arrival of Device, type {1}, timeout {2}", portNumber, type.ToString(), transdpan);
                Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Verbose);
                if (arrivalEvent.WaitOne(transdpan))
                {
                    logMessage = string.Format(@"Port <{0}>, Device Arrival WaitOne SUCCESSFUL, type {1}", portNumber, type.ToString());
                    Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Verbose);
                    // A signal is not enough on its own: the interface must actually be found on
                    // the device; otherwise the loop keeps waiting with the remaining time.
                    if (pnpDevice.FindInterface(type) != null)
                    {
                        Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, ConvertInterfaceTypeToMessageParameter(type), 0);
                        logMessage = string.Format(@"Port <{0}>, FindInterface SUCCESSFUL, type {1}", portNumber, type.ToString());
                        Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Verbose);
                        return true;
                    }

                    logMessage = string.Format(@"Port <{0}>, FindInterface UNSUCCESSFUL, type {1}", portNumber, type.ToString());
                    Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Verbose);
                }
                else
                {
                    logMessage = string.Format(@"Port <{0}>, Device Arrival WaitOne UNSUCCESSFUL, type {1}", portNumber, type.ToString());
                    Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Verbose);
                }

                TimeSpan ellapsedTime = System.DateTime.Now - timenow;

                transdpan -= (int)ellapsedTime.TotalMilliseconds;
            }
            while (transdpan > 0);

            // On timeout the UI receives 0 under parameter 0x01, the same post sent when no device
            // exists.
            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, 0x01, 0x0);
            return false;
        }

        /// <summary>
        /// Wait until device of a specific type is removed from a given port.
        /// </summary>
        /// <param name="portNumber">Portnumber of target device.</param>
        /// <param name="type">Interface type to wait for that define target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for target device.</param>
        /// <returns>Flag indicating device was removed (TRUE) or not (FALSE).</returns>
        public bool WaitForRemoval(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int millisecondsTimeout)
        {
            // Non-positive port numbers are clamped to 0, so they watch the catch-all PathPrefix0
            // device.
            if (portNumber <= 0)
            {
                portNumber = 0;
            }

            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);
            // An interface that is not present counts as already removed, so the method returns
            // true without waiting.
            if (interf == null)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, 0x01, 0x0);
                return true;
            }

            // Waits on the removal event of the interface object found at this moment. The UI post
            // is sent only when the wait succeeds.
            bool result = interf.removalEvent.WaitOne(millisecondsTimeout);
            if (result == true)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, 0x01, 0x0);
            }

            return result;
        }

        /// <summary>
        /// Wait until device of a specific type is removed from a given port.
        /// </summary>
        /// <param name="portNumber">Portnumber of target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for target device.</param>
        /// <returns>Flag indicating device was removed (TRUE) or not (FALSE).</returns>
        public bool WaitForRemoval(int portNumber, int millisecondsTimeout)
        {
            PnPDevice pnpDevice = null;
            // Non-positive port numbers delegate to the typed overload with NETWORK, so for
            // PathPrefix0 only a network interface is watched.
            if (portNumber <= 0)
            {
                return WaitForRemoval(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK, millisecondsTimeout);
            }

            lock (lockObject)
            {
                pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            }

            // No device, or a device with no interfaces, is treated as already removed.
            if (pnpDevice == null || this.GetInterfaceCount(portNumber) <= 0)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, 0x01, 0x0);
                return true;
            }

            // Waits on the device-level removal event, not on the event of any single interface.
            bool removalresult = pnpDevice.removalEvent.WaitOne(millisecondsTimeout);
            if (removalresult == true)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1274, 0x01, 0x0);
            }

            return removalresult;
        }

        /// <summary>
        /// Wait until device of is found on a given port.
        /// </summary>
        /// <param name="portNumber">Portnumber of target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for target device.</param>
        /// <returns>Flag indicating devvice arrived (TRUE) or not (FALSE).</returns>
        public bool WaitForArrival(int portNumber, int millisecondsTimeout)
        {
            // Succeeds as soon as the port's device holds any interface at all. Unlike the typed
            // overload, it polls by sleeping instead of waiting on an event.
            PnPDevice pnpDevice = null;
            lock (lockObject)
            {
                if (portNumber <= 0)
                {
                    portNumber = 0;
                }

                pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            }

            if (pnpDevice != null && pnpDevice.Count > 0)
            {
                return true;
            }

            // The stopwatch accumulates only sleep time across passes. With 12000 ms each pass
            // sleeps 5000 ms, so the checks happen near 5000, 10000 and 15000 ms. With 3000 ms a
            // single sleep of 3005 ms ends the loop. With 0 or less no sleep happens and only the
            // final check runs.
            long timeRemaining = millisecondsTimeout;
            Stopwatch stopwatch = new Stopwatch();

            while (timeRemaining > 0)
            {
                stopwatch.Start();
                if (millisecondsTimeout > 5000)
                {
                    Thread.Sleep(5000);
                }
                else
                {
                    Thread.Sleep(millisecondsTimeout + 5);
                }

                stopwatch.Stop();

                timeRemaining = millisecondsTimeout - stopwatch.ElapsedMilliseconds;
                // The dictionary is read again on every pass, so a device registered for the port
                // during the sleep is picked up.
                pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
                if (pnpDevice != null && pnpDevice.Count > 0)
                {
                    break;
                }
            }

            // The final check decides the result, so an interface that arrives during the last
            // sleep still counts.
            pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            if (pnpDevice != null && pnpDevice.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Wait until all interfaces of device is found on a given port.
        /// </summary>
        /// <param name="portNumber">Portnumber of target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for target device.</param>
        /// <param name="errormsg">Returns the executed method error messages.</param>
        /// <returns>Flag indicating devvice arrived (TRUE) or not (FALSE).</returns>
        public bool WaitForAllInterfaceArrival(int portNumber, int millisecondsTimeout, out string errormsg)
        {
            // Like WaitForArrival(port, timeout), but the wait is complete only when the device's
            // interface count equals ExpectedInterfaceCount. A count above that value also fails.
            // errormsg stays empty on success.
            errormsg = string.Empty;
            string callerName = MethodBase.GetCurrentMethod().Name;
            PnPDevice pnpDevice = null;
            lock (lockObject)
            {
                if (portNumber <= 0)
                {
                    portNumber = 0;
                }

                pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            }

            if (pnpDevice != null && pnpDevice.Count == pnpDevice.ExpectedInterfaceCount)
            {
                return true;
            }

            // Uses the same sleep-based polling as WaitForArrival(port, timeout): 5000 ms slices
            // for longer timeouts, or one sleep of timeout plus 5 ms otherwise.
            long timeRemaining = millisecondsTimeout;
            Stopwatch stopwatch = new Stopwatch();

            while (timeRemaining > 0)
            {
                stopwatch.Start();
                if (millisecondsTimeout > 5000)
                {
                    Thread.Sleep(5000);
                }
                else
                {
                    Thread.Sleep(millisecondsTimeout + 5);
                }

                stopwatch.Stop();

                timeRemaining = millisecondsTimeout - stopwatch.ElapsedMilliseconds;
                pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
                if (pnpDevice != null && pnpDevice.Count == pnpDevice.ExpectedInterfaceCount)
                {
                    break;
                }
            }

            pnpDeviceList.TryGetValue("PathPrefix" + portNumber, out pnpDevice);
            if (pnpDevice != null && pnpDevice.Count == pnpDevice.ExpectedInterfaceCount)
            {
                return true;
            }

            // When there is no device, the failure message is short. With a device, it states the
            // expected and found counts, for example "Interface Count Expected 3, Found 2.",
            // followed by one type name per line, each ending with a comma.
            if (pnpDevice == null)
            {
                errormsg = string.Format("No device found on port {0}.", portNumber);
                Logger.LogMessage(LogGroup, callerName, errormsg, TraceEventType.Error);
                return false;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Interface Count Expected {0}, Found {1}.", pnpDevice.ExpectedInterfaceCount, pnpDevice.Count));
            if (pnpDevice.Count > 0)
            {
                sb.AppendLine();
                sb.Append("Interfaces found are : ");
                sb.AppendLine();
                foreach (InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type in pnpDevice.InterfaceDescriptorTypes)
                {
                    sb.Append(Enum.GetName(typeof(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE), type));
                    sb.AppendLine(",");
                }

                sb.AppendLine();
            }

            errormsg = sb.ToString();
            Logger.LogMessage(LogGroup, callerName, errormsg, TraceEventType.Error);

            return false;
        }

        /// <summary>
        /// Wait until all interfaces of device is found on a given port.
        /// </summary>
        /// <param name="portNumber">Portnumber of target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for target device.</param>
        /// <returns>Flag indicating devvice arrived (TRUE) or not (FALSE).</returns>
        public bool WaitForAllInterfaceArrival(int portNumber, int millisecondsTimeout)
        {
            string errorMessage = string.Empty;

            // Convenience overload that discards the error text; the three-argument version still
            // logs the failure.
            return this.WaitForAllInterfaceArrival(portNumber, millisecondsTimeout, out errorMessage);
        }

        /// <summary>
        /// Connects to a device of a given type on a specific port.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <param name="connectionPropertiesObject">Optional - Parameters for the device connection.  Will be dependent on the type of device connection being made.  
        /// See implementing PnPDeviceTransport derived classes for applicable properties that can be set.  Allows the caller to resolve a connection that is different from
        /// the default.  Such as connecting to a MSC device on the network interface (maybe to tune an amplifier) instead of the default behavior which is to use the
        /// electrical interface.  Another application would be make a connection that does not conform to industry defaults, for example make an AMS device connection
        /// using web services instead of industry standard COM interface.</param>
        /// <returns>Flag indicating connection success (TRUE) or failure (FALSE).</returns>
        public bool Connect(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, object connectionPropertiesObject)
        {
            // Finds the interface for the port and type, posts the "available" status, asks the
            // transport to connect and then posts type-specific connection text and a success
            // code. When the properties object is a string dictionary, its ErrorCode and
            // ErrorMessage keys are reset first and filled on failure.
            String callerName = MethodBase.GetCurrentMethod().Name;
            PnPDeviceInterface interf = null;
            string logMessage = null;
            // Only a Dictionary<string, string> receives error details. Any other properties
            // object goes to the transport untouched, and parameterDictionary stays null.
            Dictionary<string, string> parameterDictionary = connectionPropertiesObject as Dictionary<string, string>;

            try
            {
                PnPDeviceManager.ClearErrorDetailsInConnectionProperties(parameterDictionary);

                if (type == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB)
                {
                    // For ADB, the serial number of the current ADB interface is passed to the
                    // transport as UsbSerialNumber. Without a dictionary, a new one is created and
                    // also assigned to connectionPropertiesObject, so the transport receives it.
                    // If the caller's dictionary already holds that key, Add throws and the catch
                    // returns false.
                    string sno = this.GetSerialNumber(portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB);
                    if (parameterDictionary == null)
                    {
                        connectionPropertiesObject = parameterDictionary = new Dictionary<string, string>();
                    }
                    if (!string.IsNullOrEmpty(sno))
                    {
                        parameterDictionary.Add("UsbSerialNumber", sno);
                    }
                }

                interf = this.FindInterfaceForDevice(portNumber, type);
                // An interface without a transport cannot be connected. The caller gets error code
                // NoInterfaceFoundToConnectTo and the message in its dictionary.
                if (interf == null || interf.DeviceTransport == null)
                {
                    logMessage = string.Format(@"Cannot find any device with '{0}' interface type to connect to on port {1}.", type, portNumber);
                    Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Error);
                    PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(parameterDictionary, (int)PnPErrorCode.NoInterfaceFoundToConnectTo, logMessage);
                    Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);

                    return false;
                }

                // The "available" post goes out before the transport call, so the UI shows it even
                // when the connection then fails.
                this.PostDeviceAvailableMessage(type);

                bool success = interf.DeviceTransport.Connect(connectionPropertiesObject);
                if (!success)
                {
                    // After a failed connect the interface is looked up again. If it has
                    // disappeared meanwhile, the status posts below are skipped.
                    interf = this.FindInterfaceForDevice(portNumber, type);
                }

                if (interf != null)
                {
                    if (type == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK)
                    {
                        // The text pairs the stored IP address with the port number held by the
                        // transport, which here must be a PnPDeviceNetworkTransport.
                        string connectionString = string.Format("Unit IP: {0},    Port: {1}", interf.NetworkConfiguration.IPAddress, ((PnPDeviceNetworkTransport)interf.DeviceTransport).PortNumber);
                        Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionString);

                        if (success)
                        {
                            // On success each type posts 27 under its parameter id.
                            // PostDeviceAvailableMessage posted 28 under the same id before the
                            // connect.
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x11, 27);
                        }
                    }
                    else if (type == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC || type == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G)
                    {
                        if (interf.SerialConfiguration != null)
                        {
                            string connectionString = string.Format("Port: {0}", interf.SerialConfiguration.PortName);
                            Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionString);
                        }

                        if (success)
                        {
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 24, 27);
                        }
                    }
                    else if (type == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB)
                    {
                        // The ADB text uses the serial number from the interface's ADB
                        // configuration.
                        string connectionString = string.Format("Serial#: {0}", interf.AdbConfiguration.UsbSerialNumber);
                        Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionString);

                        if (success)
                        {
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 26, 27);
                        }
                    }
                    else if (type == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM)
                    {
                        if (success)
                        {
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 16, 27);
                        }
                    }
                    else if (type == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SERIAL)
                    {
                        string connectionString = string.Format("Port: {0}", interf.SerialConfiguration.PortName);
                        Win32Api.ExternalUiPostMessageString(this.externalUiName, 1275, 0x12, connectionString);

                        if (success)
                        {
                            Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 19, 27);
                        }
                    }
                }

                return success;
            }
            catch (Exception e)
            {
                // Any exception is logged and turns into false. The UI reset is posted only if no
                // interface had been found before the failure.
                logMessage = String.Format(@"Exception Message {0}, Stack Trace {1}", e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Error);
                if (interf == null)
                {
                    Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);
                }
            }

            return false;
        }

        /// <summary>
        /// Disconnect a specific interface from a target device.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type to disconnect.</param>
        /// <returns>Flag indicating disconnection success (TRUE) or failure (FALSE).</returns>
        public bool Disconnect(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
           // After the disconnect, the same "available" post as in Connect is sent, putting the UI
           // back into the state it shows before a connection.
           PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);
           if (interf == null)
           {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);
                return false;
            }

            bool success = interf.DeviceTransport.Disconnect();

            this.PostDeviceAvailableMessage(type);
            return success;
        }

        /// <summary>
        /// Replaces both error keys. The old values are removed first; then ErrorCode is added only
        /// for a non-zero code and ErrorMessage only for non-empty text. A null dictionary is
        /// ignored. Code 0 with null text simply clears both keys, which is what
        /// ClearErrorDetailsInConnectionProperties relies on.
        /// </summary>
        internal static void UpdateErrorDetailsInConnectionProperties(Dictionary<string, string> connectionProperties, int errorCode, string errorMessage)
        {
            if (connectionProperties != null)
            {
                connectionProperties.Remove("ErrorCode");
                if (errorCode != 0)
                {
                    connectionProperties.Add("ErrorCode", errorCode.ToString());
                }

                connectionProperties.Remove("ErrorMessage");
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    connectionProperties.Add("ErrorMessage", errorMessage);
                }
            }
        }

        internal static void ClearErrorDetailsInConnectionProperties(Dictionary<string, string> connectionProperties)
        {
            PnPDeviceManager.UpdateErrorDetailsInConnectionProperties(connectionProperties, 0, null);
        }

        /// <summary>
        /// Clears all content in TX and RX buffers already queued/buffered on a target device.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type of target device.</param>
        /// <returns>Flag indicating clear operation success (TRUE) or failure (FALSE).</returns>
        public bool Clear(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
            // Delegates to the transport's Clear after the usual lookup. A missing interface posts
            // the UI reset and returns false.
            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

            if (interf == null)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x01, 0x0);
                return false;
            }

            return interf.DeviceTransport.Clear();
        }

        /// <summary>
        /// This is a generic method used to send a byte array to a device independant of transport type as long as it is parameterized correctly.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <param name="data">byte array of data to be sent to target device.</param>
        /// <param name="size">Length in bytes of data array.</param>
        /// <param name="millisecondsTimeout">Timeout for the entire operation to complete.</param>
        /// <param name="errMsg">[OUT] Error message details of the operation.</param>
        /// <param name="errCode">[OUT] Error code details of the operation.</param>
        /// <returns>Flag indicating download success (TRUE) or failure (FALSE).</returns>
        public bool Download(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, byte[] data, uint size, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            // The out parameters are set first, so they hold empty text and 0 on every path. A
            // missing interface fills them with NoInterfaceFoundToSendDataTo and a message naming
            // the type and port; otherwise the transport's download_brdl sets them.
            errMsg = string.Empty;
            errCode = 0;
            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

            if (interf == null)
            {
                errMsg = string.Format(@"No {0} interface found on port #{1} to send data to.", type, portNumber);
                errCode = (int)PnPErrorCode.NoInterfaceFoundToSendDataTo;
                return false;
            }

            return interf.DeviceTransport.download_brdl(data, size, millisecondsTimeout, out errMsg, out errCode);
        }

        /// <summary>
        /// This is a generic method used to send a string to a device independant of transport type as long as it is parameterized correctly.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <param name="sBuffer">String to be sent to target device.</param>
        /// <param name="millisecondsTimeout">Timeout for the entire operation to complete.</param>
        /// <param name="errMsg">[OUT] Error message details of the operation.</param>
        /// <param name="errCode">[OUT] Error code details of the operation.</param>
        /// <returns>Flag indicating download success (TRUE) or failure (FALSE).</returns>
        public bool Write(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, string sBuffer, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            // Same lookup and error contract as Download; the string is handed to the transport's
            // Write unchanged.
            errMsg = string.Empty;
            errCode = 0;
            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

            if (interf == null)
            {
                errMsg = string.Format(@"No {0} interface found on port #{1} to send data to.", type, portNumber);
                errCode = (int)PnPErrorCode.NoInterfaceFoundToSendDataTo;
                return false;
            }

            return interf.DeviceTransport.Write(sBuffer, millisecondsTimeout, out errMsg, out errCode);
        }

        /// <summary>
        /// This is a generic method to write data to a device.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <param name="dataToWrite">Data to be written to target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for device to accept data</param>
        /// <param name="errMsg">string describing error if any is found</param>
        /// <param name="errCode">error code detailing nature of problem</param>
        /// <returns>Flag indicating write finished successfully (TRUE) or failure (FALSE).</returns>
        public bool Write(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, byte[] dataToWrite, int millisecondsTimeout, out string errMsg, out int errCode)
        {
            // Byte-array variant of Write with the same lookup and the same error contract.
            errMsg = string.Empty;
            errCode = 0;
            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

            if (interf == null)
            {
                errMsg = string.Format(@"No {0} interface found on port #{1} to send data to.", type, portNumber);
                errCode = (int)PnPErrorCode.NoInterfaceFoundToSendDataTo;
                return false;
            }

            return interf.DeviceTransport.Write(dataToWrite, millisecondsTimeout, out errMsg, out errCode);
        }

        /// <summary>
        /// This is a generic method to read data from a device.  Note to the caller(only for serial) this is a blocking read, if the transport cannot read 100 percent of data asked for 0
        /// is returned to caller and sBuffer is empty.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for device to accept data</param>
        /// <param name="nBytesToRead">Number of bytes expected to read from device</param>
        /// <param name="sBuffer">Data read from device will be in this buffer</param>
        /// <param name="errMsg">string describing error if any is found</param>
        /// <param name="errCode">error code detailing nature of problem</param>
        /// <returns>Flag indicating read finished successfully (TRUE) or failure (FALSE).</returns>
        public bool Read(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int millisecondsTimeout, int nBytesToRead, out string sBuffer, out string errMsg, out int errCode)
        {
            // A failed lookup reports NoInterfaceFoundToReadDataFrom and leaves sBuffer empty. How
            // much is read, and whether a short read fails, is decided by the transport.
            sBuffer = string.Empty;
            errMsg = string.Empty;
            errCode = 0;

            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

            if (interf == null)
            {
                errMsg = string.Format(@"No {0} interface found on port #{1} to read data from.", type, portNumber);
                errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
                return false;
            }

            return interf.DeviceTransport.Read(millisecondsTimeout, nBytesToRead, out sBuffer, out errMsg, out errCode);
        }

        /// <summary>
        /// This is a generic method to read data from a device.  Note to the caller(only for serial) this is a blocking read, if the transport cannot read 100 percent of data asked for 0
        /// is returned to caller and sBuffer is empty.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for device to accept data</param>
        /// <param name="nBytesToRead">Number of bytes expected to read from device</param>
        /// <param name="calculateDataToExpectFunc">Function that is invoked for each chunk of data read from device to determine if more data needs to be read or not</param>
        /// <param name="sBuffer">Data read from device will be in this buffer</param>
        /// <param name="errMsg">string describing error if any is found</param>
        /// <param name="errCode">error code detailing nature of problem</param>
        /// <returns>Flag indicating read finished successfully (TRUE) or failure (FALSE).</returns>
        public bool Read(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int millisecondsTimeout, int nBytesToRead, PnPDeviceTransport.CalculateDataToExpect calculateDataToExpectFunc, out string sBuffer, out string errMsg, out int errCode)
        {
            // The callback is only passed through; this method neither calls it nor checks it for
            // null.
            sBuffer = string.Empty;
            errMsg = string.Empty;
            errCode = 0;

            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

            if (interf == null)
            {
                errMsg = string.Format(@"No {0} interface found on port #{1} to read data from.", type, portNumber);
                errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
                return false;
            }

            return interf.DeviceTransport.Read(millisecondsTimeout, nBytesToRead, calculateDataToExpectFunc, out sBuffer, out errMsg, out errCode);
        }

        /// <summary>
        /// Reads serial port data until a specific terminator character is read.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <param name="millisecondsTimeout">Timeout in milliseconds to wait for device to accept data</param>
        /// <param name="expectedTotalBytesToRead">Expected number of bytes expected to read from device.</param>
        /// <param name="stopByte">Special character that when read will terminate read operation</param>
        /// <param name="dataRead">Data read from device will be in this buffer</param>
        /// <param name="errMsg">string describing error if any is found</param>
        /// <param name="errCode">error code detailing nature of problem</param>
        /// <returns>Flag indicating read finished after reading stop byte instance successfully (TRUE) or failure (FALSE) for other reasons.</returns>
        public bool Read(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type, int millisecondsTimeout, int expectedTotalBytesToRead, byte stopByte, out List<List<byte>> dataRead, out string errMsg, out int errCode)
        {
            // dataRead stays null when no interface is found; otherwise the transport fills it
            // with the data read, as a list of byte lists.
            dataRead = null;
            errMsg = string.Empty;
            errCode = 0;
            PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

            if (interf == null)
            {
                errMsg = string.Format(@"No {0} interface found on port #{1} to read data from.", type, portNumber);
                errCode = (int)PnPErrorCode.NoInterfaceFoundToReadDataFrom;
                return false;
            }

            return interf.DeviceTransport.Read(millisecondsTimeout, expectedTotalBytesToRead, stopByte, out dataRead, out errMsg, out errCode);
        }

        /// <summary>
        /// Gets serial number of the device found on a given port.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <param name="type">Interface type that identifies target device.</param>
        /// <returns>Serial number of device or empty.</returns>
        public string GetSerialNumber(int portNumber, InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE type)
        {
            string callerName = MethodBase.GetCurrentMethod().Name;
            try
            {
                // Returns empty not only when no interface exists but also when the interface has
                // no transport, even if the interface itself carries a serial number. Exceptions
                // are logged and also yield empty.
                PnPDeviceInterface interf = this.FindInterfaceForDevice(portNumber, type);

                if (interf == null || interf.DeviceTransport == null)
                {
                    return string.Empty;
                }

                return interf.SerialNumber;
            }
            catch (Exception e)
            {
                string logMessage = String.Format(@"Port <{0}>, Exception Message {1}, Stack Trace {2}", portNumber, e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Error);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets serial number of the device found on a given port.
        /// </summary>
        /// <param name="portNumber">Port number of target device.</param>
        /// <returns>Serial number of device or empty.</returns>
        public string GetSerialNumber(int portNumber)
        {
            string callerName = MethodBase.GetCurrentMethod().Name;
            try
            {
                // Port numbers of zero or below go through GetDevice to PathPrefix0, so the serial
                // number then comes from the catch-all device.
                PnPDevice device = this.GetDevice(portNumber);
                if (device == null)
                {
                    return string.Empty;
                }

                return device.GetSerialNumber();
            }
            catch (Exception e)
            {
                string logMessage = String.Format(@"Port <{0}>, Exception Message {1}, Stack Trace {2}", portNumber, e.Message, e.StackTrace);
                Logger.LogMessage(LogGroup, callerName, logMessage, TraceEventType.Error);
            }

            return string.Empty;
        }

        private void PostDeviceAvailableMessage(InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE interfaceType)
        {
            // Posts 28 under the type's parameter id: 0x11 (17) for NETWORK, 24 for both
            // diagnostic types, 26 for ADB, 16 for MODEM and 19 for SERIAL. Any other type posts
            // nothing.
            if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.NETWORK)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 0x11, 28);
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC || interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.DIAGNOSTIC_5G)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 24, 28);
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.ADB)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 26, 28);
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.MODEM)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 16, 28);
            }
            else if (interfaceType == InterfaceDescriptorTypeHelper.INTERFACE_DESCRIPTOR_TYPE.SERIAL)
            {
                Win32Api.ExternalUiPostMessageInt(this.externalUiName, 1275, 19, 28);
            }
        }

        public void LogAllUsbDeviceAndInterfaceDetails()
        {
            // Dumps every device, including the catch-all PathPrefix0 device that repeats all
            // interfaces. Each device gets a header line with its path and hub name, followed by
            // one tab-separated row per interface in the column order of the header.
            string connectionMarker = null;
            string service = null;
            string vid = null;
            string pid = null;
            string classGuid = null;
            string deviceId = null; 
            string hwportId = null;
            string interfaceDescription = null; 

            Logger.LogMessage(LogGroup, DeviceAndInterfaceDetailsLogGroup, "================================================================================", TraceEventType.Information);
            foreach (PnPDevice device in this.pnpDeviceList.Values)
            {
                string logEntry = string.Format("Path = {0}, HubName = {1}", device.nextestRegistryPrefix, device.PnPHubName);
                Logger.LogMessage(LogGroup, DeviceAndInterfaceDetailsLogGroup, logEntry, TraceEventType.Information);
                Logger.LogMessage(LogGroup, DeviceAndInterfaceDetailsLogGroup, "InterfaceType\tDescription\tHardwareID\tService\tIpAddress\\ComPort\\Serial#\tVID\tPID\tClassGUID\tDeviceID\tDBCC", TraceEventType.Information);
                foreach (PnPDeviceInterface interf in device.pnpDeviceInterfaceList.Values)
                {
                    // The connection column takes the first one available: the IP address, then
                    // the COM port name, then the ADB serial number, otherwise "-".
                    if (interf.NetworkConfiguration != null)
                    {
                        connectionMarker = interf.NetworkConfiguration.IPAddress;
                    }
                    else if (interf.SerialConfiguration != null)
                    {
                        connectionMarker = interf.SerialConfiguration.PortName;
                    }
                    else if (interf.AdbConfiguration != null)
                    {
                        connectionMarker = interf.AdbConfiguration.UsbSerialNumber;
                    }
                    else
                    {
                        connectionMarker = "-";
                    }

                    // Without a USB configuration every USB column prints "-". The variables are
                    // reassigned on every row, so no value carries over from the previous
                    // interface.
                    if (interf.UsbConfiguration == null)
                    {
                        interfaceDescription = "-";
                        service = "-";
                        vid = "-";
                        pid = "-";
                        classGuid = "-";
                        deviceId = "-"; 
                        hwportId = "-";
                    }
                    else
                    {
                        interfaceDescription = interf.UsbConfiguration.Description;
                        service = interf.UsbConfiguration.Service;
                        vid = interf.UsbConfiguration.VID;
                        pid = interf.UsbConfiguration.PID; 
                        classGuid = interf.UsbConfiguration.ClassGuid;
                        deviceId = interf.UsbConfiguration.PNPDeviceID;
                        hwportId = interf.UsbConfiguration.HWPortId; 
                    }

                    logEntry = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}", interf.InterfaceDescriptorType, interfaceDescription, hwportId, service, connectionMarker, vid, pid, classGuid, deviceId, interf.PnPDbccName);
                    Logger.LogMessage(LogGroup, DeviceAndInterfaceDetailsLogGroup, logEntry, TraceEventType.Information);
                }

                Logger.LogMessage(LogGroup, DeviceAndInterfaceDetailsLogGroup, "================================================================================", TraceEventType.Information);
            }
        }
    }
}
