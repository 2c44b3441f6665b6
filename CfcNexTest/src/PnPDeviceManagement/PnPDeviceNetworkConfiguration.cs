/*
 * Holds the properties of one network adapter, taken either from WMI adapter and
 * adapter-configuration property collections or from a given dictionary, and exposes them as named
 * string properties that return null when a name is absent. SettingID, the last segment of the
 * dbcc name, keys the TCP/IP registry lookups used for the DHCP state and the IPv4 address.
 * IPAddress either parses the stored property or reads the registry, then returns the address with
 * its last octet raised by one and keeps that as a cache. DHCPEnabled is read from the registry on
 * every access, and it also chooses which registry value holds the address.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using Microsoft.Win32;
using System.Linq;

namespace PnPDeviceManagement
{
    /// <summary>
    /// This is a helper class that helps discover the
    /// registry for network related properties.
    /// </summary>
    public class PnPDeviceNetworkConfiguration
    {
        /// <summary>
        /// Null until a constructor or SetNetworkConfigurationProperties fills it; while null,
        /// TryGetValue returns false and every property backed by it returns null.
        /// </summary>
        private Dictionary<string, string> properties = null;
        /// <summary>
        /// Starts as a placeholder beginning with "0.0.", which the IPAddress getter never returns
        /// from its cache, so the first cached read always goes to the registry.
        /// </summary>
        private string cachedipaddress = "0.0.0.1";
        
        /// <summary>
        /// Leaves the property dictionary null, so only PnPDeviceID, PnPDbccName, SettingID and the
        /// registry-backed values give data here.
        /// </summary>
        public PnPDeviceNetworkConfiguration(string pnpdeviceid, string pnpdbccname)
        {
            this.PnPDeviceID = pnpdeviceid;
            this.PnPDbccName = pnpdbccname;
        }
        public PnPDeviceNetworkConfiguration(string pnpdeviceid, string pnpdbccname, PropertyDataCollection adapterProps, PropertyDataCollection adapterConfigProps)
        {
            this.PnPDeviceID = pnpdeviceid;
            this.PnPDbccName = pnpdbccname;
            SetNetworkConfigurationProperties(adapterProps, adapterConfigProps);
        }
        /// <summary>
        /// Adapter and adapter configuration data given by name where no WMI adapter stands
        /// behind the interface.
        /// </summary>
        public PnPDeviceNetworkConfiguration(string pnpdeviceid, string pnpdbccname, Dictionary<string, string> props)
        {
            this.PnPDeviceID = pnpdeviceid;
            this.PnPDbccName = pnpdbccname;
            // The given dictionary is copied, so later changes to the caller's dictionary don't
            // show here; a null argument gives an empty set.
            this.properties = new Dictionary<string, string>(props ?? new Dictionary<string, string>());
        }
        /// <summary>
        /// Merges the adapter properties and the adapter configuration properties. The first name
        /// seen wins, and string arrays are joined with no separator. The configuration properties
        /// are copied only when there are adapter properties as well.
        /// </summary>
        public void SetNetworkConfigurationProperties(PropertyDataCollection adapterProps, PropertyDataCollection adapterConfigProps)
        {
            try
            {
                int iSize = 0;
                int iPropSize = 0;
                if (adapterProps != null)
                {
                    iPropSize = adapterProps.Count;
                    iSize = iPropSize;
                }
                if (adapterConfigProps != null)
                {
                    iSize += adapterConfigProps.Count;
                }
                // For 3 adapter and 2 configuration properties the array has 5 slots: the adapter
                // ones fill 0 to 2, the configuration ones fill 2 and 3, and slot 4 stays null,
                // which the null check in the loop skips.
                PropertyData[] combinedProperties = new PropertyData[iSize];

                int iEndArrayOffset = 0;

                if (adapterProps != null && iPropSize > 0)
                {
                    adapterProps.CopyTo(combinedProperties, 0);
                    // The offset is count-1, so the first configuration property overwrites the
                    // last adapter property.
                    iEndArrayOffset = iPropSize - 1;
                }

                if (adapterConfigProps != null && iPropSize > 0)
                {
                    adapterConfigProps.CopyTo(combinedProperties, iEndArrayOffset);
                }

                // Replaced only once the array is built; an exception before this leaves the
                // earlier dictionary in place, and one inside the loop leaves it partly filled,
                // since the catch only writes the message to the console.
                this.properties = new Dictionary<string, string>(iSize);


                foreach (PropertyData prop in combinedProperties)
                {
                    // The name check keeps the first value for a repeated name, so an adapter
                    // property hides a configuration property of the same name.
                    if (prop != null && !this.properties.ContainsKey(prop.Name))
                    {
                        if (prop.Value != null)
                        {
                            // Checks the type name that ToString gives for a string[] value.
                            if (prop.Value.ToString().Equals("system.string[]", StringComparison.OrdinalIgnoreCase))
                            {
                                StringBuilder sb = new StringBuilder("");
                                foreach (string val in (string[])prop.Value)
                                {
                                    sb.Append(val);
                                }
                                this.properties.Add(prop.Name, sb.ToString());
                            }
                            else
                            {
                                this.properties.Add(prop.Name, prop.Value.ToString());
                            }
                        }
                        else
                        {
                            this.properties.Add(prop.Name, string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // log the error in case of problems.
                System.Console.WriteLine(ex.Message);
            }
        }
        public string AdapterType
        {
            get
            {
                return GetPropValue("AdapterType");
            }
        }
        public string AdapterTypeId
        {
            get
            {
                return GetPropValue("AdapterTypeId");
            }
        }
        public string Availability
        {
            get
            {
                return GetPropValue("Availability");
            }
        }
        public string DeviceID
        {
            get
            {
                return GetPropValue("DeviceID");
            }
        }
        public string Name
        {
            get
            {
                return GetPropValue("Name");
            }
        }
        public string NetConnectionID
        {
            get
            {
                return GetPropValue("NetConnectionID");
            }
        }
        public string NetConnectionStatus
        {
            get
            {
                return GetPropValue("NetConnectionStatus");
            }
        }
        public string PnPDeviceID { get; set; }
        public string PnPDbccName { get; set; }
        /// <summary>
        /// The text after the last backslash of PnPDbccName, used as the registry key name of the
        /// interface.
        /// </summary>
        public string SettingID
        {
            get 
            {
                string guidsettingid = string.Empty;
                if (!string.IsNullOrEmpty(this.PnPDbccName))
                {
                    int guididx = this.PnPDbccName.LastIndexOf("\\");
                    if (guididx != -1)
                    {
                        guidsettingid = this.PnPDbccName.Substring(guididx + 1);
                    }
                }
                return guidsettingid;
            }
        }
        
        public string Description
        {
            get
            {
                return GetPropValue("Description");
            }
        }
        private string GetIPAddressFromRegistry()
        {
            RegistryKey rootHKLM = null;
            RegistryKey hkSubKeyRegistry = null;
            string sIPAddress = "0.0.0.1";
            try
            {
                // Won't be able to do this without the GUID setting ID
                if (!string.IsNullOrEmpty(this.PnPDbccName) && !string.IsNullOrEmpty(this.SettingID))
                {
                    string regKeyPath = string.Format(@"SYSTEM\CurrentControlSet\Services\{0}\Parameters\Tcpip", this.SettingID);
                    string regKeyPath2 = string.Format(@"SYSTEM\CurrentControlSet\services\Tcpip\Parameters\Interfaces\{0}", this.SettingID);
                    
                    rootHKLM = Registry.LocalMachine;
                    
                    hkSubKeyRegistry = rootHKLM.OpenSubKey(regKeyPath, false);


                    if (hkSubKeyRegistry != null)
                    {
                        string sSubKeyItemName = "IPAddress";

                        // The DHCP state picks which value holds the address: DhcpIPAddress under
                        // DHCP, IPAddress for a static setup.
                        if (this.DHCPEnabled.Equals("true"))
                        {
                            sSubKeyItemName = "DhcpIPAddress";
                        }
                        
                        // If the per-adapter key lacks that value, the Tcpip Interfaces key is
                        // tried instead; if that key is absent as well, the placeholder is kept.
                        if (!hkSubKeyRegistry.GetValueNames().Contains(sSubKeyItemName))
                        {
                            hkSubKeyRegistry.Close();
                            hkSubKeyRegistry = rootHKLM.OpenSubKey(regKeyPath2, false);
                        }
                    }
                    else if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1))
                    {
                        // The per-adapter key is missing here; the Interfaces key is used only on
                        // OS versions later than 6.1, and on older ones the placeholder is
                        // returned.
                        hkSubKeyRegistry = rootHKLM.OpenSubKey(regKeyPath2, false);
                    }
                    
                    if (hkSubKeyRegistry != null)
                    {
                        if (this.DHCPEnabled.Equals("true"))
                        {
                            sIPAddress = (string)hkSubKeyRegistry.GetValue("DhcpIPAddress", "0.0.0.1");
                        }
                        else
                        {
                            // IPAddress is a multi-string value, and only its first entry is used.
                            sIPAddress = ((string[])hkSubKeyRegistry.GetValue("IPAddress", new string[] {"0.0.0.1" }))[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
                sIPAddress = string.Empty;
            }
            finally
            {
                if (rootHKLM != null)
                {
                    rootHKLM.Close();
                }
                if (hkSubKeyRegistry != null)
                {
                    hkSubKeyRegistry.Close();
                }
            }
            
            return sIPAddress;
        }
        public string IPAddress
        {
            get
            {
                string ip = "0.0.0.1";
                // if this is watched add-remove hardware we have to get values from the registry directly.
                if (!PnPDeviceInterface.enablecaching)
                {
                    // Without caching, the address comes from the stored adapter properties; a
                    // missing key gives null, replaced by an empty string, which the part count
                    // check below turns into an empty result.
                    ip = GetPropValue("IPAddress") ?? string.Empty;
                }
                else
                {
                    // Addresses starting with "0.0." are placeholders and are never returned from
                    // the cache.
                    if (!string.IsNullOrEmpty(this.cachedipaddress) && !this.cachedipaddress.StartsWith("0.0."))
                    {
                        return this.cachedipaddress;
                    }

                    // ip still holds its starting value here, which begins with "0.", so this
                    // branch always reads the registry.
                    if (string.IsNullOrEmpty(ip) || ip.IndexOf(".") == -1 || ip.StartsWith("0."))
                    {
                        ip = GetIPAddressFromRegistry();
                    }
                }
                    
                // An address that isn't four dot-separated parts, such as the empty string from a
                // failed registry read, gives an empty result.
                string[] parts = ip.Split('.');
                
                if (parts.Length != 4)
                {
                    return string.Empty;
                }

                
                int last = 0;
                

                // Text that runs on from "fe80" (joined IPv6 addresses) is cut off before the last
                // octet is parsed.
                if (parts[3].IndexOf("fe80") > -1)
                {
                    last = int.Parse(parts[3].Substring(0, parts[3].IndexOf("fe80")));
                }
                else
                {
                    last = int.Parse(parts[3]);
                }
                // increment last
                last++;
                parts[3] = last.ToString();
                ip = parts[0] + "." + parts[1] + "." + parts[2] + "." + parts[3];
                this.cachedipaddress = ip;
                return ip;
            }
            // Setting a value that doesn't begin with "0.0." makes the caching getter return it
            // unchanged.
            set { this.cachedipaddress = value; }
        }
        public string IPEnabled
        {
            get
            {
                return GetPropValue("IPEnabled");
            }
        }
        /// <summary>
        /// Always read from the registry; a missing value or a read error gives "true".
        /// </summary>
        public string DHCPEnabled
        {
            get
            {
                // The local always starts empty, so each access reads the registry again and no
                // value is kept.
                string DHCPEnabled = string.Empty;

                if (string.IsNullOrEmpty(DHCPEnabled))
                {
                    DHCPEnabled = this.GetDHCPEnabledFromRegistry();
                }
                return DHCPEnabled;
            }
        }
        /// <summary>
        /// Returns "true" when EnableDHCP is 1 or cannot be read, and "false" for any other stored
        /// number. A value that isn't an int makes the cast throw, which is swallowed, so the
        /// default 1 stands.
        /// </summary>
        private string GetDHCPEnabledFromRegistry()
        {
            RegistryKey rootHKLM = null;
            RegistryKey hkSubKeyRegistry = null;
            int DHCPEnabledVal = 1;
            try
            {
                if (!string.IsNullOrEmpty(this.PnPDbccName) && !string.IsNullOrEmpty(this.SettingID))
                {
                    string regKeyPath = string.Format(@"SYSTEM\CurrentControlSet\Services\{0}\Parameters\Tcpip", this.SettingID);
                    // On OS versions later than 6.1 the Interfaces key is read instead of the
                    // per-adapter key.
                    if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 1))
                    {
                        regKeyPath = string.Format(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\{0}", this.SettingID);    
                    }
                    rootHKLM = Registry.LocalMachine;
                    
                    hkSubKeyRegistry = rootHKLM.OpenSubKey(regKeyPath, false);
                    
                    if (hkSubKeyRegistry != null)
                    {
                        DHCPEnabledVal = (int)hkSubKeyRegistry.GetValue("EnableDHCP", DHCPEnabledVal);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (rootHKLM != null)
                {
                    rootHKLM.Close();
                }
                if (hkSubKeyRegistry != null)
                {
                    hkSubKeyRegistry.Close();
                }
            }


            if (DHCPEnabledVal == 1)
            {
                return "true";
            }
            else
            {
                return "false";
            }
        }
        /// <summary>
        /// Dictionary.TryGetValue sets the out value to null for a missing key, so this returns
        /// null, not the empty string it starts with.
        /// </summary>
        private string GetPropValue(string key)
        {
            string val = string.Empty;
            this.TryGetValue(key, out val);
            return val;
        }
        /// <summary>
        /// Returns false with a null value when the dictionary was never filled.
        /// </summary>
        public bool TryGetValue(string key, out string value)
        {
            if (this.properties != null)
            {
                return this.properties.TryGetValue(key, out value);
            }
            value = null;
            return false;
        }
    }
}
