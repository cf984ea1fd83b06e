/*
 * Gives the data layer its connection string through one shared, synchronized settings instance.
 */
using System.Configuration;

namespace CalbemexData.Properties
{
    /// <summary>
    /// The data layer's application settings.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Points at CalbemexMapView.sdf in the |DataDirectory| folder that CreateDatabase checks;
        /// application scope leaves the setting read-only.
        /// </summary>
        [ApplicationScopedSetting]
        [SpecialSetting(SpecialSetting.ConnectionString)]
        [DefaultSettingValue("Data Source=|DataDirectory|/CalbemexMapView.sdf")]
        public string DatabaseConnectionString
        {
            get { return (string)this["DatabaseConnectionString"]; }
        }
    }
}
