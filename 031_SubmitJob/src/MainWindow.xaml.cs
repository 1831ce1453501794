/*
 * Builds the submission window from the parsed command line. It ties the window to an owner window
 * of another process, creates the view and its telemetry, and fills a view model with the command
 * line's files, output folder and job name. It then starts the view model's initialization once
 * the window has loaded. When the view model raises Submitted, the window shows the error or, if
 * the command line asks for it, closes.
 */
using System;
using System.Windows;
using Zendeno.ControlLibrary;
using Zendeno.Telemetry;
using Print3dViewModel;

namespace SubmitJob
{
    /// <summary>
    /// The window that submits a job: the files, name and output folder of the command line, the printer it names.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IView _view;
        private readonly CommandLine _commandLine;

        public MainWindow(CommandLine commandLine)
        {
            InitializeComponent();

            _commandLine = commandLine;
            if (!string.IsNullOrEmpty(commandLine.Title))
            {
                Title = commandLine.Title;
            }

            InterProcessWindowModality.SetWindowRelation(this, commandLine.OwnerWindowHandle, InterProcessWindowModality.WindowRelation.Parent);
            _view = ViewFactory.CreateDefaultView(new CreateViewOptions
            {
                Window = this,
                Telemetry = TelemetryFactory.CreateService("SubmitJob", commandLine.TelemetrySessionId)
            });

            // Tags are inserted at the name box's caret. The printer can be chosen only when the
            // command line names no queue, that is, when its QueueId is Guid.Empty.
            var viewModel = new MainWindowViewModel(_view, commandLine.IOServiceId)
            {
                TagInsertionIndex = () => _name.CaretIndex,
                PrinterSelectionEnabled = Guid.Empty == commandLine.QueueId
            };
            viewModel.OutputDirectory = commandLine.OutputDirectory;
            viewModel.Files = commandLine.Files?.ToArray();
            if (!string.IsNullOrEmpty(commandLine.JobName))
            {
                viewModel.Name = commandLine.JobName;
            }

            viewModel.Submitted += HandleSubmitted;
            DataContext = viewModel;

            this.CleanupOnClose(_view);
            // Initialization runs on the view's task scheduler with the command line's queue id,
            // and only on the first Loaded.
            this.ExecuteOnLoadedOnce(() => _view.TaskScheduler.Run(cancellationToken => viewModel.Initialize(cancellationToken, commandLine.QueueId)));
        }

        private void HandleSubmitted(Exception exception)
        {
            if (null != exception)
            {
                _view.HandleError(exception);
            }
            else if (_commandLine.ExitOnSubmit)
            {
                Close();
            }
        }
    }
}
