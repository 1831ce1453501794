/*
 * Code-behind that connects a main-window view model to the _content element: once the window has
 * loaded, it routes the engine's error and files-in-use callbacks, queue-in-use and reboot
 * prompts, and source-resolution requests to _content, then hands it the view model.
 */
using System.Windows;
using Bootstrapper.ViewModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            // Subscribed before InitializeComponent so a DataContext assigned at any later point,
            // as Run does after construction, reaches the handler.
            DataContextChanged += MainWindow_DataContextChanged;
            InitializeComponent();
        }

        private void MainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The new DataContext must be a ViewModel.MainWindow; another type makes the cast
            // throw.
            var viewModel = (ViewModel.MainWindow)e.NewValue;

            Loaded += (a, c) =>
            {
                viewModel.Director.Application.Error += _content.HandleError;
                viewModel.Director.Application.ExecuteFilesInUse += _content.HandleExecuteFilesInUse;
                viewModel.QueuesInUse += _content.HandleQueuesInUse;
                viewModel.RebootRequired += () =>
                {
                    // The handler reports the user's choice through the Restart property of the event arguments,
                    // so the arguments are created here and read back after the call.
                    var e2 = new RestartRequiredEventArgs { Restart = true };

                    _content.HandleRestartRequired(null, e2);
                    return e2.Restart;
                };
                viewModel.Director.SourceRequested += originalPath =>
                {
                    string alternativePath = null;
                    // Only a Full display asks the user for an alternative source; in Passive mode
                    // null is returned.
                    if (viewModel.Director.Application.Command.Display == Display.Full)
                        alternativePath = _content.ResolveSource(originalPath);

                    return alternativePath;
                };
                _content.AttachViewModel(this, viewModel);
            };
        }
    }
}
