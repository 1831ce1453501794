/*
 * Builds a fixed snapshot of one reported device state. Fields are copied from the service record,
 * the loaded job is wrapped, and the optional XML report is parsed into log entries and sensor
 * values. Sensors from the report's Operation values are added before the log's meters, and
 * GetSensorValues looks values up by sensor id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A state a device reported: status, the job it has loaded, its log entries and sensor values.
    /// </summary>
    public sealed class DeviceState
    {
        readonly IReadOnlyList<JobTaskLogEntry> _entries;
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        readonly List<SensorDescription> _sensors = new List<SensorDescription>();

        internal DeviceState(Queue queue, DeviceStateDto dto)
        {
            Index = dto.Order;
            TimeGenerated = dto.Timestamp.ToLocalTime();
            Status = dto.Status;
            StatusDescription = dto.Description;
            // An empty Guid means no job is loaded.
            LoadedJob = dto.LoadedJobId == Guid.Empty ? null : new Job(queue, dto.LoadedJobId);
            var report = string.IsNullOrEmpty(dto.Report) ? null : XElement.Parse(dto.Report);
            _entries = JobTaskLogEntry.Parse(report?.Element("Log"), out var meters);
            // Operation values use their name attribute as both the sensor id and the name.
            foreach (var value in report?.Elements("Operation").Elements("Value") ?? Enumerable.Empty<XElement>())
                AddSensor(new SensorDescription((string)value.Attribute("name"), (string)value.Attribute("name")), value.Value);
            // Each meter takes its latest non-null value across the log entries; for example,
            // entry values "3", null, "5" give "5".
            foreach (var meter in meters)
                AddSensor(meter, _entries.Select(e => e.GetSensorValues(new[] { meter.Id }).Single() as string).LastOrDefault(v => v != null));
        }

        void AddSensor(SensorDescription sensor, string value)
        {
            // The first value for an id wins, so an Operation value hides a meter with the same
            // id. Sensors that lack an id or a value are left out.
            if (sensor.Id == null || value == null || _values.ContainsKey(sensor.Id))
                return;
            _sensors.Add(sensor);
            _values.Add(sensor.Id, value);
        }

        public uint Index { get; }

        public DateTime TimeGenerated { get; }

        public DeviceStatus Status { get; }

        public string StatusDescription { get; }

        /// <summary>
        /// Gets the job loaded into the device, or <c>null</c>.
        /// </summary>
        public Job LoadedJob { get; }

        public IEnumerable<JobTaskLogEntry> GetLogEntries() => _entries;

        public IEnumerable<SensorDescription> GetSensors() => _sensors;

        public IEnumerable<object> GetSensorValues(IEnumerable<string> sensorIds) =>
            sensorIds.Select(id => _values.TryGetValue(id, out var value) ? value : null).ToArray();
    }
}
