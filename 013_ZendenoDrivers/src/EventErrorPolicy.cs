namespace Zendeno.Drivers
{
    /// <summary>
    /// Event error policy.
    /// </summary>
    public enum EventErrorPolicy
    {
        /// <summary>
        /// Ignores an exception from failed driver and continues.
        /// </summary>
        Ignore = 2,

        /// <summary>
        /// Raises an exception from failed driver and cancels other drivers if not finished yet.
        /// </summary>
        FailFast = 0,

        /// <summary>
        /// Raises an exception from failed driver and continues without cancellation.
        /// </summary>
        Fail = 1,
    }
}
