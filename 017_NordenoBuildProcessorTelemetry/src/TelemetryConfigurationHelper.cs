/*
 * Reads and writes a telemetry on/off flag and an instrumentation key under a local-machine
 * registry key. Both values are loaded once, on the first property read, and cached for the
 * process. Setting IsEnabled writes the registry first and updates the cache only after that write
 * succeeds. A 32-bit process on 64-bit Windows opens the 64-bit view, so both kinds of process see
 * the same key.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace Nordeno.BuildProcessor.Telemetry
{
    public static class TelemetryConfigurationHelper
    {
        #region Public Properties

        public static bool IsEnabled
        {
            get { return _data.Value.IsEnabled; }
            set
            {
                var registryView = Environment.Is64BitOperatingSystem &&
                 !Environment.Is64BitProcess
                    ? RegistryView.Registry64
                    : RegistryView.Default;

                using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    // CreateSubKey creates the key if it is missing, which needs write access to
                    // the local-machine hive.
                    using (var appSettings = localMachineKey.CreateSubKey(KnownRegistryKeyPath.Telemetry))
                    {
                        if (appSettings == null)
                            throw new InvalidOperationException("Failed to modify telemetry settings.");

                        // The flag is stored as 1 or 0, which LoadData turns back into true or
                        // false through Convert.ToBoolean.
                        appSettings.SetValue(KnownRegistryValueName.IsEnabled, value ? 1 : 0);
                    }
                }

                // If nothing has been read yet, this first access runs LoadData, which already
                // sees the value written above.
                _data.Value.IsEnabled = value;
            }
        }

        public static string InstrumentationKey
        {
            get { return _data.Value.InstrumentationKey; }
        }

        #endregion

        #region Private Methods

        private static PersistentData LoadData()
        {
            var data = new PersistentData();

            var registryView = Environment.Is64BitOperatingSystem &&
             !Environment.Is64BitProcess
                ? RegistryView.Registry64
                : RegistryView.Default;

            using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                using (var appSettings = localMachineKey.OpenSubKey(KnownRegistryKeyPath.Telemetry))
                {
                    // When the key or value is absent, GetValue yields null, and
                    // Convert.ToBoolean(null) returns false, so telemetry defaults to off.
                    data.IsEnabled = Convert.ToBoolean(
                        appSettings?.GetValue(KnownRegistryValueName.IsEnabled),
                        CultureInfo.InvariantCulture);
                    data.InstrumentationKey = (string)appSettings?.GetValue(KnownRegistryValueName.InstrumentationKey);
                }
            }
            return data;
        }
        #endregion

        #region Private Members

        /// <summary>
        /// The true argument lets LoadData run only once even when threads race on first access.
        /// </summary>
        private static readonly Lazy<PersistentData> _data = new Lazy<PersistentData>(() => LoadData(), true);

        #region Classes

        private sealed class PersistentData
        {
            public bool IsEnabled { get; set; }

            public string InstrumentationKey { get; set; }
        }

        private static class KnownRegistryKeyPath
        {
            public const string Telemetry = @"Software\Nordeno\BuildProcessorSystem\Telemetry";
        }

        private static class KnownRegistryValueName
        {
            public const string IsEnabled = "IsEnabled";
            public const string InstrumentationKey = "InstrumentationKey";
        }

        #endregion

        #endregion
    }
}
