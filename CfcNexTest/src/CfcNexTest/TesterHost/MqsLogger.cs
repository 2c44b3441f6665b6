using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using CfcNexTest.DataAccess;
using CfcNexTest.TesterHost;

namespace Cfc.NexTest.Logging
{
    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> of the MQS (quality system) log.
    /// </summary>
    public class MqsLoggerElement : ConfigurationElement
    {
        /// <summary>
        /// Folder the MQS files are written to; the quality system collects them from there.
        /// </summary>
        [ConfigurationProperty("outputdirectory", DefaultValue = "", IsRequired = false)]
        public string OutputDirectory
        {
            get { return (string)this["outputdirectory"]; }
            set { this["outputdirectory"] = value; }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(OutputDirectory);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationSection"/> of the MQS log, read from the
    /// executable.config file as "mqsloggersection" (or "SYSTEM/mqsloggersection").
    /// </summary>
    public class MqsLoggerSection : ConfigurationSection
    {
        [ConfigurationProperty("mqslogger", DefaultValue = null, IsRequired = false)]
        public MqsLoggerElement MqsLogger
        {
            get { return (MqsLoggerElement)this["mqslogger"]; }
            set { this["mqslogger"] = value; }
        }
    }

    /// <summary>
    /// Writes one MQS file per distributed result: the process, then the result's item list.
    /// </summary>
    public class MqsLogger
    {
        private static readonly string[] UnitIdKeys = new string[] { "TRACK_ID", "IMEI", "MEID", "MSN", "BARCODE" };

        public string OutputDirectory { get; private set; }

        public string SystemProcess { get; set; }

        /// <summary>
        /// Returns null, with error set, when the section names no output directory.
        /// </summary>
        public static MqsLogger CreateMqsLogger(MqsLoggerSection section, StationSetupSection stationsection, out string error)
        {
            error = string.Empty;
            if (section == null || section.MqsLogger == null || section.MqsLogger.IsEmpty())
            {
                error = "mqslogger configuration parameters are empty";
                return null;
            }
            MqsLogger logger = new MqsLogger();
            logger.OutputDirectory = section.MqsLogger.OutputDirectory;
            logger.SystemProcess = (stationsection != null && stationsection.StationSetup != null) ? stationsection.StationSetup.Process : "CFC";
            return logger;
        }

        /// <summary>
        /// The file is named after the first unit identifier of the active (or first) unit row.
        /// </summary>
        public bool CreateMqsFile(NexTestCfcDataToolkit data, out string error)
        {
            error = string.Empty;
            try
            {
                var rows = data.UnitDataSet.FindRows("ACTIVE", "*");
                if (rows.Count == 0)
                {
                    rows = data.UnitDataSet.GetRows();
                }
                var id = rows.Count == 0 ? null : rows[0].Where(kv => UnitIdKeys.Contains(kv.Key) && !string.IsNullOrEmpty(kv.Value)).Select(kv => kv.Value).FirstOrDefault();
                if (id == null)
                {
                    error = "no unit identifier found in Unit_Data_Set for the mqs file";
                    return false;
                }
                Directory.CreateDirectory(OutputDirectory);
                string fileName = Path.Combine(OutputDirectory, string.Format("{0}_{1}.mqs", id, DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)));
                File.WriteAllText(fileName, string.Format("PROCESS{0}{1}{0}\r\n{2}", NexTestCfcDataToolkit.DEFAULT_SEPARATOR, SystemProcess, data.ToItemListString()));
                return true;
            }
            catch (Exception exc)
            {
                error = "mqs file writing failed: " + exc.Message;
                return false;
            }
        }
    }
}
