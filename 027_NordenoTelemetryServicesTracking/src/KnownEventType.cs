/*
 * Defines an internal event type name as one string constant.
 */
namespace Nordeno.TelemetryServices.Tracking
{
    internal static class KnownEventType
    {
        public const string EnvironmentInformation = "EnvironmentInformation";
    }
}
