/*
 * Handles login for one station and runs its start-up update pass against the remote service
 * reached through SrpOperation. UserLogin authenticates and logs in again with an empty station id
 * when the shop has changed. It turns the returned capability string into AllowedUseCases, kept in
 * a fixed preferred order, and may rewrite the stored station descriptor. CheckForUpdate then
 * clears temporary installers, uploads logs in the background, may offer a client software update,
 * refreshes triage and upgrade matrices, checks disk space, and downloads or copies data files.
 * Progress reaches mPostMessage subscribers as UPDATES_STATUS messages. A cache keeps the date of
 * the first skipped prompt so that skipping stops once seven days have passed.
 */
using IMoto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace PelvoMex
{
    /// <summary>
    /// Holds one user's session state: the service client, the allowed use cases and the
    /// login-change flag. UserName is static, so the most recently constructed instance sets it for
    /// every reader.
    /// </summary>
    public class AccountHandler
    {
        /// <summary>
        /// Status texts sent as the payload of UPDATES_STATUS PostMessage events; subscribers see
        /// these exact strings.
        /// </summary>
        private const string STARTING = "Starting...";
        private const string COMPLETED = "Completed";
        private const string UPLOAD_REPAIR_LOGS_COMPLETED = "Uploaded repair log files";
        private const string UPLOAD_MQS_LOGS_COMPLETED = "Uploaded MQS log files";
        private const string FALIED_TO_UPLOAD_REPAIR_LOGS = "Failed to upload repair log files";
        private const string FALIED_TO_UPLOAD_MQS_LOGS = "Failed to upload MQS log files";
        private const string FAILED_TO_GET_LATEST_VERSION = "Failed to get latest software version";
        private const string DOWNLOAD_LATEST_VERSION = "Downloading the latest version of MotoService...";
        private const string FAILED_TO_DOWNLOAD_LATEST_VERSION = "Failed to download the latest version of MotoService";
        private const string INSTALL_LATEST_VERSION = "Installing the latest version of MotoService...";
        private const string FAILED_TO_GET_LATEST_TRIAGE_MATRIX = "Failed to get the latest Triage matrices";
        private const string UPDATED_TRIAGE_MATRIX = "Updated Triage matrices";
        private const string FAILED_TO_GET_LATEST_UPGRADE_MATRIX = "Failed to get the latest Upgrade matrices";
        private const string UPDATED_UPGRADE_MATRIX = "Updated Upgrade matrices";
        private const string UNZIP_FILE = "Unzipping files...";
        private const string DOWNLOADING_DATA_FILES = "Downloading data files...";
        private const string COMPILING_DOWNLOAD_SIZE = "Compiling download size...";

        /// <summary>
        /// Used in two places: by SkipAllowed as the window after which a prompt can no longer be
        /// declined, and by RemoveOldCustomizationData as the folder age at which customization
        /// folders are deleted.
        /// </summary>
        private const int MAX_ALLOW_SKIPPED_DAYS = 7; //7 days

        /// <summary>
        /// AllowedUseCases follows this array's order, not the order the server sends. A capability
        /// that parses but is not listed here is dropped.
        /// </summary>
        private static IMoto.UseCase[] PREFERRED_USECASE_ORDER =
            {UseCase.MotoServiceRSD, UseCase.Triage, UseCase.BatchProv, UseCase.EnterpriseActivation, UseCase.BlankFlash,
                                   UseCase.ReadyToShipSoftwareUpdate, UseCase.RadioOnlyUpdate, UseCase.PartialFlash,
                                   UseCase.CustomFlash, UseCase.SerialNumberWrite, UseCase.IMEIWrite, UseCase.ReadBPI,
                                   UseCase.ReadSIMLockStatus, UseCase.LockSIM, UseCase.SearchUpdate, UseCase.RSDLite,
                                   UseCase.Recovery, UseCase.CallStateRetriever, UseCase.MotoLockIMEI, UseCase.CheckDevice,
                                   UseCase.EnableResourceServices, UseCase.DisableResourceServices, UseCase.RebootPhone,
                                   UseCase.FavoritesQueryDMandFlash, UseCase.LockBootloader, UseCase.ReadBarcode,
                                   UseCase.ResetChip, UseCase.NVBackupRestore, UseCase.ResetCustomSoftwareStatusFlag,
                                   UseCase.WriteBatteryAndPPR, UseCase.ReadBatteryAndPPR, UseCase.WriteAckMode, UseCase.ReadAckMode,
                                   UseCase.WriteMarketingColor, UseCase.ReadMarketingColor, UseCase.Activation, UseCase.SetRegion,
                                   UseCase.InhibitShutdownOnChargerRemoval, UseCase.SecureWipeEmmc, UseCase.DUTFileMounter,
                                   UseCase.EraseUserData, UseCase.UnlockBootloader, UseCase.ReadDeviceInfo, UseCase.WriteDeviceInfo,
                                   UseCase.FactoryReset, UseCase.ReadWarrantyStatus, UseCase.WriteWarrantyStatus,
                                   UseCase.ReadEsim, UseCase.WriteEsim, UseCase.DeviceDiagnostics};

        /// <summary>
        /// Private event; outside code attaches through AddPublishEventHandler. The same delegate
        /// is handed to FileDownloader instances, so their progress reaches the same subscribers.
        /// </summary>
        private event EventHandler mPostMessage;
        /// <summary>
        /// Empty until UserLogin succeeds; each successful login rebuilds it.
        /// </summary>
        public List<UseCase> AllowedUseCases { get; private set; }
        public SRPOperationRest SrpOperation { get; private set; }
        public static string UserName { get; private set; }
        /// <summary>
        /// True when this login differs from the previous one. CheckForUpdate then wipes the matrix
        /// folders, and after a declined data download it does not restore the backed-up matrices.
        /// </summary>
        private bool mLoginChanged;
        private string mPassword;

        public AccountHandler(string userName, string password, bool changed)
        {
            // Runs first, so the Configurations values read by this class's later members (paths,
            // station descriptor) are set up.
            Configurations.Initialize();
            AllowedUseCases = new List<UseCase>();
            SrpOperation = new SRPOperationRest(userName, password);
            UserName = userName;
            mPassword = password;
            mLoginChanged = changed;
        }

        public void AddPublishEventHandler(EventHandler eventHandler)
        {
            mPostMessage += eventHandler;
        }

        public void RemovePublishEventHandler(EventHandler eventHandler)
        {
            mPostMessage -= eventHandler;
        }

        /// <summary>
        /// Only a successful ping reports the Internet health status as OK. On failure it returns
        /// false, reports nothing and discards the service's error text.
        /// </summary>
        public bool PingServer()
        {
            string error = string.Empty;
            if (SrpOperation.PingServer(out error) != IMoto.ErrorCode.SUCCESS)
            {
                return false;
            }
            Moto.HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            return true;
        }

        /// <summary>
        /// Reports Internet as connected before any network call, then logs in with the stored
        /// station id. Any failed login returns false with error set by the service. After a
        /// success it fills AllowedUseCases, may update the station descriptor, and merges firmware
        /// folders.
        /// </summary>
        public bool UserLogin(out string error)
        {
            Moto.HealthCheck.ReportStatus(new HealthStatus("Internet", StatusLevel.OK, "Connected", "Internet connected"));
            error = string.Empty;
            var loginResult = new Dictionary<string, string>();

            // The service fills loginResult. Later lines index shopId, capability, regionCode,
            // stationId and macId directly, so a missing key throws KeyNotFoundException instead
            // of returning false.
            if (SrpOperation.UserLogin(Configurations.StationDescriptor.StationId, loginResult, out error) != IMoto.ErrorCode.SUCCESS)
            {
                return false;
            }

            // When a shop id is stored and the server reports a different one, the result is
            // cleared and the login repeated with an empty station id. For example, stored shop A
            // and received shop B trigger the second login, whose values are used from here on.
            if (Configurations.StationDescriptor.ShopId != string.Empty)
            {
                if (string.Compare(loginResult["shopId"], Configurations.StationDescriptor.ShopId) != 0)
                {
                    Moto.Log.Debug(TAG, (string.Format("Current shopId={0} while received shopId={1}. Requesting a new stationId...",
                                       Configurations.StationDescriptor.ShopId, loginResult["shopId"])));
                    loginResult.Clear();
                    if (SrpOperation.UserLogin(string.Empty, loginResult, out error) != IMoto.ErrorCode.SUCCESS)
                    {
                        return false;
                    }
                }
            }

            var capability = new List<string>();
            // Splits the semicolon-separated capability string; for example "Triage;Foo;ReadBPI"
            // gives three items, and "Foo" is dropped below.
            Utilities.CreateList(loginResult["capability"], ';', out capability);

            var capabilities = new List<IMoto.UseCase>();
            foreach (var item in capability)
            {
                IMoto.UseCase useCase;
                // Enum.TryParse is case-sensitive here and also accepts numeric strings such as
                // "999". IsDefined rejects numbers with no named member, so only real use cases
                // pass.
                if (Enum.TryParse(item, out useCase) && Enum.IsDefined(typeof(IMoto.UseCase), useCase))
                {
                    capabilities.Add(useCase);
                }
            }

            // Rebuilt on each login by walking PREFERRED_USECASE_ORDER, so duplicate server
            // entries collapse into one. For example, "ReadBPI;Triage" yields [Triage, ReadBPI].
            AllowedUseCases.Clear();
            foreach (var item in PREFERRED_USECASE_ORDER)
            {
                if (capabilities.Contains(item))
                {
                    AllowedUseCases.Add(item);
                }
            }

            string shopId = loginResult["shopId"];
            string regionCode = loginResult["regionCode"];
            string stationId = loginResult["stationId"];
            string macId = loginResult["macId"];

            // Builds the descriptor from the login values plus this PC's machine name.
            var newDescriptor = new StationDescriptor(shopId, regionCode, stationId, Environment.MachineName);

            // The descriptor is stored and written to the station id file only when the server's
            // macId equals this PC's hardware id. Otherwise the current descriptor stays, though
            // login still succeeds.
            if (macId == Configurations.StationHardwareId)
            {
                Moto.Log.Info(TAG, string.Format("Set station descriptor: {0} with macId: {1}", newDescriptor.ToString(), macId));
                Configurations.StationDescriptor = newDescriptor;
                Configurations.UpdateStationIdFile();
            }

            // Runs after every successful login and folds FirmwarePath0 into SharedFirmwarePath
            // before any update pass reads firmware folders.
            MergeFirmwaresFolders(Configurations.FirmwarePath0, Configurations.SharedFirmwarePath);

            return true;
        }

        /// <summary>
        /// Case-insensitive comparison with the enum names in AllowedUseCases, so "triage" matches
        /// Triage. Returns false before any login, or when nothing matches.
        /// </summary>
        public bool UseCaseAllowed(string usecase)
        {
            foreach (var item in this.AllowedUseCases)
            {
                if (string.Compare(usecase, item.ToString(), true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Three steps run on every call: temp installer removal, a background log upload and
        /// pruning of customization folders. The software, matrix and data update pass runs only
        /// when updated is true; otherwise the matrices on disk are just parsed.
        /// </summary>
        public void CheckForUpdate(bool updated)
        {
            // delete temporary executables generated by SMT updater
            foreach (var path in Directory.GetFiles(Configurations.TemporaryPath, "*.exe"))
            {
                // Removes any *.exe in the temporary folder before a new installer can be
                // downloaded there.
                File.Delete(path);
                Moto.Log.Info(TAG, string.Format("Deleted file {0}", path));
            }

            //Upload repair log file and MQS log file
            Task.Run(() =>
            {
                int numOfRepairLogsUploaded;
                // The uploads run on a thread-pool task that is not awaited, so this method
                // carries on at once. A repair-log failure does not stop the MQS upload, and the
                // same out variable receives both counts.
                if (UploadRepairLogs(out numOfRepairLogsUploaded))
                {
                    Moto.Log.Debug(TAG, string.Format("Uploaded {0} repair logs", numOfRepairLogsUploaded));
                }
                else
                {
                    Moto.Log.Error(TAG, "Fail to upload repair log files");
                }

                if (UploadMqsLogs(out numOfRepairLogsUploaded))
                {
                    Moto.Log.Debug(TAG, string.Format("Uploaded {0} MQS logs", numOfRepairLogsUploaded));
                }
                else
                {
                    Moto.Log.Error(TAG, "Fail to upload MQS log files");
                }
            });

            // Customization folders seven or more days old are pruned whether or not updated is
            // set.
            RemoveOldCustomizationData();

            if (updated)
            {
                bool latestVersionInstalled;
                string clientSoftwareURL = string.Empty;
                string error = string.Empty;
                string newSWVersion;

                // The cache keeps SwUpdateLastSkipped and DownloadLastSkipped between runs;
                // DateTime.MinValue means no skip is pending.
                var cache = Moto.AppOptions.Cache;

                // Notify current action is querying client software update information
                if (null != mPostMessage)
                {
                    mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, STARTING));
                }

                if (mLoginChanged)
                {
                    // A changed login deletes all current triage and upgrade matrix files before
                    // fresh ones are fetched.
                    CleanUpMatrixDirs();
                }

                // Check and download client software update
                bool versionChecked = UpdateClientSoftware(out latestVersionInstalled, out clientSoftwareURL, out newSWVersion);
                // The install branch below also requires versionChecked, so a failed version query
                // never leads to a download, whatever latestVersionInstalled holds.
                if (!versionChecked)
                {
                    // Failed to check software update
                    Moto.Log.Error(TAG, "Failed to verify the latest version of MotoService");
                    if (null != mPostMessage)
                    {
                        mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, FAILED_TO_GET_LATEST_VERSION));
                    }
                    // Each failure text in error ends in ", ". At the end, either a firmware
                    // failure text follows it or the last two characters are cut.
                    error += "Failed to get latest software version, ";
                }

                if (!latestVersionInstalled && versionChecked)
                {
                    //Check app setting for last skipping date for software update
                    var lastSwSkipped = cache.Read("SwUpdateLastSkipped", DateTime.MinValue);

                    var dialogResult = DialogResult.Yes;
                    // The prompt appears only while skipping is still allowed. Seven or more days
                    // after the stored skip date, dialogResult stays Yes and the update is forced.
                    if (SkipAllowed(lastSwSkipped))
                    {
                        // Installed client software is not the latest. Download and install the latest client software
                        var msg = Moto.Locale.Xlate("The new MotoService, Version");
                        msg += " " + newSWVersion + ", ";
                        msg += Moto.Locale.Xlate("is available");
                        msg += ". ";
                        msg += Moto.Locale.Xlate("Do you want to download and install it now?");

                        var msgBoxTitle = Moto.Locale.Xlate("Installation Confirmation");
                        dialogResult = Moto.User.YesNo(msg, msgBoxTitle);
                    }

                    if (dialogResult == DialogResult.Yes)
                    {
                        Moto.Log.Info(TAG, @"The installed MotoService version is not the latest. Downloading the latest MotoService.");
                        if (null != mPostMessage)
                        {
                            mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, DOWNLOAD_LATEST_VERSION));
                        }
                        string tempDir = Configurations.TemporaryPath;

                        var fileDownloader = new FileDownloader(SrpOperation, this.mPostMessage);
                        string fileName;
                        // A return value of 0 counts as a failed download; otherwise fileName
                        // holds the local installer path used below.
                        if (fileDownloader.DownloadFile(clientSoftwareURL, tempDir, out fileName) == 0)
                        {
                            // Failed to download installation file
                            Moto.Log.Error(TAG, @"Fail to download MotoService installation file.");
                            error += "Failed to download the latest version of MotoService, ";
                            if (null != mPostMessage)
                            {
                                mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, FAILED_TO_DOWNLOAD_LATEST_VERSION));
                            }
                        }
                        else
                        {
                            // Succeeded to download installation file
                            Moto.Log.Info(TAG, @"The latest MotoService has been downloaded. installation starts");
                            if (null != mPostMessage)
                            {
                                mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, INSTALL_LATEST_VERSION));
                            }
                            // The skip date is cleared before installing because a successful
                            // install exits the application.
                            cache.Store("SwUpdateLastSkipped", DateTime.MinValue);
                            // When the installer fails to start, the failure text is appended and
                            // the pass goes on to the matrices and data files.
                            if (InstallNewVersion(fileName))
                            {
                                // This return is added to avoid downloading duplicate data files
                                // INSTALLER deletes the entire Temporary directory including zip file
                                return;
                            }
                            error += "Failed to install the latest version of MotoService, ";
                        }
                    }
                    else
                    {
                        // Update SwUpdateLastSkipped
                        if (lastSwSkipped == DateTime.MinValue)
                        {
                            cache.Store("SwUpdateLastSkipped", DateTime.Now);
                        }
                    }
                }

               
                #region Matrices
                // Check if triage matrix is latest.

                //Clear any previous matrix update warnings
                SrpOperation.NewMatrices.Clear();

                //Move current files to backup
                Utilities.DeleteDirectory(Configurations.TriageMatrixBackupPath);
                // The backup folders start empty for this pass. If the data download is declined
                // below, whatever they hold by then is moved back over the matrix folders.
                Utilities.DeleteDirectory(Configurations.UpgradeMatrixBackupPath);
                
                // Status values other than SUCCESS and MATRIX_NOT_LATEST count as failures.
                // MATRIX_NOT_LATEST is posted as "Updated Triage matrices", not as an error.
                var serviceResponse = SrpOperation.UpdateTriageMatrixes();
                if (serviceResponse != SRPOperationRest.SRPResponseStatus.SUCCESS && serviceResponse != SRPOperationRest.SRPResponseStatus.MATRIX_NOT_LATEST)
                {
                    Moto.Log.Error(TAG, "Triage matrix version verification failed with error " + serviceResponse);
                    error += "Failed to get the latest Triage matrices, ";

                    if (null != mPostMessage)
                    {
                        mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, FAILED_TO_GET_LATEST_TRIAGE_MATRIX));
                    }
                }
                if (serviceResponse == SRPOperationRest.SRPResponseStatus.MATRIX_NOT_LATEST && null != mPostMessage)
                {
                    mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, UPDATED_TRIAGE_MATRIX));
                }

                // Check if upgrade matrix is latest.
                serviceResponse = SrpOperation.UpdateUpgradeMatrixes();
                // From here serviceResponse holds only the upgrade-matrix result. It alone decides
                // later whether data files are fetched; the triage result is not checked again.
                if (serviceResponse != SRPOperationRest.SRPResponseStatus.SUCCESS && serviceResponse != SRPOperationRest.SRPResponseStatus.MATRIX_NOT_LATEST)
                {
                    Moto.Log.Error(TAG, "Upgrade matrix version verification failed with error " + serviceResponse);
                    error += "Failed to get the latest Upgrade matrices, ";
                    if (null != mPostMessage)
                    {
                        mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, FAILED_TO_GET_LATEST_UPGRADE_MATRIX));
                    }
                }
                if (serviceResponse == SRPOperationRest.SRPResponseStatus.MATRIX_NOT_LATEST && null != mPostMessage)
                {
                    mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, UPDATED_UPGRADE_MATRIX));
                }

                //Parse triage and upgrade matrices
                MatrixHandler.Instance.ParseMatrixes(this);

                //Initiate allmatrices updates in parallel
                Moto.Thread.Run(UpdateAllMatricesLoop);

                //Remove incomplete firmware folders
                RemoveIncompleteItems(Configurations.FirmwarePath);

                // Notify current action is calculating download size
                if (null != mPostMessage)
                {
                    // Sizing can take a while, since it may query the server for each missing
                    // file, so the UI is told first.
                    mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, COMPILING_DOWNLOAD_SIZE));
                }


                IDownloadRequest downloadRequest = Moto.NewDownloadRequest();  // may be a null if not available

                int noOfFiles;
                long totalFilesSize;
                // Besides the byte total, this resets and rewrites FileSize and ExtShortcut in the
                // shared download-info lookup, which UpdateDataFiles reads later.
                long totalDownloadSize = GetDownloadSize(out noOfFiles, out totalFilesSize, downloadRequest);

                //Escape executable, use disk space on D drive
                long freeDiskSpace = Utilities.GetFreeDiskSpace(Configurations.FirmwareDriveName);
                // Free space is read from the firmware drive named in Configurations, not from the
                // drive the application runs on.
                Moto.Log.Debug(TAG, string.Format("OS reports free disk space is {0} bytes", freeDiskSpace));

                // On production servers, the bytes that RemoveObsoleteItems(false) would free are
                // added to free space. With false nothing is deleted; sizes are only summed.
                if (Configurations.ServerType == RsdServerType.Production)
                {
                    // We need to leave out the old files size, since they will be removed
                    freeDiskSpace += RemoveObsoleteItems(false);
                    Moto.Log.Debug(TAG, string.Format("Projected free disk space is {0} bytes", freeDiskSpace));
                }

                // As the downloaded files need double space for unzipping install files
                long neededSize = totalDownloadSize / (1024 * 1024);
                // Needed and free sizes are whole megabytes after integer division, and twice the
                // download must fit to allow unzipping. For example, 1,572,864,000 bytes is 1500
                // MB needed, so 3000 MB must be free.
                long neededSizeX2 = neededSize * 2;
                long diskFreeSize = freeDiskSpace / (1024 * 1024);
                // When space is short the user sees the figures, then the application exits
                // without downloading.
                if (diskFreeSize < neededSizeX2)
                {
                    // Out of disk space error. Display message and shut down AP.
                    string msg;

                    msg = Moto.Locale.Xlate("The download file size is ") + neededSize
                          + " MegaBytes" + Moto.Locale.Xlate(" in ") + noOfFiles + Moto.Locale.Xlate(" files.") + "\r\n";
                    msg += Moto.Locale.Xlate("The available disk space of this PC is ") + diskFreeSize + " MegaBytes.\r\n";
                    msg += Moto.Locale.Xlate("This PC does NOT have enough disk space to unzip all the files.") + "\r\n";
                    msg += Moto.Locale.Xlate("Please reduce the user profile or increase the available disk space to ") + neededSizeX2 + " MegaBytes.\r\n\r\n";
                    msg += Moto.Locale.Xlate("MotoService is going to shut down...");

                    string msgBoxTitle = Moto.Locale.Xlate("Out of Disk Space");
                    Moto.User.Ok(msg, msgBoxTitle);

                    // Shut down App in this case. 
                    Moto.App.Exit();
                }

                //Check app setting for last skipping date for content download
                var lastSkipped = cache.Read("DownloadLastSkipped", DateTime.MinValue);

                // Defaults to Yes, so with no large files to fetch, or once the skip window has
                // expired, the download goes ahead without a prompt.
                var result = DialogResult.Yes;
                // noOfFiles counts only files over SMALL_FILE_SIZE that will be downloaded
                // directly, so small files alone never bring up this prompt.
                if (SkipAllowed(lastSkipped) && noOfFiles > 0)
                {
                    // Display a message to RSD user for acceptance verification
                    string msgTitle = Moto.Locale.Xlate("New firmware files available to download") + "\n\n";
                    msgTitle += Moto.Locale.Xlate("Qty: ");
                    msgTitle += noOfFiles + "\n";
                    msgTitle += Moto.Locale.Xlate("Approx size: ");
                    msgTitle += neededSize + " ";
                    msgTitle += Moto.Locale.Xlate("MegaBytes");
                    msgTitle += "\n";
                    msgTitle += "\n";
                    msgTitle += Moto.Locale.Xlate("Do you want to proceed now?");

                    string msgBoxTitle = Moto.Locale.Xlate("Download Confirmation");
                    result = Moto.User.YesNo(msgTitle, msgBoxTitle);
                }

                if (result == DialogResult.Yes)
                {
                    // Stores the running software version in the cache when
                    // Utilities.IsSoftwareUpdated reports an update.
                    if (Utilities.IsSoftwareUpdated())
                    {
                        cache.Store("CurrentSWVersion", Configurations.SoftwareVersion);
                    }

                    string firmwareResult = string.Empty;
                    // Data files are handled only when the upgrade-matrix check ended in SUCCESS
                    // or MATRIX_NOT_LATEST; otherwise firmwareResult stays empty.
                    if (serviceResponse == SRPOperationRest.SRPResponseStatus.SUCCESS || serviceResponse == SRPOperationRest.SRPResponseStatus.MATRIX_NOT_LATEST)
                    {
                        if (Configurations.ServerType == RsdServerType.Production)
                        {
                            // Obsolete items are deleted here for real, after the same walk was
                            // used earlier to project free disk space.
                            var size = RemoveObsoleteItems(true);
                            Moto.Log.Debug(TAG, string.Format("Freed {0} bytes by removing obsolete items", size));
                        }

                        if (totalDownloadSize > 0 && mPostMessage != null)
                        {
                            mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, DOWNLOADING_DATA_FILES));
                        }

                        Moto.Log.Debug(TAG, string.Format("Downloading new items (Total size of {0})...", totalDownloadSize));
                        // After verifying software version and content version, download needed files
                        firmwareResult = UpdateDataFiles(totalDownloadSize, false);                       
                    }

                    // With earlier errors, a firmware failure text is appended after the trailing
                    // ", "; otherwise that separator is cut. For example, "Failed to get latest
                    // software version, " with COMPLETED becomes "Failed to get latest software
                    // version". With no earlier errors, the firmware result is posted as it is.
                    if (error != string.Empty)
                    {
                        if (firmwareResult != COMPLETED && firmwareResult != string.Empty)
                        {
                            error += firmwareResult;
                        }
                        else
                        {
                            // Remove the last comma and space
                            error = error.Substring(0, error.Length - 2);
                        }
                    }
                    else
                    {
                        error = firmwareResult;
                    }

                    if (null != mPostMessage)
                    {
                        mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, error));
                    }

                    // Reset last skipped date
                    if (lastSkipped != DateTime.MinValue)
                    {
                        // Accepting clears the stored skip date, so a later decline starts a fresh
                        // seven-day window.
                        cache.Store("DownloadLastSkipped", DateTime.MinValue);
                    }
                }
                else
                {
                    //Logoff irrelevant. Show up notice of matrix update
                    if (!mLoginChanged)
                    {
                        //Move back any updated matrices
                        Utilities.MoveFiles(Configurations.TriageMatrixBackupPath, Configurations.TriageMatrixPath, true);
                        Utilities.MoveFiles(Configurations.UpgradeMatrixBackupPath, Configurations.UpgradeMatrixPath, true);
                        // Only on an unchanged login is the matrix state rolled back: backups are
                        // moved back, then each file the service added (listed in NewMatrices) is
                        // deleted, and the matrices are parsed again from what remains.
                        foreach (var filename in SrpOperation.NewMatrices)
                        {
                            // Attributes are set to Normal first because File.Delete refuses
                            // read-only files.
                            File.SetAttributes(filename, FileAttributes.Normal);
                            File.Delete(filename);
                        }
                        MatrixHandler.Instance.ParseMatrixes(this);
                        if (null != mPostMessage)
                        {
                            mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, "Data Downloading Skipped"));
                        }

                        //Update last skipped date
                        if (lastSkipped == DateTime.MinValue)
                        {
                            // As with the software prompt, only the first decline records a date.
                            cache.Store("DownloadLastSkipped", DateTime.Now);
                        }
                    }
                }
                //Clear any previous matrix update warnings
                SrpOperation.NewMatrices.Clear();

                // The backups and the NewMatrices list are discarded at the end of the pass,
                // whichever branch ran.
                Utilities.DeleteDirectory(Configurations.TriageMatrixBackupPath);
                Utilities.DeleteDirectory(Configurations.UpgradeMatrixBackupPath);

                #endregion
            }
            else
            {
                // Without an update pass, the matrices already on disk are loaded.
                MatrixHandler.Instance.ParseMatrixes(this);
            }
        }

        /// <summary>
        /// Uploads each *_Log.json file in PhoneLogPath and deletes it once uploaded; files that
        /// fail stay for the next call. Returns false when the folder is missing or any upload
        /// failed; count is the number uploaded.
        /// </summary>
        private bool UploadRepairLogs(out int count)
        {
            bool success = true;
            string logsPath = Configurations.PhoneLogPath;
            count = 0;
            string[] logFiles;
            try
            {
                logFiles = Directory.GetFiles(logsPath, "*_Log.json");                
            }
            catch (DirectoryNotFoundException ex)
            {
                Moto.Log.Error(TAG, "UploadRepairLogs exception: " + ex.Message);
                return false;
            }
            foreach (var logFilePath in logFiles)
            {
                bool verificationFailed;
                var logFile = Path.GetFileName(logFilePath);
                
                // Repair logs go through UploadLogRealTime with type "Repairlog".
                // verificationFailed is not checked here, unlike in the MQS upload.
                var uploadLogResult = SrpOperation.UploadLogRealTime(logsPath, logFile, "Repairlog", out verificationFailed);
                if (uploadLogResult == IMoto.ErrorCode.SUCCESS)
                {
                    System.IO.File.Delete(logFilePath);
                    count += 1;
                }
                else
                {
                    Moto.Log.Error(TAG, string.Format("Failed to upload repair log {0}", logFile));
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Uploads files matching *.rslt.* from MQSLogPath and deletes each one uploaded. A file
        /// whose upload fails with verificationFailed set is moved to ErrorMQSLogPath; other
        /// failures stay where they are.
        /// </summary>
        private bool UploadMqsLogs(out int count)
        {
            bool success = true;
            string logsPath = Configurations.MQSLogPath;
            count = 0;
            string[] logFiles;
            try
            {
                logFiles = Directory.GetFiles(logsPath, "*.rslt.*");
            }
            catch (DirectoryNotFoundException ex)
            {
                Moto.Log.Error(TAG, "UploadMqsLogs exception: " + ex.Message);
                return false;
            }
            

            foreach (var logFilePath in logFiles)
            {
                bool verificationFailed;
                var logFile = Path.GetFileName(logFilePath);

                var uploadLogResult = SrpOperation.UploadLog(logsPath, logFile, "MotoService", out verificationFailed);
                if (uploadLogResult == IMoto.ErrorCode.SUCCESS)
                {
                    File.Delete(logFilePath);
                    count += 1;
                }
                else
                {
                    Moto.Log.Error(TAG, string.Format("Failed to upload MQS log {0}", logFile));
                    success = false;
                    if (verificationFailed)
                    {
                        var errLogPath = Path.Combine(Configurations.ErrorMQSLogPath, logFile);
                        Utilities.MoveFile(logFilePath, errLogPath);
                    }                    
                }
                
            }

            count = logFiles.Length;
            return success;
        }
        /// <summary>
        /// Returns true only when the version query returned SUCCESS; the out values then carry the
        /// server's answer.
        /// </summary>
        private bool UpdateClientSoftware(out bool latestVersion, out string clientSoftwareURL, out string newVersion)
        {
            latestVersion = false;
            clientSoftwareURL = string.Empty;
            newVersion = string.Empty;

            // Get URL and new version from server to check the software version
            var serviceStatus = SrpOperation.GetClientSoftwareVersion(out latestVersion, out clientSoftwareURL, out newVersion);
            if (serviceStatus != SRPOperationRest.SRPResponseStatus.SUCCESS)
            {
                Moto.Log.Error(TAG, "Failed to get lastest client software version");
                return false;
            }
            return true;
        } //UpdateClientSoftware(..)

        /// <summary>
        /// Downloads every lookup entry with a positive FileSize, except entries whose ExtShortcut
        /// is set; a parallel thread copies those with CopyFromLMSTFirmwares. With
        /// largeFileSkipped, files of SMALL_FILE_SIZE bytes or more are left out. Returns COMPLETED
        /// unless the downloader writes another text into result by ref.
        /// </summary>
        public string UpdateDataFiles(long totalDownloadSize, bool largeFileSkipped)
        {
            string dirName;
            string fileURL;
            string fileType;
            bool createDir;
            string result = COMPLETED;
            string localExtFolder;
            long fileSize;
            var downloader = new FileDownloader(SrpOperation, mPostMessage, totalDownloadSize);
            // Created signaled and shared by every DownloadAndUnzipFile call.
            var downloadDoneEvent = new ManualResetEvent(true);
            // Gathers the extractions the downloader starts asynchronously; each one is finished
            // with EndInvoke at the end, so this method returns only after every extraction has
            // ended.
            List<KeyValuePair<FileDownloader.AsyncExtractFile, IAsyncResult>> asyncExtractFileResults =
                new List<KeyValuePair<FileDownloader.AsyncExtractFile, IAsyncResult>>();
            Dictionary<string, DownloadInfo> downloadInfos = MatrixHandler.Instance.FileNameToDownloadInfoLookup;

            // Copies from external peer folders run alongside the downloads in this loop.
            var copyFromLMSTFirmwaresThread = Moto.Thread.RunThread(() => CopyFromLMSTFirmwares(downloadInfos, largeFileSkipped, downloader));

            foreach (var filename in downloadInfos.Keys)
            {
                fileType = downloadInfos[filename].FileType;
                dirName = Configurations.FileTypeInfos[fileType].ParentDir;
                fileURL = downloadInfos[filename].FileUrl;
                createDir = downloadInfos[filename].CreateFolder;
                // GetDownloadSize leaves FileSize at 0 for files found locally or passed to the
                // download request, so the check below skips them.
                fileSize = downloadInfos[filename].FileSize;
                localExtFolder = downloadInfos[filename].ExtShortcut;

                //Do downloads
                if (fileSize > 0)
                {
                    // For example, with largeFileSkipped true, a file of exactly SMALL_FILE_SIZE
                    // bytes is skipped and one a byte smaller is fetched.
                    if (!(largeFileSkipped && fileSize >= Configurations.SMALL_FILE_SIZE))
                    {
                        // The copy thread takes exactly the entries with a non-empty ExtShortcut,
                        // so each entry is downloaded or copied, never both.
                        if (localExtFolder == string.Empty)
                        {
                            downloader.DownloadAndUnzipFile(fileURL, dirName, createDir,
                                fileType, filename, downloadDoneEvent, asyncExtractFileResults, ref result);
                        }
                    }
                }
            }

            // The copy thread is joined before the unzip message, so copied files are in place
            // before the extraction wait starts.
            copyFromLMSTFirmwaresThread.Join();

            if (null != mPostMessage && asyncExtractFileResults.Count > 0)
            {
                mPostMessage(this, new PostMessage(PostMessage.UPDATES_STATUS, UNZIP_FILE));
            }

            foreach (var item in asyncExtractFileResults)
            {
                // EndInvoke blocks until that extraction finishes and rethrows any exception it
                // raised.
                item.Key.EndInvoke(item.Value);
            }
            return result;
        }

        /// <summary>
        /// Uses the same size and largeFileSkipped filters as UpdateDataFiles but takes only
        /// entries with a non-empty ExtShortcut, copying each from that external folder.
        /// </summary>
        private void CopyFromLMSTFirmwares(Dictionary<string, DownloadInfo> downloadInfos, bool largeFileSkipped, FileDownloader downloader)
        {
            foreach (var filename in downloadInfos.Keys)
            {
                var fileSize = downloadInfos[filename].FileSize;
                string localExtFolder = downloadInfos[filename].ExtShortcut;
                if (fileSize > 0)
                {
                    if (!(largeFileSkipped && fileSize >= Configurations.SMALL_FILE_SIZE))
                    {
                        if (localExtFolder != string.Empty)
                        {
                            downloader.CopyFromExternalFolder(filename, localExtFolder, fileSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cleans only the top level of dir. Subfolders with no entries are deleted, subfolders
        /// holding the IncompleteTag file are deleted and their size counted, and zero-length files
        /// are deleted. Deletion errors are logged and the walk continues. The returned byte count
        /// covers only the incomplete folders.
        /// </summary>
        private long RemoveIncompleteItems(string dir)
        {
            string[] dirs = Directory.GetDirectories(dir, "*.*");
            long sizeRemoved = 0;
            if (dirs.Length > 0)
            {
                foreach (string folder in dirs)
                {
                    if (Directory.GetDirectories(folder, "*.*").Length + Directory.GetFiles(folder, "*.*").Length == 0)
                    {
                        Moto.Log.Info(TAG, string.Format("Directory {0} is empty. Deleting...", folder));

                        try
                        {
                            Utilities.DeleteDirectory(folder);
                        }
                        catch (Exception e)
                        {
                            Moto.Log.Info(TAG, string.Format("Failed to delete empty directory {0}. ErrMsg: {1}", folder, e.Message));
                        }
                    }
                    else
                    {
                        // check and delete failed to unzip folder
                        if (File.Exists(Path.Combine(folder, Configurations.IncompleteTag)))
                        {
                            try
                            {
                                Moto.Log.Debug(TAG, string.Format("Directory {0} was not unzipped successfully. Deleting...", folder));
                                sizeRemoved += Utilities.DeleteDirectory(folder);
                            }
                            catch (Exception e)
                            {
                                Moto.Log.Error(TAG, string.Format("Failed to delete incomplete directory {0}. ErrMsg: {1}", folder, e.Message));
                            }

                        }
                    }
                }
            }

            string[] files = Directory.GetFiles(dir, "*.*");
            if (files.Length > 0)
            {
                foreach (var file in files)
                {
                    var info = new FileInfo(file);
                    if (info.Length == 0)
                    {
                        Moto.Log.Info(TAG, string.Format("File {0} has 0 size. Deleting...", file));

                        try
                        {
                            File.SetAttributes(file, FileAttributes.Normal);
                            File.Delete(file);
                        }
                        catch (Exception e)
                        {
                            Moto.Log.Error(TAG, string.Format("Failed to delete empty file {0} errMsg: {1}", file, e.Message));
                        }
                    }
                }
            }
            return sizeRemoved;
        }

        /// <summary>
        /// Visits each distinct non-empty ParentDir once, even when several file types share it.
        /// The file type met first for a folder decides the sharing rules applied there. With
        /// deleteItem false nothing is removed; it only returns the bytes that would be freed.
        /// </summary>
        private long RemoveObsoleteItems(bool deleteItem)
        {
            var dirs = new List<string>();
            var typesLookup = Configurations.FileTypeInfos;
            long sizeRemoved = 0;
            foreach (var fileType in typesLookup.Keys)
            {
                if (typesLookup[fileType].ParentDir != string.Empty)
                {
                    if (!dirs.Contains(typesLookup[fileType].ParentDir))
                    {
                        sizeRemoved += RemoveObsoleteItemsInDir(typesLookup[fileType].ParentDir, fileType, deleteItem);
                        dirs.Add(typesLookup[fileType].ParentDir);
                    }
                }
            }
            return sizeRemoved;
        }

        /// <summary>
        /// An item is obsolete when its full path is not a key in the download-info lookup.
        /// Obsolete folders are removed only when KeepFirmwares is "no". For FASTBOOTFILE and
        /// BOOTLOADERFILE with sharing active, the sharing client must also report "no", be on the
        /// production server and say the folder is not needed.
        /// </summary>
        private long RemoveObsoleteItemsInDir(string dir, string fileType, bool deleteItem)
        {
            // Remove folders
            string[] dirs = Directory.GetDirectories(dir, "*.*");
            // Remove zip files
            string[] files = Directory.GetFiles(dir, "*.*");
            Dictionary<string, DownloadInfo> downloadInfos = MatrixHandler.Instance.FileNameToDownloadInfoLookup;
            long sizeRemoved = 0;
            // Sharing rules apply only to the two fastboot and bootloader types, and only when
            // firmware sharing is active.
            var sharingActive = Configurations.FirmwareSharingActive && ((fileType == "FASTBOOTFILE") || (fileType == "BOOTLOADERFILE")) ? true : false;

            if (dirs.Length > 0)
            {
                string item;
                foreach (string folder in dirs)
                {
                    if (!downloadInfos.ContainsKey(folder))
                    {
                        if (sharingActive)
                        {
                            // Shared FF/BL firmwares are only removed when no longer needed by the sharing service
                            if ((Configurations.KeepFirmwares == "no") && (SharingClient.Instance.KeepFirmwares == "no") &&
                            (SharingClient.Instance.RsdServerType == SharingClient.RSD_PRODUCTION_SERVER))
                            {
                                item = Path.GetFileName(folder);
                                if (!SharingClient.Instance.IsFirmWareNeeded(item))
                                {
                                    sizeRemoved += (deleteItem) ? Utilities.DeleteDirectory(folder) : Utilities.GetDirectorySize(folder);
                                }
                            }
                        }
                        else
                        {
                            if (Configurations.KeepFirmwares == "no")
                            {
                                sizeRemoved += (deleteItem) ? Utilities.DeleteDirectory(folder) : Utilities.GetDirectorySize(folder);
                            }
                        }
                    }
                }
            }

            bool toDelete = true;
            if (files.Length > 0)
            {
                List<string> exclusions = null;
                Configurations.DirectoryToExcludeFilesLookup.TryGetValue(dir, out exclusions);
                string item;
                foreach (var file in files)
                {
                    // Partial downloads ending in .zip.dl are never counted or removed, and names
                    // in this folder's exclusion list are kept.
                    if ((!downloadInfos.ContainsKey(file)) && (!file.EndsWith(".zip.dl")))
                    {
                        if (exclusions != null)
                        {
                            item = Path.GetFileName(file);
                            toDelete = !exclusions.Contains(item);
                        }
                        if(toDelete)
                        {
                            File.SetAttributes(file, FileAttributes.Normal);
                            var info = new FileInfo(file);
                            // The size is counted whether or not deleteItem is set, so the dry run
                            // projects the space the real run frees.
                            sizeRemoved += info.Length;
                            if (deleteItem)
                            {
                                File.Delete(file);
                                Moto.Log.Debug(TAG, string.Format("Deleted file {0}", file));
                            }

                        }

                    }
                }
            }
            return sizeRemoved;
        }

        /// <summary>
        /// Starts the installer through the shell with no arguments, using the "runas" verb when
        /// the OS major version is above 5 and "open" otherwise. After a successful start the
        /// application exits and true is returned. Any exception is logged and false is returned.
        /// </summary>
        private bool InstallNewVersion(string installFileName)
        {
            var startInfo =
                new ProcessStartInfo(installFileName);
            startInfo.Arguments = string.Empty;
            startInfo.UseShellExecute = true;

            // Vista or higher check
            startInfo.Verb = (Environment.OSVersion.Version.Major > 5) ? "runas" : "open";
            try
            {
                Process.Start(startInfo);
                Moto.App.Exit();
                return true;
            }
            catch (Exception e)
            {
                Moto.Log.Error(TAG, "Exception in InstallRSD(). Error " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes subfolders of CustomizationPath whose creation time is seven or more days old. A
        /// single exception ends the loop, so any remaining old folders wait for the next call.
        /// </summary>
        private void RemoveOldCustomizationData()
        {
            if (Directory.Exists(Configurations.CustomizationPath))
            {
                var foldersInUse = Directory.GetDirectories(Configurations.CustomizationPath);
                DateTime creationTime;
                DateTime currentTime = DateTime.Now;
                TimeSpan maxAllowSkippedTimeFrame = new TimeSpan(MAX_ALLOW_SKIPPED_DAYS, 0, 0, 0);
                try
                {
                    foreach (var directory in foldersInUse)
                    {
                        creationTime = Directory.GetCreationTime(directory);
                        // For example, a folder created seven days and one minute ago is deleted,
                        // and one created six days ago stays.
                        if (currentTime - creationTime >= maxAllowSkippedTimeFrame)
                        {
                            Utilities.DeleteDirectory(directory);
                            Moto.Log.Info(TAG, string.Format("Deleted directory, {0}, and its files/subdirectories", directory));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Moto.Log.Error(TAG, "Exception while deleting customization files. Error: " + ex.Message);
                    Moto.Log.Verbose(TAG, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Returns the bytes to download directly. The out values give the count and bytes of files
        /// over SMALL_FILE_SIZE that go direct. Entries whose name already exists in their type's
        /// folder keep FileSize 0. Others are sized from the server or from the type's AverageSize,
        /// and large ones go to downloadRequest instead when it is available.
        /// </summary>
        public long GetDownloadSize(out int largeFileCount, out long largeFileSize, IMoto.IDownloadRequest downloadRequest = null)
        {
            Dictionary<string, string[]> localFiles = new Dictionary<string, string[]>();
            string[] fileNames;
            string dirName;
            Dictionary<string, DownloadInfo> downloadInfos = MatrixHandler.Instance.FileNameToDownloadInfoLookup;

            foreach (var fileType in Configurations.FileTypeInfos.Keys)
            {
                var typeInfo = Configurations.FileTypeInfos[fileType];
                dirName = typeInfo.ParentDir;
                if (dirName != string.Empty)
                {
                    // Local names are the full strings GetDirectories or GetFiles return, and
                    // lookup keys are compared with them as whole strings.
                    if (typeInfo.IsFolder)
                    {
                        fileNames = Directory.GetDirectories(dirName);
                    }
                    else
                    {
                        fileNames = Directory.GetFiles(dirName);
                    }
                    // The lookup below indexes localFiles by type, so every file type used by a
                    // lookup entry needs a non-empty ParentDir here.
                    localFiles.Add(fileType, fileNames);
                }
            }

            largeFileCount = 0;
            largeFileSize = 0;
            var fileNameToDownloadInfoLookup = MatrixHandler.Instance.FileNameToDownloadInfoLookup;
            long totalDownloadSize = 0;
            FileDownloader downloader = new FileDownloader(SrpOperation);
            bool calcSize = true;
            int asyncFileCount = 0;
            var allNames = new List<string>();

            foreach (string filename in downloadInfos.Keys)
            {
                var fileType = fileNameToDownloadInfoLookup[filename].FileType;

                // Size is set to zero if a file will be retrieved from a local source
                downloadInfos[filename].FileSize = 0;

                // IndexOf returns -1 when the name is not on disk locally, so the entry needs
                // fetching.
                if (Array.IndexOf(localFiles[fileType], filename) == -1)
                {
                    calcSize = true;
                    string fileUrl = downloadInfos[filename].FileUrl;
                    // Small types (AverageSize above 0 and below SMALL_FILE_SIZE) that list local
                    // extensions skip the server query when the URL's file has one of them. For
                    // example, the path /a/b.xml.gz becomes b.xml with extension .xml. If ".xml"
                    // is listed, calcSize is false and AverageSize is used.
                    if ((Configurations.FileTypeInfos[fileType].AverageSize > 0) && (Configurations.FileTypeInfos[fileType].AverageSize < Configurations.SMALL_FILE_SIZE))
                    {
                        string localFileExtensions = Configurations.FileTypeInfos[fileType].LocalFileExtensions;
                        if (localFileExtensions != string.Empty)
                        {
                            Uri uri = new Uri(fileUrl);
                            string localFile = uri.LocalPath;
                            if (localFile.EndsWith(".gz"))
                            {
                                localFile = localFile.Substring(0, (localFile.Length - 3));
                            }
                            // LocalFileExtensions is one string, so this is a substring search;
                            // ".xml" matches inside ".xml;.txt".
                            calcSize = !localFileExtensions.Contains(Path.GetExtension(localFile));
                        }
                    }
                    else if (downloadRequest != null && downloadRequest.Available)
                    {
                        // No server size query for these; fileSize falls back to the type's
                        // AverageSize below.
                        calcSize = false;
                        // Send large file to SmartHelper for asynchronous processing
                        SendFileInfoToSmartHelper(filename, fileNameToDownloadInfoLookup[filename],
                                                  downloadRequest, allNames);
                        asyncFileCount++;
                    }

                    long fileSize;
                    if (calcSize)
                    {
                        // Comparison for remote file size and local file size
                        fileSize = downloader.GetFileSize(fileUrl);
                        Moto.Log.Debug(TAG, string.Format("File: {0} fileType: {1} size: {2}", fileUrl, fileType, fileSize));
                    }
                    else
                    {
                        fileSize = Configurations.FileTypeInfos[fileType].AverageSize;
                    }

                    if (fileSize > 0)
                    {
                        // Above SMALL_FILE_SIZE, a file is either handed to the download request
                        // and zeroed so UpdateDataFiles skips it, or counted as a large direct
                        // download.
                        if (fileSize > Configurations.SMALL_FILE_SIZE)
                        {
                            // Ignore large file in simulation mode
                            if (downloadRequest != null && downloadRequest.Available)
                            {
                                // Send large file to SmartHelper for asynchronous processing
                                SendFileInfoToSmartHelper(filename, fileNameToDownloadInfoLookup[filename],
                                                          downloadRequest, allNames);
                                asyncFileCount++;
                                fileSize = 0;
                            }
                            else
                            {
                                totalDownloadSize += fileSize;
                                // If file size is equal or bigger than 100MB and SmartHelper is not available
                                largeFileCount++;
                                largeFileSize += fileSize;
                                Moto.Log.Debug(TAG, string.Format("Add File: {0} to large file count {1} total size: {2}", filename, largeFileCount, totalDownloadSize));
                            }
                        }
                        else
                        {
                            totalDownloadSize += fileSize;
                        }
                        // Only positive sizes are stored. A zero or negative server size leaves
                        // FileSize 0, so UpdateDataFiles skips the entry.
                        downloadInfos[filename].FileSize = fileSize;
                    }

                    // Set for every entry not found locally; a non-empty value sends the entry to
                    // CopyFromLMSTFirmwares instead of a download.
                    downloadInfos[filename].ExtShortcut = Utilities.GetExternalPeerFolder(filename, fileType);
                }
            }

            // If Send throws, everything is recomputed with no request, so every missing file is
            // sized and counted for direct download. The recursive call resets each FileSize again
            // first.
            if (asyncFileCount > 0 && downloadRequest != null)
            {
                try
                {
                    downloadRequest.Send();
                }
                catch (Exception e)
                {
                    Moto.Log.Error(TAG, "Exception: DownloadRequest.Send() failed. errMsg: " + e.Message);
                    Moto.Log.Debug(TAG, e.StackTrace);
                    Moto.Log.Info(TAG, "Falling back to normal downloading...");
                    totalDownloadSize = GetDownloadSize(out largeFileCount, out largeFileSize, null);
                }
            }

            return totalDownloadSize;
        }

        /// <summary>
        /// DateTime.MinValue means never skipped, so skipping is allowed. For example, a skip three
        /// days ago returns true, and one seven or more days ago returns false.
        /// </summary>
        private bool SkipAllowed(DateTime lastSkipped)
        {
            bool result = true;
            //Check app setting for last skipping date for content download
            if (lastSkipped > DateTime.MinValue)
            {
                DateTime currentTime = DateTime.Now;
                TimeSpan maxAllowSkippedTimeFrame = new TimeSpan(MAX_ALLOW_SKIPPED_DAYS, 0, 0, 0);
                if (currentTime - lastSkipped >= maxAllowSkippedTimeFrame)
                {
                    //Do not allow user to skip this update
                    result = false;
                }
            }

            return result;
        }

        private void CleanUpMatrixDirs()
        {
            if (mLoginChanged)
            {
                // Deletes every file in both matrix folders, clearing read-only attributes first.
                // A failure on one file is logged and the rest are still deleted.
                foreach (var f in Directory.GetFiles(Configurations.UpgradeMatrixPath, "*.*"))
                {
                    try
                    {
                        File.SetAttributes(f, FileAttributes.Normal);
                        File.Delete(f);

                    }
                    catch (Exception e)
                    {
                        Moto.Log.Error(TAG, string.Format("Fail to delete {0} error msg: {1}", f, e.Message));
                    }
                }

                foreach (var f in Directory.GetFiles(Configurations.TriageMatrixPath, "*.*"))
                {
                    try
                    {
                        File.SetAttributes(f, FileAttributes.Normal);
                        File.Delete(f);
                    }
                    catch (Exception e)
                    {
                        Moto.Log.Error(TAG, string.Format("Fail to delete {0} error msg: {1}", f, e.Message));
                    }
                }
            }
        }


        /// <summary>
        /// Never returns and runs on the thread given by Moto.Thread.Run. Every 24 hours
        /// (86,400,000 ms) it refreshes and re-parses all matrices; a failed refresh just waits for
        /// the next cycle.
        /// </summary>
        private void UpdateAllMatricesLoop()
        {
            while (true)
            {
                if (SrpOperation.UpdateAllMatrixes() == SRPOperationRest.SRPResponseStatus.SUCCESS)
                {
                    //Parse All Matrices
                    MatrixHandler.Instance.ParseAllMatrixes();
                    Moto.Log.Debug(TAG, "AllMatrices update completed");
                }
                //Sleep for 24 hours
                System.Threading.Thread.Sleep(1000 * 60 * 60 * 24);
            }
        }

        /// <summary>
        /// Moves firmware subfolders from fromFolder into toFolder. A missing source does nothing.
        /// An empty source is deleted and toFolder is created. A missing destination gets the whole
        /// source moved into place. Otherwise subfolders are merged one by one and the source is
        /// then deleted.
        /// </summary>
        private void MergeFirmwaresFolders(string fromFolder, string toFolder)
        {
            if (!Directory.Exists(fromFolder))
            {
                return;
            }

            string[] items = Directory.GetDirectories(fromFolder);
            if (items.Length == 0)
            {
                // Remove empty firmware folder
                Utilities.DeleteDirectory(fromFolder);
                if (!Directory.Exists(toFolder))
                {
                    Directory.CreateDirectory(toFolder);
                }
                return;
            }

            // Just rename Firmwares folder to FirmwaresX when no Firmwares folder exists (first time migration)
            if (!Directory.Exists(toFolder))
            {
                Utilities.MoveDirectory(fromFolder, toFolder);

                return;
            }

            string item = string.Empty;
            string destFolder = string.Empty;
            foreach (string folder in items)
            {
                try
                {
                    // Incomplete source folders are dropped. When a name exists in both, the
                    // destination copy wins unless it carries IncompleteTag, in which case the
                    // source replaces it.
                    if (File.Exists(Path.Combine(folder, Configurations.IncompleteTag)))
                    {
                        Utilities.DeleteDirectory(folder);
                        continue;
                    }

                    item = Path.GetFileName(folder);
                    destFolder = Path.Combine(toFolder, item);

                    if (Directory.Exists(destFolder))
                    {
                        if (File.Exists(Path.Combine(destFolder, Configurations.IncompleteTag)))
                        {
                            Utilities.DeleteDirectory(destFolder);
                            Utilities.MoveDirectory(folder, destFolder);
                        }
                        else
                        {
                            Utilities.DeleteDirectory(folder);
                        }
                    }
                    else
                    {
                        Utilities.MoveDirectory(folder, destFolder);
                    }
                }
                catch (Exception x)
                {
                    // An error on one subfolder is logged and the others still merge.
                    Moto.Log.Error(TAG, string.Format("Exception: srcDir {0} destDir {1} - errMsg {2}", folder, destFolder, x.Message));
                    Moto.Log.Debug(TAG, x.StackTrace);
                }
            }

            // Remove emptry folder
            Utilities.DeleteDirectory(fromFolder);
        }

        /// <summary>
        /// Appends a counter until the name is unused, then adds it to names. For example, with "X
        /// - Y" and "X - Y (1)" already present it returns "X - Y (2)".
        /// </summary>
        private string GetUniqueName(string model, string carrier, List<string> names)
        {
            var baseName = model + " - " + carrier;
            var item = baseName;
            int counter = 1;
            // Find unique name
            while (names.Contains(item))
            {
                item = baseName + " (" + counter + ")";
                counter++;
            }

            names.Add(item);

            return item;
        }

        /// <summary>
        /// Registers one file with the download request under a unique display name built from
        /// model and carrier. When CreateFolder is set, the local target path is the file name with
        /// ".zip" appended, and the type's Unzipped setting is passed along.
        /// </summary>
        private void SendFileInfoToSmartHelper(string fileName, DownloadInfo downloadInfo,
            IMoto.IDownloadRequest downloadRequest, List<string> names)
        {
            // folder already has ".zip" at the end
            string localFilePath = downloadInfo.CreateFolder ? fileName + ".zip" : fileName;
            string item = GetUniqueName(downloadInfo.Model, downloadInfo.Carrier, names);

            downloadRequest.AddDownload(item, downloadInfo.FileUrl, localFilePath,
                Configurations.FileTypeInfos[downloadInfo.FileType].Unzipped, downloadInfo.CreateFolder);
        }

        /// <summary>
        /// Built from the runtime type's full name, so a subclass logs under its own name.
        /// </summary>
        private string TAG { get { return GetType().FullName; } }

        private delegate void AsyncDownloadAndUnzipFile(string fileURL, string fileDir, bool createDir, string fileType,
            string filename, ManualResetEvent downloadDoneEvent,
            List<KeyValuePair<FileDownloader.AsyncExtractFile, IAsyncResult>> asyncExtractFileResults, ref string result);
    }
}
