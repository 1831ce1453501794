using System;
using System.Globalization;
using Microsoft.Win32;

namespace Print3dService
{
    /// <summary>
    /// The machine-wide settings that the tools change for the service (registry, HKLM\Software\Nordeno\BuildProcessorSystem).
    /// </summary>
    public abstract class ConfigurationServiceBase
    {
        protected const string RegistryKeyPath = @"Software\Nordeno\BuildProcessorSystem";
        protected const string ParametersRegistryKeyPath = RegistryKeyPath + @"\Parameters";
        private const string UICultureRegistryValueName = "UICulture";
        private const string MonitorRestartCountValueName = "MonitorRestartCount";
        private const string MonitorRestartIntervalValueName = "MonitorRestartInterval";

        /// <summary>
        /// Saves the user-interface culture of the system, which <see cref="Configuration.LoadDefaultUICulture"/> reads.
        /// </summary>
        public static void SaveDefaultUICulture(CultureInfo culture)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(RegistryKeyPath))
                key.SetValue(UICultureRegistryValueName, culture.Name);
        }

        /// <summary>
        /// Loads how often and how soon the service restarts a failed printer monitor; the service's defaults when not set.
        /// </summary>
        public static MonitorAutoRecoverySettings LoadMonitorAutoRecoverySettings()
        {
            var configuration = new Configuration();
            var attempts = configuration.TryGetCustomParameterValue(MonitorRestartCountValueName) as int?;
            var intervalMilliseconds = configuration.TryGetCustomParameterValue(MonitorRestartIntervalValueName) as int?;
            return new MonitorAutoRecoverySettings
            {
                Attempts = attempts ?? configuration.MonitorRestartCount,
                Interval = intervalMilliseconds.HasValue ? TimeSpan.FromMilliseconds(intervalMilliseconds.Value) : configuration.MonitorRestartInterval,
            };
        }

        public static void SaveMonitorAutoRecoverySettings(MonitorAutoRecoverySettings settings)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ParametersRegistryKeyPath))
            {
                key.SetValue(MonitorRestartCountValueName, settings.Attempts, RegistryValueKind.DWord);
                key.SetValue(MonitorRestartIntervalValueName, checked((int)settings.Interval.TotalMilliseconds), RegistryValueKind.DWord);
            }
        }
    }

    /// <summary>
    /// How the service restarts a failed printer monitor: the number of attempts (0: never) and the pause between them.
    /// </summary>
    [Serializable]
    public struct MonitorAutoRecoverySettings
    {
        public int Attempts { get; set; }
        public TimeSpan Interval { get; set; }
    }
}
