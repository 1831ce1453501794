/*
 * Creates a view connected to the service on localhost at the configured port, with telemetry
 * disabled, and a MainWindowViewModel over it. It then wires the view model's events to message
 * boxes, dialogs and sensor columns. Selection changes in either job list go to the view model and
 * to the job log, which shows a job only when exactly one is selected. The view model refreshes
 * once when the window first loads. On close, the view is cleaned up and the view model disposed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommonUI;
using Nordeno.Threading;
using Print3dService;
using Print3dViewModel;
using Zendeno;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Print3dMonitor
{
    /// <summary>
    ///   The monitor's window: the print and process job lists of a queue, its printer and the log of the selected job.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly IView _view;
        private readonly MainWindowViewModel _viewModel;
        /// <summary>
        /// Holds exactly the sensor columns added last time, so they can be removed again. It
        /// starts empty, so the first call removes nothing.
        /// </summary>
        private GridViewColumn[] _sensorColumns = new GridViewColumn[0];

        public MainWindow()
        {
            InitializeComponent();

            _view = ViewFactory.CreateDefaultView(new CreateViewOptions
            {
                ServerHost = "localhost",
                ServerPort = new Configuration().ServicePort,
                Telemetry = Zendeno.Telemetry.TelemetryFactory.DisabledService,
                Window = this
            });

            _viewModel = new MainWindowViewModel(_view);
            // The message shown is that of the base exception, not of any wrapper.
            _viewModel.Error += e => App.ShowError(this, TaskHelper.GetBaseException(e).Message);
            _viewModel.PrinterRemoved += () =>
            {
                App.ShowError(this, Print3dMonitor.Resources.App.PrinterRemoved);
                // The window closes once the user dismisses the error, since the printer it shows
                // is gone.
                Close();
            };
            _viewModel.ShowPrinterSettingsExecuted += queue => new PrinterSettingsWindow(_view, queue.Id) { Owner = this }.ShowDialog();
            // The purge goes ahead only when the user answers Yes.
            _viewModel.CanPurgeQueue += () => MessageBox.Show(this, Print3dMonitor.Resources.App.PurgeQueueConfirmation, Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            // Raising this change makes bindings re-read the custom operations after an extension
            // has loaded.
            _viewModel.CustomOperationLoaded += () => _viewModel.RaisePropertyChanged(nameof(MainWindowViewModel.CustomPrintQueueOperations));
            _viewModel.JobSensorsChanged += ShowJobSensors;
            _viewModel.EditJobSecurity = job => new JobSecurityEditor(_view, job.SystemJob.Queue.Id, job.Name, job.SystemJob.Id).Open();

            // Both lists use one handler, which reads the list's current selection and ignores the
            // event arguments.
            BuildJobList.SelectionChanged += (sender, e) => JobSelectionChanged(BuildJobList, _viewModel.BuildJobsSelectionChanged);
            PreprocessJobList.SelectionChanged += (sender, e) => JobSelectionChanged(PreprocessJobList, _viewModel.PreprocessJobsSelectionChanged);

            this.ExecuteOnLoadedOnce(_viewModel.Refresh);
            this.CleanupOnClose(_view);
            Closed += (sender, e) => _viewModel.Dispose();

            DataContext = _viewModel;
        }

        private void JobSelectionChanged(ListView list, Action<System.Collections.Generic.IEnumerable<JobViewModel>> selectionChanged)
        {
            // Every selected item must be a JobViewModel, or the cast throws.
            var selection = list.SelectedItems.Cast<JobViewModel>().ToArray();
            selectionChanged(selection);
            // For example, with two jobs selected the log is cleared by Show(null).
            JobLog.Show(selection.Length == 1 ? selection[0] : null);
        }

        /// <summary>
        ///   Shows a column for each sensor the queue's jobs report.
        /// </summary>
        private void ShowJobSensors()
        {
            // Only the build job list gets sensor columns, and its View must be a GridView.
            var columns = ((GridView)BuildJobList.View).Columns;
            // The previous sensor columns are removed before the new set is added, so repeated
            // calls do not duplicate columns.
            foreach (var column in _sensorColumns)
                columns.Remove(column);

            _sensorColumns = _viewModel.JobSensors
                .Select(s => new GridViewColumn { Header = s.ToString(), DisplayMemberBinding = new Binding(JobViewModel.GetBindingPath(s)) })
                .ToArray();
            foreach (var column in _sensorColumns)
                columns.Add(column);
        }
    }
}
