/*
 * Reads and writes a station's settings, which are kept in one file encrypted through
 * Utilities.AesEncryptFile. The constructor decrypts and parses the file. The StationId,
 * SharedFirmwarePath and Version setters set mChanged only when the value differs, and
 * UpdateStationIdFile re-encrypts the whole record only while mChanged is set. The first line
 * holds seven semicolon-separated fields, and an optional second line holds the shared firmware
 * path.
 */
using System;
using IO = System.IO;

namespace PelvoMex
{
    public class StationInfo
    {
        #region Properties
        public string StationId
        {
            get { return mStationId; }
            set
            {
                if (value != mStationId)
                {
                    mStationId = value;
                    mChanged = true;
                }
            }
        }

        /// <summary>
        /// Property initializers run before the constructor body, so the current hardware id and
        /// machine name are the defaults until Parse finds values in the file.
        /// </summary>
        public string StationHardwareId
        {
            get;
            private set;
        } = Configurations.StationHardwareId;

        public string MachineName
        {
            get;
            private set;
        } = Environment.MachineName;

        public string SharedFirmwarePath
        {
            get { return mSharedFirmwarePath; }
            set
            {
                if (value != mSharedFirmwarePath)
                {
                    mSharedFirmwarePath = value;
                    mChanged = true;
                }
            }
        }

        public string Version
        {
            get { return mVersion; }
            set
            {
                if (value != mVersion)
                {
                    mVersion = value;
                    mChanged = true;
                }
            }
        }

        public string SupportLegacyDevices
        {
            get;
            private set;
        } = "no";

        public string AlternateAppPath
        {
            get;
            private set;
        } = "no";

        public string KeepFirmwares
        {
            get;
            private set;
        } = "no";
        #endregion

        #region Lifecycle
        public StationInfo(string stationIdFilePathName)
        {
            mStationIdFile = stationIdFilePathName;
            Parse();
        }
        #endregion

        #region Interface
        public void UpdateStationIdFile()
        {
            string content;
            // The written text mirrors what Parse reads, for example HW;ST;PC;no;no;no;1.0.0; with
            // the path on a second line after \r\n. The file is written Hidden and ReadOnly.
            // mChanged clears only after the write returns, so if the write throws, the next call
            // tries again.
            if (mChanged)
            {
                content = string.Format("{0};{1};{2};{3};{4};{5};{6};",
                                        StationHardwareId, mStationId, MachineName,
                                        SupportLegacyDevices, AlternateAppPath, KeepFirmwares, mVersion);

                if (!string.IsNullOrEmpty(mSharedFirmwarePath))
                {
                    Moto.Log.Debug(TAG, "ShareFirmwarePath: " + mSharedFirmwarePath);
                    content += "\r\n" + mSharedFirmwarePath;
                }

                Utilities.AesEncryptFile(mStationIdFile, content, IO.FileAttributes.Hidden | IO.FileAttributes.ReadOnly);
                mChanged = false;
            }
        }
        #endregion

        #region Implement
        void Parse()
        {
            string content = Utilities.AesDecryptFile(mStationIdFile);

            if (content != String.Empty)
            {
                // Splitting on \n and then trimming copes with \r\n line endings. The trailing
                // semicolon of the written format yields an extra empty field, which is ignored.
                string[] lines = content.Split('\n');

                string[] fieldList = lines[0].Trim().Split(';');

                if (fieldList.Length >= 1)
                    StationHardwareId = fieldList[0].Trim();

                if (fieldList.Length >= 2)
                    mStationId = fieldList[1].Trim();

                if (fieldList.Length >= 3)
                    MachineName = fieldList[2].Trim();

                if (fieldList.Length >= 4)
                    SupportLegacyDevices = fieldList[3].Trim();

                if (fieldList.Length >= 5)
                    AlternateAppPath = fieldList[4].Trim();

                if (fieldList.Length >= 6)
                    KeepFirmwares = fieldList[5].Trim();

                // Unlike the other fields, this one goes through its setter, so any non-empty
                // version sets mChanged and the next UpdateStationIdFile rewrites the file.
                if (fieldList.Length >= 7)
                    Version = fieldList[6].Trim();

                if (lines.Length > 1)
                {
                    // Only the first semicolon-separated part of the second line is kept as the
                    // shared firmware path.
                    string[] secondLineFields = lines[1].Split(';');
                    if (secondLineFields.Length >= 1)
                    {
                        mSharedFirmwarePath = secondLineFields[0].Trim();
                    }

                    Moto.Log.Debug(TAG, "ShareFirmwarePath: " + mSharedFirmwarePath);
                }
            }
        }
        #endregion

        #region Privates
        string TAG
        {
            get { return GetType().FullName; }
        }

        string mStationIdFile;
        string mStationId = String.Empty;
        string mSharedFirmwarePath = String.Empty;
        string mVersion = String.Empty;
        bool mChanged;
        #endregion
    }
}
