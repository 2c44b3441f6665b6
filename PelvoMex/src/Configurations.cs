/*
 * Holds process-wide station settings as static state: endpoint tables, on-disk folder locations,
 * cached machine identifiers and a per-file-type table. Type initialization first runs
 * RestoreStationIdFile, which may rewrite the station id file, and then loads mStationInfo from
 * it. SharedFirmwarePath, StationDescriptor and the firmware paths read and write through that one
 * StationInfo object. Most folder properties rebuild their path under Moto.File.CommonStorageDir
 * on every access and create the folder if it is missing, while identifiers and firmware paths are
 * cached on first use. Initialize must run before FileTypeInfos has entries, and
 * UpdateStationIdFile persists setter changes.
 */
using System;
using System.Collections.Generic;
using IO = System.IO;

using IMoto;

namespace PelvoMex
{
    public static class Configurations
    {
        #region Constant
        /// <summary>
        /// Serial number value that GetDeviceCustomizationData and SetDeviceCustomizationData treat
        /// like an empty one, so both return an empty string for it.
        /// </summary>
        public const string UNKNOWN = "UNKNOWN";

        /// <summary>
        /// File name only; StationIdFile, RestoreStationIdFile and mStationInfo each join it to
        /// Moto.File.CommonStorageDir, so all three refer to the same encrypted file.
        /// </summary>
        const string STATION_ID = "StationId.enc";

        public const string IncompleteTag = "UnzipFailedTag.txt";

        public const long SMALL_FILE_SIZE = 102400000;      // 102.4MB
        #endregion

        #region Public static variables
        public static string BucketName { get; set; }

        public static string RegionName { get; set; }

        public static string AWSAccessKey { get; set; }

        public static string AWSSecretKey { get; set; }

        public static bool FirmwareSharingActive { get; set; } = false;

        /// <summary>
        /// Looks up the table for the current ServerType on every read, so changing ServerType
        /// switches every endpoint at once. A ServerType with no entry in mServerToEndpointUrls
        /// throws KeyNotFoundException. The returned dictionary is the shared instance, so changes
        /// to it affect all callers.
        /// </summary>
        public static Dictionary<string, string> EndPointURLs { get { return mServerToEndpointUrls[ServerType]; } }

        /// <summary>
        /// Returns the mSecureHostToGenerateSignedUrls dictionary itself, not a copy.
        /// </summary>
        public static Dictionary<string, string> SecureHostToGenerateSignedURLs { get { return mSecureHostToGenerateSignedUrls; } }

        /// <summary>
        /// Read by EndPointURLs on each access, so an assignment takes effect on the next lookup
        /// without any reload.
        /// </summary>
        public static RsdServerType ServerType = RsdServerType.Production;


        /// <summary>
        /// Static initializers run in textual order, so this one calls ModelImagePath during type
        /// initialization, which creates the DeviceImages folder. The key is that full path with
        /// its trailing separator. The listed names are lower case, so only lower-case file names
        /// match them.
        /// </summary>
        public static Dictionary<string, List<string>> DirectoryToExcludeFilesLookup = new Dictionary<string, List<string>>() {      // Must be lower case
            {ModelImagePath, new List<string>() {"defaultdevice.jpg", "disconnecteddevice.jpg", "unknowndevice.jpg"} },
        };
        #endregion

        #region Properties
        public static string SoftwareVersion
        {
            get { return Moto.App.Version; }
        }

        public static string StationIdFile
        {
            // Builds the same path that RestoreStationIdFile and mStationInfo use; unlike the
            // folder properties, it creates nothing.
            get { return IO.Path.Combine(Moto.File.CommonStorageDir, STATION_ID); }
        }

        public static string PhoneLogPath
        {
            get
            {
                // The trailing separator lets callers append file names directly. The path is
                // never cached: the folder is checked on every read, so if it is deleted at run
                // time the next read recreates it.
                string phoneLogsDir = IO.Path.Combine(Moto.File.CommonStorageDir, "PhoneFileLogs" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(phoneLogsDir))
                    IO.Directory.CreateDirectory(phoneLogsDir);

                return phoneLogsDir;
            }
        }

