namespace DriverWrapperContracts
{
    /// <summary>
    /// Shared by driver and monitor contexts, so either wrapper can raise events.
    /// </summary>
    public interface INotifyEvent
    {
        /// <summary>
        /// Notifies a single driver or monitor instances about occured event.
        /// </summary>
        /// <param name="request">request which represents an event</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="request"/> is a <see langword="null"/>.</exception>
        /// <returns>An event response</returns>
        NotifyEventResponse NotifyEvent(NotifyEventRequest request);
    }
}
