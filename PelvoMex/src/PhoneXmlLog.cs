using System;
using System.IO;
using IMoto;

namespace PelvoMex
{
    /// <summary>
    /// Class for generating phone log on the local file system
    /// </summary>
    public class PhoneXmlLog
    {
        private AccountHandler m_account;
        private string m_records;
        private bool m_finalized;
        private IDevice m_device;
        private string m_logDir;
        private string m_serialNumber;
        private string m_logSN;

        public PhoneXmlLog(AccountHandler account, IDevice device, string logDir)
        {
            m_account = account;
            m_records = "";
            m_device = device;
            m_finalized = false;
            m_logDir = logDir;
            m_serialNumber = device.SerialNumber;

            // If the device data has no log serial number, an empty string is kept so later
            // comparisons with string.Empty work.
            if (!device.Data.TryGetValue(DeviceDataType.LogSerialNumber, out m_logSN))
            {
                m_logSN = string.Empty;
            }
        }

        /// <summary>
        /// Add record to log
        /// </summary>
        /// <param name="record">Log record to be added</param>
        public void AddRecordToLog(XmlLogRecord record, IDevice device)
        {
            if (m_finalized)
            {
                throw new InvalidOperationException("PhoneXmlLog was finalized");
            }

            // The serial number is resolved only while it is empty. The order is the log serial
            // number from the device, then the value cached at construction, then the device data.
            // Once non-empty, it is reused for every later record and for the file name.
            if (m_serialNumber == String.Empty)
            {
                m_serialNumber = device.GetLogSerialNumber();

                if (m_serialNumber == string.Empty)
                {
                    m_serialNumber = m_logSN;
                }

                if (m_serialNumber == string.Empty)
                {
                    m_serialNumber = device.GetData(DeviceDataType.SerialNumber);
                }
            }

            record.MobileSerialNumber = m_serialNumber;
            record.TimeStamp = GetTimeStamp();

            string swBuildDisplayId = device.GetData(DeviceDataType.SW_BUILD_DISPLAY_ID);
            string flexVersion = device.GetData(DeviceDataType.FlexVersion);

            Moto.Log.Debug(TAG, string.Format("SwBuildDisplayId: {0} FlexId: {1}", swBuildDisplayId, flexVersion));
            // Only a passing ReflashLite record falls back to the device's latest flash and flex
            // ids, and only for whichever value came back empty.
            if (record.Result == "PASS" && record.CurrentUseCase == UseCase.ReflashLite)
            {
                if (swBuildDisplayId == string.Empty) swBuildDisplayId = device.LatestFlashId;
                if (flexVersion == string.Empty) flexVersion = device.LatestFlexId;
            }

            record.NewFlashVersion = swBuildDisplayId;
            // The flex version is cut to its first 10 characters, so a 14-character value keeps 10
            // and a 7-character value is kept whole.
            record.NewFlexVersion = flexVersion.Length > 10 ? flexVersion.Substring(0, 10) : flexVersion;

            m_records += record.ToString();
        }

        /// <summary>
        /// Output MRD log
        /// </summary>
        public void FinalizeLog()
        {
            string filename = GetLogFileName();
            // If the given folder does not exist, the log goes to the configured phone log path
            // instead.
            string destDir = System.IO.Directory.Exists(m_logDir) ? m_logDir : Configurations.PhoneLogPath;

            //if the record list is empty, then adds a dummy empty log
            //so that empty log won't generate in failure cases sich as usb connection loss
            if (m_records.Length == 0)
            {
                AddRecordToLog(new XmlLogRecord(string.Empty, UseCase.NotDefined), m_device);
            }

            string recordToWrite = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                   "<REFLASH>" + m_records + "</REFLASH>";

            //write log
            using (StreamWriter writer = File.CreateText(Path.Combine(destDir, filename)))
            {
                writer.WriteLine(recordToWrite);
            }
            m_records = "";
            // This must stay after the dummy record is added above, because AddRecordToLog throws
            // once the log is finalized. Any later call to AddRecordToLog also throws.
            m_finalized = true;
        }

        /// <summary>
        /// Returns a time stamp, used for the log name and the log TimeStamp record
        /// </summary>
        /// <returns>Format: yyyyMMddHHmmss e.g.20100130115930</returns>
        private string GetTimeStamp()
        {
            // Uses local time to the second, for example 20100130115930, so two logs for one
            // serial number in the same second get the same file name.
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Returns the file name for the phone log (PRITATRO_&lt;sn&gt;_&lt;timestamp&gt;.xml)
        /// </summary>
        /// <returns>File name</returns>
        private string GetLogFileName()
        {
            return ("PRITATRO_" + m_serialNumber + "_" + GetTimeStamp() + ".xml");
        }
        private string TAG { get { return GetType().FullName; } }
    }
}
