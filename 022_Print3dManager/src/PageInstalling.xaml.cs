/*
 * Page that starts the printer installation on a background task once it first loads, and blocks
 * in Dispose until that task finishes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Zendeno;
using Print3dViewModel;
using TaskHelper = Nordeno.Threading.TaskHelper;

namespace Print3dManager
{
	public partial class PageInstalling : IDisposable
	{
		private Task _installTask;

		public PageInstalling()
		{
			InitializeComponent();

			this.ExecuteOnLoadedOnce(() =>
			{
				var viewModel = (InstallPrinterViewModel) DataContext;
				// DataContext must already be an InstallPrinterViewModel.
				_installTask = Task.Run(() => viewModel.InstallElevated());
			});
		}

		public void Dispose()
		{
			TaskHelper.WaitThenDispose(_installTask);
			_installTask = null;
		}
	}
}
