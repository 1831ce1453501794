/*
 * A WPF window for one print queue's settings, bound to a PrinterSettingsViewModel through a view
 * chained to its owner. Once the window has loaded, the view model's initialization starts. The
 * export and import handlers pick a file with a dialog and hand the work to the view's task
 * scheduler, passing a flag set by holding left Ctrl, Alt and Shift. The security button opens a
 * queue security editor wired to this window's elevation handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;
using Print3dViewModel;

namespace CommonUI
{
    public partial class PrinterSettingsWindow : Window
    {
        private readonly IView _view;

        /// <summary>
        /// A public delegate field, not an event: its handlers at the moment security is clicked
        /// are combined into the editor's ElevationRequested, so handlers added later never reach
        /// an editor already opened.
        /// </summary>
        public EventHandler<ElevationRequestedEventArgs> ElevationRequested;

        public PrinterSettingsWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML components exist before DataContext
        /// is set; the chained view is also the one cleaned up on close.
        /// </summary>
        public PrinterSettingsWindow(IView ownerView, Guid queueId) : this()
        {
            this._view = ViewFactory.CreateChainedView(ownerView, this);
            this.DataContext = new PrinterSettingsViewModel(this._view, queueId);

            ViewHelper.ExecuteOnLoadedOnce(this, this.Loaded);
            ViewHelper.CleanupOnClose(this, this._view);

            if (this._view.Telemetry.IsEnabled)
            {
                this._view.Telemetry.Tracker.TrackPageView("PrinterSettings");
            }
        }

        private void Loaded()
        {
            // Relies on the DataContext assigned by the queue constructor.
            var viewModel = (PrinterSettingsViewModel)this.DataContext;
            viewModel.InitializeAsync();
        }

        /// <summary>
        /// True only while all three left-hand modifiers are down at the call; right-hand keys
        /// don't count.
        /// </summary>
        private static bool IsSecretShortcutPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift);
        }

        private void OnExportPrinterConfiguration(object sender, RoutedEventArgs e)
        {
            if (this._view.Telemetry.IsEnabled)
            {
                this._view.Telemetry.Tracker.TrackPageView("ExportPrinterConfiguration");
            }

            var viewModel = (PrinterSettingsViewModel)this.DataContext;

            // Read before the dialog opens, so the keys must be held when clicking, not when
            // confirming.
            bool exportRemoteConfiguration = IsSecretShortcutPressed();

            // The suggested name joins queue and driver, e.g. name "Office", driver "X", version
            // "2.1" gives "Office (X 2.1)", with .mmcf as default extension.
            var dialog = new SaveFileDialog()
            {
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = ".mmcf",
                FileName = $"{viewModel.Name} ({viewModel.DriverSetup.Driver.Name} {viewModel.DriverSetup.Driver.Version})",
                Filter = CommonUI.Resources.PrinterSettingsWindow.PrinterConfigurationFileFilter,
                OverwritePrompt = true,
                ValidateNames = true
            };

            // ShowDialog returns a nullable bool, so cancel or close (false or null) skips the
            // export.
            if (dialog.ShowDialog() == true)
            {
                _view.TaskScheduler.Run((ct, userData) =>
                                        {
                                            // The closure captures the dialog and flag; the file
                                            // name is read when the scheduled task runs.
                                            viewModel.ExportPrinterConfiguration(dialog.FileName, exportRemoteConfiguration);
                                        },
                                        CommonUI.Resources.PrinterSettingsWindow.ExportingPrinterConfiguration);
            }
        }

        private void OnImportPrinterConfiguration(object sender, RoutedEventArgs e)
        {
            if (this._view.Telemetry.IsEnabled)
            {
                this._view.Telemetry.Tracker.TrackPageView("ImportPrinterConfiguration");
            }

            var viewModel = (PrinterSettingsViewModel)this.DataContext;

            // Same modifier check as export, taken before the dialog shows.
            bool importRemoteConfiguration = IsSecretShortcutPressed();

            var dialog = new OpenFileDialog()
            {
                AddExtension = true,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".mmcf",
                Filter = CommonUI.Resources.PrinterSettingsWindow.PrinterConfigurationFileFilter,
                ValidateNames = true
            };

            if (dialog.ShowDialog() == true)
            {
                _view.TaskScheduler.Run((ct, userData) =>
                                        {
                                            viewModel.ImportPrinterConfiguration(dialog.FileName, importRemoteConfiguration);
                                        },
                                        CommonUI.Resources.PrinterSettingsWindow.ImportingPrinterConfiguration);
            }
        }

        private void OnOpenSecurityClicked(object sender, RoutedEventArgs e)
        {
            var viewModel = (PrinterSettingsViewModel)this.DataContext;

            var editor = new QueueSecurityEditor(this._view, viewModel.Name, viewModel.QueueId);
            editor.ElevationRequested += this.ElevationRequested;

            ViewModelHelper.Execute(this._view, () =>
                                                {
                                                    editor.Open();
                                                });
        }
    }
}
