/*
 * Parses the command line into a configuration, then runs the service either under the Windows
 * service control manager or as a console process that stops on Ctrl+C or at the end of input.
 * Argument errors print the usage and exit with code 2. In both modes a ServiceLauncher built from
 * the configuration is started and later disposed, and disposing it is what stops the service.
 */
using System;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Threading;

namespace Print3dService
{
    /// <summary>
    /// Starts the service: as a Windows service when started by the service control manager, else in the console
    /// (<c>Print3dService.exe [-port N] [-storage DIR]</c>) until Ctrl+C or the end of the input.
    /// </summary>
    internal static class Program
    {
        private const string ServiceName = "Print3dService";

        private static int Main(string[] args)
        {
            Configuration configuration;
            // ParseArguments throws ArgumentException for a missing value or an unknown name, and
            // int.Parse throws FormatException or OverflowException for a bad port. All three end
            // in the usage text rather than a crash.
            try
            {
                configuration = ParseArguments(args);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("Usage: Print3dService.exe [-port N] [-storage DIR]");
                return 2;
            }

            // Mono's WCF holds a thread-pool thread for each listener and open connection, and its pool adds a thread only every
            // half second once they are all taken: enough threads from the start let the job scheduler tick on time.
            ThreadPool.GetMinThreads(out var workerThreads, out var completionPortThreads);
            ThreadPool.SetMinThreads(Math.Max(workerThreads, 64), completionPortThreads);

            // A non-interactive process on Windows is taken to be started by the service control
            // manager. ServiceBase.Run blocks until the service stops.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && !Environment.UserInteractive)
            {
                ServiceBase.Run(new WindowsService(configuration));
                return 0;
            }

            using (var launcher = new ServiceLauncher(configuration))
            {
                launcher.Start();
                Console.WriteLine("{0} serves on port {1} with its storage at {2}. Press Ctrl+C or end the input to stop.", configuration.GetVersionedSystemTitle(), configuration.ServicePort, configuration.StorageDirectory);

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling the event keeps the process alive, so the using block can still
                    // dispose the launcher.
                    e.Cancel = true;
                    stop.Set();
                };
                // The thread is a background thread, so it cannot keep the process alive. When
                // ReadLine returns null at the end of input, it triggers the same stop as Ctrl+C.
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.Wait();
                Console.WriteLine("Stopping...");
            }
            return 0;
        }

        private static Configuration ParseArguments(string[] args)
        {
            var recovery = ConfigurationServiceBase.LoadMonitorAutoRecoverySettings();
            var configuration = new Configuration { StorageDirectory = ConfigurationService.StorageDirectory, MonitorRestartCount = recovery.Attempts, MonitorRestartInterval = recovery.Interval };
            for (var i = 0; i < args.Length; i++)
            {
                // Leading dashes and slashes are trimmed and case is ignored, so -Port, --port and
                // /port all mean port. Each name must be followed by a value: -port 8080 sets
                // ServicePort to 8080, while a trailing -port alone throws.
                var name = args[i].TrimStart('-', '/').ToLowerInvariant();
                if (i + 1 >= args.Length)
                    throw new ArgumentException("Missing the value of " + args[i]);
                var value = args[++i];
                switch (name)
                {
                    case "port":
                        configuration.ServicePort = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "storage":
                        configuration.StorageDirectory = Path.GetFullPath(value);
                        break;
                    default:
                        // i has already moved on to the value, so args[i - 1] is the unknown name
                        // as typed.
                        throw new ArgumentException("Unknown argument " + args[i - 1]);
                }
            }
            return configuration;
        }

        /// <summary>
        /// The service as the Windows service control manager runs it.
        /// </summary>
        private sealed class WindowsService : ServiceBase
        {
            private readonly Configuration _configuration;
            private ServiceLauncher _launcher;

            public WindowsService(Configuration configuration)
            {
                _configuration = configuration;
                ServiceName = Program.ServiceName;
                // Needed so that the service control manager calls OnShutdown when the system
                // shuts down.
                CanShutdown = true;
            }

            protected override void OnStart(string[] args)
            {
                _launcher = new ServiceLauncher(_configuration);
                _launcher.Start();
            }

            protected override void OnStop()
            {
                // The null check covers a stop that arrives before OnStart created a launcher.
                // Clearing the field makes a second stop harmless.
                _launcher?.Dispose();
                _launcher = null;
            }

            protected override void OnShutdown()
            {
                OnStop();
            }
        }
    }
}