        public static string ErrorPhoneLogPath 
        {
            get
            {
                // Reading PhoneLogPath creates the parent folder first, so a single access creates
                // both PhoneFileLogs and its ErrorLogs subfolder.
                string errorLogsDir = IO.Path.Combine(PhoneLogPath, "ErrorLogs" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(errorLogsDir))
                    IO.Directory.CreateDirectory(errorLogsDir);

                return errorLogsDir;
            }
        }

        public static string MQSLogPath
        {
            get
            {
                // Same create-on-read pattern as PhoneLogPath, for the PhoneMQSLogs folder.
                string phoneLogsDir = IO.Path.Combine(Moto.File.CommonStorageDir, "PhoneMQSLogs" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(phoneLogsDir))
                    IO.Directory.CreateDirectory(phoneLogsDir);

                return phoneLogsDir;
            }
        }

        public static string ErrorMQSLogPath
        {
            get
            {
                // Like ErrorPhoneLogPath, one access creates both the PhoneMQSLogs folder and its
                // ErrorLogs subfolder.
                string errorLogsDir = IO.Path.Combine(MQSLogPath, "ErrorLogs" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(errorLogsDir))
                    IO.Directory.CreateDirectory(errorLogsDir);

                return errorLogsDir;
            }
        }

        public static string UpgradeMatrixPath
        {
            get
            {
                string upmDir = IO.Path.Combine(Moto.File.CommonStorageDir, "UpgradeMatrixes" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(upmDir))
                    IO.Directory.CreateDirectory(upmDir);

                return upmDir;
            }
        }

        public static string UpgradeMatrixBackupPath
        {
            get
            {
                // Nested under UpgradeMatrixPath, so UpgradeMatrixes and its Backup subfolder are
                // both created on first access.
                string backupDir = IO.Path.Combine(UpgradeMatrixPath, "Backup" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(backupDir))
                    IO.Directory.CreateDirectory(backupDir);

                return backupDir;
            }
        }

        public static string TriageMatrixPath
        {
            get
            {
                string tmDir = IO.Path.Combine(Moto.File.CommonStorageDir, "TriageMatrixes" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(tmDir))
                    IO.Directory.CreateDirectory(tmDir);

                return tmDir;
            }
        }

        public static string TriageMatrixBackupPath
        {
            get
            {
                // Nested under TriageMatrixPath in the same way as UpgradeMatrixBackupPath.
                string backupDir = IO.Path.Combine(TriageMatrixPath, "Backup" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(backupDir))
                    IO.Directory.CreateDirectory(backupDir);

                return backupDir;
            }
        }

        public static string AllMatrixPath
        {
            get
            {
                string tmDir = IO.Path.Combine(Moto.File.CommonStorageDir, "AllMatrices" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(tmDir))
                    IO.Directory.CreateDirectory(tmDir);

                return tmDir;
            }
        }

        public static string TriageRecipePath
        {
            get
            {
                string tDir = IO.Path.Combine(Moto.File.CommonStorageDir, "TriageRecipes" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(tDir))
                    IO.Directory.CreateDirectory(tDir);

                return tDir;
            }
        }

        public static string FirmwarePath0
        {
            get
            {
                // The value is cached after the first call and never re-read, so later changes to
                // the station file do not move it. An AlternateAppPath of the literal "no" means
                // the folder sits in CommonStorageDir; any other value is used as the root. Unlike
                // most paths here, the folder is not created.
                if (mFirmwarePath0 == string.Empty)
                    mFirmwarePath0 = IO.Path.Combine(mStationInfo.AlternateAppPath == "no" ? Moto.File.CommonStorageDir : mStationInfo.AlternateAppPath, "Firmwares" + IO.Path.DirectorySeparatorChar);

                return mFirmwarePath0;
            }
        }

