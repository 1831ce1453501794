/*
 * Brings a local service up and down around a persistent storage status flag. Start sets the
 * thread culture, opens the log, and reads the previous running status. It then recovers from
 * storage corruption by moving queues to Junk, builds the Service, and opens a ServiceHost with a
 * main endpoint and a file transfer endpoint on localhost. The storage status is written as
 * Startup, then Ready once the host is open. Stop writes Shutdown, tears down the host, then the
 * service, then the log, and writes None.
 */
namespace Print3dService {
    using System;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Threading;
    using Nordeno.ServiceModel;
    using Nordeno.Threading;
    using Zendeno;

    /// <summary>
    /// Provides service launching capabilities.
    /// </summary>
    public sealed class ServiceLauncher : IDisposable {
        /// <summary>
        /// Supplies culture, storage, ports and the log factory; the three fields below stay null
        /// until Start builds them and are reset to null by Stop.
        /// </summary>
        private readonly Configuration _configuration;
        private Log _log;
        private Service _service;
        private ServiceHost _host;

        /// <summary>
        /// Creates a new <see cref="ServiceLauncher"/>.
        /// </summary>
        /// <param name="configuration">The configuration data.</param>
        public ServiceLauncher(Configuration configuration) {
            _configuration = configuration;
        }

        private Log Log {
            get { return _log; }
        }

        /// <summary>
        /// Calls <see cref="Stop"/>.
        /// </summary>
        public void Dispose() {
            // Each Stop helper skips a null part, so disposing after a Start that failed partway
            // closes only what was actually opened.
            Stop();
        }

        /// <summary>
        /// Starts the service by opening host and service.
        /// </summary>
        public void Start() {
            Thread.CurrentThread.CurrentCulture = _configuration.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = _configuration.CurrentUICulture;

            StartLog();

            // A status still Running means the previous process never reached Stop; it is read
            // here because the next step overwrites it.
            bool unexpectedShutdown = _configuration.Storage.ServerRunningStatus == ServerRunningStatus.Running;
            if (unexpectedShutdown)
                Log.Warning("Detected an unexpected shutdown - data integrity check is required");

            // Kept until StartService has created the Service, which is the only object that can
            // receive it.
            CorruptedStorageException corruptedContainerException = null;
            try {
                // Writing the status is where a corrupted storage shows up as a
                // CorruptedStorageException.
                _configuration.Storage.ServerRunningStatus = ServerRunningStatus.Startup;
            }
            catch (CorruptedStorageException ex) {
                corruptedContainerException = ex;
                Log.Error("Detected a storage corruption: {0}", ex.InnerException);

                // Each queue is moved to Junk before the status write is retried; a second failure
                // on that retry is not caught and leaves Start.
                foreach (IStorageEntity queue in _configuration.Storage.GetQueues()) {
                    Log.Warning("Moving \"{0}\" to Junk...", queue);
                    _configuration.Storage.MoveToJunk(queue);
                }

                _configuration.Storage.MoveToJunk(null);
                _configuration.Storage.ServerRunningStatus = ServerRunningStatus.Startup;
            }

            // A null version means no server version was recorded; an older or newer version is
            // only logged and never stops the start.
            if (_configuration.Storage.LastAccessByServerVersion == null)
                Log.Info("Detected an empty storage");
            else {
                if (_configuration.Storage.LastAccessByServerVersion < Configuration.ServerVersion)
                    Log.Info("Detected that last access was performed by an older server version {0}", _configuration.Storage.LastAccessByServerVersion);
                else if (_configuration.Storage.LastAccessByServerVersion > Configuration.ServerVersion)
                    Log.Warning("Detected that last access was performed by a newer server version {0}", _configuration.Storage.LastAccessByServerVersion);
            }

            try {
                StartService();
            }
            catch (Exception ex) {
                // The innermost exception supplies the logged type and message, but throw rethrows
                // the original exception unchanged.
                ex = TaskHelper.GetBaseException(ex);
                Log.FatalError("Cannot start service: {0}: {1}", ex.GetType().Name, ex.Message);
                throw;
            }

            if (corruptedContainerException != null)
                _service.AddCorruptedObject(corruptedContainerException);

            // Set only after construction, because the Service does not exist before StartService.
            _service.UnexpectedShutdown = unexpectedShutdown;

            try {
                StartHost();
            }
            catch (Exception ex) {
                ex = TaskHelper.GetBaseException(ex);
                Log.FatalError("Cannot start host: {0}: {1}", ex.GetType().Name, ex.Message);
                throw;
            }

            Log.Trace("Ready to serve.");

            // Written only after the host opened; if service or host creation throws, the stored
            // status stays Startup.
            _configuration.Storage.ServerRunningStatus = ServerRunningStatus.Ready;
        }

