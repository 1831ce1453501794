using System;

namespace Print3dService
{
    /// <summary>
    /// Persistent device state recorded for a job; the index and the status are in the file name.
    /// </summary>
    public sealed class DeviceStateRecordPO
    {
        public DateTime Timestamp { get; set; }

        public string Description { get; set; }

        /// <summary>Gets or sets the XML device state report.</summary>
        public string Report { get; set; }
    }
}
