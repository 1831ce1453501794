namespace Zendeno.Drivers
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The event.
    /// </summary>
    public abstract class Event
    {
        /// <summary>
        /// Gets or sets a value indicating whether to wait for event completion.
        /// </summary>
        public abstract bool WaitForCompletion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to notify all drivers.
        /// </summary>
        public abstract bool NotifyAll { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to notify self driver.
        /// </summary>
        public abstract bool NotifySelf { get; set; }

        /// <summary>
        /// Gets or sets an event error policy.
        /// </summary>
        public abstract EventErrorPolicy ErrorPolicy { get; set; }

        /// <summary>
        /// Notifies target driver instances.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Returns if event was handled at least by one driver.</returns>
        public abstract Task<bool> NotifyAsync(CancellationToken cancellationToken);
    }
}
