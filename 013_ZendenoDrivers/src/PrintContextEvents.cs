namespace Zendeno.Drivers
{
    /// <summary>
    /// The print context events.
    /// </summary>
    public abstract class PrintContextEvents
    {
        /// <summary>
        /// Notifies that the attachments state has been changed.
        /// </summary>
        /// <param name="state">The state.</param>
        public abstract void NotifyAttachmentsStateChanged(PrintAttachmentsState state);

        /// <summary>
        /// Notifies information state has been changed.
        /// </summary>
        /// <param name="state">The state.</param>
        public abstract void NotifyInformationStateChanged(PrintInformationState state);
    }
}