        public static string FirmwarePath
        {
            get
            {
                // Copied from SharedFirmwarePath once and then cached, so setting
                // SharedFirmwarePath afterwards does not change this value. While the cache is
                // still empty, each read copies SharedFirmwarePath again.
                if (mFirmwarePath == string.Empty)
                {
                    mFirmwarePath = SharedFirmwarePath;
                    if (!IO.Directory.Exists(mFirmwarePath))
                        IO.Directory.CreateDirectory(mFirmwarePath);
                }

                return mFirmwarePath;
            }
        }

        public static string SharedFirmwarePath
        {
            get { return mStationInfo.SharedFirmwarePath; }
            // Trim is called on the value, so null throws NullReferenceException. The change lives
            // only in mStationInfo until UpdateStationIdFile writes it, and it does not reset the
            // cached FirmwarePath.
            set { mStationInfo.SharedFirmwarePath = value.Trim(); }
        }

        public static string SharedFirmwarePath0
        {
            get
            {
                // GetDirectoryName drops the last path segment. With no alternate root and a
                // CommonStorageDir of C:\Data\App, the result is C:\Data\SharedFirmwares\, beside
                // the storage folder. If CommonStorageDir ends with a separator, only that
                // separator is dropped and the folder lands inside it. The value is cached on
                // first read and the folder is not created.
                if (mSharedFirmwarePath0 == string.Empty)
                    mSharedFirmwarePath0 = IO.Path.Combine(mStationInfo.AlternateAppPath == "no" ? IO.Path.GetDirectoryName(Moto.File.CommonStorageDir) : mStationInfo.AlternateAppPath, "SharedFirmwares" + IO.Path.DirectorySeparatorChar);

                return mSharedFirmwarePath0;
            }
        }

        public static string TemporaryPath
        {
            get
            {
                string tempDir = IO.Path.Combine(Moto.File.CommonStorageDir, "Temp" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(tempDir))
                    IO.Directory.CreateDirectory(tempDir);

                return tempDir;
            }
        }

        public static string ModelImagePath
        {
            get
            {
                // This exact string, as computed at type initialization, is the key of
                // DirectoryToExcludeFilesLookup, so changing the folder name or separator handling
                // here changes that key too.
                string imagesDir = IO.Path.Combine(Moto.File.CommonStorageDir, "DeviceImages" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(imagesDir))
                    IO.Directory.CreateDirectory(imagesDir);

                return imagesDir;
            }
        }

        public static string ModelInfoPath
        {
            get
            {
                string modelInfoDir = IO.Path.Combine(Moto.File.CommonStorageDir, "ModelInfo" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(modelInfoDir))
                    IO.Directory.CreateDirectory(modelInfoDir);
                return modelInfoDir;
            }
        }

        public static string CustomizationPath
        {
            get
            {
                string customizationDir = IO.Path.Combine(Moto.File.CommonStorageDir, "Customizations" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(customizationDir))
                    IO.Directory.CreateDirectory(customizationDir);
                return customizationDir;
            }
        }

        public static string ConfigInfoPath
        {
            get
            {
                string configInfoDir = IO.Path.Combine(Moto.File.CommonStorageDir, "ConfigInfo" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(configInfoDir))
                    IO.Directory.CreateDirectory(configInfoDir);
                return configInfoDir;
            }
        }

        public static string CitFilesPath
        {
            get
            {
                string currDir = IO.Path.Combine(Moto.File.CommonStorageDir, "CitFiles" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(currDir))
                    IO.Directory.CreateDirectory(currDir);

                return currDir;
            }
        }

        public static string RFDefaultFilesPath
        {
            get
            {
                string currDir = IO.Path.Combine(Moto.File.CommonStorageDir, "RFDefaultFiles" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(currDir))
                    IO.Directory.CreateDirectory(currDir);

                return currDir;
            }
        }

        public static string CurrentDirectory
        {
            get
            {
                // Captured once from the process working directory with a separator appended;
                // later changes of the working directory are not reflected.
                if (mCurrentDir.Length == 0)
                    mCurrentDir = IO.Directory.GetCurrentDirectory() + IO.Path.DirectorySeparatorChar;

                return mCurrentDir;
            }
        }

