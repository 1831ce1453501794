/*
 * Shows an extension assignment view model and, on Apply, passes its pending changes to
 * ExtensionManagerWindow.Apply with the owner view and the extension manager, so the manager
 * reloads after the elevated apply; the window then closes.
 */
using System.Windows;
using Print3dViewModel;

namespace Print3dManager
{
    /// <summary>
    /// Assigns an extension to the drivers and queues it serves.
    /// </summary>
    public partial class ExtensionAssignmentWindow : Window
    {
        private readonly IView _ownerView;
        private readonly ExtensionManagerViewModel _manager;

        public ExtensionAssignmentWindow(IView ownerView, ExtensionManagerViewModel manager, ExtensionAssignmentManagerViewModel viewModel)
        {
            InitializeComponent();

            _ownerView = ownerView;
            _manager = manager;
            this.CleanupOnClose(ViewFactory.CreateChainedView(ownerView, this));
            // The view model is cleaned up on every close, whether or not Apply ran.
            Closed += (sender, e) => viewModel.Cleanup();
            DataContext = viewModel;
        }

        private void Apply(object sender, RoutedEventArgs e)
        {
            ExtensionManagerWindow.Apply(_ownerView, (ExtensionAssignmentManagerViewModel)DataContext, _manager);
            Close();
        }
    }
}
