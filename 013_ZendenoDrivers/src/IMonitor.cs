namespace Zendeno.Drivers
{
    /// <summary>
    /// The device monitoring interface.
    /// </summary>
    public interface IMonitor
    {
        /// <summary>
        /// Begin execution, using supplied context.
        /// </summary>
        /// <param name="context">The context.</param>
        void ExecuteOperation(IOperationContext context);

        /// <summary>
        /// Raised when device state changed.
        /// </summary>
        event DeviceStateChangedEventHandler DeviceStateChanged;
    }
}
