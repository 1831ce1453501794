/*
 * Bundles one device snapshot: the parsed status record, the full report, any print operation
 * report, and the upload id and job found loaded on the device.
 */
using System.Globalization;
using Print3d.Reporting;

namespace Print3dService
{
    internal struct DeviceState
    {
        public DeviceStateDto    DeviceStateDto       { get; set; }
        public DeviceStateReport DeviceStateReport    { get; set; }
        public OperationReport   PrintOperationReport { get; set; }
        public string            LoadedUploadId       { get; set; }
        public Job               LoadedJob            { get; set; }

        public override string ToString()
        {
            // Uses the invariant culture so the order and timestamp render the same under any
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "\"{0}\" (#{1} at {2})", DeviceStateDto.Status, DeviceStateDto.Order, DeviceStateDto.Timestamp);
        }
    }
}
