namespace Nordeno.TelemetryServices.Tracking
{
    /// <summary>
    /// Defines the scope, or lifetime, of a telemetry session
    /// </summary>
    public enum TelemetrySessionScope
    {
        /// <summary>
        /// The session will we tracked in the telemetry for all of the operations performed by the current process
        /// </summary>
        Process,

        /// <summary>
        /// The session will we tracked in the telemetry for all of the operations performed by the current application domain
        /// </summary>
        AppDomain,

        /// <summary>
        /// The session will we tracked in the telemetry for all of the operations performed by the current object instance
        /// </summary>
        Instance, 

        /// <summary>
        /// The session will we tracked in the telemetry for all of the operations performed during its lifetime
        /// </summary>
        Custom
    }
}
