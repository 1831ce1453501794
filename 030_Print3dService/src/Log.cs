using System;
using System.Xml.Serialization;

namespace Print3d.Schemas
{
    /// <summary>
    /// A log with the definitions of the meters its entries report.
    /// </summary>
    public sealed class Log
    {
        public MeterDefinitions Meters { get; set; }

        public LogEntries Entries { get; set; }
    }

    public sealed class LogEntries
    {
        [XmlAttribute]
        public string count { get; set; }

        [XmlElement]
        public LogEntry[] Entry { get; set; }
    }

    public sealed class LogEntry
    {
        [XmlAttribute]
        public DateTime time { get; set; }

        [XmlAttribute]
        public LogEntryType type { get; set; }

        [XmlAttribute]
        public string source { get; set; }

        public string message { get; set; }

        /// <summary>Gets or sets the meter values at the time of the entry.</summary>
        public MeterValues Meters { get; set; }
    }

    public enum LogEntryType
    {
        Normal,
        Error,
    }
}
