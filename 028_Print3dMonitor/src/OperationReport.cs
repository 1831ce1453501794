using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zendeno;

namespace Print3d.Reporting
{
    /// <summary>
    ///   The report of a job task's operation as the client reads it:
    ///   <c>&lt;Operation description="..." progress="0.5"&gt;&lt;Value name="..."&gt;...&lt;/Value&gt;&lt;/Operation&gt;</c>.
    /// </summary>
    internal sealed class OperationReport
    {
        private readonly XElement _element;

        private OperationReport(XElement element)
        {
            _element = element;
        }

        public static OperationReport FromXmlContents(string xml)
        {
            return new OperationReport(XElement.Parse(xml));
        }

        /// <summary>
        ///   Gets the values the report has of the known sensors.
        /// </summary>
        public IEnumerable<Tuple<SensorDescription, object>> GetSensorValues(IDictionary<string, SensorDescription> knownSensors)
        {
            foreach (var value in _element.Elements("Value"))
            {
                SensorDescription sensor;
                if (knownSensors.TryGetValue((string)value.Attribute("name") ?? string.Empty, out sensor))
                    yield return Tuple.Create(sensor, (object)value.Value);
            }
        }
    }
}
