using System.Configuration;

namespace Cfc.NexTest
{
    /// <summary>
    /// <see cref="System.Configuration.ConfigurationElement"/> overriding the data manager's
    /// transaction names; an empty attribute keeps the built-in name.
    /// </summary>
    public class CfcDataManagerElement : ConfigurationElement
    {
        [ConfigurationProperty("ordertransaction", DefaultValue = "", IsRequired = false)]
        public string OrderTransaction
        {
            get { return (string)this["ordertransaction"]; }
            set { this["ordertransaction"] = value; }
        }

        [ConfigurationProperty("unittransaction", DefaultValue = "", IsRequired = false)]
        public string UnitTransaction
        {
            get { return (string)this["unittransaction"]; }
            set { this["unittransaction"] = value; }
        }

        [ConfigurationProperty("savetransaction", DefaultValue = "", IsRequired = false)]
        public string SaveTransaction
        {
            get { return (string)this["savetransaction"]; }
            set { this["savetransaction"] = value; }
        }

        [ConfigurationProperty("validatenwscptransaction", DefaultValue = "", IsRequired = false)]
        public string ValidateNwscpTransaction
        {
            get { return (string)this["validatenwscptransaction"]; }
            set { this["validatenwscptransaction"] = value; }
        }

        [ConfigurationProperty("validateattkifaadatatransaction", DefaultValue = "", IsRequired = false)]
        public string ValidateAttkIfaaDataTransaction
        {
            get { return (string)this["validateattkifaadatatransaction"]; }
            set { this["validateattkifaadatatransaction"] = value; }
        }

        [ConfigurationProperty("validatersudatatransaction", DefaultValue = "", IsRequired = false)]
        public string ValidateRsuDataTransaction
        {
            get { return (string)this["validatersudatatransaction"]; }
            set { this["validatersudatatransaction"] = value; }
        }

        [ConfigurationProperty("validatecerttransaction", DefaultValue = "", IsRequired = false)]
        public string ValidateCertTransaction
        {
            get { return (string)this["validatecerttransaction"]; }
            set { this["validatecerttransaction"] = value; }
        }

        [ConfigurationProperty("alternatemodelfiletoken", DefaultValue = "", IsRequired = false)]
        public string AlternateModelFileToken
        {
            get { return (string)this["alternatemodelfiletoken"]; }
            set { this["alternatemodelfiletoken"] = value; }
        }

        /// <summary>
        /// Folder of the .dcr files that hold uploads which failed and are re-sent.
        /// </summary>
        [ConfigurationProperty("resultsuploaddir", DefaultValue = "", IsRequired = false)]
        public string ResultsUploadDir
        {
            get { return (string)this["resultsuploaddir"]; }
            set { this["resultsuploaddir"] = value; }
        }
    }

    /// <summary>
    /// <see cref="System.Configuration.ConfigurationSection"/> of the data manager, read from the
    /// executable.config file as "cfcdatamanagersection" (or "SYSTEM/cfcdatamanagersection").
    /// </summary>
    public class CfcDataManagerSection : ConfigurationSection
    {
        [ConfigurationProperty("cfcdatamanager", DefaultValue = null, IsRequired = false)]
        public CfcDataManagerElement CfcDataManager
        {
            get { return (CfcDataManagerElement)this["cfcdatamanager"]; }
            set { this["cfcdatamanager"] = value; }
        }
    }
}
