/*
 * Refreshes the job so its current name is printed, changes only the name and priority the user
 * specified, then commits both changes in one call.
 */
using System;
using Zendeno;

namespace Print3dUtil.Commands
{
    internal static class ChangeJob
    {
        public static void Run(CommandContext context)
        {
            var job = context.Job;
            job.Refresh();
            Console.WriteLine($"Updating the job \"{job.Name}\"...");

            if (context.NameSpecified)
                job.Name = context.Name;
            if (context.PrioritySpecified)
                job.Priority = context.Priority;

            job.Commit();
            Console.WriteLine($"The job was successfully updated.");
        }
    }
}
