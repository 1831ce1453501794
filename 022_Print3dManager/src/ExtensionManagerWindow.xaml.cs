/*
 * Builds an extension manager view model over a chained view, loads it once the window has loaded,
 * and opens a modal assignment dialog when the view model reports an extension id. This window and
 * the assignment dialog both apply through the static Apply. It reads the pending changes on the
 * caller's thread, then on a scheduler task runs ExtensionChange.Apply elevated and refreshes the
 * manager so the list shows the result.
 */
using System.Linq;
using System.Windows;
using Nordeno;
using Print3dViewModel;

namespace Print3dManager
{
    /// <summary>
    /// Enables or disables the extensions (filter drivers) and opens their assignment to drivers and queues.
    /// </summary>
    public partial class ExtensionManagerWindow : Window
    {
        private readonly IView _view;

        public ExtensionManagerWindow(IView ownerView)
        {
            InitializeComponent();

            _view = ViewFactory.CreateChainedView(ownerView, this);
            this.CleanupOnClose(_view);

            var viewModel = new ExtensionManagerViewModel(_view);
            viewModel.ExtensionAssigned = extensionId =>
            {
                // Single throws if no extension, or more than one, has the reported id.
                var assignments = new ExtensionAssignmentManagerViewModel(_view, viewModel, viewModel.Model.Extensions.Single(e => e.Id == extensionId));
                new ExtensionAssignmentWindow(_view, viewModel, assignments) { Owner = this }.ShowDialog();
            };
            this.ExecuteOnLoadedOnce(() => _view.TaskScheduler.Run(viewModel.Refresh));
            DataContext = viewModel;

            if (_view.Telemetry.IsEnabled)
                _view.Telemetry.Tracker.TrackPageView("ExtensionManager");
        }

        /// <summary>
        /// Applies the pending changes of an extension view (elevated), then reloads the extensions.
        /// </summary>
        internal static void Apply(IView view, IExtensionChangeTracker changes, ExtensionManagerViewModel manager)
        {
            // Read on the caller's thread, before the task is queued.
            var parameters = changes.GetPendingChanges();
            view.TaskScheduler.Run(cancel =>
            {
                ElevationHelper.ExecuteElevated(ExtensionChange.Apply, parameters, null);
                manager.Refresh(cancel);
            }, ViewTaskRunOptions.AllowCompletionDuringShutdown);
        }

        private void Apply(object sender, RoutedEventArgs e)
        {
            var viewModel = (ExtensionManagerViewModel)DataContext;
            // The same view model is both the change tracker and the manager to refresh.
            Apply(_view, viewModel, viewModel);
        }
    }
}
