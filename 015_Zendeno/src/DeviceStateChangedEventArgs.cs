/*
 * Carries the device state that a device state change event reports to its handlers.
 */
using System;

namespace Zendeno
{
    public sealed class DeviceStateChangedEventArgs : EventArgs
    {
        public DeviceStateChangedEventArgs(DeviceState deviceState)
        {
            DeviceState = deviceState;
        }

        public DeviceState DeviceState { get; }
    }
}
