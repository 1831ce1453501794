using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

using Nordeno;
using Nordeno.Reflection;

using Zendeno.ControlLibrary;
using Zendeno.Telemetry;

using Print3dService;

using Xceed.Wpf.Toolkit;

using Print3dViewModel;

using CommonUI;

using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Print3dManager
{
    /// <summary>
    /// A window for displaying and interacting with the local printers.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IView _view;

        public MainWindow()
        {
            InitializeComponent();

            _view = ViewFactory.CreateDefaultView(new CreateViewOptions
            {
                ServerHost = App.ServerHost,
                ServerPort = App.ServerPort,
                Telemetry = TelemetryFactory.CreateService("BPManager", null),
                Window = this
            });

            var viewModel = new MainWindowViewModel(_view);

            // The refresh and page view run on the first Loaded event only, once the window is
            // shown, not on every reload.
            this.ExecuteOnLoadedOnce(() =>
            {
                if(_view.Telemetry.IsEnabled)
                {
                    _view.Telemetry.Tracker.TrackPageView("Printers");
                }

                viewModel.RefreshPrinters.Execute(null);
            });

            this.CleanupOnClose(_view);

            // Settings are saved when the window has closed, so changes made during the session
            // persist.
            Closed += (sender, e) => { MainWindowSettings.Default.Save(); };

            viewModel.AddPrinterExecuted += (sender, e) => ShowAddWindow();
            viewModel.RemovePrinterExecuted += RemovePrinter;
            viewModel.ShowPrinterSettingsExecuted += printer => ShowPrinterSettings(printer);
            viewModel.ResolveIssuesExecuted += ResolveIssues;

            // The data context is set last, after every view-model event is wired to its window
            // action.
            DataContext = viewModel;
        }

        private void ShowAddWindow()
        {
            var launchOptions = new ManagerLaunchOptions
            {
                LaunchMode = ManagerLaunchMode.AddPrinters, // Show the add menu window
                InstanceMode = ManagerInstanceMode.Always, // Allow the user to add the same printer more than once
                Host = _view.ServerHost,
                Port = _view.ServerPort,
                TelemetrySessionId = _view.Telemetry.Tracker.SessionId
            };

            // The manager is launched on a background task so the UI thread is not blocked while
            // it starts.
            _view.TaskScheduler.Run(_ => ManagerControl.LaunchManager(launchOptions), ViewTaskRunOptions.BackgroundExecution);
        }

        private void ShowPrinterSettings(LocalPrinterViewModel printer)
        {
            var printerSettingsWindow = new PrinterSettingsWindow(_view, printer.SystemQueue.Id) { Owner = this };
            printerSettingsWindow.ElevationRequested += (sender, e) =>
            {
                var launchOptions = new ManagerLaunchOptions
                {
                    LaunchMode = ManagerLaunchMode.ShowSettings, // Show the edit printer settings window
                    InstanceMode = ManagerInstanceMode.Once, // Do not allow the user to add the same printer more than once
                    Elevated = true, // ShowSettings requires elevated privileges
                    WaitForCompletion = true, // The user needs to be able to interact with this window
                    OwnerWindowHandle = e.OwnerWindowHandle, // This will be modal, and the user will be unable to interact with the edit printer settings window
                    TelemetrySessionId = _view.Telemetry.Tracker.SessionId,
                    Data = e.Data
                };

                ViewModelHelper.ExecuteCancelableAction(() => ManagerControl.LaunchManager(launchOptions));
            };
            printerSettingsWindow.ShowDialog();
        }

        /// <summary>
        /// Show the options (really just the install/uninstall version) dialog.
        /// </summary>
        private void ShowOptions(object sender, RoutedEventArgs e)
        {
            var launchOptions = new ManagerLaunchOptions
            {
                LaunchMode = ManagerLaunchMode.ShowVersionOptions,
                OwnerWindowHandle = InterProcessWindowModality.GetWindowHandle(this), // The options window should open as a dialog
                WaitForCompletion = true, // We are launching this as though it were a dialog window, so from the user's perspective we are waiting for them to finish interacting
                InstanceMode = ManagerInstanceMode.Always,
                TelemetrySessionId = _view.Telemetry.Tracker.SessionId
            };

            _view.TaskScheduler.Run(_ => ManagerControl.LaunchManager(launchOptions),
                ViewTaskRunOptions.BackgroundExecution | ViewTaskRunOptions.Cancelable)
                    .ContinueWith(_ => ((MainWindowViewModel)DataContext).RefreshPrinters.Execute(null), TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Resolve any issues with the selected printer.
        /// </summary>
        private void ResolveIssues(LocalPrinterViewModel printer)
        {
            // A null printer is passed as Guid.Empty, so the resolver is opened without a specific
            // queue.
            var issueResolverWindow = new IssueResolverWindow(_view, printer == null ? Guid.Empty : printer.SystemQueue.Id) { Owner = this };
            issueResolverWindow.ShowDialog();
        }

        /// <summary>
        /// Gets the string representation of a version with the build number zero-padded to include 5 digits, i.e. "3.0.13856.1" becomes "3.0.13856.00001".
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns>The string representation of a version with the build number zero-padded to include 5 digits.</returns>
        private static string GetStringFromVersionWithZeroPaddedBuildNumber(Version version)
        {
            return string.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2:00000}.{3}", version.Major, version.Minor, version.Build, version.Revision);
        }

        private void ShowAbout(object sender, RoutedEventArgs e)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var aboutWindow = new AboutView(_view)
            {
                Owner = this,
                DataContext = new AboutViewModel
                {
                    ProductName = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute)).Cast<AssemblyProductAttribute>().Single().Product,
                    ProductVersion = GetStringFromVersionWithZeroPaddedBuildNumber(assembly.GetName().Version),
                    ProductCopyright = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute)).Cast<AssemblyCopyrightAttribute>().Single().Copyright
                }
            };
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Carries only host, port and queue id, so RemovePrinterElevated is static and works from
        /// this data alone rather than from the window.
        /// </summary>
        [Serializable]
        private struct RemovePrinterElevatedData
        {
            public string ServerHost { get; set; }
            public int ServerPort { get; set; }
            public Guid QueueId { get; set; }
        }

        private static object RemovePrinterElevated(object parameters, IProgress<object> progressHandler)
        {
            // Unboxing throws if parameters is null or not this struct.
            var data = (RemovePrinterElevatedData)parameters;

            var configurator = new Configurator(data.ServerHost, data.ServerPort);
            configurator.UnregisterQueue(data.QueueId);

            return null;
        }

        private void RemovePrinter(LocalPrinterViewModel printer)
        {
            if(_view.Telemetry.IsEnabled)
            {
                _view.Telemetry.Tracker.TrackPageView("RemovePrinter");
            }

            // Any answer other than Yes, including closing the box, leaves the printer in place.
            if (MessageBox.Show(
                this,
                string.Format(CultureInfo.CurrentCulture, Print3dManager.Resources.MainWindow.AskToRemovePrinter, printer.Name),
                Print3dManager.Resources.MainWindow.AskToRemovePrinterTitle,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                (Style)ApplicationHelper.FindResource("MessageBoxWithElevatedShieldOnYesButton")) != MessageBoxResult.Yes)
            {
                return;
            }

            // The elevated removal runs off the UI thread so the window stays responsive while
            // elevation is requested.
            _view.TaskScheduler.Run(_ =>
            {
                var data = new RemovePrinterElevatedData
                {
                    ServerHost = _view.ServerHost,
                    ServerPort = _view.ServerPort,
                    QueueId = printer.SystemQueue.Id
                };

                ElevationHelper.ExecuteElevated(RemovePrinterElevated, data, null);
            }, ViewTaskRunOptions.BackgroundExecution);
        }

        private void ShowManual(object sender, RoutedEventArgs e)
        {
            if(_view.Telemetry.IsEnabled)
            {
                _view.Telemetry.Tracker.TrackPageView("Manual");
            }

            // The manual is found relative to this assembly's folder, not the working directory.
            _view.Execute(() => Process.Start(Path.Combine(AssemblyHelper.GetAssemblyDirectory(GetType()), "Documentation", "Manual.pdf")));
        }
    }
}
