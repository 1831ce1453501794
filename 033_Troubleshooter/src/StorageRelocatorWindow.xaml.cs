/*
 * Code-behind for the storage relocation dialog. It creates the view model from a chained view and
 * starts loading the storage data once the window has loaded. A Windows Forms folder browser edits
 * the target path. After a confirmation, the Relocate button runs RelocateAsync and reports
 * success or failure on the UI thread. On success it sets the application's exit code to 0 and
 * closes. Closing is refused while a relocation is running.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Zendeno.ControlLibrary;
using Print3dViewModel;

namespace Troubleshooter
{
	public partial class StorageRelocatorWindow : Window
	{
		private readonly IView _view;

		public StorageRelocatorWindow()
		{
			InitializeComponent();

			_view = ViewFactory.CreateChainedView(((App)System.Windows.Application.Current).OwnerView, this);
			// The lambda reads ViewModel only when it runs, after DataContext has been assigned
			// below.
			ViewHelper.ExecuteOnLoadedOnce(this, () => ViewModel.InitializeAsync());
			ViewHelper.CleanupOnClose(this, _view);
			InterProcessWindowModality.SetWindowRelation(this, ((App) System.Windows.Application.Current).OwnerView.WindowHandle, InterProcessWindowModality.WindowRelation.Parent);
			DataContext = new StorageRelocatorViewModel(_view);

			if (_view.Telemetry.IsEnabled)
			{
				_view.Telemetry.Tracker.TrackPageView("RelocateStorage");
			}
		}

		private StorageRelocatorViewModel ViewModel
        {
			get { return (StorageRelocatorViewModel)DataContext; }
        }

		private void HandleClick(object sender, RoutedEventArgs e)
        {
			// Gets a Windows Forms owner from the view's window handle, for the folder dialog.
			var workspaceOwner = NativeWindow.FromHandle(_view.WindowHandle);
			var dialog = new FolderBrowserDialog()
			{
				SelectedPath = ViewModel.NewLocation ?? string.Empty,
				ShowNewFolderButton = true,
				Description = Troubleshooter.Resources.StorageRelocatorWindow.RelocationDirectoryDescription
			};

			if (dialog.ShowDialog(workspaceOwner) == System.Windows.Forms.DialogResult.OK)
            {
				// Only OK updates the target. A cancelled dialog leaves NewLocation unchanged.
				ViewModel.NewLocation = dialog.SelectedPath;
            }
        }

		private void HandleRelocate(object sender, RoutedEventArgs e)
		{
			if (Xceed.Wpf.Toolkit.MessageBox.Show(this, Troubleshooter.Resources.StorageRelocatorWindow.RelocationConfirmation, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				ViewModel.Relocating = true;
				// The continuation runs off the UI thread, so each branch posts its UI work back
				// through the dispatcher.
				ViewModel.RelocateAsync().ContinueWith(relocationTask =>
				{
					if (relocationTask.Status == TaskStatus.RanToCompletion)
					{
						GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							// Relocating is cleared before Close so that OnClosing does not cancel
							// the close.
							ViewModel.Relocating = false;
							Xceed.Wpf.Toolkit.MessageBox.Show(this, Troubleshooter.Resources.StorageRelocatorWindow.RelocationSucceeded, Title, MessageBoxButton.OK, MessageBoxImage.Information);
							((App)System.Windows.Application.Current).ExitCode = 0;
							Close();
						});
					}
					else if (relocationTask.Exception != null)
					{
						GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(() =>
						{
							ViewModel.Relocating = false;
							// GetBaseException unwraps the task's AggregateException, so the
							// message shown is that of the innermost exception, such as the
							// not-enough-space error.
							var msg = string.Format(CultureInfo.CurrentCulture, Troubleshooter.Resources.StorageRelocatorWindow.RelocationFailed, relocationTask.Exception.GetBaseException().Message);
							App.ShowError(this, msg);
						});
					}
				});
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (DataContext is StorageRelocatorViewModel viewModel)
			{
				// This also blocks the title-bar close while Relocating is true.
				e.Cancel = viewModel.Relocating;
			}

			base.OnClosing(e);
		}

		private void HandleCancel(object sender, RoutedEventArgs e)
		{
			// Close still goes through OnClosing, so Cancel does nothing during a relocation.
			Close();
		}
	}
}
