using System.Configuration;

namespace AutoClicker.Properties
{
    /// <summary>
    /// The user settings, kept by ACSettingsProvider in LocalApplicationData\&lt;company&gt;\ac.config.
    /// </summary>
    [SettingsProvider(typeof(ACSettingsProvider))]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default { get { return defaultInstance; } }

        [UserScopedSetting]
        [DefaultSettingValue("en")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }
    }
}
