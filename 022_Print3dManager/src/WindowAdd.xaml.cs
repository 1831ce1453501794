/*
 * Drives the add-printer wizard by swapping Source and DataContext. The select page leads to the
 * properties page for one printer, or straight to installation for several. The install page
 * closes the window, optionally after opening the driver configuration UI for a single added
 * queue. Closing disposes the current page content when it is disposable and saves
 * WindowAddSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Zendeno;
using Print3dViewModel;

namespace Print3dManager
{
	public partial class WindowAdd
	{
		private readonly IView _view;
		/// <summary>
		/// Set once driver configuration starts, so later Finish requests are ignored.
		/// </summary>
		private bool _configuringPrinter;

		public WindowAdd()
		{
			InitializeComponent();
		}

		public WindowAdd(IView ownerView, Guid localDriverId)
		{
			InitializeComponent();

			_view = ViewFactory.CreateChainedView(ownerView, this);
			this.CleanupOnClose(_view);

			SwitchToPageSelect(localDriverId);
			Closed += (sender, e) =>
			{
				(NavigationService.Content as IDisposable)?.Dispose();
				WindowAddSettings.Default.Save();
			};

			if (_view.Telemetry.IsEnabled)
				_view.Telemetry.Tracker.TrackPageView("AddPrinter");
		}

		private void SwitchToPageSelect(Guid localDriverId)
		{
			var pageSelect = new PageSelectViewModel(_view, localDriverId);
			this.ExecuteOnLoadedOnce(() => pageSelect.LocalSearch = true);
			pageSelect.AddExecuted += (d, e) =>
			{
				if (pageSelect.SelectedPrinters.Count() == 1)
					SwitchToPageProperties(pageSelect.LocalSearch, pageSelect.SelectedPrinters.Single());
				else
				{
					// Select is lazy: each printer's properties are built and waited for only when
					// printers is enumerated downstream, not here.
					var printers = pageSelect.SelectedPrinters.Select(p =>
					{
						var pageProperties = new PagePropertiesViewModel(_view, p);

						// Polls every 100 ms and pumps the dispatcher at Background priority
						// between polls. This lets work that initialization dispatches to this
						// thread run instead of deadlocking the wait.
						while (!pageProperties.InitializationTask.Wait(TimeSpan.FromMilliseconds(100)))
						{
							// process forced refresh dispatched calls
							Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Background);
						}

						return Tuple.Create(p, pageProperties.GetPrinterInformation());
					});
					SwitchToPageInstall(pageSelect.LocalSearch, printers);
				}
			};
			pageSelect.CancelExecuted += (d, e) => Close();
			DataContext = pageSelect;
		}

		private void SwitchToPageProperties(bool localPrinter, NewPrinterViewModelBase printer)
		{
			// Captured so that Back can restore the select page and its view model.
			var priorSource = Source;
			var priorDataContext = DataContext;
			var pageProperties = new PagePropertiesViewModel(_view, printer);
			pageProperties.AddExecuted += (d, e) => SwitchToPageInstall(localPrinter, new[] {Tuple.Create(printer, pageProperties.GetPrinterInformation())});
			pageProperties.BackExecuted += (d, e) =>
			{
				Navigate(priorSource);
				DataContext = priorDataContext;
			};
			pageProperties.CancelExecuted += (d, e) => Close();
			Source = new Uri("PageProperties.xaml", UriKind.Relative);
			DataContext = pageProperties;
		}

		private void SwitchToPageInstall(bool localPrinters, IEnumerable<Tuple<NewPrinterViewModelBase, NewPrinterInformation>> printers)
		{
			InstallPrinterViewModel pageInstall;
			// The casts throw InvalidCastException if an item is not of the matching local or
			// remote type.
			if (localPrinters)
				pageInstall = new InstallLocalPrinterViewModel(_view, printers.Select(p => Tuple.Create((NewLocalPrinterViewModel) p.Item1, p.Item2)));
			else
				pageInstall = new InstallRemotePrinterViewModel(_view, printers.Select(p => Tuple.Create((NewRemotePrinterViewModel) p.Item1, p.Item2)));
			pageInstall.FinishExecuted += (d, e) =>
			{
				if (_configuringPrinter)
					return;

				// Configuration runs only when exactly one queue was added and ConfigureOnClose is
				// set. Close then follows on the UI context even if the task faulted, because
				// ContinueWith has no condition.
				if (pageInstall.AddedQueueIds.Count() == 1 && pageInstall.ConfigureOnClose)
				{
					_configuringPrinter = true;
					var queueId = pageInstall.AddedQueueIds.Single();
					_view.TaskScheduler.Run(ct =>
					{
						var queue = new Queue(new Manager(_view.ServerHost, _view.ServerPort), queueId);
						if (queue.CanInvokeConfigureDriverUI)
							queue.InvokeConfigureDriverUI(_view.WindowHandle);
					}, ViewTaskRunOptions.AllowCompletionDuringShutdown).ContinueWith(t => Close(), System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
				}
				else
					Close();
			};
			pageInstall.CancelExecuted += (d, e) => Close();
			Source = new Uri("PageInstalling.xaml", UriKind.Relative);
			DataContext = pageInstall;
		}
	}
}
