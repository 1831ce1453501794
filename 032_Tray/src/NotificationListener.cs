/*
 * Keeps a bounded, index-numbered list of tray notifications built from a service connection.
 * ConnectAsync connects on a pool thread, subscribes to connection loss and to printers being
 * added or removed, and then follows every existing printer. Following records a printer's last
 * status and subscribes to its updates and job updates, whose handlers report only changes into
 * error, offline or completed. Add builds every notification, merges it with an equal one and
 * trims the list under the lock that guards the shared collections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Zendeno;

namespace Tray
{
	/// <summary>
	/// Listens to the service on this machine through the client model: printers added and removed, printers in error or offline,
	/// jobs completed or failed (hidden jobs only when <see cref="MonitorHiddenJobs"/> is set). A repeated notification updates the one it repeats.
	/// </summary>
	internal sealed class NotificationListener : INotificationListener, IDisposable
	{
		/// <summary>
		/// Once the list grows past this count, the oldest notification is dropped after each
		/// addition.
		/// </summary>
		private const int MaxNotifications = 100;

		private readonly object _lock = new object();
		private readonly List<Notification> _notifications = new List<Notification>();
		private readonly Dictionary<Guid, QueueStatus> _queueStatuses = new Dictionary<Guid, QueueStatus>();
		private readonly string _host;
		private readonly int _port;
		private Manager _manager;
		private int _nextIndex;

		public NotificationListener()
			: this("localhost", 45118)
		{
		}

		public NotificationListener(string host, int port)
		{
			_host = host;
			_port = port;
		}

		public bool MonitorHiddenJobs { get; set; }

		public event Action<Notification> NotificationAdded;
		public event Action<IEnumerable<Notification>> NotificationUpdated;
		public event Action<Notification> NotificationRemoved;
		public event Action NotificationReset;

		public IEnumerable<Notification> Notifications
		{
			get
			{
				lock (_lock)
				{
					return _notifications.ToArray();
				}
			}
		}

		public void ClearNotifications()
		{
			lock (_lock)
			{
				_notifications.Clear();
				// Raised while the lock is held, like the other notification events; indexes keep
				// counting from where they were.
				NotificationReset?.Invoke();
			}
		}

		/// <summary>
		/// Connects to the service and follows its printers; a connection error is a notification.
		/// </summary>
		public Task ConnectAsync()
		{
			return Task.Run(() =>
			{
				try
				{
					Connect();
				}
				catch (Exception ex)
				{
					// Any failure in Connect, including the first queue listing, becomes one
					// System error notification with the innermost exception's message as its
					// details.
					Add(NotificationSource.System, NotificationType.Error, Resources.Tray.ServiceUnavailableMessage, ex.GetBaseException().Message, null, Guid.Empty);
				}
			});
		}

		public void Dispose()
		{
			// The manager is taken out of the field before disconnecting, so a second Dispose
			// finds null and does nothing.
			var manager = _manager;
			_manager = null;
			manager?.Disconnect();
		}

		private void Connect()
		{
			var manager = new Manager(_host, _port);
			manager.ConnectionLost += (sender, e) =>
				Add(NotificationSource.System, NotificationType.Error, Resources.Tray.ServiceConnectionLostMessage, null, null, Guid.Empty);
			manager.QueueAdded += (sender, e) =>
			{
				Add(NotificationSource.Manager, NotificationType.Information, Format(Resources.Tray.PrinterAddedMessage, e.Queue.Name), null, e.Queue, Guid.Empty);
				// A new printer is followed like those listed at connection, so its errors and
				// jobs are reported too.
				Follow(e.Queue);
			};
			manager.QueueRemoved += (sender, e) =>
				Add(NotificationSource.Manager, NotificationType.Information, Format(Resources.Tray.PrinterRemovedMessage, e.Queue.Name), null, e.Queue, Guid.Empty);
			_manager = manager;

			var queues = new QueueCollection(manager) { IncludeDetails = true };
			queues.Refresh();
			foreach (var queue in queues)
			{
				Follow(queue);
			}
		}

		private void Follow(Queue queue)
		{
			lock (_lock)
			{
				_queueStatuses[queue.Id] = queue.Status;
			}

			queue.Updated += (sender, e) => HandleQueueUpdated(queue);
			queue.JobUpdated += (sender, e) => HandleJobUpdated(queue, e.Job, e.OldJobStatus);
		}

		private void HandleQueueUpdated(Queue queue)
		{
			QueueStatus oldStatus;
			lock (_lock)
			{
				// A queue not recorded yet leaves oldStatus at its zero value with no flags, so an
				// error or offline status on it is reported.
				_queueStatuses.TryGetValue(queue.Id, out oldStatus);
				_queueStatuses[queue.Id] = queue.Status;
			}

			if (queue.IsInError && !oldStatus.HasFlag(QueueStatus.Error))
			{
				Add(NotificationSource.Driver, NotificationType.Error, Format(Resources.Tray.PrinterErrorMessage, queue.Name), queue.ErrorMessage, queue, Guid.Empty);
			}
			else if (queue.IsOffline && !oldStatus.HasFlag(QueueStatus.Offline))
			{
				Add(NotificationSource.Driver, NotificationType.Warning, Format(Resources.Tray.PrinterOfflineMessage, queue.Name), null, queue, Guid.Empty);
			}
		}

		private void HandleJobUpdated(Queue queue, Job job, JobStatus oldStatus)
		{
			// Jobs flagged InvisibleToUI produce nothing unless MonitorHiddenJobs is set.
			if (job.Flags.HasFlag(JobFlag.InvisibleToUI) && !MonitorHiddenJobs)
			{
				return;
			}

			// Only a change into error or completed is reported; a job that is already completed
			// and is updated again reports nothing.
			if (job.IsInError && !oldStatus.HasFlag(JobStatus.Error))
			{
				Add(NotificationSource.Queue, NotificationType.Error, Format(Resources.Tray.JobFailedMessage, job.Name), job.ErrorMessage, queue, job.Id);
			}
			else if (job.Status.HasFlag(JobStatus.Completed) && !oldStatus.HasFlag(JobStatus.Completed))
			{
				Add(NotificationSource.Queue, NotificationType.Information, Format(Resources.Tray.JobCompletedMessage, job.Name), null, queue, job.Id);
			}
		}

		private static string Format(string format, string name)
		{
			return string.Format(CultureInfo.CurrentCulture, format, name);
		}

		private void Add(NotificationSource source, NotificationType type, string message, string details, Queue queue, Guid jobId)
		{
			var notification = new Notification
			{
				Time = DateTime.Now,
				Source = source,
				Type = type,
				Message = message,
				Details = details,
				QueueId = queue?.Id ?? Guid.Empty,
				QueueName = queue?.Name,
				JobId = jobId,
			};

			lock (_lock)
			{
				// A notification with the same MessageHashCode as one in the list replaces it in
				// place. It keeps that notification's Index but takes the new time and details,
				// and NotificationUpdated announces it.
				var i = _notifications.FindIndex(n => n.MessageHashCode == notification.MessageHashCode);
				if (i >= 0)
				{
					notification.Index = _notifications[i].Index;
					_notifications[i] = notification;
					NotificationUpdated?.Invoke(new[] { notification });
					return;
				}

				// Indexes only grow, so each new notification gets a number this listener has not
				// used before.
				notification.Index = _nextIndex++;
				_notifications.Add(notification);
				NotificationAdded?.Invoke(notification);

				// Trimming follows the added event, so the list briefly holds 101 items; the first
				// of them, the oldest, is then removed.
				if (_notifications.Count > MaxNotifications)
				{
					var oldest = _notifications[0];
					_notifications.RemoveAt(0);
					NotificationRemoved?.Invoke(oldest);
				}
			}
		}
	}
}
