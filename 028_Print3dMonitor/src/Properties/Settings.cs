namespace Print3dMonitor.Properties
{
    /// <summary>
    ///   The monitor's application settings (Monitor.exe.config).
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        ///   When set, the monitor loads no job operation extensions.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool DisableExtensions
        {
            get { return (bool)this[nameof(DisableExtensions)]; }
        }
    }
}
