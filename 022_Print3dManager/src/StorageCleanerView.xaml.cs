/*
 * Window code-behind that builds the storage-cleaner view model for the configured storage
 * directory and turns its callbacks into message boxes: errors show the base exception's message,
 * cleanup first asks a Yes/No question, and completion reports the freed size and the storage
 * path's root before closing the window. Analysis starts once on the first Loaded event, and
 * closing disposes the view model and clears the DataContext.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using Nordeno.Threading;
using Zendeno.ControlLibrary;
using Print3dManager.Resources;
using Print3dService;
using Print3dViewModel;
using Xceed.Wpf.Toolkit;

namespace Print3dManager
{
    public partial class StorageCleanerView: Window
    {
        public StorageCleanerView()
        {
            InitializeComponent();

            var storageLocation = ConfigurationService.StorageDirectory;
            var viewModel = new StorageCleanerViewModel(storageLocation);
            viewModel.ErrorOccurred += e => App.ShowError(this, TaskHelper.GetBaseException(e).Message);
            // Cleanup goes ahead only when the user answers Yes; any other answer cancels it.
            viewModel.ConfirmCleanup += () => Xceed.Wpf.Toolkit.MessageBox.Show(this, Print3dManager.Resources.StorageCleanerView.CleanupConfirmationText, Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
            viewModel.CleanupCompleted += bytesFreed =>
                                          {
                                              Xceed.Wpf.Toolkit.MessageBox.Show(this,
                                                  string.Format(CultureInfo.CurrentCulture, Print3dManager.Resources.StorageCleanerView.CleanupCompletedText, FileSizeConverter.Convert(bytesFreed), Path.GetPathRoot(storageLocation)),
                                                  Title, MessageBoxButton.OK, MessageBoxImage.Information);
                                              // The window closes after the user dismisses the
                                              // completion message.
                                              Close();
                                          };
            this.ExecuteOnLoadedOnce(() => viewModel.InitializeAsync());
            Closing += (d, e) =>
                       {
                           // Disposing hands the view model's background work to its
                           // cancel-then-dispose step before the binding is cleared.
                           viewModel.Dispose();
                           DataContext = null;
                       };

            // assign the view model after the handlers are added so Initialize() can run
            DataContext = viewModel;
        }
    }
}
