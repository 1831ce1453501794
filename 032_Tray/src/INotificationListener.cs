using System;
using System.Collections.Generic;

namespace Tray
{
	/// <summary>
	/// Collects the notifications shown by the tray: the recent ones, and events when they change.
	/// </summary>
	internal interface INotificationListener
	{
		IEnumerable<Notification> Notifications { get; }

		event Action<Notification> NotificationAdded;

		/// <summary>
		/// Raised when notifications are repeated: they keep their index and get the time of the repetition.
		/// </summary>
		event Action<IEnumerable<Notification>> NotificationUpdated;

		event Action<Notification> NotificationRemoved;

		event Action NotificationReset;

		void ClearNotifications();
	}
}
