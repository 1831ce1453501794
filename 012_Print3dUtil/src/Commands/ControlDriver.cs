/*
 * Starts, stops, restarts, enables or disables drivers through the context's local configurator.
 * Start and stop pass a queue id and a driver id to the configurator, using Guid.Empty for
 * whichever was not specified. They throw before calling it if neither was specified. Restart is
 * stop followed by start with the same context. Enabling and disabling collect changes on a
 * driver-setup updater, and those changes are applied only by the final Commit.
 */
using System;
using System.Linq;
using Zendeno;
using Print3dManager;
using Print3dMonitor;
using Print3dService;

namespace Print3dUtil.Commands
{
    internal static class ControlDriver
    {
        public static void StartDriver(CommandContext context)
        {
            // When both a queue and a driver are specified, only the queue message is printed, but
            // both ids are still passed below.
            if (context.QueueSpecified)
                Console.WriteLine("Starting driver for queue '{0}'...", context.Queue.Name);
            else if (context.DriverSpecified)
                Console.WriteLine("Starting driver '{0}' for all dependent queues...", context.Drivers.Single().Name);
            else
                throw new InvalidOperationException("Neither queue nor driver was specified.");
            context.LocalConfigurator.StartDriver(context.QueueSpecified ? context.Queue.Id : Guid.Empty, context.DriverSpecified ? context.Drivers.Single().Id : Guid.Empty);
            Console.WriteLine("Started driver.");
        }

        public static void StopDriver(CommandContext context)
        {
            if (context.QueueSpecified)
                Console.WriteLine("Stopping driver for queue '{0}'...", context.Queue.Name);
            else if (context.DriverSpecified)
                Console.WriteLine("Stopping driver '{0}' for all dependent queues...", context.Drivers.Single().Name);
            else
                throw new InvalidOperationException("Neither queue nor driver was specified.");
            context.LocalConfigurator.StopDriver(context.QueueSpecified ? context.Queue.Id : Guid.Empty, context.DriverSpecified ? context.Drivers.Single().Id : Guid.Empty);
            Console.WriteLine("Stopped driver.");
        }

        public static void RestartDriver(CommandContext context)
        {
            // If stopping throws, starting is never attempted.
            StopDriver(context);
            StartDriver(context);
        }

        public static void EnableDriver(CommandContext context, bool enable)
        {
            var updater = context.LocalConfigurator.UpdateDriverSetup();
            if (context.DriverSpecified)
            {
                if (context.Drivers.Count() > 1)
                    throw new InvalidOperationException("Expected a single driver."); // should never happen given command line parser logic
                var driver = context.Drivers.Single().Id;
                // A queue together with a driver limits the change to that one queue. A driver
                // alone changes it for every queue.
                if (context.QueueSpecified)
                {
                    if (enable)
                        updater.EnableFilterDriverForQueue(driver, new[] { context.Queue.Id });
                    else
                        updater.DisableFilterDriverForQueue(driver, new[] { context.Queue.Id });
                }
                else
                {
                    if (enable)
                        updater.EnableFilterDriver(new[] { driver });
                    else
                        updater.DisableFilterDriver(new[] { driver });
                }
            }
            else
            {
                // With no driver given, the parameterless overloads are used and any specified
                // queue is ignored.
                if (enable)
                    updater.EnableFilterDriver();
                else
                    updater.DisableFilterDriver();
            }
            // Nothing collected on the updater is applied before this call. WaitForCompletion is
            // passed through.
            updater.Commit(context.WaitForCompletion);
        }
    }
}
