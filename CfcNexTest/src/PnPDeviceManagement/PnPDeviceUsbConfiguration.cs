/*
 * Keeps a copy of a USB device's properties, taken from a WMI PropertyDataCollection or from a
 * plain dictionary, and serves them by name. VID, PID and HWPortId are parsed from the PNPDeviceID
 * value. HWPortId prefers the hub ID and port number set by the caller on Windows versions with a
 * major number of 6 or higher. Lookups use the default case-sensitive comparer, and a missing
 * property yields null.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace PnPDeviceManagement
{
    public class PnPDeviceUsbConfiguration
    {
        private readonly Dictionary<string, string> properties = null;
        private int _portnumberonhub = -1;

        public PnPDeviceUsbConfiguration(string pnpdbccname, PropertyDataCollection props)
        {
            this.PnPDbccName = pnpdbccname;

            this.properties = new Dictionary<string, string>(props != null ? props.Count : 0);
            
            if (props != null)
            {
                foreach (PropertyData prop in props)
                {
                    // A null WMI value is stored as an empty string, so a key present in the WMI
                    // data never reads back as null.
                    if (prop.Value != null)
                    {
                        this.properties.Add(prop.Name, prop.Value.ToString());
                    }
                    else
                    {
                        this.properties.Add(prop.Name, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// USB device data given by name (Service, Name, Description, PNPDeviceID, ...) where no
        /// WMI entity stands behind the interface.
        /// </summary>
        public PnPDeviceUsbConfiguration(string pnpdbccname, Dictionary<string, string> props)
        {
            this.PnPDbccName = pnpdbccname;
            // The input is copied, so later changes to the caller's dictionary don't reach this
            // object; a null input gives an empty set.
            this.properties = new Dictionary<string, string>(props ?? new Dictionary<string, string>());
        }

        public string PnPDbccName { get; set; }
        /// <summary>
        /// For "USB\VID_1234&amp;PID_5678\ABC", the text between the first and last backslash is
        /// "VID_1234&amp;PID_5678", and the part before the first '&amp;' is "VID_1234".
        /// </summary>
        public string VID
        {
            get 
            {
                string deviceID = this.PNPDeviceID;
                if (deviceID == null) return null;
                
                int idStart = deviceID.IndexOf('\\', 0);
                int idEnd = deviceID.LastIndexOf('\\');
                string hwid = deviceID.Substring(idStart + 1, idEnd - idStart - 1);
                char[] hwidsplitter = new char[] { '&' };
                return hwid.Split(hwidsplitter)[0];

            }
        }

        /// <summary>
        /// Same parse as VID, taking the second '&amp;' part, so the example gives "PID_5678"; an
        /// ID without '&amp;' gives "-".
        /// </summary>
        public string PID
        {
            get 
            {
                string deviceID = this.PNPDeviceID;

                if (deviceID == null) return null;
                // Check and update for the different kind of port ids

                int idStart = deviceID.IndexOf('\\', 0);
                int idEnd = deviceID.LastIndexOf('\\');
                string hwid = deviceID.Substring(idStart + 1, idEnd - idStart - 1);

                char[] hwidsplitter = new char[] { '&' };
                string[] hwidparts = hwid.Split(hwidsplitter);
                if (hwidparts.Length > 1)
                {
                    return hwidparts[1];
                }
                else
                {
                    return "-";
                }

            }
        }

        public string HubPortId { get; set; }

        /// <summary>
        /// -1 means no port number has been set, and then HWPortId falls back to parsing the device
        /// ID.
        /// </summary>
        public int PortNumberOnHub
        {
            get 
            {
                return _portnumberonhub; 
            }
            set
            {
                _portnumberonhub = value;
            }
        }

        /// <summary>
        /// With HubPortId "H1" and port 3 the result is "H1&amp;3". Otherwise the text after the
        /// last backslash is returned; for a three-part hardware ID such as
        /// "VID_1234&amp;PID_5678&amp;MI_00" with node "6&amp;abc&amp;0&amp;0000", that text is cut
        /// to its first three parts, "6&amp;abc&amp;0".
        /// </summary>
        public string HWPortId
        {
            get 
            {
                // For Windows 7 and greater we need to fully create the hwportId here since WDM only gives the
                // USB hub serial number.

                if ((System.Environment.OSVersion.Version.Major >= 6) && (!string.IsNullOrEmpty(this.HubPortId)) && (this.PortNumberOnHub != -1))
                {
                    return this.HubPortId + "&" + this.PortNumberOnHub.ToString();
                }

                string deviceID = this.PNPDeviceID;
                if (deviceID == null) return null;
                // Check and update for the different kind of port ids

                int idStart = deviceID.IndexOf('\\', 0);
                int idEnd = deviceID.LastIndexOf('\\');
                string hwid = deviceID.Substring(idStart + 1, idEnd - idStart - 1);

                string sNodeId = deviceID.Substring(idEnd + 1);

                char[] hwidsplitter = new char[] { '&' };

                string[] hwidparts = hwid.Split(hwidsplitter);

                if (hwidparts.Length == 3)
                {
                    // Revert to the legacy PortId construction
                    hwid = hwidparts[0] + "&" + hwidparts[1];

                    hwidparts = sNodeId.Split(hwidsplitter);

                    if (hwidparts.Length >= 3)
                    {
                        sNodeId = hwidparts[0] + "&" + hwidparts[1] + "&" + hwidparts[2];
                    }
                    
                }

                return sNodeId;
            }
        }
        public string Caption
        {
            get
            {
                return GetPropValue("Caption");
            }
        }
        public string ClassGuid
        {
            get
            {
                return GetPropValue("ClassGuid");
            }
        }
        public string Description
        {
            get
            {
                return GetPropValue("Description");
            }
        }
        public string Manufacturer
        {
            get
            {
                return GetPropValue("Manufacturer");
            }
        }
        public string Name
        {
            get
            {
                return GetPropValue("Name");
            }
        }
        public string PNPDeviceID
        {
            get
            {
                return GetPropValue("PNPDeviceID");
            }
        }
        public string Service
        {
            get
            {
                return GetPropValue("Service");
            }
        }
        public string Status
        {
            get
            {
                return GetPropValue("Status");
            }
        }
        /// <summary>
        /// TryGetValue sets val to null when the key is missing, so the string.Empty start value
        /// never reaches the caller.
        /// </summary>
        private string GetPropValue(string key)
        {
            string val = string.Empty;
            this.TryGetValue(key, out val);
            return val;
        }
        /// <summary>
        /// Returns false and a null value when the key is absent.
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
