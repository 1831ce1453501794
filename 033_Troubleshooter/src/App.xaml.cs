using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Nordeno.Threading;
using Zendeno.Telemetry;
using Print3dService;
using Print3dViewModel;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Troubleshooter
{
    /// <summary>
    /// Starts the troubleshooter (see <see cref="TroubleshooterControl"/>): the window of the launch mode, as a dialog of the launching window.
    /// The exit code is non-zero unless the window's job was done (<see cref="ExitCode"/>).
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Gets the view of the launching window.
        /// </summary>
        public IView OwnerView { get; private set; }

        /// <summary>
        /// Gets or sets the exit code: 0 when the window's job was done.
        /// </summary>
        public int ExitCode { get; set; } = 1;

        public static void ShowError(Window owner, string message)
        {
            MessageBox.Show(owner, message, owner?.Title ?? Troubleshooter.Resources.App.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            Zendeno.Manager.CurrentUICulture = Configuration.LoadDefaultUICulture();
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = Zendeno.Manager.CurrentUICulture;

            try
            {
                var options = TroubleshooterControl.LaunchOptionsFromArguments(e.Args);
                OwnerView = ViewFactory.CreateDefaultView(new CreateViewOptions
                {
                    WindowHandle = options.OwnerWindowHandle,
                    Telemetry = TelemetryFactory.CreateService("Troubleshooter", options.TelemetrySessionId)
                });

                switch (options.LaunchMode)
                {
                    case TroubleshooterLaunchMode.SwitchLanguage:
                        new LanguageSelectorWindow().ShowDialog();
                        break;
                    case TroubleshooterLaunchMode.RelocateStorage:
                        new StorageRelocatorWindow().ShowDialog();
                        break;
                    default:
                        throw new NotSupportedException(string.Format(CultureInfo.CurrentCulture, Troubleshooter.Resources.App.UnsupportedLaunchMode, options.LaunchMode));
                }
            }
            catch (Exception x) when (!TaskHelper.SolelyOperationCanceledException(x))
            {
                ShowError(null, TaskHelper.GetBaseException(x).Message);
            }

            Shutdown(ExitCode);
        }
    }
}
