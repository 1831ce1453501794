/*
 * Shows and applies the options dialog: the constructor fills an OptionsViewModel from stored user
 * settings, telemetry state and monitor auto-recovery settings, and Apply writes them back. User
 * settings are saved directly. Telemetry, live-metrics and monitor-recovery values go through
 * ElevationHelper.ExecuteElevated only when the view model reports that elevation is required. The
 * remaining handlers launch the troubleshooter, a manager mode or the server security editor and
 * wait for it to finish; two of them refresh storage information on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Nordeno;
using Zendeno;
using Zendeno.ControlLibrary;
using Zendeno.Telemetry;
using Print3dViewModel;
using Print3dService;
using Troubleshooter;

namespace Print3dManager
{
	public partial class OptionsWindow
	{
		/// <summary>
		/// Chained to the owner view and cleaned up when this window closes. Every handler takes
		/// telemetry, task scheduling, server host and port and the window handle from it.
		/// </summary>
		private readonly IView _view;

		public OptionsWindow(IView ownerView)
		{
			InitializeComponent();

			_view = ViewFactory.CreateChainedView(ownerView, this);
			this.CleanupOnClose(_view);

			var userSettings = ManagerControl.LoadUserSettings();
			var viewModel = new OptionsViewModel(_view)
			{
				IsTelemetryEnabled = _view.Telemetry.IsEnabled,
				IsLiveMetricsEnabled = Zendeno.Telemetry.ConfigHelper.GetIsLiveMetricsEnabled(),
				ShowTrayIcon = userSettings.ShowTrayIcon,
				NotificationLevel = (int) userSettings.NotificationLevel,
				ShowPrinterNotifications = userSettings.ShowPrinterNotifications,
				ShowJobNotifications = userSettings.ShowJobNotifications,
				ShowHiddenJobs = userSettings.ShowHiddenJobs
			};
			// InitializeAsync is handed to ExecuteOnLoadedOnce rather than called here. The
			// monitor properties below are set synchronously in the constructor.
			this.ExecuteOnLoadedOnce(() => viewModel.InitializeAsync());

			var monitorSettings = ConfigurationServiceBase.LoadMonitorAutoRecoverySettings();
			// Zero attempts means auto-recovery is off. For example, Attempts 3 with a 30 second
			// Interval gives RestartMonitor true, 3 attempts and 30. The int cast drops fractional
			// seconds, so 2.5 s becomes 2.
			viewModel.RestartMonitor = monitorSettings.Attempts != 0;
			viewModel.RestartMonitorAttempts = monitorSettings.Attempts;
			viewModel.RestartMonitorInterval = (int)monitorSettings.Interval.TotalSeconds;

			DataContext = viewModel;

			if (_view.Telemetry.IsEnabled)
				_view.Telemetry.Tracker.TrackPageView("Options");
		}

		/// <summary>
		/// Packs the values that need elevation into one serializable value, because ApplyElevated
		/// receives its parameters only as an object.
		/// </summary>
		[Serializable]
		private struct ApplyElevatedData
		{
			// ReSharper disable once FieldCanBeMadeReadOnly.Local
			public bool IsTelemetryEnabled;
			// ReSharper disable once FieldCanBeMadeReadOnly.Local
			public bool IsLiveMetricsEnabled;
			// ReSharper disable once FieldCanBeMadeReadOnly.Local
			public MonitorAutoRecoverySettings MonitorAutoRecoverySettings;
		}

		/// <summary>
		/// Static and driven only by its parameter, so it touches no window state. It casts the
		/// parameter back to ApplyElevatedData, then applies telemetry, monitor recovery and
		/// insights settings in that order, and always returns null.
		/// </summary>
		private static object ApplyElevated(object parameters, IProgress<object> progressHandler)
		{
			var data = (ApplyElevatedData) parameters;

			Nordeno.BuildProcessor.Telemetry.TelemetryConfigurationHelper.IsEnabled = data.IsTelemetryEnabled;
			ConfigurationServiceBase.SaveMonitorAutoRecoverySettings(data.MonitorAutoRecoverySettings);
			Zendeno.Telemetry.ConfigHelper.ApplyInsightsConfig(data.IsLiveMetricsEnabled);

			return null;
		}

		private void Apply(object sender, RoutedEventArgs e)
		{
			var viewModel = (OptionsViewModel) DataContext;

			var userSettings = new ManagerUserSettings
			{
				ShowTrayIcon = viewModel.ShowTrayIcon,
                NotificationLevel = (TrayNotificationLevel) viewModel.NotificationLevel,
				ShowPrinterNotifications = viewModel.ShowPrinterNotifications,
				ShowJobNotifications = viewModel.ShowJobNotifications,
				ShowHiddenJobs = viewModel.ShowHiddenJobs
			};
			// Saved on every Apply, even when the elevated path below also runs.
			ManagerControl.SaveUserSettings(userSettings);

			// When no elevation is required, the telemetry, live-metrics and monitor-recovery
			// values are not written here at all.
			if (viewModel.IsElevationRequired)
			{
				// Attempts is forced to 0 when RestartMonitor is off, the same encoding the
				// constructor reads back. In that case the attempt count in the view model is not
				// kept.
				var data = new ApplyElevatedData
				{
					IsTelemetryEnabled = viewModel.IsTelemetryEnabled,
					IsLiveMetricsEnabled = viewModel.IsLiveMetricsEnabled,
					MonitorAutoRecoverySettings = new MonitorAutoRecoverySettings
					{
						Attempts = viewModel.RestartMonitor ? viewModel.RestartMonitorAttempts : 0,
						Interval = TimeSpan.FromSeconds(viewModel.RestartMonitorInterval),
					}
				};
				// The task is queued with AllowCompletionDuringShutdown and is not awaited,
				// because the window closes right after this.
				_view.TaskScheduler.Run(d => ElevationHelper.ExecuteElevated(ApplyElevated, data, null), ViewTaskRunOptions.AllowCompletionDuringShutdown);
			}

			if (_view.Telemetry.IsEnabled)
			{
				// eventProperties is never filled, so the event is sent only when at least one
				// changed value was recorded as a metric.
				var eventProperties = new Dictionary<string, string>();
				var eventMetrics = new Dictionary<string, double>();
				// Each changed option becomes a metric keyed by its Name. Dictionary.Add throws if
				// two changed values share a Name.
				foreach (var changedValue in viewModel.GetChangedValues())
					eventMetrics.Add(changedValue.Name, changedValue.Value.ToValue());

				if (eventProperties.Any() || eventMetrics.Any())
					_view.Telemetry.Tracker.TrackEvent("OptionsChanged", eventProperties, eventMetrics);
			}

			DialogResult = true;
			Close();
		}

		private void ChangeStorageLocation(object sender, RoutedEventArgs e)
		{
			if (_view.Telemetry.IsEnabled)
				_view.Telemetry.Tracker.TrackPageView("StorageRelocation");

			var launchOptions = new TroubleshooterLaunchOptions
			{
				LaunchMode = TroubleshooterLaunchMode.RelocateStorage,
				OwnerWindowHandle = _view.WindowHandle,
				Elevated = true, // this will trigger show the proper UAC icon on the button
				TelemetrySessionId = _view.Telemetry.Tracker.SessionId,
				WaitForCompletion = true
			};
			// Storage information is refreshed only on Succeeded. The returned task is not
			// awaited, so the handler returns before the refresh finishes.
			var status = ViewModelHelper.ExecuteCancelableAction(() => TroubleshooterControl.LaunchTroubleshooter(launchOptions));
			if (status == ViewModelHelper.ExecutionStatus.Succeeded)
				((OptionsViewModel) DataContext).RefreshStorageInformationAsync();
		}

        private void ChangeUILanguage(object sender, RoutedEventArgs e)
	    {
	        if (_view.Telemetry.IsEnabled)
	            _view.Telemetry.Tracker.TrackPageView("LanguageSelection");

	        var launchOptions = new TroubleshooterLaunchOptions
	        {
	            LaunchMode = TroubleshooterLaunchMode.SwitchLanguage,
	            OwnerWindowHandle = _view.WindowHandle,
	            Elevated = true, // this will trigger show the proper UAC icon on the button
	            TelemetrySessionId = _view.Telemetry.Tracker.SessionId,
	            WaitForCompletion = true
            };
	        // Unlike the storage handlers, this one ignores the result and refreshes nothing
	        // afterward.
	        ViewModelHelper.ExecuteCancelableAction(() => TroubleshooterControl.LaunchTroubleshooter(launchOptions));
            // NOTE: we do not reload session due to localized strings
        }

		private void CleanStorage(object sender, RoutedEventArgs e)
		{
			if (_view.Telemetry.IsEnabled)
				_view.Telemetry.Tracker.TrackPageView("StorageCleanup");

			var launchOptions = new ManagerLaunchOptions
			{
				Host = _view.ServerHost,
				Port = _view.ServerPort,
				LaunchMode = ManagerLaunchMode.Clean,
				OwnerWindowHandle = _view.WindowHandle,
				WaitForCompletion = true,
				Elevated = true, // this will trigger show the proper UAC icon on the button
				TelemetrySessionId = _view.Telemetry.Tracker.SessionId,
			};
			// Same flow as ChangeStorageLocation, but it runs through the manager in Clean mode
			// and passes the server host and port along.
			var status = ViewModelHelper.ExecuteCancelableAction(() => ManagerControl.LaunchManager(launchOptions));
			if (status == ViewModelHelper.ExecutionStatus.Succeeded)
				((OptionsViewModel) DataContext).RefreshStorageInformationAsync();
		}

		private void ConfigureDriverAccounts(object sender, RoutedEventArgs e)
		{
			if (_view.Telemetry.IsEnabled)
				_view.Telemetry.Tracker.TrackPageView("DriverAccounts");

			// Not marked Elevated, unlike the cleanup and storage launches, and the outcome is
			// ignored.
			var launchOptions = new ManagerLaunchOptions
			{
				Host = _view.ServerHost,
				Port = _view.ServerPort,
				LaunchMode = ManagerLaunchMode.DriverAccounts,
				OwnerWindowHandle = _view.WindowHandle,
				TelemetrySessionId = _view.Telemetry.Tracker.SessionId,
				WaitForCompletion = true,
			};
			ViewModelHelper.ExecuteCancelableAction(() => ManagerControl.LaunchManager(launchOptions));
		}

	    private void ConfigureExtensions(object sender, RoutedEventArgs e)
	    {
	        var launchOptions = new ManagerLaunchOptions
	        {
	            Host = _view.ServerHost,
	            Port = _view.ServerPort,
	            LaunchMode = ManagerLaunchMode.DownloadExtensions,
	            OwnerWindowHandle = _view.WindowHandle,
	            TelemetrySessionId = _view.Telemetry.Tracker.SessionId,
	            WaitForCompletion = true
	        };
	        ViewModelHelper.ExecuteCancelableAction(() => ManagerControl.LaunchManager(launchOptions));
	    }

	    /// <summary>
	    /// The manager is parented to the handle the editor reports and receives the editor's data,
	    /// not this window's own handle.
	    /// </summary>
	    private void OnServerSecurityEditorElevationRequested(object sender, CommonUI.ElevationRequestedEventArgs e)
		{
			// perform elevation while this dialog is still open (so other windows stay disabled)
			var launchOptions = new ManagerLaunchOptions
			{
				Host = _view.ServerHost,
				Port = _view.ServerPort,
				LaunchMode = ManagerLaunchMode.Edit,
				InstanceMode = ManagerInstanceMode.Object,
				Elevated = true,
				TelemetrySessionId = _view.Telemetry.Tracker.SessionId,
				WaitForCompletion = true,
				OwnerWindowHandle = e.OwnerWindowHandle,
				Data = e.Data
			};
			ViewModelHelper.ExecuteCancelableAction(() => ManagerControl.LaunchManager(launchOptions));
		}

		private void ConfigureUserPermissions(object sender, RoutedEventArgs e)
		{
			if (_view.Telemetry.IsEnabled)
				_view.Telemetry.Tracker.TrackPageView("ServerPermissions");

			var editor = new CommonUI.ServerSecurityEditor(_view);
			// Subscribed before Open, so an elevation request raised while the editor is open
			// reaches the handler above.
			editor.ElevationRequested += OnServerSecurityEditorElevationRequested;
			ViewModelHelper.ExecuteCancelableAction(() => editor.Open());
		}
	}
}