        public static string FakeMacId
        {
            // Fixed value, not taken from Utilities.GetMacId as StationMacId is.
            get { return "5D9A1E"; }
        }

        public static string FirmwareDriveName
        {
            get
            {
                // Takes the first three characters of FirmwarePath and caches them; for example,
                // D:\Shared\Firmwares\ gives D:\. Reading this property also settles
                // FirmwarePath's own cache.
                if (mFirmwareDriveName.Length == 0)
                    mFirmwareDriveName = FirmwarePath.Substring(0, 3);

                return mFirmwareDriveName;
            }
        }

        public static string CfcRecipePath
        {
            get
            {
                string cfcRecipeDir = IO.Path.Combine(Moto.File.CommonStorageDir, "CfcRecipes" + IO.Path.DirectorySeparatorChar);
                if (!IO.Directory.Exists(cfcRecipeDir))
                    IO.Directory.CreateDirectory(cfcRecipeDir);
                return cfcRecipeDir;
            }
        }

        public static string StationMacId
        {
            get
            {
                // Cached after the first non-empty result from Utilities.GetMacId. An empty result
                // leaves the cache empty, so the next read calls it again.
                if (mMacId == string.Empty)
                    mMacId = Utilities.GetMacId();

                return mMacId;
            }
        }

        public static StationDescriptor StationDescriptor
        {
            get
            {
                // Built from the station id in the file and the current machine name only while
                // the cached value equals StationDescriptor.Empty. After that, the cached
                // descriptor is returned even if the station file changes.
                if (mStationDescriptor.Equals(StationDescriptor.Empty))
                    mStationDescriptor = new StationDescriptor(mStationInfo.StationId, Environment.MachineName);

                return mStationDescriptor;
            }
            set
            {
                // Writes value.ToString() into mStationInfo, which marks itself changed only if
                // the text differs. Nothing is saved until UpdateStationIdFile runs.
                mStationInfo.StationId = value.ToString();
                Configurations.mStationDescriptor = value;
            }
        }

        public static string StationHardwareId
        {
            get
            {
                // mHardwareId must stay declared before mRestored. RestoreStationIdFile constructs
                // a StationInfo, whose property initializer reads this getter during type
                // initialization, and it relies on mHardwareId already holding string.Empty.
                if (mHardwareId == string.Empty)
                    mHardwareId = Utilities.GetHwId();

                return mHardwareId;
            }
        }

        /// <summary>
        /// Raw text from the station file, "no" by default; callers compare the string themselves.
        /// </summary>
        public static string SupportingLegacyDevices
        {
            get { return mStationInfo.SupportLegacyDevices; }
        }

        public static string KeepFirmwares
        {
            get { return mStationInfo.KeepFirmwares; }
        }

