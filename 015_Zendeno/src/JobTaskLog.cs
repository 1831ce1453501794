/*
 * Holds a task log parsed from its XML text, with availability and completion as three-valued
 * flags.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Zendeno
{
    /// <summary>
    /// The log of a job task as far as the service has it.
    /// </summary>
    public class JobTaskLog
    {
        readonly IReadOnlyList<JobTaskLogEntry> _entries;
        readonly IReadOnlyList<SensorDescription> _sensors;

        internal JobTaskLog(bool? available, bool? complete, string log)
        {
            Available = ToYesNoPending(available);
            Complete = ToYesNoPending(complete);
            // An empty or missing log gives no entries and no sensors.
            _entries = JobTaskLogEntry.Parse(string.IsNullOrEmpty(log) ? null : XElement.Parse(log), out _sensors);
        }

        /// <summary>
        /// Null means the service doesn't know yet and maps to Pending; true and false map to Yes
        /// and No.
        /// </summary>
        internal static YesNoPending ToYesNoPending(bool? value) =>
            value == null ? YesNoPending.Pending : value.Value ? YesNoPending.Yes : YesNoPending.No;

        public YesNoPending Available { get; }

        public YesNoPending Complete { get; }

        public IEnumerable<JobTaskLogEntry> GetLogEntries() => _entries;

        public IEnumerable<SensorDescription> GetSensors() => _sensors;
    }
}
