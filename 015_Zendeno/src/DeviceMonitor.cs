using System;

namespace Zendeno
{
    /// <summary>
    /// Follows the device state of a queue's printer.
    /// </summary>
    public sealed class DeviceMonitor
    {
        readonly Queue _queue;

        internal DeviceMonitor(Queue queue)
        {
            _queue = queue;
            queue.DeviceStateChanged += (sender, e) => DeviceStateChanged?.Invoke(this, e);
        }

        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        /// <summary>
        /// Gets the current device state, or <c>null</c> when the device reported none.
        /// </summary>
        public DeviceState GetDeviceState()
        {
            _queue.Refresh();
            var dto = _queue.LastDeviceState;
            return dto == null ? null : new DeviceState(_queue, dto);
        }
    }
}
