using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Zendeno
{
    /// <summary>
    /// An entry of a job task's log or of a device state, with the sensor values at its time.
    /// </summary>
    public sealed class JobTaskLogEntry
    {
        readonly IReadOnlyList<SensorDescription> _sensors;
        readonly Dictionary<string, string> _values;

        internal JobTaskLogEntry(int index, XElement entry, IReadOnlyList<SensorDescription> sensors)
        {
            Index = index;
            var time = (string)entry.Attribute("time");
            Time = time != null ? XmlConvert.ToDateTime(time, XmlDateTimeSerializationMode.Local) : DateTime.MinValue;
            switch ((string)entry.Attribute("type"))
            {
                case "Error":
                    Type = JobTaskLogEntryType.Error;
                    break;
                case "Warning":
                    Type = JobTaskLogEntryType.Warning;
                    break;
                default:
                    Type = JobTaskLogEntryType.Information;
                    break;
            }
            Message = (string)entry.Elements().FirstOrDefault(e => e.Name.LocalName == "message") ?? string.Empty;
            _sensors = sensors;
            _values = entry.Elements().Where(e => e.Name.LocalName == "Meters").Elements().Where(e => e.Name.LocalName == "Value")
                .GroupBy(e => (string)e.Attribute("meter")).ToDictionary(g => g.Key, g => g.Last().Value);
        }

        public int Index { get; }

        public DateTime Time { get; }

        public JobTaskLogEntryType Type { get; }

        public string Message { get; }

        /// <summary>
        /// Gets the sensors this entry has values of.
        /// </summary>
        public IEnumerable<SensorDescription> GetSensors() =>
            _values.Keys.Select(id => _sensors.FirstOrDefault(s => s.Id == id) ?? new SensorDescription(id, id)).ToArray();

        /// <summary>
        /// Gets the values of the given sensors, <c>null</c> for those without a value.
        /// </summary>
        public IEnumerable<object> GetSensorValues(IEnumerable<string> sensorIds) =>
            sensorIds.Select(id => _values.TryGetValue(id, out var value) ? value : null).ToArray();

        /// <summary>
        /// Reads the sensor definitions and the entries of a log in its XML form.
        /// </summary>
        internal static IReadOnlyList<JobTaskLogEntry> Parse(XElement log, out IReadOnlyList<SensorDescription> sensors)
        {
            if (log == null)
            {
                sensors = Array.Empty<SensorDescription>();
                return Array.Empty<JobTaskLogEntry>();
            }
            var definitions = log.Elements().Where(e => e.Name.LocalName == "Meters").Elements().Where(e => e.Name.LocalName == "Meter")
                .Select(e => new SensorDescription((string)e.Attribute("id"), (string)e.Attribute("name"))).ToArray();
            sensors = definitions;
            return log.Elements().Where(e => e.Name.LocalName == "Entries").Elements().Where(e => e.Name.LocalName == "Entry")
                .Select((e, i) => new JobTaskLogEntry(i, e, definitions)).ToArray();
        }
    }
}
