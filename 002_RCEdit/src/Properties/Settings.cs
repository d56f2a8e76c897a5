using System.Configuration;

namespace RCEdit.Properties
{
    /// <summary>
    /// The user settings of the editor, kept per user by the .NET settings store.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowWarnings
        {
            get { return (bool)this["ShowWarnings"]; }
            set { this["ShowWarnings"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Default")]
        public string SkinName
        {
            get { return (string)this["SkinName"]; }
            set { this["SkinName"] = value; }
        }

        /// <summary>
        /// The ID of the chosen weather display mode; -1 for none.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int WeatherDisplayModeID
        {
            get { return (int)this["WeatherDisplayModeID"]; }
            set { this["WeatherDisplayModeID"] = value; }
        }

        /// <summary>
        /// The IDs of the shown weather infos, each followed by a comma, e.g. "3,7,".
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string WeatherDisplayInfos
        {
            get { return (string)this["WeatherDisplayInfos"]; }
            set { this["WeatherDisplayInfos"] = value; }
        }
    }
}
