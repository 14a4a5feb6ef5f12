namespace MelraLor.Properties
{
    /// <summary>
    /// The user's saved settings: host IP, IXDEZO IP and port, the file history and the version
    /// that saved them.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.0.0.0")]
        public string HostIP
        {
            get
            {
                return ((string)(this["HostIP"]));
            }
            set
            {
                this["HostIP"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IxdezoIP
        {
            get
            {
                return ((string)(this["IxdezoIP"]));
            }
            set
            {
                this["IxdezoIP"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IxdezoPort
        {
            get
            {
                return ((string)(this["IxdezoPort"]));
            }
            set
            {
                this["IxdezoPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FilenameHistoryList
        {
            get
            {
                return ((string)(this["FilenameHistoryList"]));
            }
            set
            {
                this["FilenameHistoryList"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ApplicationVersion
        {
            get
            {
                return ((string)(this["ApplicationVersion"]));
            }
            set
            {
                this["ApplicationVersion"] = value;
            }
        }
    }
}
