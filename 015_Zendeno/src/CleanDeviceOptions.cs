using System.Collections.Generic;

namespace Zendeno
{
    public sealed class CleanDeviceOptions
    {
        /// <summary>
        /// Gets or sets the jobs to clean from the device.
        /// </summary>
        public IEnumerable<Job> Jobs { get; set; }
    }
}
