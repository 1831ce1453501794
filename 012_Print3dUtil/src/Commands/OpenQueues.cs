/*
 * Opens the monitor for the specified queue, or the manager when no queue is given, through the
 * asynchronous launch calls.
 */
using Print3dManager;
using Print3dMonitor;

namespace Print3dUtil.Commands
{
    internal static class OpenQueues
    {
        public static void Run(CommandContext context)
        {
            if (context.QueueSpecified)
                MonitorControl.LaunchMonitorAsync(context.Queue.Id);
            else
                ManagerControl.LaunchManagerAsync();
        }
    }
}
