/*
 * Keeps the identifiers attached to telemetry: a device id and a per-user id, each stored in an
 * XML configuration file under common or per-user application data, and a per-process session id
 * kept in a small file guarded by a named mutex. LoadOrCreateConfiguration reads an existing file
 * or writes a newly generated one, retrying on I/O errors so racing processes settle on one id.
 * GetOrSetProcessSession creates the session file when it is first to hold the mutex and reads it
 * otherwise; TryGetProcessSessionId uses it read-only to look up another process. Per-user
 * sessions are cached by Windows account name.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;

using Nordeno.TelemetryServices.Tracking.Schemas;

namespace Nordeno.TelemetryServices.Tracking
{
    internal sealed class TelemetrySession
    {
        /// <summary>
        /// Keeps the mutex and the open session file alive as long as the session lasts; disposing
        /// closes the file, which for the creator triggers delete-on-close.
        /// </summary>
        private sealed class ProcessSessionHolder : IDisposable
        {
            public Mutex SessionIdFileLock;
            public FileStream SessionIdFile;
            public string SessionId;

            public void Dispose()
            {
                SessionIdFile?.Dispose();
                SessionIdFileLock?.Dispose();
            }
        }

        private static readonly TimeSpan _retryDelay = TimeSpan.FromSeconds(1.0);
        private const string _companyName = "Nordeno";
        private const string _telemetryDirectoryName = "Telemetry";
        private const string _configurationFileName = "Configuration.xml";
        /// <summary>
        /// Concurrency level 1, initial capacity 0; GetOrAdd may run the factory twice under a
        /// race, but only one session is stored per account.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TelemetrySession> _userToSession = new ConcurrentDictionary<string, TelemetrySession>(1, 0);
        private const int _retryAttempts = 10;

        /// <summary>
        /// Each read queries the current Windows identity, so a different account gets a different
        /// cached session.
        /// </summary>
        public static TelemetrySession Current => GetSessionForCurrentUser();

        public static string AppDomainSessionId { get; } = TelemetryHelper.GenerateUniqueId();

        private static TelemetryConfiguration CreateDeviceConfigurationData()
        {
            return new TelemetryConfiguration { UserId = TelemetryHelper.GenerateUniqueId() };
        }

        /// <summary>
        /// Lazy so the device file is read or created only on first access, then cached.
        /// </summary>
        private static readonly Lazy<string> _deviceId = new Lazy<string>(GetDeviceId);

        public static string DeviceId => _deviceId.Value;

        private static string GetDeviceId()
        {
            var configuration = LoadOrCreateConfiguration(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _companyName, _telemetryDirectoryName, _configurationFileName),
                CreateDeviceConfigurationData,
                out _);
            return configuration.UserId;
        }

        private static readonly int _thisProcessId = Process.GetCurrentProcess().Id;

        /// <summary>
        /// Default options mean no desired id, writable mode and the current process.
        /// </summary>
        private static Lazy<ProcessSessionHolder> _processSession = new Lazy<ProcessSessionHolder>(() => GetOrSetProcessSession(default));

        public static string ProcessSessionId
        {
            get => _processSession.Value.SessionId;
            // Must run before the getter is first read: once this process holds the named mutex, a
            // second call finds it existing and throws.
            set
            {
                var holder = GetOrSetProcessSession(new GetOrSetProcessSessionOptions { DesiredSessionId = value });
                _processSession = new Lazy<ProcessSessionHolder>(() => holder);
            }
        }

        private struct GetOrSetProcessSessionOptions
        {
            public string DesiredSessionId { get; set; }

            public bool IsReadOnlyMode { get; set; }

            public int? ProcessId { get; set; }
        }

        private static ProcessSessionHolder GetOrSetProcessSession(GetOrSetProcessSessionOptions options)
        {
            // Null means no desired id; only an empty string is rejected.
            if (options.DesiredSessionId != null && string.IsNullOrEmpty(options.DesiredSessionId))
                throw new InvalidOperationException("Invalid session identifier.");

            // For process 1234 the file is 1234.sid in the common telemetry folder and the mutex
            // name ends in _1234.
            var processId = (options.ProcessId.HasValue ? options.ProcessId.Value : _thisProcessId).ToString(CultureInfo.InvariantCulture);
            var sessionIdFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), _companyName, _telemetryDirectoryName, processId + ".sid");
            var result = new ProcessSessionHolder();
            var sessionIdFileLockName = "Telemetry_58287D46-6F1D-4747-8886-DAB520C0F6C5_" + processId;

            bool isNewMutex;
            // Read-only mode only opens an existing mutex; if none exists or access is denied it
            // logs a warning and returns null.
            if (options.IsReadOnlyMode)
            {
                isNewMutex = false;
                try
                {
                    result.SessionIdFileLock = Mutex.OpenExisting(sessionIdFileLockName);
                }
                catch (Exception ex)
                {
                    if (ex is WaitHandleCannotBeOpenedException || ex is UnauthorizedAccessException)
                    {
                        Trace.TraceWarning(ex.ToString());
                        return null;
                    }
                    throw;
                }
            }
            else
            {
                // When the mutex is new this thread already owns it; when it exists ownership is
                // not granted, so WaitOne below acquires it.
                result.SessionIdFileLock = new Mutex(true, sessionIdFileLockName, out isNewMutex);
            }

            if (!isNewMutex)
                result.SessionIdFileLock.WaitOne();

            try
            {
                if (isNewMutex)
                    Directory.CreateDirectory(Path.GetDirectoryName(sessionIdFilePath));
                // The creator writes with delete-on-close and readers only read; the shared Read,
                // Write and Delete flags let a reader open the file while the creator holds it.
                result.SessionIdFile = new FileStream(
                    sessionIdFilePath,
                    isNewMutex ? FileMode.Create : FileMode.Open,
                    isNewMutex ? FileAccess.Write : FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete,
                    1024,
                    isNewMutex
                        ? FileOptions.DeleteOnClose // Forces the operating system to (counterintuitively) automatically delete the session identifier when the very last process descriptor is closed.
                        : FileOptions.None);
                if (isNewMutex)
                {
                    result.SessionId = options.DesiredSessionId ?? TelemetryHelper.GenerateUniqueId();
                    // leaveOpen keeps the handle alive after the writer is disposed, since that
                    // handle keeps the file present.
                    using (var sessionIdWriter = new StreamWriter(result.SessionIdFile, Encoding.ASCII, 1024, leaveOpen: true))
                    {
                        sessionIdWriter.Write(result.SessionId);
                        sessionIdWriter.Flush();
                    }
                }
                else
                {
                    if (options.DesiredSessionId != null)
                        throw new InvalidOperationException("A process-wide session identifier must be set once.");
                    using (var sessionIdReader = new StreamReader(result.SessionIdFile, Encoding.ASCII, false, 1024, leaveOpen: true))
                    {
                        // Reads the creator's single line; an empty file yields null, which makes
                        // TryGetProcessSessionId return false.
                        result.SessionId = sessionIdReader.ReadLine();
                    }
                }

                return result;
            }
            finally
            {
                // Runs on success and failure; the mutex handle stays open in the returned holder,
                // so the named mutex keeps existing.
                result.SessionIdFileLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Creates nothing: the holder is disposed right after its id is copied, and a null holder
        /// leaves sessionId null so the result is false.
        /// </summary>
        public static bool TryGetProcessSessionId(int processId, out string sessionId)
        {
            using (var result = GetOrSetProcessSession(new GetOrSetProcessSessionOptions { IsReadOnlyMode = true, ProcessId = processId }))
                sessionId = result?.SessionId;
            return sessionId != null;
        }

        public string UserId { get; private set; }

        public bool IsNewUser { get; private set; }

        private static TelemetryConfiguration CreateUserConfigurationData()
        {
            return new TelemetryConfiguration { UserId = TelemetryHelper.GenerateUniqueId() };
        }

        /// <summary>
        /// The path comes from the running process's per-user application data folder, not from
        /// user, which only keys the cache.
        /// </summary>
        private static TelemetrySession CreateSessionForUser(string user)
        {
            var result = new TelemetrySession();
            var configuration = LoadOrCreateConfiguration(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), _companyName, _telemetryDirectoryName, _configurationFileName),
                CreateUserConfigurationData,
                out var configurationNewlyCreated);

            result.UserId = configuration.UserId;
            result.IsNewUser = configurationNewlyCreated;
            return result;
        }

        private static TelemetrySession GetSessionForUser(string user) => _userToSession.GetOrAdd(user, CreateSessionForUser);

        private static TelemetrySession GetSessionForCurrentUser()
        {
            using (var identity = WindowsIdentity.GetCurrent())
                return GetSessionForUser(identity.Name);
        }

        /// <summary>
        /// Reads the file, otherwise writes a new one, allowing _retryAttempts IOExceptions in
        /// total across both steps. After any failure each pass reads first, so an id another
        /// process wrote meanwhile is adopted; the factory runs at most once, so every write uses
        /// the same id. Example: the write fails (i=1), a one-second sleep, the read succeeds and
        /// returns with isInitial false; a tenth failure rethrows.
        /// </summary>
        private static TelemetryConfiguration LoadOrCreateConfiguration(string filePath, Func<TelemetryConfiguration> configurationFactory, out bool isInitial)
        {
            TelemetryConfiguration initial = null;
            for (var i = 0; ;)
            {
                // On the first pass a missing file goes straight to creation; a read failure falls
                // through to a write without waiting.
                if (i > 0 || File.Exists(filePath))
                {
                    try
                    {
                        var configuration = TelemetryHelper.LoadObjectFromXmlFile<TelemetryConfiguration>(filePath);
                        isInitial = false;
                        return configuration;
                    }
                    catch (IOException)
                    {
                        if (++i >= _retryAttempts) throw;
                    }
                }

                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                if (initial == null)
                    initial = configurationFactory();
                try
                {
                    TelemetryHelper.SaveObjectToXmlFile(filePath, initial);
                    isInitial = true;
                    return initial;
                }
                catch (IOException)
                {
                    if (++i >= _retryAttempts) throw;
                    Thread.Sleep(_retryDelay);
                }
            }
        }
    }
}
