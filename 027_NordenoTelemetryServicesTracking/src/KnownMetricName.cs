/*
 * Defines internal metric names as string constants, each value matching its field name.
 */
namespace Nordeno.TelemetryServices.Tracking
{
    internal static class KnownMetricName
    {
        public const string CpuCount = "CpuCount";
        public const string StorageSpace = "StorageSpace";
        public const string RamInstalled = "RamInstalled";
    }
}
