using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Nordeno.Reflection;
using Zendeno.Telemetry;

namespace Print3dService
{
    /// <summary>
    /// Settings of the service (ports, storage, timeouts, culture) and the WCF endpoints and channel factories of service and clients.
    /// </summary>
    /// <remarks>
    /// The service and its clients talk over <see cref="NetTcpBinding"/> without transport security, which is what Mono supports.
    /// The service's command line sets <see cref="ServicePort"/> and <see cref="StorageDirectory"/> to run elsewhere than the defaults.
    /// </remarks>
    public sealed class Configuration
    {
        private const int DefaultServicePort = 45118;
        private const string ServicePath = "Print3dService";
        private const string FileTransferPath = "Print3dService/FileTransfer";
        private const string RegistryKeyPath = @"Software\Nordeno\BuildProcessorSystem";
        private const string ParametersRegistryKeyPath = RegistryKeyPath + @"\Parameters";
        private const string UICultureRegistryValueName = "UICulture";

        private int? _fileTransferPort;
        private IStorage _storage;
        private ITelemetryService _telemetry;

        #region Static members

        public static Version ServerVersion { get; } = typeof(Configuration).Assembly.GetName().Version;

        /// <summary>
        /// Gets whether the service channels use transport security; Mono's NetTcpBinding works with security mode None only.
        /// </summary>
        public static bool Secure { get; } = false;

        public static TimeSpan ServiceOperationDefaultTimeout { get; } = TimeSpan.FromMinutes(1);

        public static int ReplaceFileAttempts { get; } = 10;

        public static TimeSpan ReplaceFileAttemptDelay { get; } = TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Gets the source written in the log entries of the service.
        /// </summary>
        public static string LogEntrySource { get; } = "Print3dService";

        /// <summary>
        /// Gets the directory of the current user's settings and lock files, creating it when missing.
        /// </summary>
        public static string StorageDirectoryPerUser => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Nordeno", "Print3d")).FullName;

