using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;
using MessageBox = System.Windows.MessageBox;
using Res = Bootstrapper.Resources.MainWindow;

namespace Bootstrapper
{
    /// <summary>
    /// Interaction logic for MainWindowContent.xaml: the stages of the setup and the questions the engine asks.
    /// </summary>
    public partial class MainWindowContent
    {
        private Window _window;
        private ViewModel.MainWindow _viewModel;

        public MainWindowContent()
        {
            InitializeComponent();
        }

        private Command Command => _viewModel.Director.Application.Command;

        /// <summary>
        /// The link of the license stage's text: opens the license file.
        /// </summary>
        public IEnumerable<ICommand> LicenseCommands => new[] { new RelayCommand(a => ProcessLauncher.LaunchProcess(_viewModel.LicenseAgreement.LicenseFile, null, ProcessLaunchOptions.None)) };

        /// <summary>
        /// Joins the window to the setup: exit and cancel, post-installation tasks on close, and the unattended steps of a passive run.
        /// </summary>
        public void AttachViewModel(Window window, ViewModel.MainWindow viewModel)
        {
            _window = window;
            _viewModel = viewModel;
            window.Title = viewModel.Title;
            window.Width = 560;
            window.Height = 420;

            var installation = viewModel.Installation;
            Func<bool> applying = () => ReferenceEquals(viewModel.Stage, installation) && installation.Proceeding && !installation.Completed;

            viewModel.ExitExecuted += window.Close;
            window.Closing += (s, e) =>
            {
                // Closing while the engine applies cancels the installation; the window closes once it rolled back.
                if (applying())
                {
                    installation.Canceling = true;
                    e.Cancel = true;
                }
            };
            window.Closed += (s, e) =>
            {
                viewModel.ExecutePostInstallationTasks();
                DispatcherHelper.UIDispatcher.InvokeShutdown();
            };

            if (Command.Display == Display.Passive)
            {
                PropertyChangedEventHandler step = (s, e) =>
                {
                    if (e.PropertyName != nameof(viewModel.Stage))
                        return;

                    if (ReferenceEquals(viewModel.Stage, viewModel.LicenseAgreement))
                    {
                        viewModel.LicenseAgreement.Accepted = true;
                        Dispatcher.BeginInvoke(new Action(() => viewModel.LicenseAgreement.Install.Execute(null)));
                    }
                    else if (ReferenceEquals(viewModel.Stage, viewModel.Maintenance))
                    {
                        var command = Command.Action == LaunchAction.Uninstall ? viewModel.Maintenance.Uninstall : viewModel.Maintenance.Repair;
                        Dispatcher.BeginInvoke(new Action(() => command.Execute(null)));
                    }
                };
                viewModel.PropertyChanged += step;
                step(viewModel, new PropertyChangedEventArgs(nameof(viewModel.Stage)));
                viewModel.Director.Application.PlanComplete += (s, e) =>
                {
                    if (viewModel.Director.Success)
                        DispatcherHelper.CheckBeginInvokeOnUI(() => installation.Proceed.Execute(null));
                };
                installation.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(installation.Completed) && installation.Completed)
                        Dispatcher.BeginInvoke(new Action(window.Close));
                };
            }
        }

        /// <summary>
        /// Shows an installation error; where the engine can retry, asks whether to.
        /// </summary>
        public void HandleError(object sender, ErrorEventArgs e)
        {
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                if (Command.Display != Display.Full)
                    return;

                var hint = e.UIHint & 0xF;
                var canRetry = hint == 2 /* MB_ABORTRETRYIGNORE */ || hint == 5 /* MB_RETRYCANCEL */;
                var answer = MessageBox.Show(_window, canRetry ? string.Format(Res.ErrorRetry, e.ErrorMessage) : e.ErrorMessage, _window.Title,
                    canRetry ? MessageBoxButton.OKCancel : MessageBoxButton.OK, MessageBoxImage.Error);

                if (!canRetry)
                {
                    e.Result = Result.Ok;
                }
                else if (answer == MessageBoxResult.OK)
                {
                    e.Result = Result.Retry;
                    _viewModel.RetryCurrentStage(e.PackageId);
                }
                else
                {
                    e.Result = hint == 2 ? Result.Abort : Result.Cancel;
                }
            });
        }

        /// <summary>
        /// Asks to close the applications that hold the files a package replaces.
        /// </summary>
        public void HandleExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                if (Command.Display == Display.Full)
                    e.Result = ShowObjectsInUse(Res.FilesInUseHeader, Res.FilesInUseDescription, e.Files, Res.IgnoreButton, Result.Ignore, Result.Cancel);
            });
        }

        /// <summary>
        /// Asks what to do with the jobs running on the paused queues: retry (wait for them), abort them (Cancel) or cancel the setup (Abort);
        /// a passive run asks nobody and lets the jobs go on (retry).
        /// </summary>
        public void HandleQueuesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            e.Result = Command.Display == Display.Full ? ShowObjectsInUse(Res.QueuesInUseHeader, Res.QueuesInUseDescription, e.Files, Res.AbortJobsButton, Result.Cancel, Result.Abort) : Result.Retry;
        }

        /// <summary>
        /// Asks whether to restart now where the command line lets the user choose.
        /// </summary>
        public void HandleRestartRequired(object sender, RestartRequiredEventArgs e)
        {
            if (Command.Restart == Restart.Never)
                e.Restart = false;
            else if (Command.Restart == Restart.Prompt && Command.Display == Display.Full)
                e.Restart = MessageBox.Show(_window, Res.RestartPrompt, _window.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Asks for the location of a package or container missing from the installation source.
        /// </summary>
        /// <returns>The chosen file, or <see langword="null"/>.</returns>
        public string ResolveSource(string originalPath)
        {
            string path = null;
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                var fileName = Path.GetFileName(originalPath);
                var dialog = new OpenFileDialog
                {
                    Title = string.Format(Res.SourceTitle, fileName),
                    FileName = fileName,
                    Filter = fileName + "|" + fileName
                };

                if (dialog.ShowDialog(_window) == true)
                    path = dialog.FileName;
            });
            return path;
        }

        private Result ShowObjectsInUse(string header, string description, IEnumerable<string> objects, string command2Title, Result result2, Result result3)
        {
            var viewModel = new ViewModel.ObjectsInUse
            {
                Header = header,
                Description = description,
                Objects = objects,
                Command1Title = Res.RetryButton,
                Command2Title = command2Title,
                Command3Title = Res.CancelButton
            };
            var dialog = new ObjectsInUseWindow { Owner = _window, DataContext = viewModel };
            viewModel.CommandExecuted += (s, e) => dialog.DialogResult = true;

            if (dialog.ShowDialog() != true)
                return result3;

            return new[] { Result.Retry, result2, result3 }[viewModel.LastExecutedCommandIndex - 1];
        }
    }
}
