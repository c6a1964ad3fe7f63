/*
 * Exposes configuration values. Customer and Variant are the keys of those names in the
 * pcdroverrides resource, read through MeldanixLocalization, and the other lookups pass straight
 * to AppSetting or MeldanixLocalization with no caching or defaults added here.
 */
using PelviMex.DataStore;
using meldanix.models.properties;

namespace PelviMex
{
    sealed class Configuration : IConfiguration
    {
        public string Customer
        {
            get
            {
                return MeldanixLocalization.GetAlternateSetting("pcdroverrides", "Customer");
            }
        }

        public string Variant
        {
            get
            {
                return MeldanixLocalization.GetAlternateSetting("pcdroverrides", "Variant");
            }
        }

        public string GetSetting(string settingKey)
        {
            return AppSetting.GetSetting(settingKey);
        }

        public string GetAlternateSetting(string resourceName, string key)
        {
            return MeldanixLocalization.GetAlternateSetting(resourceName, key);
        }
    }
}
