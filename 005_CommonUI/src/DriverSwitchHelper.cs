using System;
using System.Collections.Generic;
using System.Linq;
using Zendeno;

namespace CommonUI
{
    /// <summary>
    /// Switches the driver assigned to a queue.
    /// </summary>
    public static class DriverSwitchHelper
    {
        /// <summary>
        /// Switches the driver for a queue.
        /// </summary>
        /// <param name="queueId">
        /// The ID of the queue to switch.
        /// </param>
        /// <param name="newDriverId">
        /// <para>The ID of the new driver.</para>
        /// 
        /// <para>This is <see cref="Guid.Empty"/> if no driver should be assigned to the queue.</para>
        /// </param>
        /// <param name="options">
        /// The options for this operation.
        /// </param>
        /// <returns>
        /// <para><see langword="true"/> on success.</para>
        /// 
        /// <para><see langword="false"/> if the switch was cancelled.</para>
        /// </returns>
        public static bool Switch(Guid queueId, Guid newDriverId, DriverSwitchOptions options)
        {
            // The manager is created before the try so that the finally block disconnects it on
            // every path, including the early return.
            var manager = new Zendeno.Manager(options.View.ServerHost, options.View.ServerPort);
            try
            {
                var queue = new Zendeno.Queue(manager, queueId);
                queue.Refresh();

                var oldDriver = queue.Driver;
                // A queue with no driver counts as Guid.Empty, so asking for "no driver" on a
                // driverless queue returns true without further calls.
                if ((oldDriver?.Id ?? Guid.Empty) == newDriverId)
                {
                    // The queue is already using the new driver, no action needed
                    return true;
                }

                Driver newDriver = null;
                if (newDriverId != Guid.Empty)
                {
                    // First throws InvalidOperationException when the server lists no driver with
                    // this ID.
                    newDriver = manager.GetDrivers().First(d => d.Id == newDriverId);
                    newDriver.Refresh();
                }

                return SwitchCore(queue, oldDriver, newDriver, options);
            }
            finally
            {
                manager.Disconnect();
            }
        }

        private static bool SwitchCore(Queue queue, Driver oldDriver, Driver newDriver, 
                                       DriverSwitchOptions options)
        {
            // Telemetry is recorded before the driver hook runs, so switches the hook later
            // cancels are tracked too.
            if (options.View.Telemetry.IsEnabled)
            {
                options.View.Telemetry.Tracker.TrackEvent("SwitchDriver",
                                                          new Dictionary<string, string>
                                                          {
                                                              {"FromDriverId", (oldDriver?.Id ?? Guid.Empty).ToString()},
                                                              {"ToDriverId", (newDriver?.Id ?? Guid.Empty).ToString()},
                                                          });
            }

            // Clearing the driver has no driver hook to consult, so it cannot be cancelled.
            if (newDriver == null)
            {
                return true;
            }

            var newUserDriver = UserDriverWrapperClient.LoadInQueueScope(newDriver, options.View.ServerHost, 
                                                                         options.View.ServerPort, queue);

            // A driver without a switch hook accepts the switch unconditionally.
            if (!newUserDriver.HasSwitchDriver)
            {
                return true;
            }
            
            var context = new DriverSwitchContextImpl(queue, options.View.WindowHandle);
            
            newUserDriver.SwitchDriver(context);

            // Setting Cancel in the driver's hook is the only way Switch returns false.
            return !context.Cancel;
        }
    }
}