        /// <summary>
        /// Stops the service by closing host and service.
        /// </summary>
        public void Stop() {
            // Teardown order is host, service, log, so the log is still open for the stop messages
            // of the other two.
            _configuration.Storage.ServerRunningStatus = ServerRunningStatus.Shutdown;

            StopHost();
            StopService();
            StopLog();

            // None marks a completed stop, which the next Start will not treat as an unexpected
            // shutdown.
            _configuration.Storage.ServerRunningStatus = ServerRunningStatus.None;
        }

        private void StartLog() {
            _log = _configuration.CreateServiceLog();
        }

        private void StopLog() {
            if (_log != null) {
                _log.Close();
                _log = null;
            }
        }

        private void StartService() {
            // Writes one startup line with title, bitness, elevation, machine, user account,
            // session kind and number, and telemetry state.
            Log.Info(_configuration.GetVersionedSystemTitle() + " (" + (Environment.Is64BitProcess ? "AMD64" : "x86") + (Process.IsElevated ? ", elevated" : String.Empty) + ") on " + Environment.MachineName + ", under " + WindowsIdentity.GetCurrent().Name + ", inside" + (Environment.UserInteractive ? " interactive" : String.Empty) + (Configuration.Secure ? " secure" : String.Empty) + " " + String.Format("session #{0}, ", Process.CurrentSessionId) + "with telemetry " + (_configuration.Telemetry.IsEnabled ? "enabled" : "disabled") + "...");
            Log.Trace("Installed at {0}", _configuration.InstallationDirectory);
            Log.Trace("Storage at {0}", _configuration.Storage);
            Log.Info("Command line: {0}", Environment.CommandLine);
            Log.Info("Operating system: {0}", Environment.OSVersion);

            var tz = TimeZoneInfo.Local;
            var offset = tz.GetUtcOffset(DateTime.UtcNow);
            // A negative TimeSpan already prints its minus sign, so only non-negative offsets get
            // a "+": 02:00:00 becomes "+02:00:00".
            Log.Info(String.Format("Culture and time zone: \"{0}\", {1}, {2} {3}", _configuration.CurrentUICulture, _configuration.CurrentUICulture.EnglishName, (offset < TimeSpan.Zero ? String.Empty : "+") + offset, tz.StandardName));

            // Passing the log lets the service write through the same log that StopLog later
            // closes.
            _service = new Service(_configuration, Log);
        }

        private void StopService() {
            if (_service != null) {
                Log.Info("Stopping service...");
                _service.Dispose();
                _service = null;
                Log.Info("Stopped service.");
            }
        }

        /// <summary>
        /// Attached to ServiceLoggingBehavior.OperationFailed in StartHost, so failed operations on
        /// the host are logged as errors.
        /// </summary>
        private void OnServiceOperationError(Object sender, ServiceOperationErrorEventArgs e) {
            Log.Error(e.Error.ToString());
        }

        private void StartHost() {
            // One behavior instance is shared by both endpoints, while XmlInsecureStringValidator
            // is added to the main endpoint only.
            var behavior = new UICultureAwareServiceOperation(_configuration.CurrentUICulture);

            var serviceEndpoint = Configuration.CreateServiceEndpoint("localhost", _configuration.ServicePort, _service);
            serviceEndpoint.Behaviors.Add(behavior);
            serviceEndpoint.Behaviors.Add(XmlInsecureStringValidator.Default);

            Log.Info("Opening host at {0}...", serviceEndpoint.Address);
            // The host is built around the existing _service instance, so both endpoints serve
            // that single object.
            _host = new ServiceHost(_service);

            var serviceLoggingBehavior = new ServiceLoggingBehavior();
            serviceLoggingBehavior.OperationFailed += OnServiceOperationError;
            _host.Description.Behaviors.Add(serviceLoggingBehavior);
            _host.Description.Behaviors.Add(new ServiceFaultBehavior());

            _host.AddServiceEndpoint(serviceEndpoint);

            var fileTransferServiceEndpoint = Configuration.CreateFileTransferEndpoint("localhost", _configuration.FileTransferPort, _service);
            fileTransferServiceEndpoint.Behaviors.Add(behavior);

            _host.AddServiceEndpoint(fileTransferServiceEndpoint);

            Log.Info("File transfer at {0}", fileTransferServiceEndpoint.Address);

            // Endpoints and behaviors have to be in place before Open, since the host description
            // cannot be changed once it is open.
            _host.Open();
        }

        private void StopHost() {
            if (_host != null) {
                Log.Info("Closing host...");
                // _host is cleared after closing, so a repeated Stop skips this step.
                _host.CloseConnection();
                _host = null;
                Log.Info("Closed host.");
            }
        }
    }
}
