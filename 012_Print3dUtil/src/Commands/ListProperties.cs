/*
 * Refreshes the selected queue and prints each of its properties as name=value under the queue's
 * name, or a notice when the queue has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendeno;

namespace Print3dUtil.Commands
{
    internal static class ListProperties
    {
        public static void Run(CommandContext context)
        {
            var queue = context.Queue;
            queue.Refresh();
            Console.WriteLine($"Properties of \"{queue.Name}\":");
            if (queue.Properties.Any())
            {
                foreach (var property in queue.Properties)
                    Console.WriteLine($"  {property.Name}={property.Value}");
            }
            else
                Console.WriteLine($"No properties found.");
        }
    }
}
