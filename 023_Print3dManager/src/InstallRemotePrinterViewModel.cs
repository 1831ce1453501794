/*
 * Packs all selected remote printers, each with its host, port and remote queue id, into one
 * InstallRemotePrinterData and installs them in a single InstallCore call, either directly or
 * through ElevationHelper. For each printer, InstallCore registers a device, then registers a
 * queue whose remote information points at that host, port and queue id, and then runs a
 * QueueInitializer on it. All printers share one Zendeno.Manager connection. Each progress value
 * carries a printer index: a non-negative index switches the displayed PrinterName, and -1 leaves
 * it as it is. The result is the QueueId values from the input, in input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nordeno;

namespace Print3dManager
{
	/// <summary>
	/// Represents a packaged version of InstallRemotePrinterViewModel data required across the app domains.
	/// </summary>
	[Serializable]
	public struct InstallRemotePrinterData
	{
		#region Nested classes

		/// <summary>
		/// Encapsulates a single printer.
		/// </summary>
		[Serializable]
		public struct Printer
		{
			#region Properties

			public NewPrinterInformation Information { get; set; }
			/// <summary>
			/// Host, Port and QueueId fill the queue's remote information, and QueueId is also what
			/// InstallCore returns for this printer.
			/// </summary>
			public string Host { get; set; }
			public int Port { get; set; }
			public Guid QueueId { get; set; }

			#endregion
		}

		#endregion

		#region Properties

		public string ServerHost { get; set; }
		public int ServerPort { get; set; }
		/// <summary>
		/// Holds an array, so the progress handler can look a printer up by the index carried in a
		/// progress value.
		/// </summary>
		public IReadOnlyList<Printer> Printers { get; set; }

		#endregion
	}

	/// <summary>
	/// Provides progress information from InstallRemotePrinterViewModel.
	/// </summary>
	[Serializable]
	public struct InstallRemotePrinterProgress
	{
		#region Constructor

		public InstallRemotePrinterProgress(int printerIndex, InstallPrinterStep step, string message)
		{
			PrinterIndex = printerIndex;
			Step = step;
			Message = message;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Set to -1 when the report should not change the displayed printer name.
		/// </summary>
		public int PrinterIndex { get; set; }
		public InstallPrinterStep Step { get; set; }
		public string Message { get; set; }

		#endregion
	}

	/// <summary>
	/// Gathers the remote printers to be installed.
	/// </summary>
	public sealed class InstallRemotePrinterViewModel : InstallPrinterViewModel
	{
		#region Fields

		private readonly InstallRemotePrinterData _data;

		#endregion

		#region Constructor

		public InstallRemotePrinterViewModel(Print3dViewModel.IView view,
			IEnumerable<Tuple<NewRemotePrinterViewModel, NewPrinterInformation>> printers) : base(view)
		{
			_data = new InstallRemotePrinterData()
			{
				ServerHost = _view.ServerHost,
				ServerPort = _view.ServerPort,
				Printers = printers.Select(p =>
					new InstallRemotePrinterData.Printer()
					{
						Information = p.Item2,
						Host = p.Item1.Host,
						Port = p.Item1.Port,
						QueueId = p.Item1.QueueId,
					}).ToArray()
			};

			// Configure-on-close is available only for a single printer.
			ConfigureOnClose = printers.Count() == 1;
			CanConfigureOnClose = printers.Count() == 1;
			PrinterName = printers.First().Item2.Name;
		}

		#endregion

		#region Progress Handling

		private IProgress<object> CreateProgressHandler()
		{
			return new ProgressNotSynchronized<object>(value =>
			{
				var progressValue = (InstallRemotePrinterProgress)value;
				// Only the first report for each printer (adding the device) carries its index, so
				// the name changes once per printer.
				if (progressValue.PrinterIndex >= 0)
				{
					// The name change is posted through the view's RunAsync together with its
					// property-changed notice, while the step and message are set directly.
					_view.RunAsync(() =>
					{
						// Looks the name up in this instance's data, so a progress value needs to
						// carry only the index.
						PrinterName = _data.Printers[progressValue.PrinterIndex].Information.Name;
						RaisePropertyChanged("PrinterName");
					});
				}
				SetStepAndMessage(progressValue.Step, progressValue.Message);
			});
		}

		#endregion

		#region InstallPrinterViewModel Overrides

		public override void Install()
		{
			var progress = CreateProgressHandler();

			// One InstallCore call handles every printer, unlike the local view model, which makes
			// one call per printer.
			Install(() => (Guid[])InstallCore(_data, progress));
		}

		public override void InstallElevated()
		{
			var progress = CreateProgressHandler();

			// The whole batch runs in a single ExecuteElevated call.
			Install(() => (Guid[])ElevationHelper.ExecuteElevated(InstallCore, _data, progress));
		}

		#endregion

		#region Elevation

		/// <summary>
		/// Installs the specified drivers, queue, and device. It assumes some other setup has confirmed this is what the user wants.
		/// </summary>
		private static object InstallCore(object userData, IProgress<object> progressHandler)
		{
			Resources.PageInstall.Culture = Zendeno.Manager.CurrentUICulture;

			var packageData = (InstallRemotePrinterData)userData;

			// Connect to the print manager service

			var printManager = new Zendeno.Manager(packageData.ServerHost, packageData.ServerPort);

			// Add each printer in the data

			for (var printerIndex = 0; printerIndex != packageData.Printers.Count; ++printerIndex)
			{
				var printer = packageData.Printers[printerIndex];

				// First add device

				progressHandler.Report(new InstallRemotePrinterProgress(printerIndex, InstallPrinterStep.InstallPrinter, Resources.PageInstall.AddingDevice));
				// A new Configurator is created for each printer on the same server host and port.
				var configurator = new Print3dService.Configurator(packageData.ServerHost, packageData.ServerPort);
				var deviceId = configurator.RegisterDevice(new Print3dService.DeviceCreationInformation()
				{
					ModelId = printer.Information.ModelId,
					Name = printer.Information.Model
				});

				// Then add queue

				progressHandler.Report(new InstallRemotePrinterProgress(-1, InstallPrinterStep.InstallPrinter, Resources.PageInstall.AddingPrinter));
				var queueId = configurator.RegisterQueue(new Print3dService.QueueCreationInformation()
				{
					DriverIds = printer.Information.DriverIds,
					DeviceId = deviceId,
					Name = printer.Information.Name,
					Comment = printer.Information.Description,
					Location = printer.Information.Location,
					Remote = new Print3dService.QueueCreationInformation.RemoteInformation()
					{
						Host = printer.Host,
						Port = printer.Port,
						QueueId = printer.QueueId
					}
				});

				// Then configure queue

				progressHandler.Report(new InstallRemotePrinterProgress(-1, InstallPrinterStep.ConfigurePrinter, Resources.PageInstall.ConfiguringPrinter));
				// Wraps the queue id returned by RegisterQueue so the initializer can work on the
				// newly registered queue.
				var queue = new Zendeno.Queue(printManager, queueId);
				var queueInitializer = new Print3dViewModel.QueueInitializer();
				// Initializer messages that are null or empty are not reported.
				queueInitializer.ProgressReported += (progress, message) =>
				{
					if (!string.IsNullOrEmpty(message))
					{
						progressHandler.Report(new InstallRemotePrinterProgress(-1, InstallPrinterStep.ConfigurePrinter, message));
					}
				};
				queueInitializer.Initialize(queue);
			}

			printManager.Disconnect();

			progressHandler.Report(new InstallRemotePrinterProgress(-1, InstallPrinterStep.Done, Resources.PageInstall.PrinterAdded));

			// Two printers with remote ids A and B return [A, B].
			return packageData.Printers.Select(p => p.QueueId).ToArray();
		}

		#endregion
	}
}
