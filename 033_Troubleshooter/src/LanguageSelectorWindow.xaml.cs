/*
 * Code-behind for the language dialog. It ties the window to the application's owner view as a
 * cross-process child and uses a LanguageSelectorViewModel as its data context. It records
 * telemetry only when telemetry is enabled. Apply saves the selection, reports it and warns that a
 * restart is needed. Cancel just closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Print3dViewModel;
using Zendeno.ControlLibrary;

namespace Troubleshooter
{
    public partial class LanguageSelectorWindow : Window
    {
        private readonly IView _view;

        public LanguageSelectorWindow()
        {
            InitializeComponent();

            _view = ViewFactory.CreateChainedView(((App) Application.Current).OwnerView, this);
            InterProcessWindowModality.SetWindowRelation(this, ((App) Application.Current).OwnerView.WindowHandle,
                InterProcessWindowModality.WindowRelation.Parent);
            DataContext = new LanguageSelectorViewModel();

            // Telemetry calls here and in HandleApply are guarded by IsEnabled, so nothing is
            // tracked while it is disabled.
            if (_view.Telemetry.IsEnabled)
            {
                _view.Telemetry.Tracker.TrackPageView("SelectUILanguage");
            }
        }

        private LanguageSelectorViewModel ViewModel
        {
            get { return (LanguageSelectorViewModel)DataContext; }
        }

        private void HandleApply(object sender, RoutedEventArgs e)
        {
            try
            {
                // SetLanguage writes only when the selection changed, but the telemetry event and
                // the restart warning below still run when it did not.
                ViewModel.SetLanguage();

                if (_view.Telemetry.IsEnabled)
                {
                    _view.Telemetry.Tracker.TrackEvent("UILanguageChanged", new Dictionary<string, string>
                    {
                        {"Language", ViewModel.Language.Culture.ToString()}
                    });
                }
                //Ask the user to restart Troubleshooter
                Xceed.Wpf.Toolkit.MessageBox.Show(this,
                                                  Troubleshooter.Resources.LanguageSelectorWindow.RestartWarningMessage,
                                                  Troubleshooter.Resources.LanguageSelectorWindow.RestartWarningTitle,
                                                  MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                // The error text is formatted with the resource class's own culture, passing a
                // line break and the exception message as the two arguments.
                var msg = string.Format(Troubleshooter.Resources.LanguageSelectorWindow.Culture, Troubleshooter.Resources.LanguageSelectorWindow.LanguageChangeError, Environment.NewLine, ex.Message);
                Xceed.Wpf.Toolkit.MessageBox.Show(this, msg, Troubleshooter.Resources.LanguageSelectorWindow.LanguageChangeErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Close runs after both the success and the error paths, so a failed apply cannot be
            // retried in this window.
            Close();
        }

        private void HandleCancel(object sender, RoutedEventArgs e)
        {
            // Closes without calling SetLanguage, so nothing is saved.
            Close();
        }
    }
}
