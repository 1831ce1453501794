using System.Collections.Generic;
using System.Linq;

namespace Zendeno
{
    /// <summary>
    /// The print information of a print task: the device's log of the print.
    /// </summary>
    public sealed class JobPrintTaskLog : JobTaskLog
    {
        internal JobPrintTaskLog(bool? available, bool? complete, string log)
            : base(available, complete, log)
        {
        }

        /// <summary>
        /// Gets the indexes of the layers the log reports as printed.
        /// </summary>
        public IEnumerable<int> GetPrintedLayers()
        {
#pragma warning disable 618
            var layerSensor = new[] { KnownSensors.CurrentLayerIndex };
#pragma warning restore 618
            return GetLogEntries().Select(e => e.GetSensorValues(layerSensor).Single() as string)
                .Where(v => int.TryParse(v, out _)).Select(int.Parse).Distinct().OrderBy(i => i).ToArray();
        }
    }
}
