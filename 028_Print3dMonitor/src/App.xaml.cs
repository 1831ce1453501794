using System;
using System.Diagnostics;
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
        private string _instanceLockPath;

        public static void ShowError(Window owner, string message)
        {
            MessageBox.Show(owner, message, owner?.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            Zendeno.Manager.CurrentUICulture = Configuration.LoadDefaultUICulture();
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = Zendeno.Manager.CurrentUICulture;

            Guid queueId;
            if (e.Args.Length != 1 || !Guid.TryParse(e.Args[0], out queueId))
            {
                ShowError(null, Print3dMonitor.Resources.App.InvalidArguments);
                Shutdown(1);
                return;
            }

            if (!TryLockInstance(queueId))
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
            if (_instanceLockPath != null)
                File.Delete(_instanceLockPath);
            base.OnExit(e);
        }

        private bool TryLockInstance(Guid queueId)
        {
            var path = MonitorControl.GetMonitorLockPath(queueId);
            if (File.Exists(path) && int.TryParse(File.ReadAllText(path), out var processId))
            {
                try
                {
                    using (var process = Process.GetProcessById(processId))
                        if (!process.HasExited)
                            return false;
                }
                catch (ArgumentException)
                {
                    // the process has ended
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
            _instanceLockPath = path;
            return true;
        }
    }
}
