using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace PelvoMex
{
    /// <summary>
    /// Downloads the data files (over HTTP, chunks written asynchronously), unpacks zip and gzip
    /// downloads, copies items from a sibling application's folder and asks for download sizes.
    /// Progress goes to the event handler as PostMessage.DISPLAY_PROGRESS, in percent of the
    /// total size when one is given.
    /// </summary>
    public class FileDownloader
    {
        /// <summary>
        /// Unpacks a downloaded file into its place; run asynchronously with BeginInvoke.
        /// </summary>
        public delegate void AsyncExtractFile(string downloadedFile, string targetPath, string fileType, bool createDir);

        private const int BUFFER_SIZE = 81920;

        private readonly SRPOperationRest mSrpOperation;
        private readonly EventHandler mPostMessage;
        private readonly long mTotalSize;
        private long mDoneSize;
        private bool mWriteFailed;

        public FileDownloader(SRPOperationRest srpOperation) : this(srpOperation, null, 0)
        {
        }

        public FileDownloader(SRPOperationRest srpOperation, EventHandler postMessage) : this(srpOperation, postMessage, 0)
        {
        }

        public FileDownloader(SRPOperationRest srpOperation, EventHandler postMessage, long totalSize)
        {
            mSrpOperation = srpOperation;
            mPostMessage = postMessage;
            mTotalSize = totalSize;
        }

        /// <summary>
        /// Downloads the URL into the folder under the URL's file name. Returns 0 on failure, 1 on success.
        /// </summary>
        public int DownloadFile(string url, string dir, out string fileName)
        {
            fileName = Path.Combine(dir, Path.GetFileName(new Uri(url).LocalPath));
            string partial = fileName + ".dl";
            if (!Fetch(url, partial, new ManualResetEvent(true)))
            {
                return 0;
            }
            Utilities.MoveFile(partial, fileName);
            return 1;
        }

        /// <summary>
        /// Downloads a data file to fileName (its local path: a file, or with createDir a folder).
        /// When the type is unzipped, the unpacking runs asynchronously and is added to
        /// asyncExtractFileResults for the caller to end. On failure result names the file.
        /// </summary>
        public void DownloadAndUnzipFile(string fileUrl, string fileDir, bool createDir, string fileType, string fileName,
            ManualResetEvent downloadDoneEvent, List<KeyValuePair<AsyncExtractFile, IAsyncResult>> asyncExtractFileResults, ref string result)
        {
            Directory.CreateDirectory(fileDir);
            string partial = fileName + ".zip.dl";
            if (!Fetch(fileUrl, partial, downloadDoneEvent))
            {
                result = "Failed to download " + Path.GetFileName(fileName);
                return;
            }
            AsyncExtractFile extract = ExtractFile;
            if (Configurations.FileTypeInfos[fileType].Unzipped)
            {
                asyncExtractFileResults.Add(new KeyValuePair<AsyncExtractFile, IAsyncResult>(extract, extract.BeginInvoke(partial, fileName, fileType, createDir, null, null)));
            }
            else
            {
                extract(partial, fileName, fileType, createDir);
            }
        }

        /// <summary>
        /// Copies an item (file or folder) of the same name from the folder to name.
        /// </summary>
        public void CopyFromExternalFolder(string name, string folder, long size)
        {
            string source = Path.Combine(folder, Path.GetFileName(name));
            try
            {
                if (Directory.Exists(source))
                {
                    foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
                    {
                        string target = Path.Combine(name, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                    }
                }
                else
                {
                    File.Copy(source, name, true);
                }
                Progress(size);
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Failed to copy {0} from {1}: {2}", name, folder, ex.Message));
            }
        }

        /// <summary>
        /// The size the server gives for the URL, or 0 when it cannot be had.
        /// </summary>
        public long GetFileSize(string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return Math.Max(0, response.ContentLength);
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Cannot get the size of {0}: {1}", url, ex.Message));
                return 0;
            }
        }

        private bool Fetch(string url, string target, ManualResetEvent writeDoneEvent)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                mWriteFailed = false;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (var output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None, BUFFER_SIZE, true))
                {
                    byte[][] buffers = { new byte[BUFFER_SIZE], new byte[BUFFER_SIZE] };
                    int current = 0;
                    int read;
                    while ((read = input.Read(buffers[current], 0, BUFFER_SIZE)) > 0)
                    {
                        writeDoneEvent.WaitOne();
                        writeDoneEvent.Reset();
                        output.BeginWrite(buffers[current], 0, read, WriteDone, new AsyncStreamInfo(output, writeDoneEvent));
                        current = 1 - current;
                        Progress(read);
                    }
                    writeDoneEvent.WaitOne();
                }
                return !mWriteFailed;
            }
            catch (Exception ex)
            {
                writeDoneEvent.Set();
                Moto.Log.Error(TAG, string.Format("Failed to download {0}: {1}", url, ex.Message));
                return false;
            }
        }

        private void WriteDone(IAsyncResult asyncResult)
        {
            var info = (AsyncStreamInfo)asyncResult.AsyncState;
            try
            {
                info.AsyncFileStream.EndWrite(asyncResult);
            }
            catch (Exception ex)
            {
                mWriteFailed = true;
                Moto.Log.Error(TAG, "Write failed: " + ex.Message);
            }
            info.WriteDoneEvent.Set();
        }

        /// <summary>
        /// A zip goes into the folder (createDir) or beside the file, marked incomplete by
        /// Configurations.IncompleteTag until it is whole; a gzip becomes the file; anything else
        /// is moved into place. Types kept encrypted are then encrypted.
        /// </summary>
        private void ExtractFile(string downloadedFile, string targetPath, string fileType, bool createDir)
        {
            string tag = Path.Combine(createDir ? targetPath : Path.GetDirectoryName(targetPath), Configurations.IncompleteTag);
            try
            {
                byte[] magic = new byte[2];
                using (FileStream stream = File.OpenRead(downloadedFile))
                {
                    stream.Read(magic, 0, 2);
                }
                if (magic[0] == 'P' && magic[1] == 'K')
                {
                    string targetDir = createDir ? targetPath : Path.GetDirectoryName(targetPath);
                    Directory.CreateDirectory(targetDir);
                    File.WriteAllText(tag, downloadedFile);
                    using (ZipArchive archive = ZipFile.OpenRead(downloadedFile))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string target = Path.Combine(targetDir, entry.FullName.Replace('\\', '/'));
                            if (entry.Name == string.Empty)
                            {
                                Directory.CreateDirectory(target);
                                continue;
                            }
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                    }
                    File.Delete(tag);
                    File.Delete(downloadedFile);
                }
                else if (magic[0] == 0x1F && magic[1] == 0x8B)
                {
                    using (var input = new GZipStream(File.OpenRead(downloadedFile), CompressionMode.Decompress))
                    using (FileStream output = File.Create(targetPath))
                    {
                        input.CopyTo(output);
                    }
                    File.Delete(downloadedFile);
                }
                else
                {
                    Utilities.MoveFile(downloadedFile, targetPath);
                }
                if (Configurations.FileTypeInfos[fileType].Encrypted && File.Exists(targetPath))
                {
                    Utilities.AesEncryptFile(targetPath, File.ReadAllText(targetPath), FileAttributes.Normal);
                }
            }
            catch (Exception ex)
            {
                Moto.Log.Error(TAG, string.Format("Failed to unpack {0}: {1}", downloadedFile, ex.Message));
            }
        }

        private void Progress(long bytes)
        {
            long done = Interlocked.Add(ref mDoneSize, bytes);
            if (mPostMessage != null)
            {
                long value = mTotalSize > 0 ? Math.Min(100, done * 100 / mTotalSize) : done;
                mPostMessage(this, new PostMessage(PostMessage.DISPLAY_PROGRESS, value.ToString(), value));
            }
        }

        private string TAG { get { return GetType().FullName; } }
    }
}
