using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PnPDeviceManagement
{
    public sealed class NexTestUsbMapper
    {
        private object _lock = new object();

        /// <summary>
        /// Volatile so the null check outside the lock in Instance never sees a partly built
        /// object.
        /// </summary>
        private static volatile NexTestUsbMapper instance;
        private static object syncRoot = new object();

        public static Dictionary<string, string> nextestDict;

        
        /// <summary>
        /// The registry is read only here, once per process; mappings added afterwards live in
        /// nextestDict.
        /// </summary>
        private NexTestUsbMapper()
        {
            //Even if the application is crashing before closing the connection with NexTest, settings will not be lost and USb mapping will be fetched when we open the application
            nextestDict = ReadNexTestUsbMapping();
        }

        public static NexTestUsbMapper Instance
        {
            get
            {
                //If the instance does not exist, we will create instance
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new NexTestUsbMapper();
                    }
                }

                return instance;
            }
        }

        public IEnumerable<string> ReadAllNexTestMappingsInRegistry()
        {
            // Reads nextestDict without taking _lock.
            return nextestDict.Select(keyvaluepair => keyvaluepair.Key);
        }

        public string FindNexTestMappingForUsbPort(string prefixId)
        {
            if (nextestDict == null || string.IsNullOrEmpty(prefixId))
                return string.Empty;

            lock (_lock)
            {
                //Get the nextestmappings for usb port
                IEnumerable<string> nextestMappingsForUsb = nextestDict.Where(pair => pair.Value != null && pair.Value.ToLower().Split(',').Any(p => p.Trim() == prefixId.ToLower())).Select(pair => pair.Key);

                //If mapping already exists in the registry, return the mapping 
                if (nextestMappingsForUsb.Count() > 0)
                    return nextestMappingsForUsb.ElementAt(0);

                // An empty dictionary starts at PathPrefix1. Otherwise the new key is one past the
                // highest, e.g. PathPrefix1 and PathPrefix3 give PathPrefix4.
                int PathPrefixIntegerValue = 1;
                //Get all keys from nextest mapping
                if (nextestDict.Count != 0)
                {
                    // Sort on the number after "PathPrefix" rather than on the text, so
                    // PathPrefix10 comes after PathPrefix9. A key with no number after the prefix
                    // makes Convert.ToInt32 throw.
                    IOrderedEnumerable<string> nextestMappingList = nextestDict.Keys.OrderBy(k => Convert.ToInt32(k.Substring(k.IndexOf("PathPrefix") + ("PathPrefix").Length)));
                    //Convert the value of PathPrefix<value> to Int32 value. ie PathPrefix2 will be converted to 2
                    PathPrefixIntegerValue = Convert.ToInt32(nextestMappingList.Last().Substring(nextestMappingList.Last().IndexOf("PathPrefix") + ("PathPrefix").Length)) + 1;
                }

                //Create new mapping 
                string RegistryValue = prefixId;
                string RegistryKey = "PathPrefix" + PathPrefixIntegerValue;
                //Get the latest pathprefix mapping and append registry value for existing key
                string Property = string.Empty;
                if (nextestDict.TryGetValue(RegistryKey, out Property))
                {
                    RegistryValue = Property + "," + prefixId;
                    nextestDict.Remove(RegistryKey);
                }
                nextestDict.Add(RegistryKey, RegistryValue);
                return RegistryKey;
            }
        }

        private Dictionary<string, string> ReadNexTestUsbMapping()
        {
            // 40 is only the starting capacity; the dictionary grows past it.
            Dictionary<string, string> alreadyMappedUsbs = new Dictionary<string, string>(40);

            RegistryKey OurKey;
            string SubKey = @"SOFTWARE\Pritatro\NexTest\";
            RegistryKey rk = Registry.LocalMachine;
            //Fetch all nextest mapping from CUsbCSequencer and CUsbCSequencer20
            foreach (string currentSubkey in new string[] { "CUsbCSequencer", "CUsbCSequencer20" })
            {
                OurKey = rk.OpenSubKey(SubKey + currentSubkey);

                if (OurKey != null)
                {
                    foreach (var name in OurKey.GetValueNames().Where(v => v.ToLower().StartsWith("pathprefix")).ToArray())
                    {
                        //value will be in format: 2,3,4,5 means path prefixes(usbport) 2,3,4,5 are mapped
                        var value = OurKey.GetValue(name);
                        if (value != null)
                        {
                            string RegistryValue = value.ToString();
                            string Property = string.Empty;
                            //A key can have multiple USB ports mapped, there will already be dictionary key and value, then append regsitry values
                            if (alreadyMappedUsbs.TryGetValue(name, out Property))
                            {
                                RegistryValue = Property + "," + RegistryValue;
                                alreadyMappedUsbs.Remove(name);
                            }
                            alreadyMappedUsbs.Add(name, RegistryValue);
                        }
                    }
                    OurKey.Close();
                }
            }
            rk.Close();

            return alreadyMappedUsbs;
        }

    }
}
