using System.Configuration;

namespace Vellanex.Dallarel.Properties
{
    /// <summary>
    /// TZDataCenter's settings. Those the program changes are kept per user; the others come with
    /// the program.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("Dallarel")]
        public string PROGID
        {
            get { return (string)this["PROGID"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("path")]
        public string RegistryKey
        {
            get { return (string)this["RegistryKey"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("31008")]
        public int HTTPPort
        {
            get { return (int)this["HTTPPort"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string GUID
        {
            get { return (string)this["GUID"]; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("http://update.datacenter.example/TZDataCenter/versao.txt")]
        public string UpdateSpecURL
        {
            get { return (string)this["UpdateSpecURL"]; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeSettingsRequired
        {
            get { return (bool)this["UpgradeSettingsRequired"]; }
            set { this["UpgradeSettingsRequired"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HelpAutoHide
        {
            get { return (bool)this["HelpAutoHide"]; }
            set { this["HelpAutoHide"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Datafolder
        {
            get { return (string)this["Datafolder"]; }
            set { this["Datafolder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CustomTimezone
        {
            get { return (string)this["CustomTimezone"]; }
            set { this["CustomTimezone"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CustomTimezoneEnabled
        {
            get { return (bool)this["CustomTimezoneEnabled"]; }
            set { this["CustomTimezoneEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SavePassword
        {
            get { return (bool)this["SavePassword"]; }
            set { this["SavePassword"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Username
        {
            get { return (string)this["Username"]; }
            set { this["Username"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ProxyEnabled
        {
            get { return (bool)this["ProxyEnabled"]; }
            set { this["ProxyEnabled"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyServer
        {
            get { return (string)this["ProxyServer"]; }
            set { this["ProxyServer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyUsername
        {
            get { return (string)this["ProxyUsername"]; }
            set { this["ProxyUsername"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyPassword
        {
            get { return (string)this["ProxyPassword"]; }
            set { this["ProxyPassword"] = value; }
        }
    }
}
