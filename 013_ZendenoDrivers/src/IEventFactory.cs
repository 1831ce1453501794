namespace Zendeno.Drivers
{
    using System;

    /// <summary>
    /// Event factory interface that creates <see cref="Event"/> instance by event type.
    /// </summary>
    public interface IEventFactory
    {
        /// <summary>
        /// Creates an event instance by event type.
        /// </summary>
        /// <param name="eventType">The type of event instance.</param>
        /// <returns>Returns <see cref="Event"/> instance of type defined by <paramref name="eventType"/>.</returns>
        Event CreateEvent(Type eventType);
    }
}