        public static Dictionary<string, FileTypeInfo> FileTypeInfos
        {
            get
            {
                // Empty until Initialize runs. The live dictionary is returned, so a later
                // Initialize call changes what holders of this reference see.
                return mFileTypeToFileTypeInfo;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns the per-device folder under CustomizationPath only if it already exists,
        /// otherwise an empty string; null, empty and UNKNOWN serial numbers also give an empty
        /// string. Reading CustomizationPath creates the parent folder as a side effect.
        /// </summary>
        public static string GetDeviceCustomizationData(string serialNumber)
        {
            string result = string.Empty;

            if (serialNumber != null && serialNumber != string.Empty && serialNumber != UNKNOWN)
            {
                string customizationPath = IO.Path.Combine(CustomizationPath, serialNumber);
                if (IO.Directory.Exists(customizationPath))
                    result = customizationPath;
            }

            return result;
        }

        /// <summary>
        /// Same checks as GetDeviceCustomizationData, but creates the per-device folder when it is
        /// missing, so a valid serial number yields the path even on first use.
        /// </summary>
        public static string SetDeviceCustomizationData(string serialNumber)
        {
            string result = string.Empty;

            if (serialNumber != null && serialNumber != string.Empty && serialNumber != UNKNOWN)
            {
                string customizationPath = IO.Path.Combine(CustomizationPath, serialNumber);
                if (!IO.Directory.Exists(customizationPath))
                    IO.Directory.CreateDirectory(customizationPath);

                result = customizationPath;
            }

            return result;
        }
        #endregion

        #region Initialization related methods
        public static void Initialize()
        {
            // Clearing first lets Initialize be called again without Add throwing on duplicate
            // keys. Each directory argument comes from a folder property, so Initialize also
            // creates those folders and, through FirmwarePath, sets the cached firmware path. It
            // should therefore run after SharedFirmwarePath holds the wanted value.
            mFileTypeToFileTypeInfo.Clear();
            mFileTypeToFileTypeInfo.Add("CFCFILE",
                                        new FileTypeInfo(CfcRecipePath, false, true,
                                        false, 118000,
                                        ".xml"));

            mFileTypeToFileTypeInfo.Add("FASTBOOTFILE",
                                         new FileTypeInfo(FirmwarePath, true, true,
                                         false, 0,
                                         string.Empty));

            // The only entry with an empty directory argument.
            mFileTypeToFileTypeInfo.Add("XMLFILE",
                                        new FileTypeInfo(string.Empty, false, false,
                                        false, 1000,
                                        ".xml"));

            mFileTypeToFileTypeInfo.Add("BOOTLOADERFILE",
                                        new FileTypeInfo(FirmwarePath, true, true,
                                        false, 0,
                                        string.Empty));

            mFileTypeToFileTypeInfo.Add("CFILE",
                                        new FileTypeInfo(TriageRecipePath, false, false,
                                        true, 140000,
                                        ".json"));

            // When more than one extension applies, they are given as a semicolon-separated list.
            mFileTypeToFileTypeInfo.Add("DEVICEIMAGEFILE",
                                        new FileTypeInfo(ModelImagePath, false, true,
                                        false, 44000,
                                        ".jpg;.png"));

            mFileTypeToFileTypeInfo.Add("DEVICECONFIGFILE",
                                                     new FileTypeInfo(ModelInfoPath, false, false,
                                                     false, 11000,
                                                     ".json"));

            mFileTypeToFileTypeInfo.Add("RFDEFAULTFILE",
                                        new FileTypeInfo(RFDefaultFilesPath, false, false,
                                        false, 150000,
                                        ".def_zip"));
        }

        public static void UpdateStationIdFile()
        {
            // Writes only if mStationInfo has pending changes, as StationInfo.UpdateStationIdFile
            // decides.
            mStationInfo.UpdateStationIdFile();
        }
        #endregion 

        #region Privates
        /// <summary>
        /// Returns false when the file is missing, has no station id, or its rewrite fails, and
        /// true otherwise. It runs once, from the initializer of mRestored, before mStationInfo is
        /// loaded, so mStationInfo reads the rewritten file.
        /// </summary>
        static bool RestoreStationIdFile()
        {
            string stationIdFile = IO.Path.Combine(Moto.File.CommonStorageDir, STATION_ID);
            if (!IO.File.Exists(stationIdFile))
                return false;

            StationInfo stationInfo = new StationInfo(stationIdFile);

            // An empty station id covers both empty decrypted content and a missing second field.
            // The file is deleted so that mStationInfo starts from StationInfo's defaults.
            if (stationInfo.StationId == String.Empty)
            {
                Moto.Log.Error(TAG, string.Format("File {0} was corrupted. Cannot retrieve stationId - deleting it...", stationIdFile));
                try
                {
                    // StationInfo writes the file as Hidden and ReadOnly, and File.Delete fails on
                    // a read-only file, so the attributes are reset first.
                    IO.File.SetAttributes(stationIdFile, IO.FileAttributes.Normal);
                    IO.File.Delete(stationIdFile);
                }
                catch (Exception ex)
                {
                    Moto.Log.Error(TAG, "Exception - errMsg: " + ex.Message);
                    Moto.Log.Debug(TAG, ex.StackTrace);
                }
                return false;
            }

            bool result = true;

            // Any version other than 1.0.0, including a missing one, triggers a rewrite. Only
            // StationId and Version are copied from the old StationInfo; every other field of the
            // rewritten file comes from newStationInfo, which is built after the old file was
            // deleted.
            if (stationInfo.Version != "1.0.0")
            {
                try
                {
                    IO.File.SetAttributes(stationIdFile, IO.FileAttributes.Normal);
                    IO.File.Delete(stationIdFile);

                    StationInfo newStationInfo = new StationInfo(stationIdFile);
                    newStationInfo.StationId = stationInfo.StationId;
                    newStationInfo.Version = "1.0.0";
                    // Setting StationId and Version marks newStationInfo as changed, so this call
                    // does write the file.
                    newStationInfo.UpdateStationIdFile();
                }
                catch (System.Exception ex)
                {
                    Moto.Log.Error(TAG, "Exception - errMsg: " + ex.Message);
                    Moto.Log.Debug(TAG, ex.StackTrace);
                    result = false;
                }
            }

            return result;
        }

        static string TAG
        {
            get { return "PelvoMex.Configurations"; }
        }

        #region Variables
        /// <summary>
        /// Lazily filled caches. string.Empty means not yet computed, so each getter retries until
        /// it gets a non-empty value.
        /// </summary>
        static string mCurrentDir = string.Empty;
        static string mFirmwareDriveName = string.Empty;
        static string mMacId = string.Empty;
        /// <summary>
        /// Compared with StationDescriptor.Empty in the getter to detect the unset state.
        /// </summary>
        static StationDescriptor mStationDescriptor = StationDescriptor.Empty;
        static string mHardwareId = string.Empty;
        static string mFirmwarePath = string.Empty;
        static string mFirmwarePath0 = string.Empty;
        static string mSharedFirmwarePath0 = string.Empty;

        /// <summary>
        /// Filled by Initialize and exposed as FileTypeInfos.
        /// </summary>
        static Dictionary<string, FileTypeInfo> mFileTypeToFileTypeInfo = new Dictionary<string, FileTypeInfo>();

        /// <summary>
        /// Static initializers run in textual order, so RestoreStationIdFile runs after mHardwareId
        /// is set to empty and before mStationInfo loads the file.
        /// </summary>
        static bool mRestored = RestoreStationIdFile();

        /// <summary>
        /// Loaded after the restore step above, from the same path. This single StationInfo backs
        /// SharedFirmwarePath, StationDescriptor, the firmware path properties and
        /// UpdateStationIdFile.
        /// </summary>
        static StationInfo mStationInfo = new StationInfo(IO.Path.Combine(Moto.File.CommonStorageDir, STATION_ID));
        #endregion

        #region Contanst
        /// <summary>
        /// Both tables have the same keys, so switching ServerType never loses a lookup key; token
        /// keys are SOATokenType member names obtained through ToString. A new RsdServerType value
        /// needs its own table here before EndPointURLs can be read with it.
        /// </summary>
        static Dictionary<RsdServerType, Dictionary<string, string>> mServerToEndpointUrls = new Dictionary<RsdServerType, Dictionary<string, string>>()
        {
            {
                RsdServerType.Production, new Dictionary<string, string>
                {
                    {"Ping", @"https://gateway.example/SRPPing"},
                    {"Login", @"https://gateway.example/SRPLogin"},
                    {"ClientVersionVerification", @"https://gateway.example/SRPClientVersionVerification"},
                    {"DeviceImageDownload", @"https://gateway.example/SRPDeviceImageDownload"},
                    {"GetFileURL", @"https://gateway.example/SRPGetFileURL"},
                    {"UpgradeMatrixVerification", @"https://gateway.example/SRPUpgradeMatrixVerification"},
                    {"TriageMatrixVerification", @"https://gateway.example/SRPTriageMatrixVerification"},
                    {"AllMatrixVerification", @"https://gateway.example/SRPMSAllCarrierMatrixVerificationService"},
                    {"LogFileUpload", @"https://gateway.example/SRPLogFileUpload"},
                    {"LogUploadRealTime", @"https://gateway.example/SRPRepairLogUploadRealTimeService"},
                    {"GenerateSignedURL", @"https://gateway.example/SRPGenerateSignedURL"},
                    {SOATokenType.Device_Info.ToString(), @"https://gateway.example/EtokenGenerate/SOA-DEVICE_INFO" },
                    {SOATokenType.SameSN.ToString()     , @"https://gateway.example/EtokenGenerate/SOA-SAMESN" },
                    {SOATokenType.Machine_Info.ToString(), @"https://gateway.example/EtokenGenerate/SOA-MOTO_MACHINE_INFO" },
                    {SOATokenType.SWAP.ToString()       , @"https://gateway.example/EtokenGenerate/SOA-SWAP" },
                    {SOATokenType.SNValidate.ToString() , @"https://gateway.example/EtokenGenerate/SOA-SNVALIDATE" },
                    {SOATokenType.Sync.ToString()       , @"https://gateway.example/EtokenGenerate/SOA-SYNC" },
                    {SOATokenType.Duel_SN.ToString()    , @"https://gateway.example/EtokenGenerate/SOA-DUALSN" }
                }
            },
            {
                RsdServerType.Development, new Dictionary<string, string>
                {
                    {"Ping", @"https://gateway-test.example/SRPPing"},
                    {"Login", @"https://gateway-test.example/SRPLogin"},
                    {"ClientVersionVerification", @"https://gateway-test.example/SRPClientVersionVerification"},
                    {"DeviceImageDownload", @"https://gateway-test.example/SRPDeviceImageDownload"},
                    {"GetFileURL", @"https://gateway-test.example/SRPGetFileURL"},
                    {"UpgradeMatrixVerification", @"https://gateway-test.example/SRPUpgradeMatrixVerification"},
                    {"TriageMatrixVerification", @"https://gateway-test.example/SRPTriageMatrixVerification"},
                    {"AllMatrixVerification", @"https://gateway-test.example/SRPMSAllCarrierMatrixVerificationService"},
                    {"LogFileUpload", @"https://gateway-test.example/SRPLogFileUpload"},
                    {"LogUploadRealTime", @"https://gateway-test.example/SRPRepairLogUploadRealTimeService"},
                    {"GenerateSignedURL", @"https://gateway-test.example/SRPGenerateSignedURL"},
                    {SOATokenType.Device_Info.ToString(), @"https://gateway-test.example/EtokenGenerate/SOA-DEVICE_INFO" },
                    {SOATokenType.SameSN.ToString(), @"https://gateway-test.example/EtokenGenerate/SOA-SAMESN" },
                    {SOATokenType.Machine_Info.ToString(), @"https://gateway-test.example/EtokenGenerate/SOA-MOTO_MACHINE_INFO" },
                    {SOATokenType.SWAP.ToString(), @"https://gateway-test.example/EtokenGenerate/SOA-SWAP" },
                    {SOATokenType.SNValidate.ToString(), @"https://gateway-test.example/EtokenGenerate/SOA-SNVALIDATE" },
                    {SOATokenType.Sync.ToString(), @"https://gateway-test.example/EtokenGenerate/SOA-SYNC" },
                    {SOATokenType.Duel_SN.ToString(), @"https://gateway-test.example/EtokenGenerate/SOA-DUALSN" }
                }
            },
        };

        /// <summary>
        /// Keys are host names. Each value equals the GenerateSignedURL entry of the Production or
        /// Development table, so both places must change together.
        /// </summary>
        static Dictionary<string, string> mSecureHostToGenerateSignedUrls = new Dictionary<string, string>()
        {
            {"secure.example", "https://gateway.example/SRPGenerateSignedURL"},
            {"secure-test.example", "https://gateway-test.example/SRPGenerateSignedURL"},
        };
        #endregion
        #endregion
    }
}
