/*
 * Defines an internal property name as a string constant matching its field name.
 */
namespace Nordeno.TelemetryServices.Tracking
{
    internal static class KnownPropertyName
    {
        public const string OSVersion = "OSVersion";
    }
}
