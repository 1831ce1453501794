namespace Nordeno.TelemetryServices.Tracking
{
    /// <summary>
    /// Represents options for how to determine the intrumentation key
    /// </summary>
    public enum InstrumentationKeySource
    {
        /// <summary>
        /// Instrumentation key will be loaded from apllication configuration
        /// </summary>
        LoadFromConfiguration,

        /// <summary>
        /// Custom instrumentation key will be used (which you need to provide)
        /// </summary>
        UseCustom,

        /// <summary>
        /// Telemetry won't be send at all
        /// </summary>
        DoNotSendTelemetry
    }
}
