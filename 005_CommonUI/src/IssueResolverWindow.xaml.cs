/*
 * Shows the issues of the given queue through an issue resolver view model on a view chained to
 * the owner. It refreshes them once after the window first loads, closes itself when the view
 * model reports them resolved, and answers each driver request with a modal chooser.
 */
using System;
using System.Windows;
using Print3dViewModel;

namespace CommonUI
{
    /// <summary>
    /// Lists the issues of a queue (or of all queues and their server) and resolves them.
    /// </summary>
    public partial class IssueResolverWindow : Window
    {
        private readonly IView _view;

        public IssueResolverWindow(IView ownerView, Guid queueId)
        {
            InitializeComponent();
            _view = ViewFactory.CreateChainedView(ownerView, this);
            this.CleanupOnClose(_view);

            var viewModel = new IssueResolverViewModel(_view, queueId);
            viewModel.ChooseQueueDriver += OnChooseQueueDriver;
            viewModel.IssuesResolved += (sender, e) => Close();
            DataContext = viewModel;

            this.ExecuteOnLoadedOnce(() => _view.TaskScheduler.Run(viewModel.Refresh));
        }

        private void OnChooseQueueDriver(object sender, ChooseQueueDriverEventArgs e)
        {
            var chooser = new ChooseDriverViewModel { QueueName = e.QueueName, Drivers = e.SuitableDrivers };
            var window = new ChooseDriverWindow { Owner = this, DataContext = chooser };
            // ChosenDriverId is set only when the user confirmed with a driver chosen; otherwise
            // it keeps the value it already had.
            if (window.ShowDialog() == true && chooser.ChosenDriver != null)
            {
                e.ChosenDriverId = chooser.ChosenDriver.Id;
            }
        }
    }
}