        /// <summary>
        /// Gets the user-interface culture chosen for the system (Troubleshooter), else the culture of the installation.
        /// </summary>
        public static CultureInfo LoadDefaultUICulture()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(RegistryKeyPath))
            {
                var name = key?.GetValue(UICultureRegistryValueName) as string;
                return string.IsNullOrEmpty(name) ? CultureInfo.InstalledUICulture : CultureInfo.GetCultureInfo(name);
            }
        }

        /// <summary>
        /// Checks a driver definition: throws when the driver cannot work, reports what it lacks otherwise.
        /// </summary>
        public static void ValidateDriverDefinition(DriverPO definition, Action<string> warning)
        {
            if (definition.Id == Guid.Empty)
                throw new InvalidDataException("The driver definition has no Id.");
            if (string.IsNullOrEmpty(definition.DriverDll) && string.IsNullOrEmpty(definition.MonitorDll))
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "The driver definition {0} names neither a driver nor a monitor DLL.", definition.Id));
            if (string.IsNullOrEmpty(definition.Name))
                warning(string.Format(CultureInfo.InvariantCulture, "The driver definition {0} has no name.", definition.Id));
            if (definition.SupportedPrinters == null || definition.SupportedPrinters.Length == 0)
                warning(string.Format(CultureInfo.InvariantCulture, "The driver \"{0}\" supports no printer.", definition.Name));
        }

        private static NetTcpBinding CreateBinding(TransferMode transferMode)
        {
            return new NetTcpBinding(Secure ? SecurityMode.Transport : SecurityMode.None)
            {
                SendTimeout = ServiceOperationDefaultTimeout,
                // A client's session (with its notification callbacks) stays open while it is idle.
                ReceiveTimeout = TimeSpan.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                TransferMode = transferMode,
            };
        }

        private static EndpointAddress CreateAddress(string host, int port, string path)
        {
            return new EndpointAddress(new UriBuilder(Uri.UriSchemeNetTcp, host, port, path).Uri);
        }

        public static ServiceEndpoint CreateServiceEndpoint(string host, int port, IServiceContract service)
        {
            return new ServiceEndpoint(ContractDescription.GetContract(typeof(IServiceContract), service.GetType()), CreateBinding(TransferMode.Buffered), CreateAddress(host, port, ServicePath));
        }

        public static ServiceEndpoint CreateFileTransferEndpoint(string host, int port, IFileTransferContract service)
        {
            return new ServiceEndpoint(ContractDescription.GetContract(typeof(IFileTransferContract), service.GetType()), CreateBinding(TransferMode.Streamed), CreateAddress(host, port, FileTransferPath));
        }

        public static DuplexChannelFactory<IServiceContract> CreateServiceChannelFactory(string host, int port, IServiceCallbackContract callback)
        {
            return new DuplexChannelFactory<IServiceContract>(new InstanceContext(callback), CreateBinding(TransferMode.Buffered), CreateAddress(host, port, ServicePath));
        }

        public static ChannelFactory<IFileTransferContract> CreateFileTransferChannelFactory(string host, int port)
        {
            return new ChannelFactory<IFileTransferContract>(CreateBinding(TransferMode.Streamed), CreateAddress(host, port, FileTransferPath));
        }

        #endregion

        #region Settings of the service

        public int ServicePort { get; set; } = DefaultServicePort;

        /// <summary>
        /// Gets or sets the port of the file transfer endpoint; the one after <see cref="ServicePort"/> unless set.
        /// </summary>
        public int FileTransferPort
        {
            get { return _fileTransferPort ?? ServicePort + 1; }
            set { _fileTransferPort = value; }
        }

        public string InstallationDirectory { get; set; } = AssemblyHelper.GetAssemblyDirectory(typeof(Configuration));

        public string StorageDirectory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Nordeno", "Print3dService");

        /// <summary>
        /// Gets or sets the storage; by default the file system storage in <see cref="StorageDirectory"/>, opened on first use.
        /// </summary>
        public IStorage Storage
        {
            get { return LazyInitializer.EnsureInitialized(ref _storage, () => new StorageFileSystem(StorageDirectory, FlushToDisk)); }
            set { _storage = value; }
        }

        public bool FlushToDisk { get; set; } = true;

        public CultureInfo CurrentUICulture { get; set; } = LoadDefaultUICulture();

        public Guid MachineId => Storage.MachineId;

        public string MachineName { get; set; } = Environment.MachineName;

        /// <summary>
        /// Gets or sets the telemetry service; disabled unless telemetry is configured on the machine.
        /// </summary>
        public ITelemetryService Telemetry
        {
            get { return LazyInitializer.EnsureInitialized(ref _telemetry, () => TelemetryFactory.CreateService("BPS", typeof(Configuration).Assembly)); }
            set { _telemetry = value; }
        }

        public IPerformanceMonitor Peformance { get; set; } = new PerformanceCounters();

        public bool KeepOrphanedJobs { get; set; }
        public bool KeepTransientJobs { get; set; }
        public bool KeepUsedJobData { get; set; }

        public TimeSpan DriverLoadTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan DriverUnloadTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan DriverReadyTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan DriverInitializationTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan DriverDeinitializationTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan DriverInactivityTimeout { get; set; } = TimeSpan.FromMinutes(10);
        public TimeSpan DriverOperationAbortTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan DriverProcessRequestTimeout { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan DriverProcessTimeout { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan DriverUploadTimeout { get; set; } = TimeSpan.FromHours(1);
        public TimeSpan DriverPrintTimeout { get; set; } = TimeSpan.FromDays(1);
        public int MonitorRestartCount { get; set; } = 3;
        public TimeSpan MonitorRestartInterval { get; set; } = TimeSpan.FromSeconds(10);

        public string GetVersionedSystemTitle()
        {
            return string.Format(CultureInfo.InvariantCulture, "Print3d Service {0}", ServerVersion);
        }

        public string FormatUIString(string format, params object[] args)
        {
            return string.Format(CurrentUICulture, format, args);
        }

        /// <summary>
        /// Gets a parameter set for the service in the registry; <c>null</c> when absent.
        /// </summary>
        public object TryGetCustomParameterValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ParametersRegistryKeyPath))
                return key?.GetValue(name);
        }

        /// <summary>
        /// Gets where driver hosts run: named wait handles cross processes only on Windows, elsewhere hosts run inside the service process.
        /// </summary>
        public DriverIsolationMode GetDriverIsolationMode(Guid driverId)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? DriverIsolationMode.OutsideAppDomain : DriverIsolationMode.InsideAppDomain;
        }

        public string GetDriverHostPath(ProcessorArchitecture architecture)
        {
            return Path.Combine(InstallationDirectory, "DriverHost.exe");
        }

        #endregion

        /// <summary>
        /// Counts the printers and the driver operations in progress and failed.
        /// </summary>
        private sealed class PerformanceCounters : IPerformanceMonitor
        {
            private int _printers, _processRequests, _resourceControls, _failures;

            public void UpdatePrinters(int printers) => _printers = printers;
            public void BeginProcessRequest() => Interlocked.Increment(ref _processRequests);
            public void EndProcessRequest(TimeSpan duration, Exception error) => End(ref _processRequests, error);
            public void BeginResourceControl() => Interlocked.Increment(ref _resourceControls);
            public void EndResourceControl(TimeSpan duration, Exception error) => End(ref _resourceControls, error);

            private void End(ref int inProgress, Exception error)
            {
                Interlocked.Decrement(ref inProgress);
                if (error != null)
                    Interlocked.Increment(ref _failures);
            }
        }
    }
}
