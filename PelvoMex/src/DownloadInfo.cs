#region


#endregion

namespace PelvoMex {
    /// <summary>
    ///     Encapsulates download file type and url file for a case. Used to keep track of frequently appearing downloads.
    /// </summary>
    public class DownloadInfo {
        /// <summary>
        /// FileSize starts at 0 and ExtShortcut empty, for the caller to set after construction.
        /// Model and Carrier are empty strings when omitted.
        /// </summary>
        public DownloadInfo(string fileType, string fileUrl, bool createFolder, string model = "", string carrier = "") {
            this.FileType = fileType;
            this.FileUrl = fileUrl;
            this.CreateFolder = createFolder;
            this.FileSize = 0;
            this.ExtShortcut = string.Empty;
            this.Model = model;
            this.Carrier = carrier;
        }

        /// <summary>
        ///     Download file type
        ///     This may return an empty string
        /// </summary>
        public string FileType { get; private set; }

        /// <summary>
        ///     Download url or path to a local file
        /// </summary>
        public string FileUrl { get; private set; }

        /// <summary>
        ///     Indicates whether a new folder is created for this file download
        /// </summary>
        public bool CreateFolder { get; private set; }

        /// <summary>
        ///     Download file size
        ///     This may return 0 if the file size is unknown
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        ///     Shortcut to quickly check whether the file extension is motozip or bootorg
        /// </summary>
        public string ExtShortcut { get; set; }
        /// <summary>
        /// Model and Carrier can be set only through the constructor.
        /// </summary>
        public string Model { get; private set; }
        public string Carrier { get; private set; }
    }
}
