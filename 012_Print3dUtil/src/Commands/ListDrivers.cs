/*
 * Lists drivers for one queue when a queue was given, otherwise for the whole server, numbering
 * them in the order the driver setup returns. In server mode it also reads the driver setup of
 * every queue, including non-browsable ones, to mark drivers used by any queue as IN USE. It keeps
 * that queue list to turn excluded queue ids into names. Verbose output adds identity, version,
 * provider, class interfaces, and the drivers and queues a driver is disabled for.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Nordeno.Linq;
using Zendeno;
using Print3dService;

namespace Print3dUtil.Commands
{
    internal static class ListDrivers
    {
        public static void Run(CommandContext context)
        {
            //
            // Display mode/global information
            //
            DriverSetup driverSetup;
            if (context.QueueSpecified)
            {
                var queue = context.Queue;
                queue.Refresh();
                Console.WriteLine($"The list of the drivers assigned to the {queue.Name}:");
                driverSetup = context.LocalConfigurator.GetDriverSetup(queue.Id);
            }
            else
            {
                driverSetup = context.LocalConfigurator.GetDriverSetup();
                // The filter-driver warning is only shown in the server-wide view.
                if (!driverSetup.FilterDriverEnabled.Value)
                    Console.WriteLine("WARNING: The filter drivers are disabled.");
                Console.WriteLine("The list of the registered drivers:");
            }

            //
            // Gather some cross-reference info
            //
            QueueCollection allQueues = null;
            // The set stays empty in queue mode, so no driver is marked IN USE there; a driver
            // reported by several queues is stored only once.
            var usedDriverIds = new System.Collections.Generic.HashSet<Guid>();
            if (!context.QueueSpecified)
            {
                // allQueues stays null in queue mode, so excluded queue ids later print as raw
                // GUIDs.
                allQueues = new QueueCollection(context.LocalManager);
                allQueues.IncludeDetails = true;
                allQueues.IncludeNonBrowsable = true;
                allQueues.Refresh();

                foreach (var queue in allQueues)
                {
                    var info = context.LocalConfigurator.GetDriverSetup(queue.Id);
                    usedDriverIds.AddRange(info.Drivers.Select(d => d.Id));
                }
            }

            //
            // Display driver info
            //
            var allDrivers = context.LocalManager.GetDrivers().ToImmutableArray();
            // Every driver is refreshed up front so that its name and details are loaded before
            // setup entries are matched against this list.
            foreach (var driver in allDrivers)
                driver.Refresh();

            var driverNumber = 0;
            foreach (var runtimeInformation in driverSetup.Drivers)
            {
                // Each setup entry is matched to a registered driver by id; First throws if the
                // setup names a driver the manager does not return.
                var driver = allDrivers.First(d => d.Id == runtimeInformation.Id);

                // Numbering starts at 1 because the counter is incremented before it is printed.
                Console.Write($"  {++driverNumber}. ");
                Console.Write(driver.Name);

                if (usedDriverIds.Contains(driver.Id))
                    Console.Write(" (IN USE)");

                if (!runtimeInformation.Enabled)
                    Console.Write(" (DISABLED)");

                Console.WriteLine();

                if (context.IsVerbose)
                {
                    Console.WriteLine($"                  ID: {driver.Id}");
                    Console.WriteLine($"             Version: {driver.Version}");
                    Console.WriteLine($"                Date: {driver.Date.ToLongDateString()}");
                    Console.WriteLine($"            Provider: {driver.Provider}");
                    Console.WriteLine($"             ClassID: {runtimeInformation.ClassId}");
                    // Interface ids are sorted case-insensitively; the first goes on the label
                    // line, the rest are indented under it, and n/a is printed when there are
                    // none.
                    var interfaceIds = runtimeInformation.ClassInterfaceIds
                        .Select(id => id.ToString())
                        .OrderBy(id => id, StringComparer.CurrentCultureIgnoreCase)
                        .ToImmutableArray();
                    Console.WriteLine($"    ClassInterfaceID: {(interfaceIds.Any() ? interfaceIds.First().ToString() : "n/a")}");
                    foreach (var classId in interfaceIds.Skip(1))
                        Console.WriteLine($"                      {classId}");

                    // An excluded id falls back to its GUID text when no known driver or queue has
                    // that id; both lists are then merged and sorted by name.
                    var excludedDriverNames = runtimeInformation.ExcludedDriverIds
                        .Select(id => allDrivers.FirstOrDefault(d => d.Id == id)?.Name ?? id.ToString());
                    var excludedQueueNames = runtimeInformation.ExcludedQueueIds
                        .Select(id => allQueues?.FirstOrDefault(q => q.Id == id)?.Name ?? id.ToString());
                    var excludedNames = excludedDriverNames.Concat(excludedQueueNames)
                        .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                        .ToImmutableArray();
                    if (excludedNames.Any())
                    {
                        Console.WriteLine($"        Disabled for: {excludedNames.First()}");
                        foreach (var name in excludedNames.Skip(1))
                            Console.WriteLine($"                      {name}");
                    }
                }
            }
            // This check runs after the loop, so an empty setup prints only the header followed by
            // this line.
            if (!driverSetup.Drivers.Any())
                Console.WriteLine("  (no drivers)");
        }
    }
}
