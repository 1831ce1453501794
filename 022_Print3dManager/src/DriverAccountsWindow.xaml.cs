/*
 * Loads the driver host startup information from the service at the view's host and port on a
 * background task once the window has loaded, then shows its default credential on the UI thread.
 * The change and service-account handlers only edit that in-memory object; nothing reaches the
 * service until Apply. Apply packs the object with host and port into a serializable struct and
 * hands it to a static method run through ElevationHelper, which writes it back with a new
 * Configurator. Each handler returns early while the information has not loaded yet.
 */
using System;
using System.Net;
using System.Windows;
using Nordeno;
using Print3dService;
using Print3dViewModel;
using CommonUI;

namespace Print3dManager
{
    /// <summary>
    /// Chooses the account the driver hosts run as (the default credential of the driver host startup information).
    /// </summary>
    public partial class DriverAccountsWindow : Window
    {
        private readonly IView _view;
        private DriverHostStartupInformation _startupInformation;

        public DriverAccountsWindow(IView ownerView)
        {
            InitializeComponent();

            // The chained view links this window to the owner's view, and CleanupOnClose releases
            // it when the window closes.
            _view = ViewFactory.CreateChainedView(ownerView, this);
            this.CleanupOnClose(_view);

            this.ExecuteOnLoadedOnce(() => _view.TaskScheduler.Run(cancel =>
            {
                // Runs on the scheduler's task, so the result is handed to the UI thread through
                // RunAsync before the field or the label is touched.
                var startupInformation = new Configurator(_view.ServerHost, _view.ServerPort).GetDriverHostStartupInformation();
                _view.RunAsync(() =>
                {
                    _startupInformation = startupInformation;
                    ShowAccount();
                });
            }));
        }

        private void ShowAccount()
        {
            var credential = _startupInformation.DefaultCredential;
            UserName.Text = credential == null ? "(the service account)" : credential.Domain + "\\" + credential.UserName;
        }

        private void ChangeAccount(object sender, RoutedEventArgs e)
        {
            if (_startupInformation == null)
                return;

            var credential = new CredentialProvider
            {
                ParentWindowHandle = _view.WindowHandle,
                Caption = Title,
                InitialUserPrincipalName = _startupInformation.DefaultCredential?.UserName
            }.GetCredential();
            // A null result from the prompt leaves the current choice unchanged.
            if (credential == null)
                return;

            _startupInformation.DefaultCredential = credential;
            ShowAccount();
        }

        private void UseServiceAccount(object sender, RoutedEventArgs e)
        {
            if (_startupInformation == null)
                return;

            _startupInformation.DefaultCredential = null;
            ShowAccount();
        }

        /// <summary>
        /// Marked serializable because it is the parameter object of the elevated call;
        /// ApplyElevated gets it back by casting.
        /// </summary>
        [Serializable]
        private struct ApplyElevatedData
        {
            public string ServerHost;
            public int ServerPort;
            public DriverHostStartupInformation StartupInformation;
        }

        /// <summary>
        /// Static and working only from its parameter object, so it needs no window state; it
        /// returns null as there is no result to report.
        /// </summary>
        private static object ApplyElevated(object parameters, IProgress<object> progressHandler)
        {
            var data = (ApplyElevatedData)parameters;
            new Configurator(data.ServerHost, data.ServerPort).SetDriverHostStartupInformation(data.StartupInformation);
            return null;
        }

        private void Apply(object sender, RoutedEventArgs e)
        {
            if (_startupInformation == null)
                return;

            var data = new ApplyElevatedData { ServerHost = _view.ServerHost, ServerPort = _view.ServerPort, StartupInformation = _startupInformation };
            ViewModelHelper.Execute(_view, () => ElevationHelper.ExecuteElevated(ApplyElevated, data, null));
            // Set only after ViewModelHelper.Execute has returned from the elevated apply.
            DialogResult = true;
        }
    }
}
