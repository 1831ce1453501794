/*
 * Prints the device state events recorded for the selected job's print task, one line per event
 * with its index, time, status and description, or a notice when there are none.
 */
using System;
using System.Linq;
using Zendeno;

namespace Print3dUtil.Commands
{
    internal sealed class GetDeviceStates
    {
        public static void Run(CommandContext context)
        {
            var job = context.Job;
            job.Refresh();
            // Only the first task of type Print is used, and a job without one is rejected before
            // anything else is printed.
            var printTask = (JobPrintTask)job.Tasks.FirstOrDefault(t => t.Type == JobTaskType.Print);
            if (printTask == null)
            {
                throw new InvalidOperationException("Not a print job.");
            }
            Console.WriteLine($"Getting device state events for \"{job.Name}\"...");
            var deviceStates = printTask.GetDeviceStates(default(GetDeviceStatesOptions));
            if (deviceStates.Any())
            {
                Console.WriteLine($"Device state events:");
                foreach (var state in deviceStates)
                    Console.WriteLine($"  #{state.Index}  {state.TimeGenerated}  {state.Status}: {state.StatusDescription}");
            }
            else
                Console.WriteLine("No device state events found.");
        }
    }
}
