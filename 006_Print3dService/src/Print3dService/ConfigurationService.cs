using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Zendeno;

namespace Print3dService
{
    /// <summary>
    /// The storage folder of the service, as the tools see and change it.
    /// </summary>
    public sealed class ConfigurationService : ConfigurationServiceBase
    {
        private const string StorageDirectoryValueName = "StorageDirectory";

        private ConfigurationService()
        {
        }

        /// <summary>
        /// Gets the storage folder of a service that was never relocated.
        /// </summary>
        public static string DefaultStorageDirectory => new Configuration().StorageDirectory;

        /// <summary>
        /// Gets or sets the storage folder of the service; the default one unless relocated.
        /// </summary>
        public static string StorageDirectory
        {
            get { return new Configuration().TryGetCustomParameterValue(StorageDirectoryValueName) as string ?? DefaultStorageDirectory; }
            set
            {
                using (var key = Registry.LocalMachine.CreateSubKey(ParametersRegistryKeyPath))
                    key.SetValue(StorageDirectoryValueName, value);
            }
        }

        /// <summary>
        /// Gets where the storage is, whether it exists and (computed in the background) its size in bytes.
        /// </summary>
        public static StorageInformation GetStorageInformation(CancellationToken cancellationToken)
        {
            var location = StorageDirectory;
            var isLocationValid = Directory.Exists(location);
            return new StorageInformation
            {
                Location = location,
                IsLocationValid = isLocationValid,
                Size = isLocationValid ? Task.Run(() => Utilities.CalculateDirectorySize(location, cancellationToken), cancellationToken) : Task.FromResult(0L),
            };
        }
    }

    public struct StorageInformation
    {
        public string Location { get; set; }
        public bool IsLocationValid { get; set; }
        public Task<long> Size { get; set; }
    }
}
