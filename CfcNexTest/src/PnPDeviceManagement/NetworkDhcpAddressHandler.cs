/*
 * Finds the network adapters whose registry entries carry the matched vendor word and gives each
 * one a static IPv4 address instead of DHCP, writing the settings directly under
 * HKEY_LOCAL_MACHINE. UpdateIpAddressForAllPritatroNetworkCards runs one full pass per process: it
 * gathers adapter IDs from GetAllPritatroNetworkCards and hands each to SetNextStaticIPAddress,
 * which takes a fresh address from GetIPAddress. All methods share lockobject, and the counter in
 * currentipaddress only moves forward, so addresses are given out in call order and not repeated
 * within a process.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;

namespace PnPDeviceManagement
{
    public class NetworkDhcpAddressHandler
    {
        /// <summary>
        /// Every method here takes this lock, so the registry passes and the address counter are
        /// handled by one thread at a time.
        /// </summary>
        private static readonly object lockobject = new object();
        /// <summary>
        /// Holds the last address handed out, not one that is assigned itself; the first
        /// GetIPAddress call moves past it to 192.168.8.5.
        /// </summary>
        private static string currentipaddress = "192.168.8.1";
        /// <summary>
        /// Set only after a pass finishes without an exception, so a failed pass lets a later call
        /// try again.
        /// </summary>
        private static bool isupdateperformedonce = false;

        /// <summary>
        /// Builds a list of unique adapter IDs from two registry places. The first is the
        /// ServiceName values under NetworkCards whose Description contains the word. The second is
        /// the NetCfgInstanceId values under the adapter class key whose ProviderName equals the
        /// word and whose DriverDesc contains it. Any exception ends the search silently, and the
        /// IDs found so far are returned, so an empty list can mean either no match or an
        /// unreadable registry.
        /// </summary>
        public static List<string> GetAllPritatroNetworkCards()
        {
            RegistryKey rk = null;
            RegistryKey networkCardsKey = null;
            RegistryKey networkAdapterKey = null;
            List<string> PritatroUsbEthernetCards = new List<string>();
            lock (lockobject)
            {
                try
                {
                    //We are using the subkeys in the registry for NetworkSettingID, and we need to find the keys that have been used by Pritatro USB drivers
                    rk = Registry.LocalMachine;
                    networkCardsKey = rk.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkCards");
                    if (networkCardsKey != null)
                    {
                        //Find all network adaptors that are from pritatro, we will get all network adaptors here
                        foreach (string subkeyname in networkCardsKey.GetSubKeyNames())
                        {
                            RegistryKey networkadaptorSubkey = networkCardsKey.OpenSubKey(subkeyname);
                            if (networkadaptorSubkey != null)
                            {
                                //network adaptor Description should exist and we check if it contains word pritatro
                                object descriptionValue = networkadaptorSubkey.GetValue("Description");
                                if (descriptionValue != null && descriptionValue.ToString().ToLower().Contains("pritatro"))
                                {
                                    string subkeyvalue = networkadaptorSubkey.GetValue("ServiceName") as string;
                                    // The same ID can show up in several entries or in both
                                    // passes, so Contains keeps each one once.
                                    if (!string.IsNullOrEmpty(subkeyvalue) && !PritatroUsbEthernetCards.Contains(subkeyvalue))
                                    {
                                        PritatroUsbEthernetCards.Add(subkeyvalue);
                                    }
                                }
                                networkadaptorSubkey.Close();
                            }
                        }
                    }
                    //Network adapter class key holding all the adaptors
                    networkAdapterKey = rk.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002bE10318}");
                    if (networkAdapterKey != null)
                    {
                        foreach (string subkeyname in networkAdapterKey.GetSubKeyNames())
                        {
                            RegistryKey networkadaptorSubkey = networkAdapterKey.OpenSubKey(subkeyname);
                            if (networkadaptorSubkey != null)
                            {
                                string providername = networkadaptorSubkey.GetValue("ProviderName") as string;
                                string description = networkadaptorSubkey.GetValue("DriverDesc") as string;
                                string adaptorid = networkadaptorSubkey.GetValue("NetCfgInstanceId") as string;
                                // The provider name must equal "pritatro" ignoring case, while the
                                // description only has to contain it.
                                if (!string.IsNullOrEmpty(providername) && providername.ToLower().Equals("pritatro"))
                                {
                                    if (!string.IsNullOrEmpty(description) && description.ToLower().Contains("pritatro"))
                                    {
                                        if (!string.IsNullOrEmpty(adaptorid) && !PritatroUsbEthernetCards.Contains(adaptorid))
                                        {
                                            PritatroUsbEthernetCards.Add(adaptorid);
                                        }
                                    }
                                }
                                networkadaptorSubkey.Close();
                            }
                        }
                    }
                } catch (Exception) { } finally
                {
                    if (networkCardsKey != null)
                        networkCardsKey.Close();
                    if (networkAdapterKey != null)
                        networkAdapterKey.Close();
                    if (rk != null)
                        rk.Close();
                }
            }
            return PritatroUsbEthernetCards;
        }

        public static void UpdateIpAddressForAllPritatroNetworkCards()
        {
            //Code will only be executed once during initialization, else the function will return and not process the code
            if (isupdateperformedonce)
                return;

            // Monitor locks are re-entrant, so this thread can take lockobject again inside
            // GetAllPritatroNetworkCards, SetNextStaticIPAddress and GetIPAddress without blocking
            // itself.
            lock (lockobject)
            {
                try
                {
                    //Same check in case if multiple threads go through the first check
                    if (isupdateperformedonce)
                        return;

                    // Each ID becomes a key name under both the Tcpip Interfaces key and the
                    // Services key, so adapters receive addresses in list order.
                    List<string> PritatroNetworkCards = GetAllPritatroNetworkCards();
                    foreach (string networkSettingsCardId in PritatroNetworkCards)
                    {
                        SetNextStaticIPAddress(networkSettingsCardId);
                    }
                    // Reached even when some SetNextStaticIPAddress calls returned false; only an
                    // exception leaves the flag clear.
                    isupdateperformedonce = true;
                } catch (Exception) { }
            }
        }

        /// <summary>
        /// Takes the next address, then writes EnableDHCP 0, a /30 mask and that address to the
        /// adapter's Tcpip interface key and to its service Tcpip parameters key. A missing key is
        /// skipped, so the result is true even if neither key existed. It is false when addresses
        /// run out or a registry call throws, and in that second case the address has already been
        /// consumed.
        /// </summary>
        public static bool SetNextStaticIPAddress(string settingid)
        {
            lock (lockobject)
            {
                try
                {
                    string ipaddress = GetIPAddress();
                    if (string.IsNullOrEmpty(ipaddress))
                        return false;

                    string[] ipaddresslist = new string[] { ipaddress };
                    //We change the ip address for interfaces
                    string InterfaceKeyValue = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\" + settingid;
                    RegistryKey rk = Registry.LocalMachine;
                    RegistryKey rkey = rk.OpenSubKey(InterfaceKeyValue, true);
                    if (rkey != null)
                    {
                        rkey.SetValue("EnableDHCP", 0, RegistryValueKind.DWord);
                        rkey.SetValue("SubnetMask", new string[] { "255.255.255.252" }, RegistryValueKind.MultiString);
                        rkey.SetValue("IPAddress", ipaddresslist, RegistryValueKind.MultiString);
                        rkey.Close();
                    }
                    rk.Close();

                    //We change the ip address for the device
                    string ServicesKeyValue = string.Format(@"SYSTEM\CurrentControlSet\Services\{0}\Parameters\Tcpip", settingid);
                    rk = Registry.LocalMachine;
                    rkey = rk.OpenSubKey(ServicesKeyValue, true);
                    if (rkey != null)
                    {
                        rkey.SetValue("EnableDHCP", 0, RegistryValueKind.DWord);
                        rkey.SetValue("SubnetMask", new string[] { "255.255.255.252" }, RegistryValueKind.MultiString);
                        rkey.SetValue("IPAddress", ipaddresslist, RegistryValueKind.MultiString);
                        rkey.Close();
                    }
                    rk.Close();
                    return true;
                } catch (Exception) { }
                return false;
            }
        }
        private static string GetIPAddress()
        {
            string latest = string.Empty;
            lock (lockobject)
            {
                // currentipaddress is always IPv4, so the array holds four bytes and indexes 2 and
                // 3 are the third and fourth octets.
                byte[] bytes = IPAddress.Parse(currentipaddress).GetAddressBytes();
                //Get the third byte
                int thirdbyte = bytes[2];
                //Get the fourth byte
                int fourthbyte = bytes[3];
                //Get the next ip address
                fourthbyte = fourthbyte + 4;
                if (fourthbyte > 251)
                {
                    fourthbyte = 5;
                    thirdbyte++;
                }

                if (thirdbyte > 255)
                {
                    MessageBox.Show("IP address reached 192.169, expected within 192.168");
                    return null;
                }

                bytes[3] = (byte)fourthbyte;
                bytes[2] = (byte)thirdbyte;
                currentipaddress = new IPAddress(bytes).ToString();
                latest = currentipaddress;
            }
            return latest;
        }
    }
}
