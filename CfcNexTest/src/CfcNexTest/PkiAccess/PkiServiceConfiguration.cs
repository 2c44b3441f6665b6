using System.Configuration;
using System;
using System.Linq;

namespace CfcNexTest.PkiAccess
{
    /// <summary>
    /// <see cref="System.Configuration.ConfigurationSection"/> implement web pki service section for cfc-nex.
    /// </summary>
    public class WebPkiServiceElement : ConfigurationElement
    {
        /// <summary>
        /// Get the maximum attempts to send requests to DBS.
        /// </summary>
        [ConfigurationProperty("maxdbsserviceattempts", DefaultValue = "0", IsRequired = false)]
        public string MaxDbsServiceAttempts
        {
            // Stored as text, so loading the configuration does not check that the value is a
            // number; an absent attribute reads as "0".
            get { return (string)this["maxdbsserviceattempts"]; }
            set { this["maxdbsserviceattempts"] = value; }
        }

        /// <summary>
        /// Optional. For MPOS station being used for Single Phone Bypass only, this feature is disabled. 
        /// Since the customer subsidy lock is in the layout to do or is validated in prior operations, 
        /// we don't want to do it twice. Default is <see langword="true"/>, not <see langword="false"/>.
        /// </summary>
        [ConfigurationProperty("regeneratesubsidylock", DefaultValue = "yes", IsRequired = false)]
        public string RegenerateSubsidyLock
        {
            // The default is the string "yes", not a bool, and any text is accepted here.
            get { return (string)this["regeneratesubsidylock"]; }
            set { this["regeneratesubsidylock"] = value; }
        }

        /// <summary>
        /// This parameter, if present, is used when issuing a PKI Unlock command.
        /// If set, the Paired IMEI value will be passed via this parameter.
        /// </summary>
        [ConfigurationProperty("imeitouse", DefaultValue = "", IsRequired = false)]
        public string ImeiToUse
        {
            // An absent attribute reads as an empty string rather than null.
            get { return (string)this["imeitouse"]; }
            set { this["imeitouse"] = value; }
        }

        /// <summary>
        /// Check the empty only if every element is empty or null.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // MaxDbsServiceAttempts and RegenerateSubsidyLock have non-empty defaults, so this
            // returns true only when both are explicitly set to empty text; an omitted element is
            // not empty.
            return string.IsNullOrEmpty(MaxDbsServiceAttempts) && string.IsNullOrEmpty(RegenerateSubsidyLock) &&
                string.IsNullOrEmpty(ImeiToUse);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationSection"/> implement tls pki service section for cfc-nex.
    /// </summary>
    public class TlsPkiServiceElement : ConfigurationElement
    {
        /// <summary>
        /// Get the optional test pki server ip that regards as optional parameter unless the station is LNBKBP or MIRRORSWITCH.
        /// </summary>
        [ConfigurationProperty("testpkiserverip", DefaultValue = "", IsRequired = false)]
        public string TestPkiServerIp
        {
            get { return (string)this["testpkiserverip"]; }
            set { this["testpkiserverip"] = value; }
        }

        /// <summary>
        /// Get the production or non-testing pki server ip that is mandatory.
        /// </summary>
        [ConfigurationProperty("productionpkiserverip", DefaultValue = "", IsRequired = true)]
        public string ProductionPkiServerIp
        {
            // IsRequired makes configuration load fail when this element is present without this
            // attribute.
            get { return (string)this["productionpkiserverip"]; }
            set { this["productionpkiserverip"] = value; }
        }

        /// <summary>
        /// Get the dbs in pki port.
        /// </summary>
        [ConfigurationProperty("dbsport", DefaultValue = "2003", IsRequired = false)]
        public string DbsPort
        {
            // Kept as text, so range and number checks are left to whoever parses it; the default
            // is "2003".
            get { return (string)this["dbsport"]; }
            set { this["dbsport"] = value; }
        }

        /// <summary>
        /// Get the pki service port.
        /// </summary>
        [ConfigurationProperty("pkiport", DefaultValue = "2002", IsRequired = false)]
        public string PkiPort
        {
            get { return (string)this["pkiport"]; }
            set { this["pkiport"] = value; }
        }

        /// <summary>
        /// Check the empty only if every element is empty or null.
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // Both ports default to non-empty values, so this is true only when every attribute,
            // ports included, is explicitly set to empty text.
            return string.IsNullOrEmpty(TestPkiServerIp) && string.IsNullOrEmpty(ProductionPkiServerIp) &&
                string.IsNullOrEmpty(DbsPort) && string.IsNullOrEmpty(PkiPort);
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationSection"/> implement pki service parameters section based in the cfc-nex executable.config file.
    /// Cfc-Nex attempts to load the executable.config file where assemblyname.exe is the name of the managed executable for a specific station is executed.
    /// </summary>
    public class PkiServiceSection : ConfigurationSection
    {
        /// <summary>
        /// Wrap the web pki element section from cfc-nex executable.config file.
        /// </summary>
        [ConfigurationProperty("webpkiservice", DefaultValue = null, IsRequired = false)]
        public WebPkiServiceElement WebPkiService
        {
            // Nested configuration elements come back with their defaults even when missing from
            // the file, so this does not return null in that case.
            get { return (WebPkiServiceElement)this["webpkiservice"]; }
            set { this["webpkiservice"] = value; }
        }

        /// <summary>
        /// Wrap the tls pki element section from cfc-nex executable.config file.
        /// </summary>
        [ConfigurationProperty("tlspkiservice", DefaultValue = null, IsRequired = false)]
        public TlsPkiServiceElement TlsPkiService
        {
            get { return (TlsPkiServiceElement)this["tlspkiservice"]; }
            set { this["tlspkiservice"] = value; }
        }
    }
}
