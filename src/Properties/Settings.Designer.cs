namespace meldaNix.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastConfigFile
        {
            get { return ((string)(this["LastConfigFile"])); }
            set { this["LastConfigFile"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Auftraggeber
        {
            get { return ((string)(this["Auftraggeber"])); }
            set { this["Auftraggeber"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProjektName
        {
            get { return ((string)(this["ProjektName"])); }
            set { this["ProjektName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProjektNummer
        {
            get { return ((string)(this["ProjektNummer"])); }
            set { this["ProjektNummer"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LVName
        {
            get { return ((string)(this["LVName"])); }
            set { this["LVName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LVNummer
        {
            get { return ((string)(this["LVNummer"])); }
            set { this["LVNummer"] = value; }
        }

        /// <summary>Adresse des Lizenzdienstes (zeigt auf diesen Rechner).</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8731/OnlineService.svc")]
        public string LicenseServiceAddress
        {
            get { return ((string)(this["LicenseServiceAddress"])); }
        }
    }
}
