/*
 * Turns each selected local printer into an InstallLocalPrinterData package and installs the
 * packages one at a time through the static InstallCore, either directly or through
 * ElevationHelper. For each printer, InstallCore registers a device, registers a queue for that
 * device with the chosen drivers, and runs a QueueInitializer on the new queue. It returns the
 * queue id in a one-element array, and Install joins these arrays into one. Progress arrives as
 * boxed InstallLocalPrinterProgress values and is passed on to SetStepAndMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GalaSoft.MvvmLight;
using Nordeno;

namespace Print3dManager
{
	/// <summary>
	/// Represents a packaged version of InstallLocalPrinterViewModel data required across the app domains.
	/// </summary>
	[Serializable]
	public struct InstallLocalPrinterData
	{
		#region Properties

		/// <summary>
		/// Copied from the view when the view model is built, so each package names the server it
		/// will be installed on.
		/// </summary>
		public string ServerHost { get; set; }
		public int ServerPort { get; set; }
		public NewPrinterInformation Information { get; set; }

		#endregion
	}

	/// <summary>
	/// Provides progress information from InstallLocalPrinterViewModel.
	/// </summary>
	[Serializable]
	public struct InstallLocalPrinterProgress
	{
		#region Constructor

		public InstallLocalPrinterProgress(InstallPrinterStep step, string message)
		{
			Step = step;
			Message = message;
		}
		#endregion

		#region Properties

		public InstallPrinterStep Step { get; set; }
		public string Message { get; set; }

		#endregion
	}

	/// <summary>
	/// Gathers the local printers to be installed.
	/// </summary>
	public sealed class InstallLocalPrinterViewModel : InstallPrinterViewModel
	{
		#region Fields

		private readonly IEnumerable<InstallLocalPrinterData> _printers;

		#endregion

		#region Constructor

		public InstallLocalPrinterViewModel(Print3dViewModel.IView view,
			IEnumerable<Tuple<NewLocalPrinterViewModel, NewPrinterInformation>> printers) : base(view)
		{
			// ToImmutableArray runs the projection once, so the server host and port are fixed at
			// construction and every Install call reuses the same packages.
			_printers = printers.
				Select(p => new InstallLocalPrinterData()
				{
					ServerHost = _view.ServerHost,
					ServerPort = _view.ServerPort,
					Information = p.Item2,
				}).
				ToImmutableArray();

			// Configure-on-close is offered only when exactly one printer is installed. With two
			// printers, both flags are false.
			ConfigureOnClose = printers.Count() == 1;
			CanConfigureOnClose = printers.Count() == 1;
			// Shows the first printer's name. An empty sequence makes First throw
			// InvalidOperationException.
			PrinterName = printers.First().Item2.Name;
		}

		#endregion

		#region Progress Handling

		private IProgress<object> CreateProgressHandler()
		{
			return new ProgressNotSynchronized<object>(value =>
			{
				// Every reported value must be an InstallLocalPrinterProgress. Any other type
				// throws InvalidCastException here.
				var progressValue = (InstallLocalPrinterProgress)value;
				SetStepAndMessage(progressValue.Step, progressValue.Message);
			});
		}

		#endregion

		#region InstallPrinterViewModel Overrides

		public override void Install()
		{
			var progress = CreateProgressHandler();

			// SelectMany flattens the per-printer arrays, so three printers give three queue ids.
			Install(() => _printers.SelectMany(p => (Guid[])InstallCore(p, progress)).ToArray());
		}

		public override void InstallElevated()
		{
			var progress = CreateProgressHandler();

			// Each printer gets its own ExecuteElevated call. The result is cast to Guid[], which
			// is what InstallCore returns.
			Install(() => _printers.SelectMany(p => (Guid[])ElevationHelper.ExecuteElevated(InstallCore, p, progress)).ToArray());
		}

		#endregion

		#region Elevation

		/// <summary>
		/// Installs the specified drivers, queue, and device. It assumes some other setup has confirmed this is what the user wants.
		/// </summary>
		private static object InstallCore(object userData, IProgress<object> progressHandler)
		{
			// Sets the resource culture so the progress strings below come from the manager's UI
			// culture.
			Resources.PageInstall.Culture = Zendeno.Manager.CurrentUICulture;

			var packageData = (InstallLocalPrinterData)userData;

			// First add device

			progressHandler.Report(new InstallLocalPrinterProgress(InstallPrinterStep.InstallPrinter, Resources.PageInstall.AddingDevice));
			var configurator = new Print3dService.Configurator(packageData.ServerHost, packageData.ServerPort);
			// The device id returned here links the queue registered next to this device.
			var deviceId = configurator.RegisterDevice(new Print3dService.DeviceCreationInformation() { ModelId = packageData.Information.ModelId, Name = packageData.Information.Model });

			// Then add queue

			progressHandler.Report(new InstallLocalPrinterProgress(InstallPrinterStep.InstallPrinter, Resources.PageInstall.AddingPrinter));
			// This connection is used only to build the Zendeno.Queue handed to the initializer,
			// and it is disconnected afterwards.
			var printManager = new Zendeno.Manager(packageData.ServerHost, packageData.ServerPort);
			var queueId = configurator.RegisterQueue(new Print3dService.QueueCreationInformation()
			{
				DriverIds = packageData.Information.DriverIds,
				DeviceId = deviceId,
				Name = packageData.Information.Name,
				Comment = packageData.Information.Description,
				Location = packageData.Information.Location
			});

			// Then configure queue

			progressHandler.Report(new InstallLocalPrinterProgress(InstallPrinterStep.ConfigurePrinter, Resources.PageInstall.ConfiguringPrinter));
			var queue = new Zendeno.Queue(printManager, queueId);
			var queueInitializer = new Print3dViewModel.QueueInitializer();
			// Empty or null messages from the initializer are dropped instead of being reported.
			queueInitializer.ProgressReported += (progress, message) =>
			{
				if (!string.IsNullOrEmpty(message))
				{
					progressHandler.Report(new InstallLocalPrinterProgress(InstallPrinterStep.ConfigurePrinter, message));
				}
			};
			queueInitializer.Initialize(queue);

			printManager.Disconnect();

			progressHandler.Report(new InstallLocalPrinterProgress(InstallPrinterStep.Done, Resources.PageInstall.PrinterAdded));
			return new Guid[] { queue.Id };
		}

		#endregion
	}
}
