/*
 * Builds up a list of driver-setup commands through chained calls and sends them all in a single
 * UpdateDriverParameters request through the Configurator it was created with. Each public method
 * appends at most one command and returns the same instance, so calls can be chained. Commit
 * copies the list into an array and passes it, with the wait flag, cancellation token and timeout,
 * to UpdateDriverSetup. Commit does not clear the list, so a second Commit sends the same commands
 * again.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Print3dService
{
    /// <summary>
    /// Collects changes of the driver setup (driver assignments, filter drivers) and sends them to the service in one request.
    /// </summary>
    public sealed class DriverSetupUpdater
    {
        readonly Configurator _configurator;
        /// <summary>
        /// Commands keep the order in which they were added, and the request carries them in that
        /// order.
        /// </summary>
        readonly List<UpdateDriverParameters.Command> _commands = new List<UpdateDriverParameters.Command>();

        internal DriverSetupUpdater(Configurator configurator)
        {
            _configurator = configurator;
        }

        /// <summary>
        /// ToArray returns a copy, so commands added after a read do not show up in a request
        /// already built.
        /// </summary>
        internal UpdateDriverParameters.Command[] Commands => _commands.ToArray();

        public DriverSetupUpdater AssignDriverToQueue(Guid queueId, params Guid[] driverIds) =>
            AssignDriver(true, queueId, driverIds);

        public DriverSetupUpdater UnassignDriverFromQueue(Guid queueId, params Guid[] driverIds) =>
            AssignDriver(false, queueId, driverIds);

        /// <summary>
        /// Enables the given filter drivers, or with no ids the filter drivers as a whole.
        /// </summary>
        public DriverSetupUpdater EnableFilterDriver(params Guid[] filterDriverIds) =>
            EnableFilterDriver(true, filterDriverIds);

        public DriverSetupUpdater DisableFilterDriver(params Guid[] filterDriverIds) =>
            EnableFilterDriver(false, filterDriverIds);

        /// <summary>
        /// Unlike the queue assignment, an empty driverIds array still adds a command here.
        /// </summary>
        public DriverSetupUpdater EnableFilterDriverForDriver(Guid filterDriverId, params Guid[] driverIds) =>
            Add(new UpdateDriverParameters.EnableFilterDriverForDriver { Enable = true, FilterDriverId = filterDriverId, DriverIds = driverIds });

        public DriverSetupUpdater DisableFilterDriverForDriver(Guid filterDriverId, params Guid[] driverIds) =>
            Add(new UpdateDriverParameters.EnableFilterDriverForDriver { Enable = false, FilterDriverId = filterDriverId, DriverIds = driverIds });

        public DriverSetupUpdater EnableFilterDriverForQueue(Guid filterDriverId, params Guid[] queueIds) =>
            Add(new UpdateDriverParameters.EnableFilterDriverForQueue { Enable = true, FilterDriverId = filterDriverId, QueueIds = queueIds });

        public DriverSetupUpdater DisableFilterDriverForQueue(Guid filterDriverId, params Guid[] queueIds) =>
            Add(new UpdateDriverParameters.EnableFilterDriverForQueue { Enable = false, FilterDriverId = filterDriverId, QueueIds = queueIds });

        public void Commit(bool waitForCompletion = false, CancellationToken cancellationToken = default(CancellationToken), TimeSpan? timeout = null)
        {
            var request = new UpdateDriverParameters { Commands = Commands, WaitForCompletion = waitForCompletion };
            _configurator.UpdateDriverSetup(request, cancellationToken, timeout);
        }

        DriverSetupUpdater AssignDriver(bool assign, Guid queueId, Guid[] driverIds)
        {
            // A null or empty id list adds no command. For example, AssignDriverToQueue(q) with no
            // driver ids leaves the list unchanged.
            if (driverIds == null || driverIds.Length == 0)
            {
                return this;
            }

            return Add(new UpdateDriverParameters.AssignDriver { Assign = assign, QueueId = queueId, DriverIds = driverIds });
        }

        /// <summary>
        /// filterDriverIds must not be null, because its Length is read. An empty array becomes
        /// null in the command, which stands for the filter drivers as a whole.
        /// </summary>
        DriverSetupUpdater EnableFilterDriver(bool enable, Guid[] filterDriverIds) =>
            Add(new UpdateDriverParameters.EnableFilterDriver { Enable = enable, DriverIds = filterDriverIds.Length > 0 ? filterDriverIds : null });

        DriverSetupUpdater Add(UpdateDriverParameters.Command command)
        {
            _commands.Add(command);
            return this;
        }
    }
}
