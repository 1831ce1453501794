/*
 * Runs the tray icon: notifications from a listener are filtered against user settings loaded
 * through ManagerControl and shown as balloon tips on _taskbarIcon. The constructor builds the
 * menu commands and wires the listener and icon events. It then loads the settings, which also
 * starts a monitor that reloads them on change, and finally connects the listener.
 * _activeNotification holds the last balloon shown; update events refresh it by Index, and
 * clicking the balloon opens its source. Closing disposes the monitor, the listener and the icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using H.NotifyIcon;
using BalloonIcon = H.NotifyIcon.Core.NotificationIcon;
using Nordeno.Threading;
using Zendeno.ControlLibrary;
using Print3dManager;
using Print3dMonitor;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
namespace Tray
{
	public partial class MainWindow : Window
	{
	/// <summary>
	/// Feeds both this window and the recent-notifications dialog; only the concrete
	/// NotificationListener type gets connected and receives the hidden-job setting.
	/// </summary>
	private INotificationListener _notificationListener = new NotificationListener();
		/// <summary>
		/// Last notification that passed the filter and was shown; stays null until the first one
		/// does.
		/// </summary>
		private Notification? _activeNotification;
		private ManagerUserSettings _userSettings;
		private IDisposable _userSettingsMonitor;
		public MainWindow()
		{
			InitializeComponent();
			// Requests the window handle up front so it exists before any command uses this window
			// as a message box owner.
			EnsureHwndCreated();
			OpenManager = new RelayCommand(() =>
			{
				try
				{
					// Only exceptions thrown synchronously by this call reach the catch; the
					// message comes from TaskHelper.GetBaseException.
					ManagerControl.LaunchManagerAsync();
				}
				catch (Exception ex)
				{
					MessageBox.Show(
						this,
						string.Format(CultureInfo.CurrentCulture, Tray.Resources.Tray.CannotOpenManagerMessage, TaskHelper.GetBaseException(ex).Message),
						Title,
						MessageBoxButton.OK,
						MessageBoxImage.Error);
				}
			}, false);
			OpenOptions = new RelayCommand(() =>
			{
				var options = new ManagerLaunchOptions()
				{
					LaunchMode = ManagerLaunchMode.Options,
					WaitForCompletion = true,
					InstanceMode = ManagerInstanceMode.KeepExisting,
				};
				// LaunchManager waits for the options UI to finish, so it runs on a pool thread
				// while the menu stays disabled to block re-entry.
				_taskbarIcon.ContextMenu.IsEnabled = false;
				Task.Run(() =>
				{
					ManagerControl.LaunchManager(options);
				}).ContinueWith(task =>
				{
					// The continuation runs on the captured UI synchronization context, so it may
					// touch the menu and show message boxes.
					_taskbarIcon.ContextMenu.IsEnabled = true;
					// A fault made only of cancellations is not reported and falls through to the
					// reload, as does success, so options changed in the manager take effect.
					if (task.Exception != null && !TaskHelper.SolelyOperationCanceledException(task.Exception))
					{
						MessageBox.Show(
							this,
							string.Format(CultureInfo.CurrentCulture, Tray.Resources.Tray.CannotOpenOptionsMessage, task.Exception.GetBaseException().Message),
							Title,
							MessageBoxButton.OK,
							MessageBoxImage.Error);
						return;
					}
					ReloadUserSettings();
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}, false);
			Exit = new RelayCommand(() =>
			{
				Close();
			}, false);
			ShowRecentNotification = new RelayCommand(() =>
			{
				if (_activeNotification.HasValue)
				{
					// Goes through ShowNotification again, so the current settings may now
					// suppress it.
					ShowNotification(_activeNotification.Value);
				}
			}, false);
			ShowNotifications = new RelayCommand(() =>
			{
				// The menu is disabled for the modal dialog and re-enabled in finally, even if the
				// dialog throws.
				_taskbarIcon.ContextMenu.IsEnabled = false;
				try
				{
					// The view model subscribes to listener events; disposing it after the dialog
					// closes detaches them.
					using (var viewModel = new RecentNotificationsViewModel(_notificationListener))
					{
						var dlg = new RecentNotificationsWindow();
						// The clear command asks this handler first, showing a Yes/No box owned by
						// the dialog; only Yes allows clearing.
						viewModel.CanClearNotifications += () =>
							MessageBoxResult.Yes == MessageBox.Show(
								dlg,
								Tray.Resources.Tray.LogClearingConfirmationMessage,
								dlg.Title,
								MessageBoxButton.YesNo,
								MessageBoxImage.Question);
						dlg.DataContext = viewModel;
						dlg.ShowDialog();
					}
				}
				finally
				{
					_taskbarIcon.ContextMenu.IsEnabled = true;
				}
			}, false);
			// Listener events may come from other threads, so display is marshalled to the UI
			// thread.
			_notificationListener.NotificationAdded += notification => DispatcherHelper.CheckBeginInvokeOnUI(() => ShowNotification(notification));
			_taskbarIcon.TrayBalloonTipClicked += (e, n) =>
			{
				if (_activeNotification.HasValue)
				{
					OpenNotificationSource(_activeNotification.Value);
				}
			};
			DataContext = this;
			// Must run before the listener connects, because the filter and the balloon-closed
			// handler read _userSettings.
			ReloadUserSettings();
			// Replaces _activeNotification with the updated copy that has the same Index, so a
			// re-shown or clicked balloon uses current data.
			_notificationListener.NotificationUpdated += notifications =>
			{
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					if (_activeNotification.HasValue)
					{
						foreach (var notification in notifications)
						{
							if (notification.Index == _activeNotification.Value.Index)
							{
								_activeNotification = notification;
								break;
							}
						}
					}
				});
			};
			_taskbarIcon.TrayToolTipResolved.Style = null;
			_taskbarIcon.TrayBalloonTipClosed += (e, n) =>
			{
				// When the tray icon is turned off, ShowNotification makes it visible only to
				// carry the balloon; closing the balloon hides it again.
				if (!_userSettings.ShowTrayIcon)
				{
					_taskbarIcon.Visibility = Visibility.Hidden;
				}
			};
			if (_notificationListener is NotificationListener)
			{
				((NotificationListener)_notificationListener).ConnectAsync();
			}
		}
		public ICommand OpenManager { get; private set; }
		public ICommand OpenOptions { get; private set; }
		public ICommand Exit { get; private set; }
		public ICommand ShowRecentNotification { get; private set; }
		public ICommand ShowNotifications { get; private set; }
		private void EnsureHwndCreated()
		{
			InterProcessWindowModality.GetWindowHandle(this);
		}
		/// <summary>
		/// The first call creates the settings monitor, whose callback re-enters this method on the
		/// UI thread; later calls skip that because the field is set. Each call reloads settings
		/// and reapplies icon visibility and the hidden-job flag.
		/// </summary>
		private void ReloadUserSettings()
		{
			if (_userSettingsMonitor == null)
			{
				_userSettingsMonitor = ManagerControl.CreateUserSettingsMonitor(() => DispatcherHelper.RunAsync(ReloadUserSettings));
			}
			_userSettings = ManagerControl.LoadUserSettings();
			_taskbarIcon.Visibility = _userSettings.ShowTrayIcon ? Visibility.Visible : Visibility.Hidden;
			if (_notificationListener is NotificationListener)
			{
				((NotificationListener)_notificationListener).MonitorHiddenJobs = _userSettings.ShowHiddenJobs;
			}
		}
		protected override void OnClosing(CancelEventArgs e)
		{
			// Disposes the resources before the base call, and nulls the fields afterwards.
			if (_userSettingsMonitor != null)
			{
				_userSettingsMonitor.Dispose();
				_userSettingsMonitor = null;
			}
			if (_notificationListener is IDisposable)
			{
				((IDisposable)_notificationListener).Dispose();
				_notificationListener = null;
			}
			_taskbarIcon.Dispose();
			base.OnClosing(e);
		}
		private void ShowNotification(Notification notification)
		{
			// A notification that fails the filter neither shows a balloon nor becomes
			// _activeNotification.
			if (FilterAgainstUserSettings(notification))
			{
				_activeNotification = notification;
				if (!_userSettings.ShowTrayIcon)
				{
					_taskbarIcon.Visibility = Visibility.Visible;
				}
				_taskbarIcon.ShowNotification(
					NotificationSourceConverter.Convert(notification),
					notification.Message,
					BallonIconFromNotificationType(notification.Type));
			}
		}
		/// <summary>
		/// First filters by type: None blocks all, Error passes only errors, Warning passes errors
		/// and warnings, and any other level passes every type. Then a driver notification with a
		/// QueueId follows ShowPrinterNotifications, and a queue notification with a JobId follows
		/// ShowJobNotifications. For example, a warning under level Error returns false, while an
		/// error from a driver with a QueueId returns ShowPrinterNotifications.
		/// </summary>
		private bool FilterAgainstUserSettings(Notification notification)
		{
			switch (_userSettings.NotificationLevel)
			{
				case TrayNotificationLevel.None:
					return false;
				case TrayNotificationLevel.Error:
					if (notification.Type != NotificationType.Error)
					{
						return false;
					}
					break;
				case TrayNotificationLevel.Warning:
					if (notification.Type != NotificationType.Error && notification.Type != NotificationType.Warning)
					{
						return false;
					}
					break;
			}
			switch (notification.Source)
			{
				case NotificationSource.Driver:
					if (notification.QueueId != Guid.Empty)
					{
						return _userSettings.ShowPrinterNotifications;
					}
					break;
				case NotificationSource.Queue:
					if (notification.JobId != Guid.Empty)
					{
						return _userSettings.ShowJobNotifications;
					}
					break;
			}
			return true;
		}
		private static BalloonIcon BallonIconFromNotificationType(NotificationType type)
		{
			switch (type)
			{
				case NotificationType.Information:
					return BalloonIcon.Info;
				case NotificationType.Warning:
					return BalloonIcon.Warning;
				case NotificationType.Error:
					return BalloonIcon.Error;
				// A type outside these three gets a balloon with no icon.
				default:
					return BalloonIcon.None;
			}
		}
		private void OpenNotificationSource(Notification notification)
		{
			switch (notification.Source)
			{
				case NotificationSource.Manager:
				case NotificationSource.System:
					OpenManager.Execute(null);
					break;
				// Driver, queue and other sources open the monitor for their queue; without a
				// QueueId the click does nothing.
				default:
					if (notification.QueueId != Guid.Empty)
					{
						MonitorControl.LaunchMonitorAsync(notification.QueueId);
					}
					break;
			}
		}
	}
}
