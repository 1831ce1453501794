/*
 * Opens the monitor window for one queue, given as the only command-line argument, after setting
 * the UI culture from the configuration. A per-queue lock file is taken first; if it cannot be
 * taken, the app exits quietly. The lock is kept in _instanceLock for the app's lifetime and
 * released on exit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Print3dService;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Print3dMonitor
{
    /// <summary>
    ///   Starts the monitor (Monitor.exe, see <see cref="MonitorControl"/>) with the id of the queue to show: one monitor per queue.
    /// </summary>
    public partial class App : Application
    {
        private FileStream _instanceLock;

        public static void ShowError(Window owner, string message)
        {
            MessageBox.Show(owner, message, owner?.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            Zendeno.Manager.CurrentUICulture = Configuration.LoadDefaultUICulture();
            // This sets both the culture new threads start with and the culture of the startup
            // thread.
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = Zendeno.Manager.CurrentUICulture;

            Guid queueId;
            // Exactly one argument that parses as a Guid is accepted. Anything else shows an error
            // and exits with code 1.
            if (e.Args.Length != 1 || !Guid.TryParse(e.Args[0], out queueId))
            {
                ShowError(null, Print3dMonitor.Resources.App.InvalidArguments);
                Shutdown(1);
                return;
            }

            _instanceLock = InstanceLock.TryAcquire(MonitorControl.GetMonitorLockPath(queueId));
            // A null lock means it could not be acquired, and the app shuts down with exit code 0
            // without showing anything.
            if (_instanceLock == null)
            {
                Shutdown();
                return;
            }

            QueueConnection.QueueId = queueId;
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _instanceLock?.Dispose();
            base.OnExit(e);
        }
    }
}
