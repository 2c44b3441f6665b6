/*
 * Process-wide singleton that resolves local folders for application data and firmware, reads
 * station settings, and decides which firmware files are needed. The firmware list comes from
 * encrypted matrix files, keeping fastboot and bootloader step files only from recipes whose use
 * case is allowed by an encrypted entry in options.json. AppDataPath, FirmwarePath, the firmware
 * list and the server type are each computed on first access and cached, so later changes to the
 * options file or matrices are not picked up by the same instance. The constructor reads station
 * info from a file under AppDataPath, so that path is resolved before anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelvoMex
{
    public class SharingClient
    {
        public const String RSD_PRODUCTION_SERVER = "Production";

        /// <summary>
        /// Null until the first IsFirmWareNeeded call fills it.
        /// </summary>
        private List<String> mFirmwareList;

        /// <summary>
        /// Combines the parent directory of Moto.File.CommonStorageDir with the "smarttool" folder,
        /// computing it only while the cached field is still empty.
        /// </summary>
        public String AppDataPath
        {
            get
            {
                if (String.Empty.Equals(mAppDataPath))
                {
                    String commonStoragePath = System.IO.Path.GetDirectoryName(Moto.File.CommonStorageDir);
                    mAppDataPath = System.IO.Path.Combine(commonStoragePath, APP_DATA_FOLDER);
                }
                return mAppDataPath;
            }
        }

        private String mAppDataPath = String.Empty;

        private static SharingClient sThis;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static SharingClient Instance
        {
            get
            {
                if (sThis == null)
                {
                    sThis = new SharingClient();
                }
                return sThis;
            }
        }

        /// <summary>
        /// True when station info gives a shared firmware path other than the empty string.
        /// </summary>
        public bool FirmwareSharingSupported
        {
            get
            {
                return SharedFirmwarePath != String.Empty;
            }
        }

        /// <summary>
        /// A station AlternateAppPath of "no" means AppDataPath is the base; any other value is
        /// used as the base, and "XmlFirmwares" is appended once and cached.
        /// </summary>
        public String FirmwarePath
        {
            get
            {
                if (String.Empty.Equals(mFirmwarePath))
                {
                    String tmpPath = mStationInfo.AlternateAppPath == "no" ? AppDataPath : mStationInfo.AlternateAppPath;
                    mFirmwarePath = System.IO.Path.Combine(tmpPath, FIRMWARE_FOLDER);
                }
                return mFirmwarePath;
            }
        }

        public string SharedFirmwarePath
        {
            get
            {
                return mStationInfo.SharedFirmwarePath;
            }
        }

        public string KeepFirmwares
        {
            get { return mStationInfo.KeepFirmwares; }
        }

        String mFirmwarePath = String.Empty;

        StationInfo mStationInfo;

        const string STATION_ID = "StationId.enc";

        const string APP_DATA_FOLDER = "smarttool";
        const string MATRIX_FOLDER = "Matrices";
        const string FIRMWARE_FOLDER = "XmlFirmwares";

        const string OPTIONS_FILE = "options.json";

        const string ALLOWED_USECASES = "UseCases";
        const string FASTBOOT_TYPE = "FASTBOOTFILE";
        const string BOOTLOADER_TYPE = "BOOTLOADERFILE";

        const string RSD_SERVER_TYPE = "RsdServerType";

        const char USECASES_SEPARATOR = ';';

        /// <summary>
        /// Private, so only Instance creates it; reading AppDataPath here triggers its lazy
        /// computation.
        /// </summary>
        private SharingClient()
        {
            mStationInfo = new StationInfo(System.IO.Path.Combine(AppDataPath, STATION_ID));
        }

        /// <summary>
        /// Returns an empty list when the options file or its UseCases key is missing; otherwise
        /// the decrypted text is split on ';' and lowercased, e.g. "Flash;Repair" gives "flash" and
        /// "repair".
        /// </summary>
        private List<String> GetAllowedUsecases()
        {
            List<String> allowedUsecases = new List<String>();

            String cfgFile = System.IO.Path.Combine(AppDataPath, OPTIONS_FILE);
            if (System.IO.File.Exists(cfgFile))
            {
                String jsonString = Moto.File.ReadText(cfgFile);
                Dictionary<String, Object> userSettings = Moto.Serialize.LoadString<Dictionary<String, Object>>(jsonString);

                if (userSettings.ContainsKey(ALLOWED_USECASES))
                {
                    var cypheredUseCases = (String)userSettings[ALLOWED_USECASES];
                    var plainUserCases = Moto.Security.DecryptString(cypheredUseCases);
                    var parsedUseCases = plainUserCases.Split(USECASES_SEPARATOR);

                    // make case insensitive
                    for (int i = 0; i < parsedUseCases.Length; i++)
                    {
                        parsedUseCases[i] = parsedUseCases[i].ToLower();
                    }

                    allowedUsecases = new List<String>(parsedUseCases);
                }
            }

            return allowedUsecases;
        }

        /// <summary>
        /// Returns an empty list when the Matrices folder is missing; otherwise every *.json.msu
        /// file is decrypted and read.
        /// </summary>
        private List<String> GetFirmwareList()
        {
            List<String> firmwareList = new List<string>();

            var matricesPath = System.IO.Path.Combine(AppDataPath, MATRIX_FOLDER); // RSD tool default path to the stored matrix

            if (System.IO.Directory.Exists(matricesPath))
            {
                var allowedUsecases = GetAllowedUsecases();

                var files = System.IO.Directory.GetFiles(matricesPath, "*.json.msu");
                foreach (var file in files)
                {
                    // Decryption sits outside the try, so its exceptions are not caught here,
                    // while a matrix that fails to load or walk is logged and skipped.
                    var plainMatrix = MatrixHandler.DecryptMatrix(file);
                    try
                    {
                        var matrixDef = Moto.Serialize.LoadString<MatrixDef>(plainMatrix);

                        foreach (var model in matrixDef.phoneModels)
                        {
                            foreach (var recipe in model.recipes)
                            {
                                // Use cases are compared in lower case to match the lowercased
                                // allowed list.
                                if (allowedUsecases.Contains(recipe.usecase.ToLower()))
                                {
                                    foreach (var step in recipe.steps)
                                    {
                                        if (step.type == FASTBOOT_TYPE || step.type == BOOTLOADER_TYPE)
                                        {
                                            // Names are trimmed and deduplicated across all
                                            // matrices.
                                            String name = step.fileName.Trim();
                                            if (!firmwareList.Contains(name))
                                            {
                                                firmwareList.Add(name);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Moto.Log.Error(TAG, $"Exception error message: {ex.Message}");
                        Moto.Log.Debug(TAG, ex.StackTrace);
                    }
                }
            }

            return firmwareList;
        }

        /// <summary>
        /// Matches are exact and case-sensitive against the trimmed file names collected from the
        /// matrices.
        /// </summary>
        public bool IsFirmWareNeeded(String name)
        {
            if (mFirmwareList == null)
            {
                mFirmwareList = GetFirmwareList();
            }
            return mFirmwareList.Contains(name);
        }

        public String RsdServerType
        {
            get
            {
                if (mServerType == null)
                {
                    mServerType = GetServerType();
                }
                return mServerType;
            }
        }
        private String mServerType;

        /// <summary>
        /// Returns "Production" unless the options file has an RsdServerType entry, whose value is
        /// then used instead.
        /// </summary>
        private String GetServerType()
        {
            String result = RSD_PRODUCTION_SERVER;

            /// by default RSD tool uses Production environment
            /// for testing porpoise we can use Staging environment
            var cfgFile = System.IO.Path.Combine(AppDataPath, OPTIONS_FILE);
            if (System.IO.File.Exists(cfgFile))
            {
                var jsonString = Moto.File.ReadText(cfgFile);
                var userSettings = Moto.Serialize.LoadString<Dictionary<string, object>>(jsonString);
                if (userSettings.ContainsKey(RSD_SERVER_TYPE))
                {
                    result = (String)userSettings[RSD_SERVER_TYPE];
                }
            }

            return result;
        }

        private string TAG
        {
            get
            {
                return GetType().FullName;
            }
        }
    }
}
