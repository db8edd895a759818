using System.Configuration;

namespace Vellanex.Lib.Delivery.HTTP.Client.Properties
{
    /// <summary>
    /// Application settings of the delivery client. TZDELIVERY names the delivery server (empty:
    /// the environment variable of the same name is used); URLchace is the local data center.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string TZDELIVERY
        {
            get { return (string)this["TZDELIVERY"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://localhost:31008")]
        public string URLchace
        {
            get { return (string)this["URLchace"]; }
        }
    }
}
