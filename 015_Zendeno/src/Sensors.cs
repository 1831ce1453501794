using System.Collections.Generic;
using System.Linq;

namespace Zendeno
{
    /// <summary>
    /// The sensors of a queue's jobs.
    /// </summary>
    public static class Sensors
    {
        /// <summary>
        /// Gets the descriptions of the sensors the queue's device reports (the values of its print and the meters of its log).
        /// </summary>
        public static IEnumerable<SensorDescription> LoadDescriptions(Queue queue) =>
            queue.GetDeviceMonitor().GetDeviceState()?.GetSensors() ?? Enumerable.Empty<SensorDescription>();
    }
}
