using System;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace CfcNexTest.Hardware
{
    /// <summary>
    /// Reads and writes registry values under LocalMachine
    /// </summary>
    internal sealed class RegistryHelper
    {
        /// <summary>
        /// Read old registry under LocalMachine
        /// </summary>
        /// <param name="regpath">path in the registry</param>
        /// <param name="item">key</param>
        /// <returns>string generated from the binary or value of the field</returns>
        public static string ReadRegistryItem(string regpath, string item)
        {
            return ReadRegistryItem(regpath, item, null);
        }
        /// <summary>
        /// Read old registry under LocalMachine
        /// </summary>
        /// <param name="regpath">path in the registry</param>
        /// <param name="item">key</param>
        /// <param name="defaultValue">value to use if the field is empty</param>
        /// <returns>string generated from the binary or value of the field</returns>
        public static string ReadRegistryItem(string regpath, string item, string defaultValue)
        {
            // The default is returned when the key is missing, the item is absent, or anything
            // throws, because the catch swallows all errors.
            string regvalue = defaultValue;
            RegistryKey localMachineRegKey = null;
            try
            {
                localMachineRegKey = Registry.LocalMachine;
                RegistryKey openedKey = localMachineRegKey.OpenSubKey(regpath);
                if (openedKey != null)
                {
                    object regitemvalue = openedKey.GetValue(item, defaultValue);
                    if (regitemvalue != null)
                    {
                        // If the item is missing, GetValue returns the non-null default, and
                        // GetValueKind then throws; the catch keeps the default in regvalue, so
                        // the result is still the default.
                        RegistryValueKind regkind = openedKey.GetValueKind(item);
                        if (regkind == RegistryValueKind.Binary)
                        {
                            StringBuilder hexString = new StringBuilder("");
                            byte[] byteArray = (byte[])regitemvalue;
                            foreach (byte b in byteArray)
                            {
                                // Binary values become uppercase hex with two digits per byte and
                                // no separators, for example bytes 0x0A 0xFF become "0AFF".
                                hexString.Append(String.Format("{0:X2}", b));
                            }
                            regvalue = hexString.ToString();
                        }
                        else
                        {
                            regvalue = regitemvalue.ToString();
                        }
                    }
                    openedKey.Close();
                }
                localMachineRegKey.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                if ( localMachineRegKey != null)
                {
                    // Closes the LocalMachine key a second time after the close on the normal
                    // path.
                    localMachineRegKey.Close();
                }
            }
            
            return regvalue;
        }


        /// <summary>
        /// write old registry under LocalMachine
        /// </summary>
        /// <param name="regpath">path in the registry</param>
        /// <param name="item">key</param>
        public static void WriteRegistryItem(string regpath, string item, object value, RegistryValueKind kind)
        {
            RegistryKey localMachineRegKey = Registry.LocalMachine;
            // Opened writable; if the subkey does not exist, nothing is created and the call does
            // nothing. Exceptions such as denied access are not caught and reach the caller.
            RegistryKey openedKey = localMachineRegKey.OpenSubKey(regpath, true);
            if (openedKey != null)
            {
                openedKey.SetValue(item, value, kind);
                openedKey.Close();
            }
            localMachineRegKey.Close();
        }

        /// <summary>
        /// Gives everyone full control of a key under LocalMachine and its subkeys, so that a
        /// process without administrator rights can write it later. A missing key is left alone.
        /// </summary>
        /// <param name="regpath">path in the registry</param>
        public static void GrantAllAccessPermission(string regpath)
        {
            using (RegistryKey openedKey = Registry.LocalMachine.OpenSubKey(regpath, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.ChangePermissions | RegistryRights.ReadKey))
            {
                if (openedKey == null)
                {
                    return;
                }
                RegistrySecurity security = openedKey.GetAccessControl();
                security.AddAccessRule(new RegistryAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), RegistryRights.FullControl,
                    InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
                openedKey.SetAccessControl(security);
            }
        }
    }
}
