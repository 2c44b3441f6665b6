using Microsoft.Win32;

namespace Read64bitRegistryFrom32bitApp
{
    /// <summary>
    /// Registry hives, by their predefined handle values.
    /// </summary>
    public enum RegHive : uint
    {
        HKEY_LOCAL_MACHINE = 0x80000002
    }

    /// <summary>
    /// Reads registry values from the 32-bit or the 64-bit view, whichever bitness the process has.
    /// </summary>
    public static class RegistryWOW6432
    {
        /// <summary>
        /// The value from the 32-bit registry view as text, or null when the key or value is absent.
        /// </summary>
        public static string GetRegKey32(RegHive hive, string keyName, string valueName)
        {
            return GetRegKey(hive, RegistryView.Registry32, keyName, valueName);
        }

        /// <summary>
        /// The value from the 64-bit registry view as text, or null when the key or value is absent.
        /// </summary>
        public static string GetRegKey64(RegHive hive, string keyName, string valueName)
        {
            return GetRegKey(hive, RegistryView.Registry64, keyName, valueName);
        }

        private static string GetRegKey(RegHive hive, RegistryView view, string keyName, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(ToRegistryHive(hive), view))
            using (RegistryKey key = baseKey.OpenSubKey(keyName))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
        }

        private static RegistryHive ToRegistryHive(RegHive hive)
        {
            return (RegistryHive)unchecked((int)hive);
        }
    }
}
