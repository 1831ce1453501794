namespace Zendeno.Drivers
{
    using System;

    /// <summary>
    /// Device state changed event arguments.
    /// </summary>
    public sealed class DeviceStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the device state.
        /// </summary>
        public string XmlReport { get; set; }
    }
}
