/*
 * Connects to a print service and hands out client objects for its queues, drivers and devices.
 * Each query asks the service anew and wraps every returned id in a new object. Adding a handler
 * to QueueAdded or QueueRemoved, or to an event of a Queue, rebuilds the whole notification filter
 * set and sends it to the service. Notifications come back through the connection's callback. They
 * are chained onto a task so they are dispatched one list at a time, in arrival order, to the
 * subscribed Queue objects with a matching id. One lock guards the subscription state and the
 * dispatch chain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.AccessControl;
using System.Threading.Tasks;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A connection to a print service: its queues, drivers and devices, and its notifications.
    /// </summary>
    public sealed partial class Manager
    {
        /// <summary>
        /// Created with HandleNotifications as its callback; every service call of Manager, Queue
        /// and RightsSecurity goes through it.
        /// </summary>
        readonly ServiceConnection _connection;
        /// <summary>
        /// Guards _subscribedQueues, _queueEventsSubscribed and _dispatchTail, which caller threads
        /// and the notification callback both touch.
        /// </summary>
        readonly object _subscriptionLock = new object();
        /// <summary>
        /// Holds Queue objects, not ids; UpdateNotificationParameters applies Distinct on Id, so
        /// the filters stay one set per queue id even if several entries share an id.
        /// </summary>
        readonly List<Queue> _subscribedQueues = new List<Queue>();
        /// <summary>
        /// Set by the first QueueAdded or QueueRemoved handler and cleared only by Disconnect;
        /// while set, the server-wide add and remove filters are sent.
        /// </summary>
        bool _queueEventsSubscribed;
        /// <summary>
        /// Starts as a completed task so the first notification list is dispatched at once.
        /// </summary>
        Task _dispatchTail = Task.FromResult(true);
        EventHandler<QueueEventArgs> _queueAdded;
        EventHandler<QueueEventArgs> _queueRemoved;

        /// <summary>
        /// Connects to the service on this machine.
        /// </summary>
        public Manager()
            : this("localhost", 45118)
        {
        }

        public Manager(string host, int port)
        {
            Host = host;
            Port = port;
            _connection = new ServiceConnection(host, port, HandleNotifications);
            // Re-raises the connection's loss as this Manager's ConnectionLost, with the Manager
            // as sender.
            _connection.ConnectionLost += (sender, e) => ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets or sets the culture of the user interface of the client tools.
        /// </summary>
        public static CultureInfo CurrentUICulture { get; set; } = CultureInfo.CurrentUICulture;

        public string Host { get; }

        public int Port { get; }

        internal ServiceConnection Connection => _connection;

        public event EventHandler ConnectionLost;

        /// <summary>
        /// Removing the last handler does not turn the server-wide filters off, so the service
        /// keeps sending these notifications.
        /// </summary>
        public event EventHandler<QueueEventArgs> QueueAdded
        {
            add { _queueAdded += value; SubscribeQueueEvents(); }
            remove { _queueAdded -= value; }
        }

        public event EventHandler<QueueEventArgs> QueueRemoved
        {
            add { _queueRemoved += value; SubscribeQueueEvents(); }
            remove { _queueRemoved -= value; }
        }

        public IEnumerable<Queue> GetQueues()
        {
            // ToList runs the query now; each Queue gets only its id and reads its details from
            // the service on first access.
            return _connection.Call(service => service.GetQueues()).Select(id => new Queue(this, id)).ToList();
        }

        public IEnumerable<Driver> GetDrivers()
        {
            return _connection.Call(service => service.GetDrivers()).Select(id => new Driver(this, id)).ToList();
        }

        public IEnumerable<Device> GetDevices()
        {
            return _connection.Call(service => service.GetDevices()).Select(id => new Device(this, id)).ToList();
        }

        public ObjectSecurity GetAccessControl()
        {
            // Guid.Empty for both queue and job selects the server's own security descriptor.
            return RightsSecurity<ServerRights>.Query(this, Guid.Empty, Guid.Empty);
        }

        public void Disconnect()
        {
            // Subscriptions are cleared but handler delegates stay attached; the filters are only
            // sent again when another handler or queue subscribes.
            lock (_subscriptionLock)
            {
                _subscribedQueues.Clear();
                _queueEventsSubscribed = false;
            }
            _connection.Disconnect();
        }

        void SubscribeQueueEvents()
        {
            lock (_subscriptionLock)
            {
                // Only the first call sends filters; later handler additions find the flag already
                // set.
                if (_queueEventsSubscribed)
                    return;
                _queueEventsSubscribed = true;
                UpdateNotificationParameters();
            }
        }

        /// <summary>
        /// Starts the notifications of a queue object that has event handlers.
        /// </summary>
        internal void Subscribe(Queue queue)
        {
            lock (_subscriptionLock)
            {
                // A repeat subscription of the same object sends nothing.
                if (_subscribedQueues.Contains(queue))
                    return;
                _subscribedQueues.Add(queue);
                UpdateNotificationParameters();
            }
        }

        /// <summary>
        /// Callers hold _subscriptionLock, so the service call happens under the lock. The full set
        /// is rebuilt each time and replaces the service's set. Example: with server-wide events on
        /// and queues A and B subscribed there are 2 + 5 × 2 = 12 filters; with them off there are
        /// 6 × 2 = 12.
        /// </summary>
        void UpdateNotificationParameters()
        {
            var filters = new List<NotificationFilterBaseDto>();
            if (_queueEventsSubscribed)
            {
                filters.Add(new QueueAddedNotificationFilterDto { IncludeDto = true });
                filters.Add(new QueueRemovedNotificationFilterDto());
            }
            foreach (var queueId in _subscribedQueues.Select(q => q.Id).Distinct())
            {
                filters.Add(new QueueUpdatedNotificationFilterDto { QueueId = queueId, IncludeDto = true, IncludeNonBrowsable = true });
                // When on, the server-wide removal filter already covers every queue, so the
                // per-queue one is added only when it is off.
                if (!_queueEventsSubscribed)
                    filters.Add(new QueueRemovedNotificationFilterDto { QueueId = queueId, IncludeNonBrowsable = true });
                filters.Add(new DeviceStateChangedNotificationFilterDto { QueueId = queueId, IncludeDto = true, IncludeNonBrowsable = true });
                filters.Add(new JobAddedNotificationFilterDto { QueueId = queueId, IncludeDto = true, IncludeNonBrowsable = true });
                filters.Add(new JobRemovedNotificationFilterDto { QueueId = queueId, IncludeNonBrowsable = true });
                filters.Add(new JobUpdatedNotificationFilterDto { QueueId = queueId, IncludeDto = true, IncludeNonBrowsable = true });
            }
            _connection.Call(service => service.SetNotificationParameters(new NotificationParametersDto { Filters = filters.ToArray() }));
        }

        void HandleNotifications(NotificationListDto notificationList)
        {
            // Dispatched in order of arrival, off the callback thread: the handlers may call the service.
            lock (_subscriptionLock)
            {
                // ContinueWith runs after the previous task completes in any state, so a failed
                // Dispatch does not stop the chain. TaskScheduler.Default puts the work on the
                // thread pool.
                _dispatchTail = _dispatchTail.ContinueWith(_ => Dispatch(notificationList), TaskScheduler.Default);
            }
        }

        void Dispatch(NotificationListDto notificationList)
        {
            Queue[] queues;
            lock (_subscriptionLock)
            {
                // A snapshot is taken so handlers run without the lock. A queue that subscribes
                // while a list is being dispatched does not see the rest of that list.
                queues = _subscribedQueues.ToArray();
            }
            // A list whose Notifications is null is treated as empty.
            foreach (var notification in notificationList.Notifications ?? Array.Empty<NotificationBaseDto>())
            {
                // Each notification has its own try, so a throwing handler loses only that
                // notification and the rest of the list is still dispatched.
                try
                {
                    switch (notification)
                    {
                        case QueueAddedNotificationDto dto:
                            // The queue filter asks for the DTO, so the new Queue is pre-filled;
                            // if the DTO is null, its Dto getter fetches it on first read.
                            _queueAdded?.Invoke(this, new QueueEventArgs(new Queue(this, dto.QueueId, dto.Queue)));
                            break;
                        case QueueRemovedNotificationDto dto:
                            // Handlers get a subscribed instance with the id when there is one,
                            // else a bare Queue; afterwards every subscribed instance with that id
                            // raises its own Removed.
                            _queueRemoved?.Invoke(this, new QueueEventArgs(queues.FirstOrDefault(q => q.Id == dto.QueueId) ?? new Queue(this, dto.QueueId)));
                            foreach (var queue in queues.Where(q => q.Id == dto.QueueId))
                                queue.OnRemoved();
                            break;
                        case QueueUpdatedNotificationDto dto:
                            foreach (var queue in queues.Where(q => q.Id == dto.QueueId))
                                queue.OnUpdated(dto.Queue);
                            break;
                        case DeviceStateChangedNotificationDto dto:
                            foreach (var queue in queues.Where(q => q.Id == dto.QueueId))
                                queue.OnDeviceStateChanged(dto.DeviceState);
                            break;
                        case JobAddedNotificationDto dto:
                            foreach (var queue in queues.Where(q => q.Id == dto.QueueId))
                                queue.OnJobAdded(dto.JobId, dto.Job);
                            break;
                        case JobRemovedNotificationDto dto:
                            foreach (var queue in queues.Where(q => q.Id == dto.QueueId))
                                queue.OnJobRemoved(dto.JobId);
                            break;
                        case JobUpdatedNotificationDto dto:
                            foreach (var queue in queues.Where(q => q.Id == dto.QueueId))
                                queue.OnJobUpdated(dto.JobId, dto.Job, dto.OldJobStatus);
                            break;
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError($"Failed to dispatch {notification}: {e}");
                }
            }
        }
    }
}
