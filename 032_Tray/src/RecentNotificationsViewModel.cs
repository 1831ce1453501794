/*
 * Backs the recent-notifications dialog: the listener's current notifications are copied into an
 * observable collection. The listener's add, update, remove and reset events are then mirrored
 * onto it on the UI thread. ClearNotifications asks the CanClearNotifications handler before
 * telling the listener to clear. Dispose detaches the four listener handlers and must be called
 * once the dialog is done.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
namespace Tray
{
	public sealed class RecentNotificationsViewModel : ViewModelBase, IDisposable
	{
		private readonly INotificationListener _notificationListener;
		internal RecentNotificationsViewModel(INotificationListener notificationListener)
		{
				_notificationListener = notificationListener;
			Notifications = new ObservableCollection<Notification>(_notificationListener.Notifications);
				_notificationListener.NotificationAdded += NotificationAdded;
				_notificationListener.NotificationUpdated += NotificationUpdated;
				_notificationListener.NotificationRemoved += NotificationRemoved;
				_notificationListener.NotificationReset += NotificationReset;
				// Every collection change raises a property change named after the command, whose
				// can-execute depends on the collection not being empty.
				Notifications.CollectionChanged += (e, n) => RaisePropertyChanged("ClearNotifications");
				ClearNotifications = new RelayCommand(() =>
				{
				// The event is invoked directly, so a handler must be attached before the command
				// runs; with several handlers, the last one's result decides.
				if (CanClearNotifications())
				{
					_notificationListener.ClearNotifications();
				}
				},
				() => Notifications.Any());
		}
		public void Dispose()
		{
			_notificationListener.NotificationAdded -= NotificationAdded;
			_notificationListener.NotificationUpdated -= NotificationUpdated;
			_notificationListener.NotificationRemoved -= NotificationRemoved;
			_notificationListener.NotificationReset -= NotificationReset;
		}
		internal event Func<bool> CanClearNotifications;
		public ICommand ClearNotifications { get; private set; }
		public ObservableCollection<Notification> Notifications { get; private set; }
		/// <summary>
		/// Matches by the notification's Index, not by position; an Index not present throws inside
		/// the dispatched update or remove action.
		/// </summary>
		private int FindNotificationIndex(Notification notification)
		{
			for (int i = 0; i < Notifications.Count; i++)
			{
				if (Notifications[i].Index == notification.Index)
				{
					return i;
				}
			}
			throw new InvalidOperationException("No such notification found.");
		}
		private void NotificationAdded(Notification notification)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
			{
				Notifications.Add(notification);
			}));
		}
		private void NotificationUpdated(IEnumerable<Notification> notifications)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
			{
				foreach (var notification in notifications)
				{
					var i = FindNotificationIndex(notification);
					Notifications[i] = notification;
				}
			}));
		}
		private void NotificationRemoved(Notification notification)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
			{
				var i = FindNotificationIndex(notification);
				Notifications.RemoveAt(i);
			}));
		}
		private void NotificationReset()
		{
			DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
			{
				Notifications.Clear();
			}));
		}
	}
}
