namespace gccWpf.Properties
{
    /// <summary>
    /// The user-scoped settings that the window reads at start and saves on close. 0 for
    /// NumThreadsToUsePerCore and Digits means "use the default".
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ReadFromFile
        {
            get { return (bool)this["ReadFromFile"]; }
            set { this["ReadFromFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool AllowLargeDigits
        {
            get { return (bool)this["AllowLargeDigits"]; }
            set { this["AllowLargeDigits"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ResultsToFile
        {
            get { return (bool)this["ResultsToFile"]; }
            set { this["ResultsToFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public uint NumThreadsToUsePerCore
        {
            get { return (uint)this["NumThreadsToUsePerCore"]; }
            set { this["NumThreadsToUsePerCore"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public ulong Digits
        {
            get { return (ulong)this["Digits"]; }
            set { this["Digits"] = value; }
        }
    }
}
