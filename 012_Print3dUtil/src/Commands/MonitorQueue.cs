/*
 * Prints a running log of one queue's device state and property changes, either until a key is
 * pressed or, when output is redirected, with no end. Run prints an initial snapshot first. It
 * then attaches handlers to the queue's Updated event and the monitor's DeviceStateChanged event,
 * and detaches them in a finally block. Static fields keep the context and the last state, sensor
 * values and properties reported. Each report compares against these, so it shows only what
 * differs from the one before. The handlers write through _context, so it must be set before they
 * are attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Nordeno.Collections.Generic;
using Nordeno.Linq;
using Zendeno;

namespace Print3dUtil.Commands
{
    internal static class MonitorQueue
    {
        const string Tab = "  ";

        static CommandContext _context;
        /// <summary>
        /// This flag separates "nothing reported yet" from "the last state was null". Because of
        /// it, the first dump with a state always prints its status.
        /// </summary>
        static bool _lastDeviceStateValid = false;
        static DeviceState _lastDeviceState;
        /// <summary>
        /// Snapshots are keyed by name with ordinal ordering, so added, updated and removed entries
        /// print in sorted name order.
        /// </summary>
        static SortedDictionary<string, object> _lastProperties = new SortedDictionary<string, object>(StringComparer.Ordinal);
        static SortedDictionary<string, object> _lastSensors = new SortedDictionary<string, object>(StringComparer.Ordinal);

        static void DumpDeviceState(DeviceState deviceState)
        {
            var now = DateTime.Now;

            var text = new StringBuilder();
            if (deviceState != null)
                text.AppendLine($"{DateTime.Now.ToString("s")} Updated device state #{deviceState.Index} at {deviceState.TimeGenerated.ToString("s")}:");
            else
                text.AppendLine(DateTime.Now.ToString("s") + " No device state");

            // The status line is printed only when the status or its description changed, or when
            // a state appeared after none. For example, two states that are both Printing with the
            // same description produce no status line.
            if (!_lastDeviceStateValid || (_lastDeviceState != null) != (deviceState != null) || _lastDeviceState?.Status != deviceState?.Status || _lastDeviceState?.StatusDescription != deviceState?.StatusDescription)
                if (deviceState != null)
                    text.AppendLine($"{Tab}Status: {deviceState.Status} ({deviceState.StatusDescription})");

            if (deviceState != null)
            {
                // The job line is printed when the loaded job id changes, including to or from no
                // job. On the first dump with no job loaded, both sides are null and nothing is
                // printed.
                if (_lastDeviceState?.LoadedJob?.Id != deviceState.LoadedJob?.Id)
                {
                    text.Append($"{Tab}Job: ");
                    var job = deviceState.LoadedJob;
                    if (job == null)
                        text.Append("n/a");
                    else
                    {
                        // If refreshing the job throws, its id is printed instead of its name.
                        try
                        {
                            job.Refresh();
                            text.Append(job.Name);
                        }
                        catch (Exception)
                        {
                            text.Append(job.Id);
                        }
                    }
                    text.AppendLine();
                }

                // Every log entry the state returns is printed on each dump. No filtering against
                // earlier dumps happens here.
                foreach (var i in deviceState.GetLogEntries())
                    text.AppendLine($"{Tab}{i.Time.ToString("s")} {i.Type} {i.Message}");

                var sensors = deviceState.GetSensors().Select(s => s.Id).ToArray();
                // Zip pairs each value with the id at the same position, so values are taken in
                // the order the ids were requested.
                var values = deviceState.GetSensorValues(sensors).Zip(sensors, (value, id) => new { Id = id, Value = (object)value }).ToSortedDictionary(i => i.Id, i => i.Value, StringComparer.Ordinal);
                IEnumerable<string> added, updated, removed;
                // The sensor section and the snapshot update happen only when some key was added,
                // changed or dropped.
                if (!ComparerEx.AreEqual(_lastSensors, values, out added, out updated, out removed))
                {
                    text.AppendLine($"{Tab}Sensors:");
                    foreach (var i in added)
                    {
                        var value = values[i];
                        text.AppendLine($"{Tab}{Tab}+ {i}={value} ({value.GetType()})");
                    }
                    foreach (var i in updated)
                    {
                        var value = values[i];
                        text.AppendLine($"{Tab}{Tab}* {i}={value} ({value.GetType()})");
                    }
                    foreach (var i in removed)
                    {
                        // Removed sensors are absent from the new values, so their last value is
                        // read from the previous snapshot.
                        var value = _lastSensors[i];
                        text.AppendLine($"{Tab}{Tab}- {i}={value} ({value.GetType()})");
                    }
                    _lastSensors = values;
                }
            }

            _context.Write(text.ToString());
            // Stored after printing, so the next dump compares against this state.
            _lastDeviceState = deviceState;
            _lastDeviceStateValid = true;
        }

        static void HandleDeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            DumpDeviceState(e.DeviceState);
        }

        static void HandleQueueUpdated(object sender, QueueEventArgs e)
        {
            // Properties use the same diff-and-replace scheme as sensors. Nothing is written when
            // they are unchanged.
            var properties = e.Queue.Properties.ToSortedDictionary(p => p.Name, p => (object)p.Value, StringComparer.Ordinal);
            if (!ComparerEx.AreEqual(_lastProperties, properties, out var added, out var updated, out var removed))
            {
                var text = new StringBuilder();

                text.AppendLine($"{DateTime.Now.ToString("s")} Updated properties:");
                foreach (var i in added)
                    text.AppendLine($"{Tab}+ {i}={properties[i]}");
                foreach (var i in updated)
                    text.AppendLine($"{Tab}* {i}={properties[i]}");
                foreach (var i in removed)
                    text.AppendLine($"{Tab}- {i}={_lastProperties[i]}");

                _context.Write(text.ToString());
                _lastProperties = properties;
            }
        }

        public static void Run(CommandContext context)
        {
            var queue = context.Queue;
            queue.Refresh();
            context.WriteLine($"Monitoring {queue.Name} (press any key to abort):");

            var monitor = queue.GetDeviceMonitor();

            // Set before the initial dump and the event subscriptions, because both write through
            // this context.
            _context = context;

            // The initial dump fixes the baseline that later changes are compared against.
            DumpDeviceState(monitor.GetDeviceState());

            queue.Updated += HandleQueueUpdated;
            monitor.DeviceStateChanged += HandleDeviceStateChanged;
            try
            {
                // With output redirected, the thread sleeps forever instead of waiting for a key,
                // so monitoring ends only when the process stops.
                if (Console.IsOutputRedirected)
                    Thread.Sleep(Timeout.Infinite);
                else
                    Console.ReadKey(true);
            }
            finally
            {
                // Detaching in finally removes the handlers even if the wait throws.
                queue.Updated -= HandleQueueUpdated;
                monitor.DeviceStateChanged -= HandleDeviceStateChanged;
            }

            _context = null;
        }
    }
}
