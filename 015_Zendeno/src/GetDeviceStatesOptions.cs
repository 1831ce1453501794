using System;

namespace Zendeno
{
    /// <summary>
    /// Limits the device states read; the default reads all.
    /// </summary>
    public struct GetDeviceStatesOptions
    {
        public int MaxAmount { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public int? StartIndex { get; set; }

        public int? EndIndex { get; set; }
    }
}
