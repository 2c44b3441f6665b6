using System.Configuration;

namespace CfcNexTest.TesterHost
{
    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> holding the station's own setup.
    /// </summary>
    public class StationSetupElement : ConfigurationElement
    {
        /// <summary>
        /// The process (test stage) this station runs, sent to the business system as TEST_STAGE.
        /// </summary>
        [ConfigurationProperty("process", DefaultValue = "CFC", IsRequired = false)]
        public string Process
        {
            get { return (string)this["process"]; }
            set { this["process"] = value; }
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationSection"/> for the station setup, read from the
    /// executable.config file as "stationsetupsection" (or "SYSTEM/stationsetupsection").
    /// </summary>
    public class StationSetupSection : ConfigurationSection
    {
        [ConfigurationProperty("stationsetup", DefaultValue = null, IsRequired = false)]
        public StationSetupElement StationSetup
        {
            get { return (StationSetupElement)this["stationsetup"]; }
            set { this["stationsetup"] = value; }
        }
    }
}
