/*
 * Presents a download request through IDownloadRequest. Each read-only property and each method is
 * forwarded by name to the inherited Invoke, and the result is cast to the declared type. The
 * constructor targets the DownloadRequest type in the assembly named by DefaultAssemblyName.
 * Unlike the equipment wrappers, it leaves IsStatic at whatever the base sets. Data goes in
 * through AddDownload or Load and comes out through getters such as Json, Downloads and Available.
 */
namespace TorneTo
{
    using System.Collections.Generic;
    using IMoto;

    public class DownloadRequestWrapper : Wrapper, IDownloadRequest
    {
        private string TAG => this.GetType().FullName;

        public DownloadRequestWrapper()
        {
            this.DefaultAssemblyName = "motoutil";
            this.WrappedTypeName = "DownloadRequest";
        }

        public Login Credentials
        {
            get
            {
                return (Login)this.Invoke("get_Credentials");
            }
        }

        public string AppName
        {
            get
            {
                return (string)this.Invoke("get_AppName");
            }
        }

        public string AppVersion
        {
            get
            {
                return (string)this.Invoke("get_AppVersion");
            }
        }

        public string FormatVersion
        {
            get
            {
                return (string)this.Invoke("get_FormatVersion");
            }
        }

        public string RequestType
        {
            get
            {
                return (string)this.Invoke("get_RequestType");
            }
        }

        public string Json
        {
            get
            {
                return (string)this.Invoke("get_Json");
            }
        }

        public bool Available
        {
            get
            {
                // Unboxing a null result to bool throws NullReferenceException, so this getter
                // needs the wrapped member to return a value.
                return (bool)this.Invoke("get_Available");
            }
        }

        public List<SortedList<string, string>> Downloads
        {
            get
            {
                // The cast needs the returned object to be this exact list type; any other
                // collection type throws InvalidCastException.
                return (List<SortedList<string, string>>)this.Invoke("get_Downloads");
            }
        }

        public void Send()
        {
            this.Invoke("Send");
        }

        public void AddDownload(string name, string remoteUrl, string localFile, bool unzip, bool createFolder)
        {
            this.Invoke("AddDownload", name, remoteUrl, localFile, unzip, createFolder);
        }

        public void Load(string jsonContent)
        {
            this.Invoke("Load", jsonContent);
        }
    }
}
