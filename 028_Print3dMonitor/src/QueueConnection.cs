/*
 * Manages a single connection to a queue on the server named by the view's host and port, and
 * relays events from the queue, its device monitor and the manager through its own events.
 * TryConnect first drops any earlier connection, then loads the queue identified by the static
 * QueueId. Only after that succeeds does it subscribe to events and keep the queue and monitor.
 * Dispose and each new attempt both go through Disconnect.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Zendeno;
using Print3dViewModel;

namespace Print3dMonitor
{
    internal sealed class QueueConnection : IDisposable
    {
        private readonly IView _view;
        private Manager _manager;
        private Queue _queue;
        private DeviceMonitor _deviceMonitor;

        /// <summary>
        /// Static, so every instance shares it, and it must be set before TryConnect.
        /// </summary>
        public static Guid QueueId { get; set; }

        public QueueConnection(IView view)
        {
            _view = view;
        }

        public Queue TryConnect()
        {
            Disconnect();

            _manager = new Manager(_view.ServerHost, _view.ServerPort);

            var queue = new Queue(_manager, QueueId);

            try
            {
                // A KeyNotFoundException from Refresh means no queue with QueueId exists, and the
                // attempt returns null.
                queue.Refresh();
            }
            catch (System.Collections.Generic.KeyNotFoundException e) // when queue wasn't found on the server
            {
                Trace.TraceWarning(e.ToString());
                return null;
            }

            // Handlers are attached only after Refresh succeeds, so a failed attempt leaves no
            // subscriptions on the queue.
            queue.Removed += (sender, args) => QueueRemoved();
            queue.JobAdded += (sender, args) => JobAdded(args.Job);
            queue.JobRemoved += (sender, args) => JobRemoved(args.Job);
            queue.JobUpdated += (sender, args) => JobUpdated(args.Job);
            queue.Updated += (sender, args) => QueueUpdated(args.Queue);

            _queue = queue;
            _deviceMonitor = queue.GetDeviceMonitor();

            _deviceMonitor.DeviceStateChanged += (sender, args) => DeviceStateChanged(args.DeviceState);

            _manager.ConnectionLost += (sender, args) => ConnectionLost();

            return queue;
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void Disconnect()
        {
            // Null-conditional because the first TryConnect calls Disconnect before any manager
            // exists.
            _manager?.Disconnect();
            _manager = null;
            _queue = null;
            _deviceMonitor = null;
        }

        public event Action<Queue> QueueUpdated;
        public event Action QueueRemoved;
        public event Action<Job> JobAdded;
        public event Action<Job> JobRemoved;
        public event Action<Job> JobUpdated;
        public event Action<DeviceState> DeviceStateChanged;
        public event Action ConnectionLost;
    }
}
