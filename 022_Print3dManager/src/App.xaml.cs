/*
 * Reads the launch options from the command line and takes the server host, port and UI culture
 * from them. When one instance is required, it holds a file lock for the launch mode until exit. A
 * normal launch shows the main window. Any other mode opens that mode's window modally over the
 * launching process's window, then shuts the application down with the exit code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Nordeno.Threading;
using Zendeno.ControlLibrary;
using Zendeno.Telemetry;
using Print3dService;
using Print3dViewModel;
using CommonUI;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Print3dManager
{
    /// <summary>
    /// Starts the manager (Manager.exe, see <see cref="ManagerControl"/>): the main window, or the window of the launch mode as a dialog
    /// of the launching window. The exit code is non-zero unless the dialog's job was done.
    /// </summary>
    public partial class App : Application
    {
        private const int DefaultServerPort = 45118;

        /// <summary>
        /// Kept open for the life of the process so another launch with the same lock path fails to
        /// acquire it; released in OnExit.
        /// </summary>
        private FileStream _instanceLock;

        public static string ServerHost { get; private set; } = "localhost";

        public static int ServerPort { get; private set; } = DefaultServerPort;

        public static void ShowError(Window owner, string message)
        {
            // The owner may be null; the caption is then null too.
            MessageBox.Show(owner, message, owner?.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Runs before any window is built, so code that dispatches through DispatcherHelper
            // finds the UI thread's dispatcher.
            DispatcherHelper.Initialize();

            var options = ManagerControl.LaunchOptionsFromArguments(e.Args);
            // An option left unset keeps the default host or port.
            ServerHost = options.Host ?? ServerHost;
            ServerPort = options.Port ?? ServerPort;
            Zendeno.Manager.CurrentUICulture = Configuration.LoadDefaultUICulture();
            // Sets both the current thread and the default for new threads, so threads started
            // later use the same culture.
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = Zendeno.Manager.CurrentUICulture;

            // A null lock means another instance holds it; this one exits without showing
            // anything.
            if (options.InstanceMode == ManagerInstanceMode.Once && (_instanceLock = InstanceLock.TryAcquire(ManagerControl.GetManagerLockPath(options.LaunchMode))) == null)
            {
                Shutdown();
                return;
            }

            if (options.LaunchMode == ManagerLaunchMode.Normal)
            {
                MainWindow = new MainWindow();
                MainWindow.Show();
                return;
            }

            // Without this, closing the dialog, as the only window, would end the application
            // before the exit code is set.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Stays 1 when the dialog throws.
            var exitCode = 1;
            try
            {
                exitCode = ShowDialog(options) ? 0 : 1;
            }
            catch (Exception x) when (!TaskHelper.SolelyOperationCanceledException(x))
            {
                // The innermost exception's message is shown with no owner; cancellation is not
                // caught here.
                ShowError(null, TaskHelper.GetBaseException(x).Message);
            }
            Shutdown(exitCode);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Frees the lock so a later launch can start.
            _instanceLock?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Opens the window of a launch mode as a dialog of the launching window; returns whether its job was done.
        /// </summary>
        private static bool ShowDialog(ManagerLaunchOptions options)
        {
            // The owner view wraps the launching window's handle, so dialogs can be owned by a
            // window in another process.
            var ownerView = ViewFactory.CreateDefaultView(new CreateViewOptions
            {
                WindowHandle = options.OwnerWindowHandle,
                ServerHost = ServerHost,
                ServerPort = ServerPort,
                Telemetry = TelemetryFactory.CreateService("BPManager", options.TelemetrySessionId)
            });

            switch (options.LaunchMode)
            {
                case ManagerLaunchMode.Options:
                    return ShowDialog(new OptionsWindow(ownerView), ownerView);
                case ManagerLaunchMode.AddPrinters:
                    // Counts as done whatever the window returns.
                    ShowDialog(new WindowAdd(ownerView, options.Driver), ownerView);
                    return true;
                case ManagerLaunchMode.AssignDriver:
                    return AssignDriverWizard.Show(ownerView, options.Driver);
                case ManagerLaunchMode.Clean:
                    var cleaner = new StorageCleanerView();
                    var cleaned = false;
                    ((StorageCleanerViewModel)cleaner.DataContext).CleanupCompleted += _ => cleaned = true;
                    ShowDialog(cleaner, ownerView);
                    // True only if the view model raised CleanupCompleted before the dialog
                    // closed.
                    return cleaned;
                case ManagerLaunchMode.DownloadExtensions:
                    return ShowDialog(new ExtensionManagerWindow(ownerView), ownerView);
                case ManagerLaunchMode.DriverAccounts:
                    return ShowDialog(new DriverAccountsWindow(ownerView), ownerView);
                case ManagerLaunchMode.ShowSettings:
                    // Returns true whatever the editor does.
                    QueueSecurityEditor.OpenElevated(ownerView, options.Data);
                    return true;
                case ManagerLaunchMode.Edit:
                    ServerSecurityEditor.OpenElevated(ownerView, options.Data);
                    return true;
                default:
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "The launch mode {0} is not supported.", options.LaunchMode));
            }
        }

        private static bool ShowDialog(Window window, IView ownerView)
        {
            // With a zero handle there is no owner window, and the dialog is shown without a
            // cross-process owner.
            if (ownerView.WindowHandle != IntPtr.Zero)
                InterProcessWindowModality.SetWindowRelation(window, ownerView.WindowHandle, InterProcessWindowModality.WindowRelation.TransientStickyOwner);
            // ShowDialog returns a nullable bool; null and false both count as not done.
            return window.ShowDialog() == true;
        }
    }
}
