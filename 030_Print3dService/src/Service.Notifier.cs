/*
 * Fans notifications from the service's objects out to subscribed duplex clients. Callers wrap an
 * object in a notification and add it to a blocking collection. One long-running task drains that
 * collection in batches. For each listener, keyed by its session, the task sends one list holding
 * the notifications that the listener's identity may see and its filters keep. A client subscribes
 * or unsubscribes per session with SetNotificationParameters. Its entry is dropped when the
 * channel closes or faults, or when a send fails with a communication error. StartNotifier must
 * run before anything is queued, and StopNotifier sends what is already queued before it clears
 * the listeners.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading.Tasks;
using Nordeno.Threading;

namespace Print3dService
{
    internal sealed partial class Service : IServerNotifier
    {
        /// <summary>
        /// Keyed by session id, or by the channel's hash code as text when there is none. Call
        /// threads write it when clients subscribe, and the dispatch task reads it and removes
        /// entries whose sends fail.
        /// </summary>
        private readonly ConcurrentDictionary<string, Listener> _listeners = new ConcurrentDictionary<string, Listener>();
        /// <summary>
        /// Created by StartNotifier and null until then, so QueueNotification needs StartNotifier
        /// to have run first.
        /// </summary>
        private BlockingCollection<INotification> _notifications;
        private Task _notifierTask;

        /// <summary>
        /// A subscribed client: its callback channel, its filters and the index of its next notification list.
        /// </summary>
        private sealed class Listener
        {
            public IServiceCallbackContract Callback { get; set; }
            public WindowsIdentity Identity { get; set; }
            public NotificationFilterBaseDto[] Filters { get; set; }
            /// <summary>
            /// Incremented under the listener's lock each time a non-empty list is built for this
            /// client, starting at 0.
            /// </summary>
            public int NextIndex { get; set; }
        }

        #region Subscription

        public void SetNotificationParameters(NotificationParametersDto parameters)
        {
            Invoke(() =>
            {
                var context = OperationContext.Current;
                // Ties the subscription to this client connection; without a session id, the
                // channel's hash code text is used as the key.
                var key = context.SessionId ?? context.Channel.GetHashCode().ToString();
                var filters = parameters?.Filters ?? Array.Empty<NotificationFilterBaseDto>();
                // Null parameters or an empty filter array both unsubscribe the client and attach
                // nothing.
                if (!filters.Any())
                {
                    _listeners.TryRemove(key, out _);
                    return;
                }

                var callback = context.GetCallbackChannel<IServiceCallbackContract>();
                // The close and fault handlers are attached only when a new listener is created,
                // so a later call on the same session only updates the existing entry below.
                var listener = _listeners.GetOrAdd(key, _ =>
                {
                    context.Channel.Closed += (sender, e) => _listeners.TryRemove(key, out var removed);
                    context.Channel.Faulted += (sender, e) => _listeners.TryRemove(key, out var removed);
                    return new Listener { Callback = callback };
                });
                // The dispatch task reads Identity and Filters under the same lock, so it never
                // sees a mix of old and new settings.
                lock (listener)
                {
                    listener.Callback = callback;
                    // The subscriber's identity is captured now, and every later notification is
                    // access-checked against it rather than against whoever caused it.
                    listener.Identity = CallerIdentity;
                    listener.Filters = filters;
                }
            });
        }

        #endregion

        #region Dispatching

        private void StartNotifier()
        {
            _notifications = new BlockingCollection<INotification>();
            // LongRunning hints the scheduler to give this consuming loop its own thread instead
            // of holding a pool thread for the service's lifetime.
            _notifierTask = Task.Factory.StartNew(DispatchNotifications, TaskCreationOptions.LongRunning);
        }

        private void StopNotifier()
        {
            // After CompleteAdding, the loop dispatches what is already queued and then ends, and
            // Wait blocks until that last batch is sent; later TryAdd calls throw
            // InvalidOperationException, which QueueNotification catches.
            _notifications.CompleteAdding();
            _notifierTask.Wait();
            _listeners.Clear();
        }

        /// <summary>
        /// Sends the queued notifications, a list of those each listener may see and has asked for, in the order they were queued.
        /// </summary>
        private void DispatchNotifications()
        {
            // Blocks until an item arrives, and ends only once adding is complete and the
            // collection is empty.
            foreach (var first in _notifications.GetConsumingEnumerable())
            {
                var batch = new List<INotification> { first };
                // Takes whatever else is already queued, so a burst reaches each client as one
                // list. If three updates pile up while the previous batch is being sent, the loop
                // takes the first and this takes the other two.
                while (_notifications.TryTake(out var next))
                    batch.Add(next);

                // Works on a snapshot, so subscriptions and removals made during this pass take
                // effect with the next batch.
                foreach (var entry in _listeners.ToArray())
                {
                    var listener = entry.Value;
                    try
                    {
                        NotificationListDto list;
                        lock (listener)
                        {
                            // A notification reaches this listener only if CanBeNotified allows
                            // the listener's identity and GetDto with its filters returns a DTO;
                            // order within the batch is kept.
                            var dtos = batch
                                .Where(n => n.CanBeNotified(this, listener.Identity))
                                .Select(n => n.GetDto(listener.Filters))
                                .Where(dto => dto != null)
                                .ToArray();
                            // Nothing to send leaves the lock and skips this listener without
                            // using up an index.
                            if (!dtos.Any())
                                continue;
                            list = new NotificationListDto { Notifications = dtos, Timestamp = DateTime.UtcNow, Index = listener.NextIndex++ };
                        }

                        // Sent outside the lock, so a slow client does not block a resubscription
                        // on its own listener.
                        listener.Callback.HandleNotifications(list);
                    }
                    catch (Exception e) when (e is CommunicationException || e is TimeoutException || e is ObjectDisposedException)
                    {
                        // These errors mean the channel can no longer be used, so the listener is
                        // dropped and the client has to subscribe again.
                        Log.Warning("Stopped notifying a client: {0}: {1}", e.GetType().Name, e.Message);
                        _listeners.TryRemove(entry.Key, out _);
                    }
                    catch (Exception e)
                    {
                        // Any other error is only logged, and the listener stays subscribed for
                        // the next batch.
                        e = TaskHelper.GetBaseException(e);
                        Log.Error("Cannot notify a client: {0}: {1}", e.GetType().Name, e.Message);
                    }
                }
            }
        }

        public void QueueNotification(INotification notification)
        {
            try
            {
                // The collection is unbounded, so TryAdd only fails by throwing once StopNotifier
                // has completed adding.
                _notifications.TryAdd(notification);
            }
            catch (InvalidOperationException)
            {
                // Stopped: nobody listens any more.
            }
        }

        #endregion

        #region IServerNotifier

        /// <summary>
        /// Each Notify method wraps its object in the matching notification and returns without
        /// waiting for delivery.
        /// </summary>
        public void NotifyDeviceAdded(Device device) => QueueNotification(new DeviceAddedNotification(device));

        public void NotifyDeviceRemoved(Device device) => QueueNotification(new DeviceRemovedNotification(device));

        public void NotifyDeviceUpdated(Device device) => QueueNotification(new DeviceUpdatedNotification(device));

        public void NotifyDriverAdded(Driver driver) => QueueNotification(new DriverAddedNotification(driver));

        public void NotifyDriverRemoved(Driver driver) => QueueNotification(new DriverRemovedNotification(driver));

        public void NotifyDriverUpdated(Driver driver) => QueueNotification(new DriverUpdatedNotification(driver));

        public void NotifyJobAdded(Job job) => QueueNotification(new JobAddedNotification(job));

        public void NotifyJobRemoved(Job job) => QueueNotification(new JobRemovedNotification(job));

        /// <summary>
        /// The job's previous status travels with the notification along with the job.
        /// </summary>
        public void NotifyJobUpdated(Job job, Zendeno.JobStatus oldJobStatus) => QueueNotification(new JobUpdatedNotification(job, oldJobStatus));

        public void NotifyQueueAdded(Queue queue) => QueueNotification(new QueueAddedNotification(queue));

        public void NotifyQueueRemoved(Queue queue) => QueueNotification(new QueueRemovedNotification(queue));

        public void NotifyQueueUpdated(Queue queue) => QueueNotification(new QueueUpdatedNotification(queue));

        /// <summary>
        /// A device state change is queued against the queue whose device it reports, not the
        /// device object itself.
        /// </summary>
        public void NotifyDeviceStateChanged(Queue queue, DeviceStateDto deviceState) => QueueNotification(new DeviceStateChangedNotification(queue, deviceState));

        #endregion
    }
}
