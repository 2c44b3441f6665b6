namespace PelvoMex
{
    /// <summary>
    /// A phone model's config list: its builds (StringValue, which register themselves in the
    /// lookups) and the config id of the latest one.
    /// </summary>
    public class PhoneIdString
    {
        public PhoneModel PhoneModel { get; private set; }
        public string LatestVersion { get; private set; }
        public StringValue LatestStringValue { get; set; }

        public PhoneIdString(ConfigListDef configList, PhoneModel phoneModel)
        {
            PhoneModel = phoneModel;
            LatestVersion = (configList.latest_version ?? string.Empty).Trim();
            LatestStringValue = null;
            if (configList.config != null)
            {
                foreach (ConfigDef config in configList.config)
                {
                    new StringValue(config, this);
                }
            }
        }
    }
}
