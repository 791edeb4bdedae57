using System.Configuration;

namespace BrideRio.Properties
{
    /// <summary>
    /// The wizard's application settings, read from App.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The largest production export file, in bytes, that can be migrated.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("10737418240")]
        public long MaxMigrationSize
        {
            get { return (long)this[nameof(MaxMigrationSize)]; }
        }
    }
}
