using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace PelvoMex
{
    /// <summary>
    /// File, folder, station and text helpers of the back end.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The name under which the program's own settings (IAppOptions cache of "motoservice")
        /// keep the key of AesEncryptFile/AesDecryptFile, base64. The key is made at random the
        /// first time a file is encrypted.
        /// </summary>
        public const string FILE_KEY_SETTING = "FileKey";

        /// <summary>
        /// Reads a file written by AesEncryptFile: AES-256-CBC, PKCS7, the 16-byte IV first.
        /// Returns an empty string when the file is missing or cannot be decrypted.
        /// </summary>
        public static string AesDecryptFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    return string.Empty;
                }
                byte[] data = File.ReadAllBytes(filePath);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = FileKey();
                    aes.IV = data.Take(16).ToArray();
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Cannot decrypt {0}: {1}", filePath, ex.Message));
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes text encrypted (see AesDecryptFile) and gives the file the attributes.
        /// </summary>
        public static void AesEncryptFile(string filePath, string text, FileAttributes attributes)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = FileKey();
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                if (File.Exists(filePath))
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                }
                File.WriteAllBytes(filePath, aes.IV.Concat(cipher).ToArray());
                File.SetAttributes(filePath, attributes);
            }
        }

        private static byte[] FileKey()
        {
            lock (sKeyLock)
            {
                IMoto.ICache settings = Moto.AppOptions.Cache;
                string key = settings.Read(FILE_KEY_SETTING, string.Empty);
                if (key == string.Empty)
                {
                    byte[] bytes = new byte[32];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(bytes);
                    }
                    key = System.Convert.ToBase64String(bytes);
                    settings.Store(FILE_KEY_SETTING, key);
                }
                return System.Convert.FromBase64String(key);
            }
        }

        /// <summary>
        /// Splits the text at the separator into trimmed, non-empty items.
        /// </summary>
        public static void CreateList(string text, char separator, out List<string> list)
        {
            list = (text ?? string.Empty).Split(separator).Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
        }

        /// <summary>
        /// Deletes the folder with everything in it, read-only files included; returns the bytes freed.
        /// </summary>
        public static long DeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return 0;
            }
            long size = GetDirectorySize(path);
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(path, true);
            return size;
        }

        public static long GetDirectorySize(string path)
        {
            if (!Directory.Exists(path))
            {
                return 0;
            }
            return Directory.GetFiles(path, "*", SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length);
        }

        /// <summary>
        /// The free bytes of the volume the path lies on (the mounted drive whose root is the
        /// longest start of the full path).
        /// </summary>
        public static long GetFreeDiskSpace(string path)
        {
            string fullPath = Path.GetFullPath(path);
            DriveInfo drive = DriveInfo.GetDrives()
                .Where(d => d.IsReady && fullPath.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
            return drive == null ? 0 : drive.AvailableFreeSpace;
        }

        /// <summary>
        /// The country named in a carrier name ("Retail Brazil" gives "Brazil"), by the English
        /// region names the system knows; empty when none is named.
        /// </summary>
        public static string GetCountryFromCarrierName(string carrierName)
        {
            string name = carrierName ?? string.Empty;
            return Countries().Where(country => name.IndexOf(country, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderByDescending(country => country.Length).FirstOrDefault() ?? string.Empty;
        }

        private static List<string> Countries()
        {
            if (sCountries == null)
            {
                var names = new HashSet<string>();
                foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                {
                    try
                    {
                        names.Add(new RegionInfo(culture.Name).EnglishName);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                sCountries = names.ToList();
            }
            return sCountries;
        }

        /// <summary>
        /// For firmware and bootloader folders while firmware sharing is active: the sibling
        /// application's firmware folder when it already holds the item, to copy it from there;
        /// otherwise empty (the item is downloaded).
        /// </summary>
        public static string GetExternalPeerFolder(string fileName, string fileType)
        {
            if (!Configurations.FirmwareSharingActive || (fileType != "FASTBOOTFILE" && fileType != "BOOTLOADERFILE"))
            {
                return string.Empty;
            }
            string peerFolder = SharingClient.Instance.FirmwarePath;
            string item = Path.Combine(peerFolder, Path.GetFileName(fileName));
            return Directory.Exists(item) || File.Exists(item) ? peerFolder : string.Empty;
        }

        public static string GetHardwareInfo()
        {
            return string.Format("{0} processors, {1}-bit", Environment.ProcessorCount, Environment.Is64BitOperatingSystem ? 64 : 32);
        }

        public static string GetOSInfo()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// The station's hardware id: the MD5 of its MAC id and machine name.
        /// </summary>
        public static string GetHwId()
        {
            return GetMD5Hash(GetMacId() + Environment.MachineName).ToUpperInvariant();
        }

        /// <summary>
        /// The MAC address of the first network interface that has one, in hex.
        /// </summary>
        public static string GetMacId()
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] address = nic.GetPhysicalAddress().GetAddressBytes();
                if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && address.Length > 0 && address.Any(b => b != 0))
                {
                    return BitConverter.ToString(address).Replace("-", string.Empty);
                }
            }
            return "000000000000";
        }

        /// <summary>
        /// MD5 of the text's UTF-8 bytes, 32 lower-case hex digits.
        /// </summary>
        public static string GetMD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// True when this version differs from the one stored as "CurrentSWVersion" in the settings.
        /// </summary>
        public static bool IsSoftwareUpdated()
        {
            return Moto.AppOptions.Cache.Read("CurrentSWVersion", string.Empty) != Configurations.SoftwareVersion;
        }

        public static void MoveDirectory(string source, string destination)
        {
            Directory.Move(source, destination);
        }

        /// <summary>
        /// Moves the file, replacing one at the destination.
        /// </summary>
        public static void MoveFile(string source, string destination)
        {
            if (File.Exists(destination))
            {
                File.SetAttributes(destination, FileAttributes.Normal);
                File.Delete(destination);
            }
            File.Move(source, destination);
        }

        /// <summary>
        /// Moves the files of a folder into another; an existing file is replaced only when overwrite is set.
        /// </summary>
        public static void MoveFiles(string sourceDir, string destinationDir, bool overwrite)
        {
            if (!Directory.Exists(sourceDir))
            {
                return;
            }
            Directory.CreateDirectory(destinationDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string destination = Path.Combine(destinationDir, Path.GetFileName(file));
                if (overwrite || !File.Exists(destination))
                {
                    MoveFile(file, destination);
                }
            }
        }

        private static readonly object sKeyLock = new object();
        private static List<string> sCountries;

        private static string TAG { get { return typeof(Utilities).FullName; } }
    }
}
