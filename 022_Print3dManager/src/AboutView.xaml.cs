/*
 * Shows the About window as a view chained to its owner's, released when the window closes, and
 * records a telemetry page view when tracking is on.
 */
using System.Windows;
using Print3dViewModel;

namespace Print3dManager
{
    public partial class AboutView : Window
    {
        private readonly IView _view;

        public AboutView(IView ownerView)
        {
            InitializeComponent();

            _view = ViewFactory.CreateChainedView(ownerView, this);
            this.CleanupOnClose(_view);

            if (_view.Telemetry.IsEnabled)
                _view.Telemetry.Tracker.TrackPageView("About");
        }
    }
}
