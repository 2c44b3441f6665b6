using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IMoto;

namespace PelvoMex
{
    /// <summary>
    /// The back end as the other parts see it (IRsd): the use cases the logged-in station may
    /// run, data-file downloads, SOA tokens, the station and the profile of a connected phone
    /// from the parsed matrices. It also owns the MM request form, which lists the MM request
    /// processes reported to it. The account is the one MatrixHandler last parsed the matrices
    /// for (AccountHandler.CheckForUpdate).
    /// </summary>
    public class Rsd : IRsd
    {
        private readonly List<MMRequestProcess> mProcesses = new List<MMRequestProcess>();

        /// <summary>
        /// The open MM request form, or null; the form clears it when it closes.
        /// </summary>
        public MMRequestForm MmRequestProcessesForm { get; set; }

        private static AccountHandler Account { get { return MatrixHandler.Instance.Account; } }

        public List<UseCase> AllowedUseCases()
        {
            return Account != null ? new List<UseCase>(Account.AllowedUseCases) : new List<UseCase>();
        }

        /// <summary>
        /// Downloads a data file of the matrices to its local path (a key of
        /// MatrixHandler.FileNameToDownloadInfoLookup) unless it is there already; unzip unpacks it.
        /// </summary>
        public void DownloadFile(string path, bool unzip)
        {
            DownloadInfo info;
            if (string.IsNullOrEmpty(path) || File.Exists(path) || Directory.Exists(path) || Account == null
                || !MatrixHandler.Instance.FileNameToDownloadInfoLookup.TryGetValue(path, out info))
            {
                return;
            }
            var downloader = new FileDownloader(Account.SrpOperation);
            if (unzip)
            {
                string result = string.Empty;
                var extractions = new List<KeyValuePair<FileDownloader.AsyncExtractFile, IAsyncResult>>();
                downloader.DownloadAndUnzipFile(info.FileUrl, Path.GetDirectoryName(path), info.CreateFolder, info.FileType, path, new ManualResetEvent(true), extractions, ref result);
                foreach (var item in extractions)
                {
                    item.Key.EndInvoke(item.Value);
                }
            }
            else
            {
                string fileName;
                if (downloader.DownloadFile(info.FileUrl, Path.GetDirectoryName(path), out fileName) != 0 && fileName != path)
                {
                    Utilities.MoveFile(fileName, path);
                }
            }
        }

        /// <summary>
        /// The first file of the customization folder of the first serial number that has one.
        /// </summary>
        public string GetCustomizationFileName(List<string> serialNumbers)
        {
            foreach (string serialNumber in serialNumbers)
            {
                string folder = Configurations.GetDeviceCustomizationData(serialNumber);
                if (folder != string.Empty)
                {
                    string file = Directory.GetFiles(folder).OrderBy(name => name).FirstOrDefault();
                    if (file != null)
                    {
                        return file;
                    }
                }
            }
            return string.Empty;
        }

        public string GetSOAToken(SOATokenType type, ref string expire)
        {
            return Account != null ? Account.SrpOperation.GetSOAToken(type, ref expire) : string.Empty;
        }

        public StationDescriptor GetStationDescriptor()
        {
            return Configurations.StationDescriptor;
        }

        /// <summary>
        /// The phone's entry in the upgrade matrices (else the triage ones), with the CFC recipe
        /// file of each allowed use case the upgrade entry has, and the triage recipe of each one
        /// the triage entry has. An empty profile when the matrices are not parsed or the phone
        /// is in none.
        /// </summary>
        public DeviceProfile LookupDeviceProfile(IDevice device)
        {
            var profile = new DeviceProfile();
            if (!MatrixHandler.Instance.Parsed)
            {
                return profile;
            }
            var phone = new Phone(device);
            PhoneDescriptor descriptor = phone.GetPhoneDescriptor(MatrixType.UPGRADE);
            if (descriptor.PhoneName == string.Empty)
            {
                descriptor = phone.GetPhoneDescriptor(MatrixType.TRIAGE);
            }
            profile.PhoneModel = descriptor.PhoneModel;
            profile.PhoneName = descriptor.PhoneName;
            profile.Carrier = descriptor.Carrier;
            profile.Technology = descriptor.Technology;
            profile.ChannelId = descriptor.ChannelId;
            foreach (UseCase useCase in AllowedUseCases())
            {
                string cfcFile, firmware, bootloader;
                phone.GetCFCFileAndFirmware(useCase, out cfcFile, out firmware, out bootloader);
                if (cfcFile != string.Empty)
                {
                    profile.CfcUseCases[useCase] = new DeviceProfile.CfcRecipe { RecipeFile = cfcFile };
                }
                Recipe triageRecipe;
                if (phone.GetTriageRecipe(useCase, out triageRecipe))
                {
                    Step file = triageRecipe.Steps.FirstOrDefault(step => step.Type == "CFILE");
                    var data = new UseCaseData { UseCaseName = useCase, DetectedModel = descriptor.PhoneModel, ChannelId = descriptor.ChannelId, Technology = descriptor.Technology };
                    if (file != null)
                    {
                        data.RecipeFileName = Path.Combine(Configurations.FileTypeInfos[file.Type].ParentDir, file.FileName);
                    }
                    profile.CitUseCases[useCase] = new DeviceProfile.CitRecipe { UseCaseData = data };
                }
            }
            return profile;
        }

        /// <summary>
        /// Adds the process to the list, or replaces the one with its index, and shows it in the
        /// form when that is open.
        /// </summary>
        public void ReportMmRequestProcess(MMRequestProcess process)
        {
            lock (this)
            {
                bool known = process.Index < mProcesses.Count;
                if (known)
                {
                    mProcesses[process.Index] = process;
                }
                else
                {
                    mProcesses.Add(process);
                }
                MMRequestForm form = MmRequestProcessesForm;
                if (form != null)
                {
                    Action show = () => { if (known) form.UpdateItem(process); else form.AddItem(process); };
                    if (form.InvokeRequired) form.Invoke(show); else show();
                }
            }
        }

        /// <summary>
        /// Opens the MM request form (once) listing the processes reported so far.
        /// </summary>
        public MMRequestForm ShowMmRequestProcesses()
        {
            lock (this)
            {
                if (MmRequestProcessesForm == null)
                {
                    MmRequestProcessesForm = new MMRequestForm(this);
                    foreach (MMRequestProcess process in mProcesses)
                    {
                        MmRequestProcessesForm.AddItem(process);
                    }
                }
                MmRequestProcessesForm.Show();
                return MmRequestProcessesForm;
            }
        }
    }
}
