namespace PelvoMex
{
    /// <summary>
    /// Where the files of one download type go and how they are stored.
    /// </summary>
    public class FileTypeInfo
    {
        /// <param name="parentDir">The folder the files go to; empty when they go inside another download.</param>
        /// <param name="isFolder">Each download is unzipped into a folder of its own.</param>
        /// <param name="unzipped">The download is an archive that is unpacked after download.</param>
        /// <param name="encrypted">The file is kept encrypted (Utilities.AesEncryptFile).</param>
        /// <param name="averageSize">The usual size of one file, in bytes; 0 when unknown.</param>
        /// <param name="localFileExtensions">';'-separated extensions of the stored files.</param>
        public FileTypeInfo(string parentDir, bool isFolder, bool unzipped, bool encrypted, long averageSize, string localFileExtensions)
        {
            ParentDir = parentDir;
            IsFolder = isFolder;
            Unzipped = unzipped;
            Encrypted = encrypted;
            AverageSize = averageSize;
            LocalFileExtensions = localFileExtensions;
        }

        public string ParentDir { get; private set; }
        public bool IsFolder { get; private set; }
        public bool Unzipped { get; private set; }
        public bool Encrypted { get; private set; }
        public long AverageSize { get; private set; }
        public string LocalFileExtensions { get; private set; }
    }
}
