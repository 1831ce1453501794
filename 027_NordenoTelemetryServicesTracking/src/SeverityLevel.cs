namespace Nordeno.TelemetryServices.Tracking
{
    /// <summary>
    /// Defines the level of severity for the traces and exceptions
    /// </summary>
    public enum SeverityLevel
    {
        /// <summary>
        /// Verbose severity level
        /// </summary>
        Verbose,

        /// <summary>
        /// Information severity level
        /// </summary>
        Information,

        /// <summary>
        /// Warning severity level
        /// </summary>
        Warning,

        /// <summary>
        /// Error severity level
        /// </summary>
        Error,

        /// <summary>
        /// Critical severity level
        /// </summary>
        Critical
    }
}
