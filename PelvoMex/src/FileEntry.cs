using System.IO;

namespace PelvoMex
{
    /// <summary>
    /// A single file of a phone model (image, configuration, RF default). Registers its download
    /// in MatrixHandler.FileNameToDownloadInfoLookup.
    /// </summary>
    public class FileEntry
    {
        public string FileName { get; private set; }
        public string FileUrl { get; private set; }
        public string Type { get; private set; }
        public PhoneModel Model { get; private set; }

        public FileEntry(FileEntryDef entry, PhoneModel phoneModel)
        {
            Model = phoneModel;
            FileName = (entry.fileName ?? string.Empty).Trim();
            FileUrl = (entry.fileURL ?? string.Empty).Trim();
            Type = (entry.type ?? string.Empty).Trim();
            AddDownload(Type, FileName, FileUrl, false, phoneModel);
        }

        /// <summary>
        /// Keys the download by the file's local path (the type's folder joined with the file
        /// name); the first registration of a path keeps it. Files without a folder of their own
        /// (XMLFILE, inside a firmware folder) are not downloaded on their own.
        /// </summary>
        internal static void AddDownload(string type, string fileName, string fileUrl, bool createFolder, PhoneModel model)
        {
            FileTypeInfo typeInfo;
            if (fileName == string.Empty || fileUrl == string.Empty || !Configurations.FileTypeInfos.TryGetValue(type, out typeInfo) || typeInfo.ParentDir == string.Empty)
            {
                return;
            }
            string localPath = Path.Combine(typeInfo.ParentDir, fileName);
            var lookup = MatrixHandler.Instance.FileNameToDownloadInfoLookup;
            if (!lookup.ContainsKey(localPath))
            {
                lookup.Add(localPath, new DownloadInfo(type, fileUrl, createFolder, model.Name, model.RootMatrix.Carrier));
            }
        }
    }
}
